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
}
