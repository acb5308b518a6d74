/*
 * Contract for processing a job file path into a string result.
 */
using Spooler.Domain;
using System.Collections.Generic;

namespace Parser
{
	interface IJobParser
	{
		public string Run(string pathToJob, IEnumerable<JobLanguage> jobLanguages, bool skipColorAnalysis = false);
	}
}
