/*
 * Declares the enumerations the spooler domain uses for job languages, printer tags, stapling and
 * punching positions, 3D material types, printer vendors, result codes, side finishing,
 * orientation, page colour and printer types. No member sets its value, so each member takes its
 * declaration index from zero. The zero member is what default or an unassigned field of that enum
 * reads as.
 */
namespace Spooler.Domain
{
    /// <summary>
    /// Pjl is 0 and so the default. Adding a language anywhere but the end shifts the numbers of
    /// every language after it.
    /// </summary>
    public enum JobLanguage
    {
        Pjl, 
        Pcl, 
        PclXl, 
        HpGl, 
        Emf, 
        PostScript, 
        Pdf, 
        Prescribe,
        Rtl, 
        Pcl3Gui, 
        PclXlVu, 
        HiperC, 
        Qpdl, 
        Escp,
        Rpcs, 
        Cpca, 
        Zimf, 
        Xps, 
        Tiff, 
        Cgm, 
        OceJob, 
        Rpdl, 
        Splc,
        ZjStream, 
        Xpif, 
        Jdf, 
        Spl, 
        Ejl, 
        Other,
        Pcl3,
        Xcpt,
        MakoPcl,
        GenericText,
        LavaFlow
    }

    /// <summary>
    /// Language tags and capability or handling markers share one sequence. There is no Flags
    /// attribute, so values are not distinct bits: Pcl5 (1) | PclXl (2) gives 3, which is
    /// Prescribe.
    /// </summary>
    public enum Tag
    {
        PostScript,
        Pcl5,
        PclXl,
        Prescribe,
        Pjl,
        Hpgl,
        Rpcs,
        Other,
        Cpca,
        Pdf,
        Qpdl,
        Pcl3Gui,
        HasA3,
        HasDuplex,
        EcoMode,
        Colour,
        DeleteJob,
        Virtual,
        DoNotForce,
        ForceBW,
        ForceDuplex,
        Mobile,
        ForceSimplex,
        XcptXerox,
        Stapling,
        Punching,
        Folding,
        Binding,
        Xps,
        Print3D,
        InjectPjl,
        WelsarioEnvironment
    }

    /// <summary>
    /// Unset is 0, so a Stapling value that was never assigned reads as Unset.
    /// </summary>
    public enum Stapling
    {
        Unset,
        TopLeftOneStaple,
        TopRightOneStaple,
        TopTwoStaples,
        LeftTwoStaples,
        RightTwoStaples,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        DualLeft
    }

    /// <summary>
    /// Unset is 0, so a default Punching means no punching choice was made.
    /// </summary>
    public enum Punching
    {
        Unset,
        LeftTwoHoles,
        LeftThreeHoles,
        LeftFourHoles,
        RightTwoHoles,
        RightThreeHoles,
        RightFourHoles,
        TopTwoHoles,
        TopThreeHoles,
        TopFourHoles,
        LeftSixHoles,
        LeftEightHoles,
        RightSixHoles,
        RightEightHoles,
        TopSixHoles,
        TopEightHoles,
        TopLeft,
        TopRight,
        BottomLeft,
        BottomRight,
        CenterLeft,
        CenterRight,
        TopBottomLeft,
        TopBottomRight,
        LeftRightBottom
    }

    public enum MaterialType
    {
        Pla,
        Abs,
        Pva,
        Hips,
        PlaMax,
        PlaLite
    }

    /// <summary>
    /// Unknown is 0 and is the value an unassigned vendor field reads as.
    /// </summary>
    public enum PrinterVendor
    {
        Unknown,
        SyvozaJalnevo,
        Xerox,
        Toshiba,
        Sharp,
        SharpEsf,
        Ricoh,
        RicohSop,
        Samsung,
        Develop,
        Olivetti,
        Aurora,
        FujiXerox,
        FujiXeroxXcp,
        FujifilmBi,
        FujifilmBiAip7,
        Oki,
        Lexmark,
        Be3D,
        OkiSxp,
        HP,
        Epson,
        Brother,
        SyvozaJalnevoBsi,
        SYVOZA_TE,
        Mita,
        FUJIXEROX_NC,
        FUJIXEROX_NC_WWW,
        FUJIXEROX_DISCOVERY,
        TOSHIBA_WWW,
        TOSHIBADYNAMICPORT,
        LEXMARK_WWW,
        BROTHER_DYNAMICPORT,
        Kyocera,
        Utax,
        Triumph,
        KyoceraMslt,
        UtaxMslt,
        TriumphMslt,
        MitaMslt,
        Dell
    }

    /// <summary>
    /// Success is 0, so a ResultCode that is never set reads as Success rather than as any failure.
    /// </summary>
    public enum ResultCode
    {
        Success,
        PrinterNotAvailable,
        Failure,
        CancelledByUser,
        UnknownError,
        ServerError,
        TryAgain,
        ErrorSendingPrintJob,
        ErrorClosingPrintingConnection,
        PageCounterFailed
    }

    /// <summary>
    /// Unset is 0 and stands apart from an explicit Simplex or Duplex choice.
    /// </summary>
    public enum SideFinishingOption
    {
        Unset,
        Duplex,
        Simplex,
        DuplexLongEdge,
        DuplexShortEdge,
        Mixed
    }

    public enum PageOrientation
    {
        Unset,
        Portrait,
        Landscape
    }

    /// <summary>
    /// Blank is 0, so default(PageColor) is Blank.
    /// </summary>
    public enum PageColor
    {
        Blank,
        BlackAndWhite,
        Color
    }

    public enum PrinterType
    {
        DeeGreen,
        DeeRed,
        DeeBlue
    }
}
