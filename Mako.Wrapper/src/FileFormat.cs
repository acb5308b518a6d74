/*
 * Lists the formats whose ordinals are passed to the native library.
 */
namespace Mako.Wrapper
{
    public enum FileFormat
    {
        PDF,
        XPS,
        PS,
        EPS,
        SVG,
        PCL5,
        PCLXL,
        IJPDS,
        PPML,
        OXPS,
        Unknown
    }
}
