// Stand-in for the outside IPP library that this repository does not hold: value encoding helpers.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using Ipp.Core.Jobs.Enums;

namespace Ipp.Core.Helpers
{
    /// <summary>Encodes values the way RFC 8010 section 3.9 lays them out.</summary>
    public static class Utility
    {
        public static byte[] ConvertToByte(this string value) => Encoding.UTF8.GetBytes(value);

        public static byte[] ConvertToByte(this int value) => new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };

        public static byte[] ConvertToByte(this bool value) => new[] { value ? (byte)1 : (byte)0 };

        /// <summary>rangeOfInteger: the lower bound, then the upper bound.</summary>
        public static byte[] ConvertToByte(this RangeOfIntegers range) => range.Min.ConvertToByte().Concat(range.Max.ConvertToByte()).ToArray();

        public static IEnumerable<byte[]> ConvertToByte(this IEnumerable<string> values) => values.Select(v => v.ConvertToByte()).ToList();

        public static IEnumerable<byte[]> ConvertToByte(this IEnumerable<int> values) => values.Select(v => v.ConvertToByte()).ToList();

        public static Jobs.Range ConvertRangeFromByte(byte[] value) => new Jobs.Range
        {
            First = EndianParser.ParseInt32BigEndian(value, 0),
            Last = EndianParser.ParseInt32BigEndian(value, 4),
        };

        /// <summary>
        /// A wrapper named after the attribute; its member collections are the attribute's values.
        /// </summary>
        public static IppCollection CreateIppCollection(string name, List<IppCollection> values) =>
            new IppCollection { Name = name, IppCollections = values };

        public static IppCollection CreateIppCollection(string name, IppCollection value) =>
            CreateIppCollection(name, new List<IppCollection> { value });
    }

    public static class EndianParser
    {
        public static int ParseInt32BigEndian(byte[] bytes, int offset) =>
            bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3];
    }

    public class RangeOfIntegers
    {
        public int Min { get; set; }
        public int Max { get; set; }
    }

    /// <summary>
    /// Holds default entries until the first Add, which clears them, so bound settings replace the
    /// defaults instead of joining them.
    /// </summary>
    public class ClearOnFirstAddList<T> : Collection<T>
    {
        private bool added;

        public static ClearOnFirstAddList<T> Create(params T[] items)
        {
            var list = new ClearOnFirstAddList<T>();
            foreach (var item in items)
            {
                list.Items.Add(item);
            }
            return list;
        }

        protected override void InsertItem(int index, T item)
        {
            if (!added)
            {
                added = true;
                Items.Clear();
                index = 0;
            }
            base.InsertItem(index, item);
        }
    }

    public static class PaperSizes
    {
        /// <summary>
        /// Matches a media-size in hundredths of a millimetre, either way round; other sizes give A4.
        /// </summary>
        public static PageSize GetPaperSize(int length, int width)
        {
            foreach (var (size, (_, x, y)) in Printers.Attributes.MediaSupported.PageSizes)
            {
                if ((length == x && width == y) || (length == y && width == x))
                {
                    return size;
                }
            }
            return PageSize.A4;
        }
    }
}
