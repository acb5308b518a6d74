/*
 * Contract for parsing a job file into its print job properties.
 */
using Spooler.Domain;
using System.Collections.Generic;

namespace Parser.Parsers
{
	public interface IParser
	{
		public PrintJobProperties Parse(string pathToJob, IEnumerable<JobLanguage> jobLanguages, bool skipColorAnalysis);
	}
}
