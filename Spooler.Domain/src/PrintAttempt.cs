/*
 * Pairs whether the printer was available with the task that completes with the print result.
 */
using System.Threading.Tasks;

namespace Spooler.Domain
{
    public record PrintAttempt(bool IsPrinterAvailable, Task<PrintResult> Printing);
}
