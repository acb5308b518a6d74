/*
 * Converts the three Sides values to and from strings equal to their member names;
 * ToSerializedValue and ParseSides are inverses of each other.
 */
namespace WelsaRio.Api.JobService.Models
{
    internal static class SidesEnumExtension
    {
        internal static string ToSerializedValue(this Sides? value)
        {
            return value == null ? (string)null : value.Value.ToSerializedValue();
        }

        /// <summary>
        /// Any value outside the three cases returns null.
        /// </summary>
        internal static string ToSerializedValue(this Sides value)
        {
            switch(value)
            {
                case Sides.OneSided:
                    return "OneSided";
                case Sides.TwoSidedLongEdge:
                    return "TwoSidedLongEdge";
                case Sides.TwoSidedShortEdge:
                    return "TwoSidedShortEdge";
            }
            return null;
        }

        /// <summary>
        /// Matching is case-sensitive: "TwoSidedLongEdge" gives Sides.TwoSidedLongEdge, while
        /// "twosidedlongedge", any other text or null returns null.
        /// </summary>
        internal static Sides? ParseSides(this string value)
        {
            switch(value)
            {
                case "OneSided":
                    return Sides.OneSided;
                case "TwoSidedLongEdge":
                    return Sides.TwoSidedLongEdge;
                case "TwoSidedShortEdge":
                    return Sides.TwoSidedShortEdge;
            }
            return null;
        }
    }
}
