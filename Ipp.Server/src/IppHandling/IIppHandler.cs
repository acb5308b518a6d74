/*
 * Turns one incoming IPP request message into the response message to send back.
 */
using Ipp.Core;

namespace Ipp.Server.IppHandling
{
    public interface IIppHandler
    {
        IIppMessage HandleIpp(IIppMessage requestMessage);
    }
}
