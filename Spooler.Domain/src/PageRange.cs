/*
 * Optional first and last page numbers. A range is unbounded when it is null, or when First is
 * null or 1 and Last is null.
 */
namespace Spooler.Domain;

public record PageRange(int? First, int? Last);

public static class PageRangeExtensions
{
	public static bool IsUnbounded(this PageRange? pageRange)
		=> pageRange is null || pageRange.First is null or 1 && pageRange.Last is null;
}
