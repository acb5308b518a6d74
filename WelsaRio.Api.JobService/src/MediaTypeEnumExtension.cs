/*
 * Converts MediaType to and from the strings "Plain" and "NonStandard". Null stands both for a
 * missing value and for one that matches neither case.
 */
namespace WelsaRio.Api.JobService.Models
{
    internal static class MediaTypeEnumExtension
    {
        internal static string ToSerializedValue(this MediaType? value)
        {
            return value == null ? (string) null : value.Value.ToSerializedValue();
        }

        internal static string ToSerializedValue(this MediaType value)
        {
            switch( value )
            {
                case MediaType.Plain:
                    return "Plain";
                case MediaType.NonStandard:
                    return "NonStandard";
            }
            // Null here means the value matched neither listed member.
            return null;
        }

        internal static MediaType? ParseMediaType(this string value)
        {
            // Matching is case-sensitive, so "plain" returns null, not MediaType.Plain.
            switch( value )
            {
                case "Plain":
                    return MediaType.Plain;
                case "NonStandard":
                    return MediaType.NonStandard;
            }
            return null;
        }
    }
}
