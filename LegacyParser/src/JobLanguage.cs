/*
 * Enumerations shared with the native parser: job languages, page duplex modes, parameter
 * categories, and the status codes returned while data is processed.
 */
namespace LegacyParser
{
    /// <summary>
    /// Members take implicit values from 0 in declaration order, so Pjl is 0 and Other, the last
    /// member, is 28. Inserting a member shifts every later value.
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
        Other
    }

    /// <summary>
    /// Backed by uint because the native page-property calls write it directly as an out value;
    /// None is 0.
    /// </summary>
    public enum PageDuplex : uint
    {
        None,
        NextPageSide,
        FrontPageSide,
        BackPageSide
    }

    /// <summary>
    /// Selects the category passed with each SetParam call; LegacyParser's SetParam wrapper
    /// defaults to Device.
    /// </summary>
    public enum ParserParamType : uint
    {
        Generic,
        Feature,
        Device,
        Modifier
    }

    /// <summary>
    /// Negative values are failures. HeaderComplete is 100, so the unnumbered GenericDataAvailable
    /// and UnknownCommand become 101 and 102. Only Continue and PageLimitReached let a read loop in
    /// LegacyParser go on without throwing.
    /// </summary>
    public enum ParserReturnCode
    {
        // error codes
        InvalidDataError = -1,
        MemoryError = -2,
        DeviceError = -3,
        FontError = -4,
        RenderingNotSupportedError = -5,
        CannotCreateOutputFileError = -6,
        CannotWriteToOutputFileError = -7,
        CannotOpenIccFileError = -8,
        CannotReadIccFileError = -9,
        InvalidIccProfileError = -10,
        CannotAccessFontFileError = -11,
        FreeTypeIncrementalInterfaceDisabledError = -12,
        CannotOpenFontMapFileError = -13,
        CannotReadFontMapFileError = -14,
        InvalidFontMapFileError = -15,
        InvalidParameterError = -16,
        CannotCreateTempFile = -17,
        CannotSeekTempFile = -18,
        CannotWriteTempFile = -19,
        CannotReadTempFile = -20,
        SymbolSetError = -21,
        PatternError = -22,
        CannotSeekInputFileError = -23,
        CannotReadInputFileError = -24,

        InternalError = -100,
        UnknownError = -200,
        ExceptionOccuredError = -300,

        // ProcessingAborted
        ProcessingAborted = -400,

        // Finish
        Finished = 0,

        // Continue
        Continue = 1,

        // NoError
        NoError = 2,

        // PageLimitReached
        PageLimitReached = 50,

        // HeaderComplete
        HeaderComplete = 100,

        // GenericDataAvailable
        GenericDataAvailable,

        UnknownCommand
    }
}
