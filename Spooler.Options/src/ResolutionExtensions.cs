namespace Spooler.Options;

public static class ResolutionExtensions
{
    /// <summary>
    /// NO_RENDERING maps to 0, which means no DPI. Any value not listed here falls back to 150.
    /// </summary>
    public static int ToDpi(this Resolution resolution)
    {
        return resolution switch
        {
            Resolution.NO_RENDERING => 0,
            Resolution.HIGH_RESOLUTION_RENDERING => Resolution.HIGH_RESOLUTION_RENDERING.ToNonZeroDpi(),
            Resolution.LOW_RESOLUTION_RENDERING => Resolution.LOW_RESOLUTION_RENDERING.ToNonZeroDpi(),
            _ => 150
        };
    }

    /// <summary>
    /// Only high-resolution rendering maps to 150. Every other value, NO_RENDERING included, maps
    /// to 36, so the result is never zero.
    /// </summary>
    public static int ToNonZeroDpi(this Resolution resolution)
    {
        return resolution switch
        {
            Resolution.HIGH_RESOLUTION_RENDERING => 150,
            _ => 36
        };
    }
}
