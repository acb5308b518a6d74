/*
 * Declares analysis and preview rendering of a job file given by path; both calls take the job
 * languages to consider and a cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Spooler.Domain;
using Spooler.Options;

namespace Spooler.ParserProcessWrapper
{
    public interface IParserProcess
    {
        /// <summary>
        /// The result may be null. skipColorAnalysis defaults to false and comes after the
        /// cancellation token, so callers who set it must pass the token first.
        /// </summary>
        Task<PrintJobProperties?> AnalyzeJob(string pathToJob, IEnumerable<JobLanguage> jobLanguages,
            CancellationToken cancellationToken, bool skipColorAnalysis = false);

        Task<bool> RenderJobPreview(string pathToJob, string outputPath, IEnumerable<JobLanguage> jobLanguages, int dpi,
            CancellationToken cancellationToken);
    }
}
