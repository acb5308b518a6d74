/*
 * Selects whether finishing options are applied through PJL or IPP; Pjl is the default value.
 */
namespace Spooler.Domain
{
    public enum FinishingOptionsApplicationMode
    {
        Pjl,
        Ipp
    }
}
