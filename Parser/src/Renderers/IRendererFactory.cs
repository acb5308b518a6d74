/*
 * Contract for choosing a renderer from a job's possible languages.
 */
using Spooler.Domain;
using System.Collections.Generic;

namespace Parser.Renderers
{
	interface IRendererFactory
	{
		IRenderer CreateRenderer(IEnumerable<JobLanguage> jobLanguages);
	}
}
