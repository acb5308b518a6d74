/*
 * Renderer that never produces an image and always reports failure; the factory uses it as the
 * fallback.
 */
namespace Parser.Renderers
{
    internal class NullRenderer : IRenderer
    {
        public bool Render(string pathToJob, string pathToOutputImage, int dpi)
        {
            return false;
        }
    }
}
