/*
 * Holds a page's toner coverage for C, M, Y, K, Grey and Area, which Parse reads from named groups
 * of a regex Match. The + and / operators work field by field, so summing n coverages and dividing
 * by n gives their mean. GetPageColor classifies a coverage from C, M, Y and K alone.
 */
using System.Text.RegularExpressions;
using System.Globalization;

namespace Spooler.Domain;

public class ColorCoverage
{
	public ColorCoverage() { }

	public ColorCoverage(double c = 0, double m = 0, double y = 0, double k = 0, double grey = 0, double area = 0)
	{
		C = c;
		M = m;
		Y = y;
		K = k;
		Grey = grey;
		Area = area;
	}

	public double Area { get; set; }
	public double C { get; set; }
	public double Grey { get; set; }
	public double K { get; set; }
	public double M { get; set; }
	public double Y { get; set; }

	/// <summary>
	/// A group that is missing or not a number gives 0, because TryParse sets its out value to 0 on
	/// failure. Invariant culture means a dot is the decimal separator.
	/// </summary>
	public static ColorCoverage Parse(Match matchedCoverage)
	{
		double.TryParse(matchedCoverage.Groups["c"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var c);
		double.TryParse(matchedCoverage.Groups["m"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var m);
		double.TryParse(matchedCoverage.Groups["y"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var y);
		double.TryParse(matchedCoverage.Groups["k"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var k);
		double.TryParse(matchedCoverage.Groups["grey"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var grey);
		double.TryParse(matchedCoverage.Groups["area"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var area);
		return new ColorCoverage { C = c, M = m, Y = y, K = k, Grey = grey, Area = area };
	}
	public static ColorCoverage operator +(ColorCoverage addend, ColorCoverage addend2)
	{

		return new ColorCoverage(addend.C + addend2.C, addend.M + addend2.M, addend.Y + addend2.Y, addend.K + addend2.K, addend.Grey + addend2.Grey, addend.Area + addend2.Area);
	}

	/// <summary>
	/// This is floating-point division, so a count of 0 gives infinity or NaN instead of throwing.
	/// </summary>
	public static ColorCoverage operator /(ColorCoverage dividend, int count)
	{
		return new ColorCoverage(dividend.C / count, dividend.M / count, dividend.Y / count, dividend.K / count, dividend.Grey / count, dividend.Area / count);
	}

	public PageColor GetPageColor()
	{
		// When C+M+Y is within 0.001 of zero, a K also within 0.001 gives Blank and any other K
		// gives BlackAndWhite; otherwise the page is Color. For example, 0, 0, 0, 0.4 is
		// BlackAndWhite.
		bool changed = Math.Abs(C + M + Y) < 0.001;
		bool blackExists = Math.Abs(K) < 0.001;
		if (changed)
		{
			return !blackExists ? PageColor.BlackAndWhite : PageColor.Blank;
		}

		return PageColor.Color;
	}

	public override string ToString()
	{
		// Each value shows one to three decimals in the current culture, so 2 becomes "2.0" and
		// 0.12345 becomes "0.123".
		return $"{C:0.0##}, {M:0.0##}, {Y:0.0##}, {K:0.0##}, {Grey:0.0##}, {Area:0.0##}";
	}
}
