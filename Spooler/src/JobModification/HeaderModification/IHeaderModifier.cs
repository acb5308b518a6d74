/*
 * Changes a job's header bytes. Initialize takes a request, ModificationNeeded reports whether any
 * change applies, Modify processes buffers, and GetRestOfBuffer returns the remaining data.
 */
using Spooler.Domain;

namespace Spooler.JobModification.HeaderModification
{
    public interface IHeaderModifier
    {
        bool ModificationNeeded { get; }

        byte[] Modify(byte[] inputBuffer);
        void Initialize(PrintRequest request);
        byte[] GetRestOfBuffer();
    }
}
