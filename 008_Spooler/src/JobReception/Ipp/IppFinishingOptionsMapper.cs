using Spooler.Domain;

namespace Spooler.JobReception.Ipp;
using global::Ipp.Core.Printers.Attributes;
/// <summary>
/// Converts between domain finishing options and IPP finishings values; each From/To pair is a
/// one-to-one inverse, so changing one side requires changing the other.
/// </summary>
public static class IppFinishingOptionsMapper
{

    #region Stapling mapping
    /// <summary>
    /// Only the listed stapling positions have an IPP equivalent; any other value maps to null.
    /// </summary>
    public static FinishingsSupported? MapFromStapling(Stapling stapling)
    {
        switch (stapling)
        {
            case Stapling.TopLeftCorner:
                return FinishingsSupported.StapleTopLeft;
            case Stapling.TopRightCorner:
                return FinishingsSupported.StapleTopRight;
            // Edge stapling of a portrait page corresponds to the dual-staple finishing on that
            // edge.
            case Stapling.LeftEdgeOfPortrait:
                return FinishingsSupported.StapleDualLeft;
            case Stapling.TopEdgeOfPortrait:
                return FinishingsSupported.StapleDualTop;
            case Stapling.RightEdgeOfPortrait:
                return FinishingsSupported.StapleDualRight;
            default:
                return null;
        }
    }

    /// <summary>
    /// Any finishing that is not a staple value maps to null, so callers can pass every requested
    /// finishing in turn.
    /// </summary>
    public static Stapling? MapToStapling(FinishingsSupported stapling)
    {
        switch (stapling)
        {
            case FinishingsSupported.StapleTopLeft:
                return Stapling.TopLeftCorner;
            case FinishingsSupported.StapleTopRight:
                return Stapling.TopRightCorner;
            case FinishingsSupported.StapleDualLeft:
                return Stapling.LeftEdgeOfPortrait;
            case FinishingsSupported.StapleDualTop:
                return Stapling.TopEdgeOfPortrait;
            case FinishingsSupported.StapleDualRight:
                return Stapling.RightEdgeOfPortrait;
            default:
                return null;
        }
    }

    #endregion

    #region Binding mapping
    public static FinishingsSupported? MapFromBinding(Binding binding)
    {
        switch (binding)
        {
            case Binding.Left:
                return FinishingsSupported.BindLeft;
            case Binding.Right:
                return FinishingsSupported.BindRight;
            case Binding.Top:
                return FinishingsSupported.BindTop;
            default:
                return null;
        }
    }

    /// <summary>
    /// Non-binding finishings map to null.
    /// </summary>
    public static Binding? MapToBinding(FinishingsSupported binding)
    {
        switch (binding)
        {
            case FinishingsSupported.BindLeft:
                return Binding.Left;
            case FinishingsSupported.BindRight:
                return Binding.Right;
            case FinishingsSupported.BindTop:
                return Binding.Top;
            default:
                return null;
        }
    }
    #endregion

    #region Punching mapping
    /// <summary>
    /// Hole count picks dual, triple or quad, and the regional variant picks left, top or right;
    /// for example ThreeHoleEurope maps to PunchTripleTop.
    /// </summary>
    public static FinishingsSupported? MapFromPunching(Punching punching)
    {
        switch (punching)
        {
            case Punching.TwoHoleGeneric:
                return FinishingsSupported.PunchDualLeft;
            case Punching.TwoHoleEurope:
                return FinishingsSupported.PunchDualTop;
            case Punching.TwoHoleSweden:
                return FinishingsSupported.PunchDualRight;
            case Punching.ThreeHoleGeneric:
                return FinishingsSupported.PunchTripleLeft;
            case Punching.ThreeHoleEurope:
                return FinishingsSupported.PunchTripleTop;
            case Punching.ThreeHoleSweden:
                return FinishingsSupported.PunchTripleRight;
            case Punching.FourHoleGeneric:
                return FinishingsSupported.PunchQuadLeft;
            case Punching.FourHoleEurope:
                return FinishingsSupported.PunchQuadTop;
            case Punching.FourHoleSweden:
                return FinishingsSupported.PunchQuadRight;
            default:
                return null;
        }
    }

    /// <summary>
    /// Inverse of MapFromPunching; non-punch finishings map to null.
    /// </summary>
    public static Punching? MapToPunching(FinishingsSupported punching)
    {
        switch (punching)
        {
            case FinishingsSupported.PunchDualLeft:
                return Punching.TwoHoleGeneric;
            case FinishingsSupported.PunchDualTop:
                return Punching.TwoHoleEurope;
            case FinishingsSupported.PunchDualRight:
                return Punching.TwoHoleSweden;
            case FinishingsSupported.PunchTripleLeft:
                return Punching.ThreeHoleGeneric;
            case FinishingsSupported.PunchTripleTop:
                return Punching.ThreeHoleEurope;
            case FinishingsSupported.PunchTripleRight:
                return Punching.ThreeHoleSweden;
            case FinishingsSupported.PunchQuadLeft:
                return Punching.FourHoleGeneric;
            case FinishingsSupported.PunchQuadTop:
                return Punching.FourHoleEurope;
            case FinishingsSupported.PunchQuadRight:
                return Punching.FourHoleSweden;
            default:
                return null;
        }
    }
    #endregion

    #region Folding mapping
    public static FinishingsSupported? MapFromFolding(Folding folding)
    {
        switch (folding)
        {
            // Trifold inside is the letter fold and trifold outside is the Z fold.
            case Folding.CenterFold:
                return FinishingsSupported.FoldHalf;
            case Folding.TrifoldInside:
                return FinishingsSupported.FoldLetter;
            case Folding.TrifoldOutside:
                return FinishingsSupported.FoldZ;
            default:
                return null;
        }
    }

    /// <summary>
    /// Non-fold finishings map to null.
    /// </summary>
    public static Folding? MapToFolding(FinishingsSupported folding)
    {
        switch (folding)
        {
            case FinishingsSupported.FoldHalf:
                return Folding.CenterFold;
            case FinishingsSupported.FoldLetter:
                return Folding.TrifoldInside;
            case FinishingsSupported.FoldZ:
                return Folding.TrifoldOutside;
            default:
                return null;
        }
    }
    #endregion
}
