/*
 * Translates the domain's finishing choices (stapling, binding, punching, folding) to and from IPP
 * FinishingsSupported values. Each From/To pair is an exact inverse over the values it lists, so
 * mapping a value out and back returns it unchanged. Every value outside a pair's list maps to
 * null, which lets a caller pass any FinishingsSupported to a To method and read null as "not this
 * kind of finishing".
 */
using Spooler.Domain;

namespace Spooler.JobReception.Ipp;
using global::Ipp.Core.Printers.Attributes;
public static class IppFinishingOptionsMapper
{

    #region Stapling mapping
    /// <summary>
    /// One-staple choices map to the corner staples, and two-staple choices map to the dual staple
    /// on the same edge; for example, LeftTwoStaples gives StapleDualLeft.
    /// </summary>
    public static FinishingsSupported? MapFromStapling(Stapling stapling)
    {
        switch (stapling)
        {
            case Stapling.TopLeftOneStaple:
                return FinishingsSupported.StapleTopLeft;
            case Stapling.TopRightOneStaple:
                return FinishingsSupported.StapleTopRight;
            case Stapling.LeftTwoStaples:
                return FinishingsSupported.StapleDualLeft;
            case Stapling.TopTwoStaples:
                return FinishingsSupported.StapleDualTop;
            case Stapling.RightTwoStaples:
                return FinishingsSupported.StapleDualRight;
            // Every Stapling member without a case here gives null, so a new member needs a case
            // in both this method and MapToStapling to keep the round trip.
            default:
                return null;
        }
    }

    /// <summary>
    /// Any non-staple finishing, such as BindLeft or PunchDualTop, falls to the default and gives
    /// null.
    /// </summary>
    public static Stapling? MapToStapling(FinishingsSupported stapling)
    {
        switch (stapling)
        {
            case FinishingsSupported.StapleTopLeft:
                return Stapling.TopLeftOneStaple;
            case FinishingsSupported.StapleTopRight:
                return Stapling.TopRightOneStaple;
            case FinishingsSupported.StapleDualLeft:
                return Stapling.LeftTwoStaples;
            case FinishingsSupported.StapleDualTop:
                return Stapling.TopTwoStaples;
            case FinishingsSupported.StapleDualRight:
                return Stapling.RightTwoStaples;
            default:
                return null;
        }
    }

    #endregion

    #region Binding mapping
    /// <summary>
    /// Each binding edge maps to the bind value for the same edge; for example, Binding.Top gives
    /// BindTop. Any other Binding value gives null.
    /// </summary>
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
    /// Inverse of MapFromBinding: only the three bind values map back, and any other finishing
    /// gives null.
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
    /// Hole count picks dual, triple or quad, and the edge picks left, top or right; for example
    /// TopThreeHoles maps to PunchTripleTop.
    /// </summary>
    public static FinishingsSupported? MapFromPunching(Punching punching)
    {
        switch (punching)
        {
            case Punching.LeftTwoHoles:
                return FinishingsSupported.PunchDualLeft;
            case Punching.TopTwoHoles:
                return FinishingsSupported.PunchDualTop;
            case Punching.RightTwoHoles:
                return FinishingsSupported.PunchDualRight;
            case Punching.LeftThreeHoles:
                return FinishingsSupported.PunchTripleLeft;
            case Punching.TopThreeHoles:
                return FinishingsSupported.PunchTripleTop;
            case Punching.RightThreeHoles:
                return FinishingsSupported.PunchTripleRight;
            case Punching.LeftFourHoles:
                return FinishingsSupported.PunchQuadLeft;
            case Punching.TopFourHoles:
                return FinishingsSupported.PunchQuadTop;
            case Punching.RightFourHoles:
                return FinishingsSupported.PunchQuadRight;
            default:
                return null;
        }
    }

    /// <summary>
    /// Inverse of MapFromPunching over all nine punch values; for example, PunchQuadRight gives
    /// RightFourHoles.
    /// </summary>
    public static Punching? MapToPunching(FinishingsSupported punching)
    {
        switch (punching)
        {
            case FinishingsSupported.PunchDualLeft:
                return Punching.LeftTwoHoles;
            case FinishingsSupported.PunchDualTop:
                return Punching.TopTwoHoles;
            case FinishingsSupported.PunchDualRight:
                return Punching.RightTwoHoles;
            case FinishingsSupported.PunchTripleLeft:
                return Punching.LeftThreeHoles;
            case FinishingsSupported.PunchTripleTop:
                return Punching.TopThreeHoles;
            case FinishingsSupported.PunchTripleRight:
                return Punching.RightThreeHoles;
            case FinishingsSupported.PunchQuadLeft:
                return Punching.LeftFourHoles;
            case FinishingsSupported.PunchQuadTop:
                return Punching.TopFourHoles;
            case FinishingsSupported.PunchQuadRight:
                return Punching.RightFourHoles;
            // Staple, bind and fold values all land here and give null.
            default:
                return null;
        }
    }
    #endregion

    #region Folding mapping
    /// <summary>
    /// Three fold styles are mapped: InHalf gives FoldHalf, Letter gives FoldLetter and ZShaped
    /// gives FoldZ; any other Folding value gives null.
    /// </summary>
    public static FinishingsSupported? MapFromFolding(Folding folding)
    {
        switch (folding)
        {
            case Folding.InHalf:
                return FinishingsSupported.FoldHalf;
            case Folding.Letter:
                return FinishingsSupported.FoldLetter;
            case Folding.ZShaped:
                return FinishingsSupported.FoldZ;
            default:
                return null;
        }
    }

    /// <summary>
    /// Inverse of MapFromFolding; a finishing that is not one of the three fold values gives null.
    /// </summary>
    public static Folding? MapToFolding(FinishingsSupported folding)
    {
        switch (folding)
        {
            case FinishingsSupported.FoldHalf:
                return Folding.InHalf;
            case FinishingsSupported.FoldLetter:
                return Folding.Letter;
            case FinishingsSupported.FoldZ:
                return Folding.ZShaped;
            default:
                return null;
        }
    }
    #endregion
}
