namespace Spooler.Domain
{
    /// <summary>
    /// A watermark's place on a 3x3 grid; PositionExtension indexes a table by these values, so they stay contiguous from zero.
    /// </summary>
    public enum Position
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight
    }
}
