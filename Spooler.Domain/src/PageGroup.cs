/*
 * A count of pages that share one PageColor, with their ColorCoverage; the parameterless
 * constructor leaves ColorCoverage null.
 */
namespace Spooler.Domain;

public class PageGroup
{
	public PageGroup() { }

	public PageGroup(PageColor color, int count, ColorCoverage colorCoverage)
	{
		Color = color;
		Count = count;
		ColorCoverage = colorCoverage;
	}

	public PageColor Color { get; set; }
	public ColorCoverage ColorCoverage { get; set; }
	public int Count { get; set; }
}
