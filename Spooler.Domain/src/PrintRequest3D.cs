/*
 * Marks a request as 3D, so PrintReport.FromRequest produces no report for it; its Offline is
 * always false.
 */
using System.Collections.Generic;

namespace Spooler.Domain
{
    public class PrintRequest3D : PrintRequest
    {
        public PrintRequest3D(PrintJob printJob, User user, Printer printer, Queue<string>? pathToPrintingSpooler = null) : base(printJob, user, printer, pathToPrintingSpooler)
        {
        }
    }
}
