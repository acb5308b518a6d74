/*
 * Maps a PageSize to its long and short edges, measured at 96 units per inch. Metric sizes are
 * given in millimetres and US sizes in inches.
 */
namespace Spooler.Domain;

public static class PageSizeExtensions
{
	/// <summary>
	/// Unset returns null. Any value without an arm makes the switch throw
	/// SwitchExpressionException. Only edge lengths are returned, so Ledger and Tabloid produce
	/// identical results, and orientation is not part of the result.
	/// </summary>
	public static PageDimensions? ToDimensions(this PageSize pageSize)
	{
		return pageSize switch
		{
			PageSize.Unset => null,
			PageSize.A0 => new PageDimensions(Mm2Pdf(1189), Mm2Pdf(841)),
			PageSize.A1 => new PageDimensions(Mm2Pdf(841), Mm2Pdf(594)),
			PageSize.A2 => new PageDimensions(Mm2Pdf(594), Mm2Pdf(420)),
			PageSize.A3 => new PageDimensions(Mm2Pdf(420), Mm2Pdf(297)),
			PageSize.A4 => new PageDimensions(Mm2Pdf(297), Mm2Pdf(210)),
			PageSize.A5 => new PageDimensions(Mm2Pdf(210), Mm2Pdf(148)),
			PageSize.A6 => new PageDimensions(Mm2Pdf(148), Mm2Pdf(105)),
			PageSize.A7 => new PageDimensions(Mm2Pdf(105), Mm2Pdf(74)),
			PageSize.A8 => new PageDimensions(Mm2Pdf(74), Mm2Pdf(52)),
			PageSize.A9 => new PageDimensions(Mm2Pdf(52), Mm2Pdf(37)),
			PageSize.A10 => new PageDimensions(Mm2Pdf(37), Mm2Pdf(26)),
			PageSize.B0 => new PageDimensions(Mm2Pdf(1414), Mm2Pdf(1000)),
			PageSize.B1 => new PageDimensions(Mm2Pdf(1000), Mm2Pdf(707)),
			PageSize.B2 => new PageDimensions(Mm2Pdf(707), Mm2Pdf(500)),
			PageSize.B3 => new PageDimensions(Mm2Pdf(500), Mm2Pdf(353)),
			PageSize.B4 => new PageDimensions(Mm2Pdf(353), Mm2Pdf(250)),
			PageSize.B5 => new PageDimensions(Mm2Pdf(250), Mm2Pdf(176)),
			PageSize.B6 => new PageDimensions(Mm2Pdf(176), Mm2Pdf(125)),
			PageSize.B7 => new PageDimensions(Mm2Pdf(125), Mm2Pdf(88)),
			PageSize.B8 => new PageDimensions(Mm2Pdf(88), Mm2Pdf(62)),
			PageSize.B9 => new PageDimensions(Mm2Pdf(62), Mm2Pdf(44)),
			PageSize.B10 => new PageDimensions(Mm2Pdf(44), Mm2Pdf(31)),
			PageSize.C0 => new PageDimensions(Mm2Pdf(1297), Mm2Pdf(917)),
			PageSize.C1 => new PageDimensions(Mm2Pdf(917), Mm2Pdf(648)),
			PageSize.C2 => new PageDimensions(Mm2Pdf(648), Mm2Pdf(458)),
			PageSize.C3 => new PageDimensions(Mm2Pdf(458), Mm2Pdf(324)),
			PageSize.C4 => new PageDimensions(Mm2Pdf(324), Mm2Pdf(229)),
			PageSize.C5 => new PageDimensions(Mm2Pdf(229), Mm2Pdf(162)),
			PageSize.C6 => new PageDimensions(Mm2Pdf(162), Mm2Pdf(114)),
			PageSize.C7 => new PageDimensions(Mm2Pdf(114), Mm2Pdf(81)),
			PageSize.C8 => new PageDimensions(Mm2Pdf(81), Mm2Pdf(57)),
			PageSize.C9 => new PageDimensions(Mm2Pdf(57), Mm2Pdf(40)),
			PageSize.C10 => new PageDimensions(Mm2Pdf(40), Mm2Pdf(28)),
			PageSize.Letter => new PageDimensions(Inch2Pdf(11), Inch2Pdf(8.5)),
			PageSize.Legal => new PageDimensions(Inch2Pdf(14), Inch2Pdf(8.5)),
			PageSize.JuniorLegal => new PageDimensions(Inch2Pdf(8), Inch2Pdf(5)),
			PageSize.Ledger => new PageDimensions(Inch2Pdf(17), Inch2Pdf(11)),
			PageSize.Tabloid => new PageDimensions(Inch2Pdf(17), Inch2Pdf(11)),
			PageSize.GovernmentLetter => new PageDimensions(Inch2Pdf(10.5), Inch2Pdf(8)),
			PageSize.GovernmentLegal => new PageDimensions(Inch2Pdf(13), Inch2Pdf(8.5))
		};
	}

	/// <summary>
	/// Divides by 25.4 mm per inch and multiplies by 96. For example, A4's 297 mm becomes about
	/// 1122.52 and its 210 mm becomes about 793.70.
	/// </summary>
	private static double Mm2Pdf(double mm) => mm * 96 / 25.4;

	/// <summary>
	/// For example, Letter's 11 by 8.5 inches becomes 1056 by 816.
	/// </summary>
	private static double Inch2Pdf(double inch) => inch * 96;
}
