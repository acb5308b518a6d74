/*
 * Supplies the current printer and its IPP attribute groups, either the full set for a DNS-SD name
 * or only the requested names.
 */
using Ipp.Core;
using Ipp.Server.Printers;

namespace Ipp.Server
{
    public interface IPrinterRepository
    {
        IppGroup GetAllPrinterAttributes(string printerDNSSDName);
        IppGroup GetRequestedAttributes(IEnumerable<string> attributesNames);
        /// <summary>
        /// Returns current printer information
        /// </summary>
        Printer GetPrinter();
    }
}
