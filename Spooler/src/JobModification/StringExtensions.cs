/*
 * String truncation by character count or by encoded byte count. Both methods return null or empty
 * input unchanged and return "" for a limit of zero or less.
 */
using System.Text;

namespace Spooler.JobModification;

public static class StringExtensions
{
    public static string Truncate(this string value, int maxLength)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        if (maxLength <= 0)
        {
            return "";
        }

        return value.Length <= maxLength ? value : value[..maxLength];
    }

    /// <summary>
    /// Trims characters from the end until the encoded size fits. For example, in UTF-8 "añb" is 4
    /// bytes; with a limit of 3, 'b' (1 byte) is removed, leaving "añ" at 3 bytes.
    /// </summary>
    public static string Truncate(this string value, int maxByteCount, Encoding encoding)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        if (maxByteCount <= 0)
        {
            return "";
        }

        // This check is cheap, and if the worst-case size fits, the actual byte count is never
        // computed.
        if (encoding.GetMaxByteCount(value.Length) <= maxByteCount)
        {
            return value; //string can't be longer than byte count
        }

        int currentByteCount = encoding.GetByteCount(value);
        if (currentByteCount <= maxByteCount)
        {
            return value; //don't try cutting since whole string fits
        }

        int firstUnusedCharIndex = value.Length - 1;
        while (currentByteCount > maxByteCount)
        {
            // Each removed character's bytes are counted on their own and subtracted from the
            // running total.
            int unusedCharByteCount = encoding.GetByteCount(new[] { value[firstUnusedCharIndex] });
            currentByteCount -= unusedCharByteCount;
            firstUnusedCharIndex--;
        }

        int truncatedValueLength = firstUnusedCharIndex + 1;
        return value[..truncatedValueLength];
    }
}
