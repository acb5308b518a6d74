/*
 * Maps the three page colors Blank, BlackAndWhite and Color to identical strings and back;
 * unmatched values and strings give null.
 */
namespace WelsaRio.Api.JobService.Models
{
    internal static class PageColorEnumExtension
    {
        internal static string ToSerializedValue(this PageColor? value)
        {
            // Null input returns null, so an unset color stays unset.
            return value == null ? (string) null : value.Value.ToSerializedValue();
        }

        internal static string ToSerializedValue(this PageColor value)
        {
            switch( value )
            {
                case PageColor.Blank:
                    return "Blank";
                case PageColor.BlackAndWhite:
                    return "BlackAndWhite";
                case PageColor.Color:
                    return "Color";
            }
            return null;
        }

        internal static PageColor? ParsePageColor(this string value)
        {
            // Matching is case-sensitive and whole-string: "BlackAndWhite" parses, but "Black and
            // white" and "blackandwhite" do not.
            switch( value )
            {
                case "Blank":
                    return PageColor.Blank;
                case "BlackAndWhite":
                    return PageColor.BlackAndWhite;
                case "Color":
                    return PageColor.Color;
            }
            return null;
        }
    }
}
