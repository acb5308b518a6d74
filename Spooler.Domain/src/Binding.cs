/*
 * Binding choices a job's finishing options can carry; Unset means none was given.
 */
namespace Spooler.Domain
{
    public enum Binding
    {
        Unset,
        Top,
        Left,
        Right,
        LongEdge,
        ShortEdge,
        TopLeft,
        BottomLeft,
        GlueTopLeft,
        GlueBottomLeft,
        Booklet
    }
}
