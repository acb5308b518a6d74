/*
 * Protocols a Printer can be configured to receive jobs through.
 */
namespace Spooler.Domain
{
    public enum DeliveryMethod
    {
        Raw,
        Ipp,
        Ipps,
        Lpr
    }
}
