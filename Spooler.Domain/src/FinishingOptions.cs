/*
 * Finishing choices for a print job, plus helpers that classify the sided-printing option.
 */
using Newtonsoft.Json;

namespace Spooler.Domain;

public static class FinishingOptionsExtension
{
	/// <summary>
	/// Plain Duplex and both edge-specific duplex values count as duplex.
	/// </summary>
	public static bool IsDuplex(this SideFinishingOption side) 
		=> side == SideFinishingOption.Duplex ||
		side is 
			SideFinishingOption.DuplexLongEdge or 
			SideFinishingOption.DuplexShortEdge;

	public static bool IsSimplex(this SideFinishingOption side)
		=> side == SideFinishingOption.Simplex;

	/// <summary>
	/// Every side value except Unset asks for forcing.
	/// </summary>
	public static bool ForceNeeded(this SideFinishingOption side)
		=> side is not SideFinishingOption.Unset;
}

public record FinishingOptions(
	bool ForceBw = false,
	SideFinishingOption Side = SideFinishingOption.Unset,
	Watermark? Watermark = null,
	int? CopiesCount = null,
	List<PjlReplace>? PjlReplace = null,
	Stapling Stapling = Stapling.Unset,
	Punching Punching = Punching.Unset,
	Folding Folding = Folding.Unset,
	Binding Binding = Binding.Unset,
	PageRange? PageRange = null,
	PageSize PageSize = PageSize.Unset,
	PageOrientation PageOrientation = PageOrientation.Unset
)
{
	/// <summary>
	/// ForceBasic is computed and never serialized. It is true when ForceBw is set, a copy count is
	/// given (even 1), or Side is anything but Unset.
	/// </summary>
	[JsonIgnore]
	public bool ForceBasic => ForceBw || CopiesCount is not null || Side.ForceNeeded();
}
