/*
 * Fold styles for finishing options; Unset lets PrintJob.Apply take the value from job info.
 */
namespace Spooler.Domain
{
    public enum Folding
    {
        Unset,
        InHalf,
        InHalfAllTogether,
        Letter,
        ZShaped,
        C5P,
        MFolding,
        HalfFold,
        PFolding,
        ZLeft,
        ZRight,
        CLeft,
        CRight
    }
}
