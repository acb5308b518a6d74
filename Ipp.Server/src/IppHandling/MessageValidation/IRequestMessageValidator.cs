/*
 * Checks a request against a printer and returns an IPP status code.
 */
using Ipp.Core;
using Ipp.Server.Printers;

namespace Ipp.Server.IppHandling.MessageValidation
{
    public interface IRequestMessageValidator
    {
        StatusCode Validate(IIppMessage requestMessage, Printer printer);
    }
}
