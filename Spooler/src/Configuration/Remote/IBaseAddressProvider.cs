/*
 * Supplies base addresses one at a time or all together, along with certificate-validation and
 * retry-count settings.
 */
namespace Spooler.Configuration.Remote
{
    public interface IBaseAddressProvider
    {
        bool DisableCertificateValidation { get; }
        int MaxConfigurationLoadRetries { get; }

        string RetrieveNext();
        IEnumerable<string> RetrieveAll();
    }
}
