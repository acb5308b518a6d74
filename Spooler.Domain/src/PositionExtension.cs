/*
 * Maps each Position to a "row,column" string on a three-by-three grid, built once by the static
 * constructor into an array indexed by the enum's integer value.
 */
using System;

namespace Spooler.Domain
{
    public static class PositionExtension
    {
        private static readonly string[] positions;

        static PositionExtension()
        {
            // Sized by the number of Position values so each value's integer can index it; a value
            // not assigned below stays null.
            positions = new string[Enum.GetValues<Position>().Length];
            positions[(int) Position.TopLeft] = "1,1";
            positions[(int) Position.Top] = "1,2";
            positions[(int) Position.TopRight] = "1,3";
            positions[(int) Position.Left] = "2,1";
            positions[(int) Position.Center] = "2,2";
            positions[(int) Position.Right] = "2,3";
            positions[(int) Position.BottomLeft] = "3,1";
            positions[(int) Position.Bottom] = "3,2";
            positions[(int) Position.BottomRight] = "3,3";
        }

        /// <summary>
        /// For example, Right returns "2,3": row 2, column 3.
        /// </summary>
        public static string ToParserParameter(this Position position)
        {
            return positions[(int) position];
        }
    }
}
