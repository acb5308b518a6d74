/*
 * Maps Punching values to and from wire strings that repeat the member names, in two directions
 * that mirror each other. The nullable ToSerializedValue forwards to the plain one, which switches
 * over twenty cases. ParsePunching reverses that mapping, so serializing and then parsing returns
 * the starting value for each listed member.
 */
namespace WelsaRio.Api.JobService.Models
{
    internal static class PunchingEnumExtension
    {
        /// <summary>
        /// Null in gives null out, with no exception for an absent value.
        /// </summary>
        internal static string ToSerializedValue(this Punching? value)
        {
            return value == null ? (string)null : value.Value.ToSerializedValue();
        }

        /// <summary>
        /// Unset and None are distinct cases with distinct strings, and the mapping keeps them
        /// apart. A value outside the twenty cases returns null, which a caller cannot tell apart
        /// from the result of a null input.
        /// </summary>
        internal static string ToSerializedValue(this Punching value)
        {
            switch(value)
            {
                case Punching.Unset:
                    return "Unset";
                case Punching.LeftTwoHoles:
                    return "LeftTwoHoles";
                case Punching.LeftThreeHoles:
                    return "LeftThreeHoles";
                case Punching.LeftFourHoles:
                    return "LeftFourHoles";
                case Punching.RightTwoHoles:
                    return "RightTwoHoles";
                case Punching.RightThreeHoles:
                    return "RightThreeHoles";
                case Punching.RightFourHoles:
                    return "RightFourHoles";
                case Punching.TopTwoHoles:
                    return "TopTwoHoles";
                case Punching.TopThreeHoles:
                    return "TopThreeHoles";
                case Punching.TopFourHoles:
                    return "TopFourHoles";
                case Punching.None:
                    return "None";
                // The corner and edge names from here on map separately from the hole-count names
                // above them; each string belongs to exactly one case.
                case Punching.TopLeft:
                    return "TopLeft";
                case Punching.TopRight:
                    return "TopRight";
                case Punching.BottomLeft:
                    return "BottomLeft";
                case Punching.BottomRight:
                    return "BottomRight";
                case Punching.CenterLeft:
                    return "CenterLeft";
                case Punching.CenterRight:
                    return "CenterRight";
                case Punching.TopBottomLeft:
                    return "TopBottomLeft";
                case Punching.TopBottomRight:
                    return "TopBottomRight";
                case Punching.LeftRightBottom:
                    return "LeftRightBottom";
            }
            // This line is reached only when no case matches, and it returns null instead of
            // throwing an exception.
            return null;
        }

        /// <summary>
        /// The same text can name members of other enums: "TopLeft" also names a Stapling member
        /// and a WatermarkPosition member, so callers must use the parse method for the target
        /// type. Matching is whole-string and case-sensitive, so "LeftTwoHoles" parses, but
        /// "lefttwoholes", " LeftTwoHoles" or null returns null.
        /// </summary>
        internal static Punching? ParsePunching(this string value)
        {
            switch(value)
            {
                case "Unset":
                    return Punching.Unset;
                case "LeftTwoHoles":
                    return Punching.LeftTwoHoles;
                case "LeftThreeHoles":
                    return Punching.LeftThreeHoles;
                case "LeftFourHoles":
                    return Punching.LeftFourHoles;
                case "RightTwoHoles":
                    return Punching.RightTwoHoles;
                case "RightThreeHoles":
                    return Punching.RightThreeHoles;
                case "RightFourHoles":
                    return Punching.RightFourHoles;
                case "TopTwoHoles":
                    return Punching.TopTwoHoles;
                case "TopThreeHoles":
                    return Punching.TopThreeHoles;
                case "TopFourHoles":
                    return Punching.TopFourHoles;
                // "None" and "Unset" parse to different members.
                case "None":
                    return Punching.None;
                case "TopLeft":
                    return Punching.TopLeft;
                case "TopRight":
                    return Punching.TopRight;
                case "BottomLeft":
                    return Punching.BottomLeft;
                case "BottomRight":
                    return Punching.BottomRight;
                case "CenterLeft":
                    return Punching.CenterLeft;
                case "CenterRight":
                    return Punching.CenterRight;
                case "TopBottomLeft":
                    return Punching.TopBottomLeft;
                case "TopBottomRight":
                    return Punching.TopBottomRight;
                case "LeftRightBottom":
                    return Punching.LeftRightBottom;
            }
            return null;
        }
    }
}
