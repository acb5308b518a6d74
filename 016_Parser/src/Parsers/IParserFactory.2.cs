using Spooler.Domain;
using System.Collections.Generic;

namespace Parser.Parsers
{
	public interface IParserFactory
	{
		/// <summary>
		/// The parser is chosen from the job languages, which may list several.
		/// </summary>
		IParser CreateParser(IEnumerable<JobLanguage> jobLanguages);
	}
}
