/*
 * Contract for modifying job data in the given languages under modification options, returning an
 * integer.
 */
using System.Collections.Generic;
using Mako.Wrapper;
using Spooler.Domain;

namespace Parser
{
    public interface IJobStreamModifier
    {
        public int ModifyData(ICollection<JobLanguage> jobLanguages, ModificationOptions options);
    }
}
