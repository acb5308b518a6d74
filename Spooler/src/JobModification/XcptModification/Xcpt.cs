/*
 * XCPT text constants and two small value holders: XcptRange records start and end positions, and
 * XcptInJob holds XCPT text plus a flag telling whether each line carries the "@PJL XCPT" prefix.
 * BasicXcpt is a minimal document whose job-template-attributes element is empty.
 */
namespace Spooler.JobModification.XcptModification;

public class XcptConstants
{
    public const string EndTag = "</xpif>";

    public const string PjlPrefix = "@PJL XCPT";

    public const string FirstTag = "<?xml";

    public const string BasicXcpt = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
                                    "<!DOCTYPE xpif SYSTEM \"xpif-v02052.dtd\">" +
                                    "<xpif version = \"1.0\" cpss-version=\"2.05\" xml:lang=\"en\">" +
                                    "<job-template-attributes /></xpif>";
}

public class XcptRange
{
    public readonly int EndPosition;
    public readonly int StartPosition;

    public XcptRange(int startPosition, int endPosition)
    {
        StartPosition = startPosition;
        EndPosition = endPosition;
    }
}

public class XcptInJob
{
    public readonly bool Wrapped;
    public readonly string Xcpt;

    public XcptInJob(string xcpt, bool wrapped)
    {
        Xcpt = xcpt;
        Wrapped = wrapped;
    }

    /// <summary>
    /// Both null and empty text count as empty.
    /// </summary>
    public bool IsEmpty => string.IsNullOrEmpty(Xcpt);
}
