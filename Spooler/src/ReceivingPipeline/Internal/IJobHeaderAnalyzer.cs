/*
 * Reads a job's header bytes in a given encoding. GetLanguages yields job languages, with a
 * default language supplied. GetProperties takes a collection of languages, which may be that
 * result, and may return null.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.Extensions.Logging;
using Spooler.Domain;

namespace Spooler.ReceivingPipeline.Internal
{
    public interface IJobHeaderAnalyzer
    {
        IEnumerable<JobLanguage> GetLanguages(ReadOnlyMemory<byte> header, Encoding headerEncoding, JobLanguage defaultLanguage);
        
        PrintJobPropertiesFromHeaders? GetProperties(ReadOnlyMemory<byte> header, ICollection<JobLanguage> jobLanguages, Encoding headerEncoding);
    }
}
