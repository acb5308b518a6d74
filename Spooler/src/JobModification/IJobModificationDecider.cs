/*
 * Decides which job modification applies to a print job and returns a decision object.
 */
using Spooler.Domain;

namespace Spooler.JobModification
{
    public interface IJobModificationDecider
    {
        JobModificationDecision MakeDecision(PrintJob printJob);
    }
}
