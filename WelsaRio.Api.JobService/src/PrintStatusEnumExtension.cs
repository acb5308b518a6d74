/*
 * Converts PrintStatus values to and from their wire strings, which here equal the member names.
 * The two ToSerializedValue overloads let nullable and plain values share one mapping.
 * ParsePrintStatus is the inverse, so every listed value that serializes parses back to itself.
 */
namespace WelsaRio.Api.JobService.Models
{
    internal static class PrintStatusEnumExtension
    {
        /// <summary>
        /// A null input yields a null string instead of throwing; otherwise the plain overload does
        /// the mapping.
        /// </summary>
        internal static string ToSerializedValue(this PrintStatus? value)
        {
            return value == null ? (string)null : value.Value.ToSerializedValue();
        }

        /// <summary>
        /// Any value not listed, such as an integer cast to PrintStatus, falls out of the switch
        /// and returns null. A new enum member needs a case here and in ParsePrintStatus, or it
        /// will serialize as null.
        /// </summary>
        internal static string ToSerializedValue(this PrintStatus value)
        {
            switch(value)
            {
                case PrintStatus.NotStarted:
                    return "NotStarted";
                case PrintStatus.Started:
                    return "Started";
                case PrintStatus.Succeeded:
                    return "Succeeded";
                case PrintStatus.Failed:
                    return "Failed";
                case PrintStatus.Cancelled:
                    return "Cancelled";
                case PrintStatus.SpoolerNotAvailable:
                    return "SpoolerNotAvailable";
                case PrintStatus.JobNotFound:
                    return "JobNotFound";
                case PrintStatus.Processing:
                    return "Processing";
                case PrintStatus.Printed:
                    return "Printed";
                case PrintStatus.PageCounterFailed:
                    return "PageCounterFailed";
                case PrintStatus.PrintFailed:
                    return "PrintFailed";
            }
            return null;
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "Printed" gives PrintStatus.Printed, while
        /// "printed", an unknown name or a null string returns null.
        /// </summary>
        internal static PrintStatus? ParsePrintStatus(this string value)
        {
            switch(value)
            {
                case "NotStarted":
                    return PrintStatus.NotStarted;
                case "Started":
                    return PrintStatus.Started;
                case "Succeeded":
                    return PrintStatus.Succeeded;
                case "Failed":
                    return PrintStatus.Failed;
                case "Cancelled":
                    return PrintStatus.Cancelled;
                case "SpoolerNotAvailable":
                    return PrintStatus.SpoolerNotAvailable;
                case "JobNotFound":
                    return PrintStatus.JobNotFound;
                case "Processing":
                    return PrintStatus.Processing;
                case "Printed":
                    return PrintStatus.Printed;
                case "PageCounterFailed":
                    return PrintStatus.PageCounterFailed;
                case "PrintFailed":
                    return PrintStatus.PrintFailed;
            }
            return null;
        }
    }
}
