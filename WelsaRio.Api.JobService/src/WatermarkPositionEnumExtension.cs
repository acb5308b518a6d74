/*
 * Maps the nine WatermarkPosition values, whose names pair top, middle and bottom with left,
 * center and right, to and from their member-name strings. ParseWatermarkPosition inverts
 * ToSerializedValue for each listed value.
 */
namespace WelsaRio.Api.JobService.Models
{
    internal static class WatermarkPositionEnumExtension
    {
        /// <summary>
        /// A null input passes through as null.
        /// </summary>
        internal static string ToSerializedValue(this WatermarkPosition? value)
        {
            return value == null ? (string)null : value.Value.ToSerializedValue();
        }

        /// <summary>
        /// An unlisted value, for instance an integer cast to the enum, returns null.
        /// </summary>
        internal static string ToSerializedValue(this WatermarkPosition value)
        {
            switch(value)
            {
                case WatermarkPosition.TopLeft:
                    return "TopLeft";
                case WatermarkPosition.TopCenter:
                    return "TopCenter";
                case WatermarkPosition.TopRight:
                    return "TopRight";
                case WatermarkPosition.MiddleLeft:
                    return "MiddleLeft";
                case WatermarkPosition.MiddleCenter:
                    return "MiddleCenter";
                case WatermarkPosition.MiddleRight:
                    return "MiddleRight";
                case WatermarkPosition.BottomLeft:
                    return "BottomLeft";
                case WatermarkPosition.BottomCenter:
                    return "BottomCenter";
                case WatermarkPosition.BottomRight:
                    return "BottomRight";
            }
            return null;
        }

        /// <summary>
        /// Matching is exact and case-sensitive: "MiddleCenter" gives
        /// WatermarkPosition.MiddleCenter, while "middlecenter", "Center" or null returns null.
        /// "TopLeft", "TopRight", "BottomLeft" and "BottomRight" also parse under Punching and
        /// Stapling, so the enum returned depends on which method is called.
        /// </summary>
        internal static WatermarkPosition? ParseWatermarkPosition(this string value)
        {
            switch(value)
            {
                case "TopLeft":
                    return WatermarkPosition.TopLeft;
                case "TopCenter":
                    return WatermarkPosition.TopCenter;
                case "TopRight":
                    return WatermarkPosition.TopRight;
                case "MiddleLeft":
                    return WatermarkPosition.MiddleLeft;
                case "MiddleCenter":
                    return WatermarkPosition.MiddleCenter;
                case "MiddleRight":
                    return WatermarkPosition.MiddleRight;
                case "BottomLeft":
                    return WatermarkPosition.BottomLeft;
                case "BottomCenter":
                    return WatermarkPosition.BottomCenter;
                case "BottomRight":
                    return WatermarkPosition.BottomRight;
            }
            return null;
        }
    }
}
