/*
 * Page width and height as returned by the native page-size queries.
 */
namespace Mako.Wrapper
{
    public struct MakoSize
    {
        public double width;
        public double height;
    }
}
