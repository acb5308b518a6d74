/*
 * Converts Stapling values to and from strings equal to their member names across twelve cases. A
 * nullable ToSerializedValue overload forwards to the plain one, and ParseStapling reverses the
 * mapping, so each listed member round-trips unchanged.
 */
namespace WelsaRio.Api.JobService.Models
{
    internal static class StaplingEnumExtension
    {
        /// <summary>
        /// A null input returns null without reaching the switch.
        /// </summary>
        internal static string ToSerializedValue(this Stapling? value)
        {
            return value == null ? (string)null : value.Value.ToSerializedValue();
        }

        /// <summary>
        /// TopLeftOneStaple and TopLeft are separate members with separate strings, as are Unset
        /// and None, so no two of them share an output. An unlisted value returns null.
        /// </summary>
        internal static string ToSerializedValue(this Stapling value)
        {
            switch(value)
            {
                case Stapling.Unset:
                    return "Unset";
                case Stapling.TopLeftOneStaple:
                    return "TopLeftOneStaple";
                case Stapling.TopRightOneStaple:
                    return "TopRightOneStaple";
                case Stapling.TopTwoStaples:
                    return "TopTwoStaples";
                case Stapling.LeftTwoStaples:
                    return "LeftTwoStaples";
                case Stapling.RightTwoStaples:
                    return "RightTwoStaples";
                case Stapling.None:
                    return "None";
                case Stapling.TopLeft:
                    return "TopLeft";
                case Stapling.TopRight:
                    return "TopRight";
                case Stapling.BottomLeft:
                    return "BottomLeft";
                case Stapling.BottomRight:
                    return "BottomRight";
                case Stapling.DualLeft:
                    return "DualLeft";
            }
            // This line is reached only when no case matches.
            return null;
        }

        /// <summary>
        /// Strings such as "TopLeft" and "BottomRight" also parse under Punching and
        /// WatermarkPosition, so the result depends on which parse method is called. Matching is
        /// exact and case-sensitive, so "dualleft" or null returns null.
        /// </summary>
        internal static Stapling? ParseStapling(this string value)
        {
            switch(value)
            {
                case "Unset":
                    return Stapling.Unset;
                case "TopLeftOneStaple":
                    return Stapling.TopLeftOneStaple;
                case "TopRightOneStaple":
                    return Stapling.TopRightOneStaple;
                case "TopTwoStaples":
                    return Stapling.TopTwoStaples;
                case "LeftTwoStaples":
                    return Stapling.LeftTwoStaples;
                case "RightTwoStaples":
                    return Stapling.RightTwoStaples;
                case "None":
                    return Stapling.None;
                case "TopLeft":
                    return Stapling.TopLeft;
                case "TopRight":
                    return Stapling.TopRight;
                case "BottomLeft":
                    return Stapling.BottomLeft;
                case "BottomRight":
                    return Stapling.BottomRight;
                case "DualLeft":
                    return Stapling.DualLeft;
            }
            return null;
        }
    }
}
