/*
 * Unlike the other enum converters here, these strings are media type names rather than member
 * names. PreviewImageType.ImageJpeg is written as "image/jpeg", and "image/png" parses to
 * PreviewImageType.ImagePng.
 */
namespace WelsaRio.Api.JobService.Models
{
    internal static class PreviewImageTypeEnumExtension
    {
        internal static string ToSerializedValue(this PreviewImageType? value)
        {
            return value == null ? (string) null : value.Value.ToSerializedValue();
        }

        internal static string ToSerializedValue(this PreviewImageType value)
        {
            switch( value )
            {
                case PreviewImageType.ImageJpeg:
                    return "image/jpeg";
                case PreviewImageType.ImagePng:
                    return "image/png";
            }
            return null;
        }

        internal static PreviewImageType? ParsePreviewImageType(this string value)
        {
            // Passing a member name such as "ImageJpeg" returns null, because only the media type
            // strings are matched, and matching is case-sensitive.
            switch( value )
            {
                case "image/jpeg":
                    return PreviewImageType.ImageJpeg;
                case "image/png":
                    return PreviewImageType.ImagePng;
            }
            return null;
        }
    }
}
