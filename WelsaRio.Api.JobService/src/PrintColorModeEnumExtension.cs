/*
 * Converts PrintColorMode to and from its four strings. The enum's alias MonoChrome shares
 * Monochrome's value, so the Monochrome case covers it without a case of its own.
 */
namespace WelsaRio.Api.JobService.Models
{
    internal static class PrintColorModeEnumExtension
    {
        internal static string ToSerializedValue(this PrintColorMode? value)
        {
            return value == null ? (string) null : value.Value.ToSerializedValue();
        }

        internal static string ToSerializedValue(this PrintColorMode value)
        {
            switch( value )
            {
                case PrintColorMode.Auto:
                    return "Auto";
                case PrintColorMode.Color:
                    return "Color";
                // PrintColorMode.MonoChrome also lands here and is written as "Monochrome"; C#
                // rejects a second case for the alias, because both names are the same constant.
                case PrintColorMode.Monochrome:
                    return "Monochrome";
                case PrintColorMode.Grayscale:
                    return "Grayscale";
            }
            return null;
        }

        internal static PrintColorMode? ParsePrintColorMode(this string value)
        {
            switch( value )
            {
                case "Auto":
                    return PrintColorMode.Auto;
                case "Color":
                    return PrintColorMode.Color;
                // Parsing "Monochrome" yields the shared value, which compares equal to both
                // Monochrome and MonoChrome; the string "MonoChrome" has no case and returns null.
                case "Monochrome":
                    return PrintColorMode.Monochrome;
                case "Grayscale":
                    return PrintColorMode.Grayscale;
            }
            return null;
        }
    }
}
