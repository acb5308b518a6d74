/*
 * Paper dimensions compared by value: two instances are equal when Height and Width match, and the
 * hash uses the same two fields.
 */
using System;

namespace Spooler.Domain
{
    public sealed class PaperSize : IEquatable<PaperSize>
    {
        /// <summary>
        /// Leaves Width and Height at zero until the setters fill them.
        /// </summary>
        public PaperSize()
        {
        }

        public PaperSize(int width, int height)
        {
            Width = width;
            Height = height;
        }

        public int Height { get; set; }
        public int Width { get; set; }

        public bool Equals(PaperSize? other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Height == other.Height && Width == other.Width;
        }

        public override bool Equals(object? obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact same type; since the class is sealed, this only rejects objects
            // of other types.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((PaperSize)obj);
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 can overflow, and unchecked makes it wrap instead of throwing;
            // for example, Height 2 and Width 3 give 794 ^ 3 = 793. Both setters are public, so
            // changing either field changes the hash of an instance already stored in a hash-based
            // collection.
            unchecked
            {
                return (Height * 397) ^ Width;
            }
        }
    }
}
