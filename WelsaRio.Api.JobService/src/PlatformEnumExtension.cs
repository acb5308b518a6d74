/*
 * Converts Platform to and from "Windows", "MacOS" and "Linux", matching member names exactly;
 * values or strings outside those three give null.
 */
namespace WelsaRio.Api.JobService.Models
{
    internal static class PlatformEnumExtension
    {
        internal static string ToSerializedValue(this Platform? value)
        {
            return value == null ? (string) null : value.Value.ToSerializedValue();
        }

        internal static string ToSerializedValue(this Platform value)
        {
            switch( value )
            {
                case Platform.Windows:
                    return "Windows";
                // The string keeps the member's casing, "MacOS", so "macOS" or "MacOs" from
                // another source would not parse.
                case Platform.MacOS:
                    return "MacOS";
                case Platform.Linux:
                    return "Linux";
            }
            return null;
        }

        internal static Platform? ParsePlatform(this string value)
        {
            switch( value )
            {
                case "Windows":
                    return Platform.Windows;
                case "MacOS":
                    return Platform.MacOS;
                case "Linux":
                    return Platform.Linux;
            }
            // Null signals that nothing matched, which includes a null input string.
            return null;
        }
    }
}
