/*
 * Extension helpers that decide whether a request needs PJL or an XCPT ticket injected, and that
 * locate those parts in a job's first buffer. JobModifier uses them to split that buffer into
 * header, ticket and body.
 */
using System.Text.RegularExpressions;
using Spooler.Domain;
using Spooler.JobModification.XcptModification;
using Encoding = System.Text.Encoding;

namespace Spooler.JobModification;

public static class ModificationExtensions
{
    /// <summary>
    /// The only languages that can be wrapped in injected PJL, and only when the job has a single
    /// language.
    /// </summary>
    private static readonly JobLanguage[] wrappableLanguages =
    {
        JobLanguage.Pcl,
        JobLanguage.PclXl,
        JobLanguage.Xps
    };

    // returns true if this request if will print job after injecting PJL
    public static bool NeedAddPjl(this PrintRequest request)
    {
        // For example, a job with [Pcl] sent to a non-Ricoh printer tagged InjectPjl needs PJL,
        // while a job with [Pjl, Pcl] does not.
        var isNotPjl = !request.PrintJob.JobLanguages.Contains(JobLanguage.Pjl);
        var printerNeedsPjl = request.Printer.SystemTags.Contains(Tag.InjectPjl);
        var isWrappableLanguage = request.PrintJob.JobLanguages.Count == 1 &&
                                  wrappableLanguages.Contains(request.PrintJob.JobLanguages.ElementAt(0));

        return isNotPjl && printerNeedsPjl && isWrappableLanguage && request.Printer.Vendor != PrinterVendor.Ricoh;
    }

    // returns true if job contains PJL after eventual modification. 
    public static bool JobWillContainPjl(this PrintRequest request)
    {
        return request.PrintJob.JobLanguages.Contains(JobLanguage.Pjl) || request.NeedAddPjl();
    }

    // returns position of second pjl line - it's used to wrap job after injected PJL
    public static int PositionOfSecondPjlLine(this byte[] buffer)
    {
        // position right after the first \n
        return buffer.LocateFirst(Encoding.UTF8.GetBytes("\n")) + 1;
    }

    public static bool NeedAddXcpt(this PrintRequest request)
    {
        var printerRequiresXcpt =
            request.Printer.SystemTags is not null && request.Printer.SystemTags.Contains(Tag.XcptXerox);
        // An XCPT ticket is injected only for a Xerox printer tagged XcptXerox, only if the job
        // has no ticket, and only if the job will contain PJL.
        return !request.PrintJob.JobLanguages.Contains(JobLanguage.Xcpt) && request.JobWillContainPjl() &&
               printerRequiresXcpt &&
               request.Printer.Vendor == PrinterVendor.Xerox;
    }

    public static bool JobWillContainXcpt(this PrintRequest printRequest)
    {
        return printRequest.PrintJob.JobLanguages.Contains(JobLanguage.Xcpt) ||
               printRequest.NeedAddXcpt();
    }

    public static XcptRange FindXcpt(this byte[] buffer)
    {
        // The start is found with LocateFirst using both the PJL XCPT line and the XML
        // declaration.
        var xcptStart = buffer.LocateFirst(Encoding.UTF8.GetBytes("@PJL XCPT"), Encoding.UTF8.GetBytes("<?xml"));

        // The end includes the closing tag and then an optional CR and LF after it. For example,
        // with "</xpif>\r\n" at index 100, the end goes from 107 to 108 and then to 109.
        var endIndex = buffer.LocateFirst(Encoding.UTF8.GetBytes("</xpif>")) + "</xpif>".Length;

        if (buffer[endIndex] == Encoding.UTF8.GetBytes("\r")[0])
        {
            endIndex++;
        }

        if (buffer[endIndex] == Encoding.UTF8.GetBytes("\n")[0])
        {
            endIndex++;
        }

        return new XcptRange(xcptStart, endIndex);
    }

    public static bool StartsWithPjlStartSequence(this byte[] buffer)
    {
        var pjlSequenceMeaningStartOfAJob = "\x1b%-12345X";
        // Compares the first 9 bytes with the PJL start sequence, which is ESC followed by
        // %-12345X.
        return buffer.Take(pjlSequenceMeaningStartOfAJob.Length)
            .SequenceEqual(Encoding.UTF8.GetBytes(pjlSequenceMeaningStartOfAJob));
    }

    public static XcptInJob GetXcptFromBuffer(this byte[] buffer, XcptRange xcptRange)
    {
        
        // A ticket that starts with '@' is taken to be inside "@PJL XCPT" lines.
        var initialXcptWasWrappedWithPjl = buffer[xcptRange.StartPosition] == Encoding.UTF8.GetBytes("@")[0];

        var xcptInJob = Encoding.UTF8.GetString(buffer, xcptRange.StartPosition, xcptRange.EndPosition-xcptRange.StartPosition);
        if (initialXcptWasWrappedWithPjl)
        {
            // Removes every "@PJL XCPT" prefix and the whitespace after it, leaving only the XML.
            // For example, "@PJL XCPT <?xml...>\n@PJL XCPT </xpif>" becomes "<?xml...></xpif>".
            xcptInJob = new Regex("@PJL XCPT\\s*", RegexOptions.Multiline).Replace(xcptInJob, string.Empty);
        }
        
        return new XcptInJob(xcptInJob, initialXcptWasWrappedWithPjl);
    }
}
