using Mako.Wrapper;
using Microsoft.Extensions.DependencyInjection;
using Parser.InputParameters;
using TorleTec.Logging.Scope;

namespace Parser
{
    internal partial record Program
    {
        /// <summary>
        /// Rewrites the job piped on standard input to standard output; returns 0 when it ran
        /// and 1 when the languages have no supported format.
        /// </summary>
        private int ModifyDocumentSize(ModificationParams parameters)
        {
            IJobStreamModifier jobStreamModifier = ServiceProvider.GetRequiredService<IJobStreamModifier>();
            var options = new ModificationOptions
            {
                doSize = parameters.LongEdge.HasValue || parameters.ShortEdge.HasValue,
                longEdge = parameters.LongEdge ?? 0,
                shortEdge = parameters.ShortEdge ?? 0,
                doOrientation = parameters.PageOrientation.HasValue,
                orientation = parameters.PageOrientation.GetValueOrDefault(),
                pageRange = new PageRange { start = parameters.PageFrom, end = parameters.PageTo },
            };

            using (new ActivityScope(parameters.Guid))
            {
                return jobStreamModifier.ModifyData(parameters.JobLanguages!, options);
            }
        }
    }
}
