/*
 * String and byte literals for PJL framing. StartSequence is the universal exit escape followed by
 * "@PJL JOB" and a line feed, and FooterSequence wraps "@PJL EOJ" between two such escapes.
 */
namespace Spooler.JobModification;

public class PjlConstants
{
    public const string PjlStart = "\u001B%-12345X";

    public const string PjlPrefix = "@PJL";

    public const string JobCommand = "@PJL JOB";

    public const string EnterLanguage = "@PJL ENTER LANGUAGE=";

    public const string EnterPrefix = "@PJL ENTER";

    public const string LineFeed = "\n";

    public const byte LineFeedByte = 0x0A;

    public const byte CarriageReturnByte = 0x0D;

    public const string StartSequence = PjlStart + JobCommand + LineFeed;

    public const string FooterSequence = PjlStart + "@PJL EOJ" + LineFeed + PjlStart;

    public const string PclStartBytes = "\u001BE";
}
