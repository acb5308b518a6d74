/*
 * Turns a print job file into JSON. The factory picks a parser from the job languages, that parser
 * extracts the print job properties, and the result is serialized with enum values written as
 * their names. A null parser result is logged and returned as null, which callers treat as a
 * failed run.
 */
using System.Collections.Generic;
using Spooler.Domain;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Parser.Parsers;

namespace Parser
{
    internal class JobParser : IJobParser
    {
        private readonly ILogger<JobParser> logger;
        private readonly IParserFactory parserFactory;

        public JobParser(IParserFactory parserFactory, ILogger<JobParser> logger)
        {
            this.parserFactory = parserFactory;
            this.logger = logger;
        }

        public string? Run(string path, IEnumerable<JobLanguage> jobLanguages, bool skipColorAnalysis = false)
        {
            // The same language list both selects the parser and is passed on to it, together with
            // the option to skip color analysis.
            PrintJobProperties? properties = parserFactory.CreateParser(jobLanguages).Parse(path, jobLanguages, skipColorAnalysis);

            if (properties != null)
            {
                logger.LogDebug("Print job properties: {@PrintJobProperties}", properties);
                return JsonConvert.SerializeObject(properties, new StringEnumConverter());
            }

            logger.LogError("Parsing failed. Print job properties was not detected.");
            return null;
        }
    }
}
