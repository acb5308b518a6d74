/*
 * Creates a job modifier for a request and job, and returns a separate disposable alongside it.
 */
using Spooler.Domain;
using System;

namespace Spooler.JobModification
{
    public interface IJobModifierFactory
    {
        (IDisposable, IJobModifier) Create(PrintRequest request, Job job);
    }
}
