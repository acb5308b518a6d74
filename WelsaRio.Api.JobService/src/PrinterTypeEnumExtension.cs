/*
 * Converts the PrinterType values DeeGreen, DeeRed and DeeBlue to strings equal to their names and
 * back; anything else gives null.
 */
namespace WelsaRio.Api.JobService.Models
{
    internal static class PrinterTypeEnumExtension
    {
        internal static string ToSerializedValue(this PrinterType? value)
        {
            // Null in, null out; a present value goes to the overload below.
            return value == null ? (string) null : value.Value.ToSerializedValue();
        }

        internal static string ToSerializedValue(this PrinterType value)
        {
            switch( value )
            {
                case PrinterType.DeeGreen:
                    return "DeeGreen";
                case PrinterType.DeeRed:
                    return "DeeRed";
                case PrinterType.DeeBlue:
                    return "DeeBlue";
            }
            return null;
        }

        internal static PrinterType? ParsePrinterType(this string value)
        {
            // Comparison is exact and case-sensitive, so "deegreen" returns null rather than
            // PrinterType.DeeGreen; callers must treat null as unknown.
            switch( value )
            {
                case "DeeGreen":
                    return PrinterType.DeeGreen;
                case "DeeRed":
                    return PrinterType.DeeRed;
                case "DeeBlue":
                    return PrinterType.DeeBlue;
            }
            return null;
        }
    }
}
