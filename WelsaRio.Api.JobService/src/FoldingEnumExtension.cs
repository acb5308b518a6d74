/*
 * Converts Folding values to and from the exact strings used in serialized data. The two switches
 * mirror each other, so each listed member round-trips: Folding.ZLeft becomes "ZLeft", and "ZLeft"
 * parses back to Folding.ZLeft.
 */
namespace WelsaRio.Api.JobService.Models
{
    internal static class FoldingEnumExtension
    {
        /// <summary>
        /// A null input yields null rather than a string, so an absent optional value stays absent;
        /// otherwise it defers to the non-nullable overload below.
        /// </summary>
        internal static string ToSerializedValue(this Folding? value)
        {
            return value == null ? (string) null : value.Value.ToSerializedValue();
        }

        internal static string ToSerializedValue(this Folding value)
        {
            switch( value )
            {
                case Folding.Unset:
                    return "Unset";
                case Folding.InHalf:
                    return "InHalf";
                case Folding.InHalfAllTogether:
                    return "InHalfAllTogether";
                case Folding.Letter:
                    return "Letter";
                case Folding.ZShaped:
                    return "ZShaped";
                case Folding.None:
                    return "None";
                case Folding.ZLeft:
                    return "ZLeft";
                case Folding.ZRight:
                    return "ZRight";
                case Folding.CLeft:
                    return "CLeft";
                case Folding.CRight:
                    return "CRight";
            }
            // Reached only for a value with no case above, such as an integer cast to Folding;
            // callers get null instead of an exception.
            return null;
        }

        internal static Folding? ParseFolding(this string value)
        {
            // Matching is exact and case-sensitive, so "inhalf" or " InHalf" finds no case; a null
            // string also matches no case and falls through to return null.
            switch( value )
            {
                case "Unset":
                    return Folding.Unset;
                case "InHalf":
                    return Folding.InHalf;
                case "InHalfAllTogether":
                    return Folding.InHalfAllTogether;
                case "Letter":
                    return Folding.Letter;
                case "ZShaped":
                    return Folding.ZShaped;
                case "None":
                    return Folding.None;
                case "ZLeft":
                    return Folding.ZLeft;
                case "ZRight":
                    return Folding.ZRight;
                case "CLeft":
                    return Folding.CLeft;
                case "CRight":
                    return Folding.CRight;
            }
            return null;
        }
    }
}
