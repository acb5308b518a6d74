/*
 * Optional vendor-specific values carried with a print job; both default to null.
 */
namespace Spooler.Domain
{
    public class VendorSpecifics
    {
        public readonly string? KmDriverJobId;
        public readonly string? RicohUserCode;

        public VendorSpecifics(string? kmDriverJobId = null, string? ricohUserCode = null)
        {
            KmDriverJobId = kmDriverJobId;
            RicohUserCode = ricohUserCode;
        }
    }
}
