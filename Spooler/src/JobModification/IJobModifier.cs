/*
 * Reads job data from a stream, modifies it for a request and hands the output bytes to a
 * callback; it is also disposable.
 */
using Spooler.Domain;

namespace Spooler.JobModification
{
    public interface IJobModifier : IDisposable
    {
        Task Modify(PrintRequest request, Stream jobData, Action<byte[]> writeOutput);
    }
}
