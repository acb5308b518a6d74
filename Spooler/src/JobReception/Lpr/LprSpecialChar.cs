namespace Spooler.JobReception.Lpr;

/// <summary>
/// Byte values used on the LPR wire. Several names share a value: zero serves as OK, end of file
/// and empty marker, and 0x02 as both job and control-file command. The meaning depends on where it
/// appears.
/// </summary>
internal class LprSpecialChar
{
    public const byte LF = 0x0A;
    public const byte Space = 0x20;
    public const byte Tab = 0x09;
    public const byte EndOfFile = 0x00;
    public const byte EmptyFileMarker = 0x00;

    /// <summary> 0 = 0000 0000 (One zero-byte) </summary>
    public const byte OkAcknowledge = 0x00;

    /// <summary> 1 = 0000 0001 (One 1-byte) </summary>
    public const byte BadAcknowledge = 0x01;

    /// <summary> 2 = 0000 0010 (First byte) </summary>
    public const byte ReceiveJobCommand = 0x02;

    /// <summary> 2 = 0000 0010 (First byte) </summary>
    public const byte ReceiveControlFileCommand = 0x02;

    /// <summary> 3 = 0000 0011 (First byte) </summary>
    public const byte ReceiveDataFileCommand = 0x03;
}
