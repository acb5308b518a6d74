/*
 * Contract for rendering a job file to an output image at a given DPI.
 */
namespace Parser.Renderers
{
	interface IRenderer
	{
		bool Render(string pathToJob, string pathToOutputImage, int dpi);
	}
}
