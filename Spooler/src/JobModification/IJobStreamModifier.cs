/*
 * Applies a parser-based modification to a job's stream and returns the resulting stream
 * modification.
 */
using Spooler.Domain;

namespace Spooler.JobModification
{
    public interface IJobStreamModifier
    {
        StreamJobModification ModifyJobStream(Job job, ModificationByParser modification);
    }
}
