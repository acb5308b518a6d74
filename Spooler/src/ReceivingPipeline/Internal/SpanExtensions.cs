using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Spooler.JobModification.XcptModification;

namespace Spooler.ReceivingPipeline.Internal;

/// <summary>
/// Extends <see cref="ReadOnlySpan{T}"/> of <see cref="byte"/>
/// </summary>
internal static class SpanExtensions
{
    /// <summary>
    /// Determines that this data represents plain text job.
    /// </summary>
    public static bool IsJobPlainText(this ReadOnlySpan<byte> data)
    {
        // Reads up to two bytes. An empty span throws, and a one-byte span throws unless its byte
        // exceeds 0x20.
        return data[0] > 0x20 || data[0] == 0x1B && (data[1] == 0x25 || data[1] == 0x45) || data[0] == 0x0D && data[1] == 0x0A;
    }

    /// <summary>
    /// Determines that this data represents CPCA job.
    /// </summary>
    public static bool IsCpcaJob(this ReadOnlySpan<byte> data)
    {
        return data[0] == 0xCD && data[1] == 0xCA && data[2] == 0x10;
    }

    /// <summary>
    /// Extracts XCPT data from this buffer to an XML document.
    /// </summary>
    /// <returns>Returns <c>null</c> if the <see cref="XmlDocument"/> is not found.</returns>
    public static XmlDocument? ExtractXcpt(this ReadOnlySpan<byte> buffer)
    {
        // Any failure, including a missing marker or malformed XML, yields null instead of an
        // exception.
        try
        {
            var xcptRange = FindXcpt(buffer);
            var xcpt = GetXcptFromBuffer(buffer, xcptRange);

            var xcptDocument = new XmlDocument {XmlResolver = null};
            xcptDocument.LoadXml(xcpt.Xcpt);

            return xcptDocument;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static XcptInJob GetXcptFromBuffer(this ReadOnlySpan<byte> buffer, XcptRange xcptRange)
    {
        // A leading '@' marks the PJL form. In that form each "@PJL XCPT" prefix and its trailing
        // whitespace is stripped.
        var isPjlFormat = buffer[xcptRange.StartPosition] == '@';

        var xcpt = Encoding.UTF8.GetString(buffer.Slice(xcptRange.StartPosition, xcptRange.EndPosition - xcptRange.StartPosition));
        if (isPjlFormat)
        {
            xcpt = new Regex("@PJL XCPT\\s*", RegexOptions.Multiline).Replace(xcpt, string.Empty);
        }

        return new XcptInJob(FilterInvalidXmlCharacters(xcpt), isPjlFormat);
    }

    private static string FilterInvalidXmlCharacters(string xml)
    {
        var invalidCharacters = FindInvalidXmlCharacters(xml);
        return invalidCharacters.Count == 0
            ? xml
            : RemoveCharacters(xml, invalidCharacters);
    }

    private static string RemoveCharacters(string xml, ICollection<char> characters)
    {
        return new string(xml
            .Where(character => !characters.Contains(character))
            .ToArray()
        );
    }

    private static HashSet<char> FindInvalidXmlCharacters(string xml)
    {
        return xml is not null
            ? xml.Where(c => !XmlConvert.IsXmlChar(c)).ToHashSet()
            : new HashSet<char>();
    }

    private static XcptRange FindXcpt(this ReadOnlySpan<byte> buffer)
    {
        // The PJL form is preferred even if "<?xml" occurs earlier in the buffer.
        var startIndex = LocateFirst(
            buffer,
            Encoding.UTF8.GetBytes("@PJL XCPT"),
            Encoding.UTF8.GetBytes("<?xml")
        );

        // The closing part of the xml capability block may be:
        //   - "</xpif>"                        - the output value ends immediately after closing the block
        //   - "</xpif>\r"                      - the value ends later than the end of the block - usually by EOL ("\r" not found...)
        //   - "</xpif>\n"                      - the value ends later than the end of the block - usually by EOL
        //   - "</xpif>\r\n"                    - the value ends later than the end of the block - usually by EOL
        var endIndex = LocateFirst(buffer, Encoding.UTF8.GetBytes("</xpif>"))
                      + "</xpif>".Length;

        // Example: "</xpif>" at 100 gives 107. With "\r\n" at 107 and 108, the range ends at 109.
        if (buffer[endIndex] == 0x0D)
        {
            endIndex++;
        }

        if (buffer[endIndex] == 0x0A)
        {
            endIndex++;
        }

        return new XcptRange(startIndex, endIndex);
    }

    /// <summary>
    /// Extracts lines from this buffer to a list of strings.
    /// </summary>
    public static List<string>? ExtractLines(this ReadOnlySpan<byte> buffer, string? beginPattern, string? endPattern, Encoding encoding)
    {
        var beginIndex = 0;
        if (!string.IsNullOrEmpty(beginPattern))
        {
            beginIndex = LocateFirst(buffer, encoding.GetBytes(beginPattern));
        }

        // Without an end pattern the slice stops before the last byte. The begin pattern is
        // included and the end pattern is excluded.
        var endIndex = buffer.Length - 1;
        if (!string.IsNullOrEmpty(endPattern))
        {
            endIndex = LocateFirst(buffer, encoding.GetBytes(endPattern));
        }

        // A pattern that is not found gives -1, which leads to null.
        if (beginIndex >= endIndex || beginIndex < 0)
        {
            return null;
        }

        // The given encoding only turns the patterns into bytes. The slice is decoded as UTF-8 and
        // split on '\n', so '\r' stays at the line ends.
        var extractText = buffer.Slice(beginIndex, endIndex - beginIndex);

        // BEWARE: This means that we read an external string! We cannot make it (the extraction) before we confirm that is safe enough!
        return Encoding.UTF8.GetString(extractText).Split('\n').ToList();
    }

    /// <summary>
    /// Returns the position of the first listed pattern that occurs, not the earliest occurrence of
    /// any pattern. Returns -1 when none occur.
    /// </summary>
    private static int LocateFirst(this ReadOnlySpan<byte> buffer, params byte[][] patterns)
    {
        foreach (var pattern in patterns)
        {
            var position = buffer.IndexOf((ReadOnlySpan<byte>) pattern);
            if (position != -1)
            {
                return position;
            }
        }

        return -1;
    }
}
