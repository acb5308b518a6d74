namespace Spooler.Domain
{
    /// <summary>
    /// Unset is the zero default that PrintJob.Apply treats as "not requested".
    /// </summary>
    public enum Folding
    {
        Unset,
        InHalf,
        InHalfAllTogether,
        Letter,
        ZShaped
    }
}
