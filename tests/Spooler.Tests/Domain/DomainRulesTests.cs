using Spooler.Domain;
using Xunit;

namespace Spooler.Tests.Domain;

public class DomainRulesTests
{
    [Theory]
    [InlineData(0.2, 0, 0, 0.5, PageColor.Color)]
    [InlineData(0, 0, 0, 0.5, PageColor.BlackAndWhite)]
    [InlineData(0, 0, 0, 0, PageColor.Blank)]
    public void PageColorFollowsInkCoverage(double c, double m, double y, double k, PageColor expected)
    {
        Assert.Equal(expected, new ColorCoverage(c, m, y, k).GetPageColor());
    }

    [Fact]
    public void EveryPageSizeButUnsetHasDimensionsLongEdgeFirst()
    {
        Assert.Null(PageSize.Unset.ToDimensions());
        foreach (var size in Enum.GetValues<PageSize>().Where(s => s != PageSize.Unset))
        {
            var dimensions = size.ToDimensions()!.Value;
            Assert.True(dimensions.LongEdge >= dimensions.ShortEdge, size.ToString());
        }
        var a4 = PageSize.A4.ToDimensions()!.Value;
        Assert.Equal(297 * 96 / 25.4, a4.LongEdge, 3);
        Assert.Equal(210 * 96 / 25.4, a4.ShortEdge, 3);
    }

    [Fact]
    public void EveryWatermarkPositionMapsToItsGridCell()
    {
        var cells = Enum.GetValues<Position>().Select(p => p.ToParserParameter()).ToList();
        Assert.Equal(new[] { "1,1", "1,2", "1,3", "2,1", "2,2", "2,3", "3,1", "3,2", "3,3" }, cells);
    }

    [Fact]
    public void BasicModificationIsForcedByColourCopiesOrSides()
    {
        Assert.False(new FinishingOptions().ForceBasic);
        Assert.True(new FinishingOptions(ForceBw: true).ForceBasic);
        Assert.True(new FinishingOptions(CopiesCount: 2).ForceBasic);
        Assert.True(new FinishingOptions(Side: SideFinishingOption.Simplex).ForceBasic);
    }
}
