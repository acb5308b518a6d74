/*
 * Watermark text, color, font size, rotation and grid position.
 */
namespace Spooler.Domain
{
    public record Watermark(string? Text, string? Color, int FontSize, int Rotation, Position Position);
}
