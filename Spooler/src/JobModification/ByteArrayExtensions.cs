/*
 * Extension helpers for byte arrays: a forward scan that returns the first offset where any of
 * several byte patterns matches, and a helper that copies out a slice.
 */
using System.Linq;

namespace Spooler.JobModification
{
    public static class ByteArrayExtensions
    {
        public static int LocateFirst(this byte[] buffer, params byte[][] patterns)
        {
            return LocateFirstFrom(buffer, 0, patterns);
        }

        public static int LocateFirstFrom(this byte[] buffer, int indexFrom, params byte[][] patterns)
        {
            // The last start index is set by the shortest pattern, so longer patterns can still be
            // tried near the end; the bounds check inside the inner loop stops them from reading
            // past the buffer.
            var maxIndex = buffer.Length - patterns.Min(pattern => pattern.Length);
            for (int i = indexFrom; i <= maxIndex; ++i)
            {
                foreach (var pattern in patterns)
                {
                    int j = 0;
                    for (; j < pattern.Length; j++)
                    {
                        if (i + j >= buffer.Length || buffer[i + j] != pattern[j])
                        {
                            break;
                        }
                    }

                    // Patterns are tried in the order given at each offset, so the earliest offset
                    // wins, and on a tie the earlier pattern wins.
                    if (j == pattern.Length)
                    {
                        return i;
                    }
                }
            }

            // -1 means no pattern matched at or after indexFrom.
            return -1;
        }

        public static byte[] SubArray(this byte[] buffer, int fromPosition, int length)
        {
            if (length - fromPosition == buffer.Length)
            {
                return buffer;
            }

            var data = new byte[length];
            System.Buffer.BlockCopy(buffer, fromPosition, data, 0, length);
            return data;
        }
    }
}
