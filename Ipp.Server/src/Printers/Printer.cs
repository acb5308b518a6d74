/*
 * Holds one IPP printer's settings as plain settable properties whose initializers give every
 * instance a complete default configuration. The other partial part in Printer.Attributes.cs reads
 * these properties and wraps each value into an IppAttribute or IppCollection with its IPP name
 * and value tag, building a fresh object on every read. Those wrappers are marked JsonIgnore, so
 * Newtonsoft serializes only the properties here. A new value therefore shows up in the next
 * attribute read with no further step, as long as it fits the tag the wrapper uses.
 */
using Ipp.Core.Printers;
using Ipp.Core.Printers.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ipp.Server.Printers
{
    /// <summary>
    /// Fake settings of IPP Printer.
    /// </summary>
    /// <see cref="https://tools.ietf.org/html/rfc2911#section-4.4"/>
    public partial class Printer // https://developer.apple.com/library/content/documentation/Cocoa/Conceptual/Printing/IPP.html
    {
        /// <summary>
        /// Static and set once, when the type is first initialized, so every Printer instance
        /// reports uptime from the same moment rather than from its own construction.
        /// </summary>
        private static readonly DateTime startupTime = DateTime.Now;

        /// <summary>
        /// Fake IPP printer.
        /// </summary>
        /// <see cref="https://developer.apple.com/library/archive/samplecode/PrintingWithIPP/Listings/Printer_Shared_PrintingWithIPP_APLPrinter_m.html#//apple_ref/doc/uid/DTS40015733-Printer_Shared_PrintingWithIPP_APLPrinter_m-DontLinkElementID_12"/>
        public Printer()
        {
        }

        /// <summary>
        /// No attribute wrapper reads Id. The printer-id attribute is built from PrinterId instead.
        /// </summary>
        public long Id { get; set; }
        /// <summary>
        /// The four margin properties have no initializer, so they default to 0. Each one is sent
        /// as a single integer attribute.
        /// </summary>
        public int MediaBottomMarginSupported { get; set; }
        public int MediaLeftMarginSupported { get; set; }
        public int MediaTopMarginSupported { get; set; }
        public int MediaRightMarginSupported { get; set; }
        public bool MultipleDocumentJobsSupported { get; set; }
        /// <summary>
        /// Computed on each read. The cast truncates toward zero, so 90.7 elapsed seconds is
        /// reported as 90.
        /// </summary>
        public int PrinterUpTime => (int)(DateTime.Now - startupTime).TotalSeconds;
        public int QueuedJobCount { get; set; }
        public string CharsetConfigured { get; set; } = "utf-8";
        public string CharsetSupported { get; set; } = "utf-8";
        public bool ColorSupported { get; set; } = true;
        public string CompressionSupported { get; set; } = "none";
        public int CopiesDefault { get; set; } = 1;
        /// <summary>
        /// Sent as one rangeOfInteger value, so a client is told that 1 through 9999 copies are
        /// accepted.
        /// </summary>
        public Core.Helpers.RangeOfIntegers CopiesSupported { get; set; } = new Core.Helpers.RangeOfIntegers { Min = 1, Max = 9999 };
        public string DocumentFormatDefault { get; set; } = "application/pdf";
        public string DocumentFormatPreferred { get; set; } = "application/pdf";
        /// <summary>
        /// Most collection defaults here point at shared static members of the Core attribute
        /// classes rather than at lists built per instance.
        /// </summary>
        public ICollection<string> DocumentFormatSupported { get; set; } = DocumentFormat.DocumentFormatList;
        public ICollection<string> GeneratedNaturalLanguageSupported { get; set; } = Core.Helpers.ClearOnFirstAddList<string>.Create("en");
        public string IdentifyActionsDefault { get; set; } = "none";
        public ICollection<string> IdentifyActionsSupported { get; set; } = Core.Helpers.ClearOnFirstAddList<string>.Create("none");
        public ICollection<string> IppFeaturesSupported { get; set; } = Core.Helpers.ClearOnFirstAddList<string>.Create("ipp-everywhere");
        /// <summary>
        /// Each string becomes its own keyword value in ipp-versions-supported, in the order given.
        /// </summary>
        public ICollection<string> IppVersionsSupported { get; set; } = Core.Helpers.ClearOnFirstAddList<string>.Create("2.0", "1.1", "1.0");
        public ICollection<string> JobCreationAttributesSupported { get; set; } = JobCreation.JobCreationAttributes;
        public Core.Helpers.RangeOfIntegers JpegXDimensionSupported { get; set; } = new Core.Helpers.RangeOfIntegers { Min = 0, Max = 65535};
        public Core.Helpers.RangeOfIntegers JpegYDimensionSupported { get; set; } = new Core.Helpers.RangeOfIntegers { Min = 0, Max = 65535};
        /// <summary>
        /// Stored as the int value of the enum, because the wrapper encodes it with the Enum tag.
        /// </summary>
        public int LandscapeOrientationRequestedPreferred { get; set; } = (int)OrientationRequest.Landscape;
        public IEnumerable<Core.IppCollection> MediaColDatabase { get; set; } = Core.Printers.Attributes.MediaSupported.MediaColDatabase;
        /// <summary>
        /// Takes the first entry of the media-col database, so that database must not be empty. The
        /// wrapper renames this copy to media-col-default before sending it.
        /// </summary>
        public Core.IppCollection MediaColDefault { get; set; } = Core.Printers.Attributes.MediaSupported.MediaColDatabase.First();
        public ICollection<string> MediaColSupported { get; set; } = Core.Printers.Attributes.MediaSupported.MediaColSupported;

        /// <summary>
        /// <inheritdoc cref="MediaSupported.MediaColReady(Core.Jobs.Enums.PageSize[])"/>
        /// </summary>
        public IEnumerable<Tuple<Core.Jobs.Enums.PageSize, Core.IppCollection>> MediaColReady { get; set; } = 
            Core.Printers.Attributes.MediaSupported.MediaColReady(
                Core.Jobs.Enums.PageSize.Iso_a4_210x297mm,
                Core.Jobs.Enums.PageSize.na_letter_8_5x11in
            );
            
        /// <summary>
        /// Defaults to the first supported media type, so changing the order of SupportedMediaTypes
        /// changes the default.
        /// </summary>
        public string MediaDefault { get; set; } = Core.Printers.Attributes.MediaSupported.SupportedMediaTypes.First();
        public IEnumerable<Core.IppCollection> MediaSizeSupported { get; set; } = Core.Printers.Attributes.MediaSupported.MediaSizeSupported;
        public ICollection<string> MediaSourceSupported { get; set; } = Core.Helpers.ClearOnFirstAddList<string>.Create("auto", "tray-1", "tray-2");
        /// <summary>
        /// Each entry is a semicolon-separated key=value string sent unchanged as an octetString.
        /// Its name field repeats, in order, one of the MediaSourceSupported values above.
        /// </summary>
        public ICollection<string> PrinterInputTray { get; set; } = Core.Helpers.ClearOnFirstAddList<string>.Create(
            "type=other;mediafeed=33020;mediaxfeed=48260;maxcapacity=100;level=-3;status=5;name=auto;",
            "type=other;mediafeed=33020;mediaxfeed=48260;maxcapacity=100;level=-3;status=5;name=tray-1;",
            "type=other;mediafeed=33020;mediaxfeed=48260;maxcapacity=100;level=-3;status=5;name=tray-2;");
        /// <summary>
        /// 'media-type-supported' (1setOf type2 keyword, required) Identifies the generic media type(s) based on the capabilities of each bin. For
        /// a Printer object, the capabilities are defined by "media-source-supported", "media-supported", "media-size-supported", 
        /// "media-col-supported" and "media-color-supported".  For a single bin printer, there MAY be
        /// just one value identifying the (single) bin type.
        /// </summary>
        public string MediaTypeSupported { get; set; } = "auto";

        /// <summary>
        /// The default value set below is the first entry of this list.
        /// </summary>
        public ICollection<string> MultipleDocumentHandlingSupported { get; set; } = Core.Helpers.ClearOnFirstAddList<string>.Create(
            "separate-documents-uncollated-copies", 
            "separate-documents-collated-copies");
        public string MultipleDocumentHandlingDefault { get; set; } = "separate-documents-uncollated-copies";
        public int MultipleOperationTimeOut { get; set; } = 300;
        public string NaturalLanguageConfigured { get; set; } = "en";
        /// <summary>
        /// Each operation enum is cast to int because the wrapper encodes the whole list with the
        /// Enum tag. A request handler should agree with this list about which operations it
        /// answers.
        /// </summary>
        public ICollection<int> OperationsSupported { get; set; } = Core.Helpers.ClearOnFirstAddList<int>.Create(
            (int)Core.Printers.Attributes.Operation.GetPrinterAttributes,
            (int)Core.Printers.Attributes.Operation.PrintJob,
            (int)Core.Printers.Attributes.Operation.CreateJob,
            (int)Core.Printers.Attributes.Operation.SendDocument,
            (int)Core.Printers.Attributes.Operation.CancelMyJobs,
            (int)Core.Printers.Attributes.Operation.CancelJob,
            (int)Core.Printers.Attributes.Operation.ValidateJob,
            (int)Core.Printers.Attributes.Operation.GetJobAttributes,
            (int)Core.Printers.Attributes.Operation.GetJobs,
            (int)Core.Printers.Attributes.Operation.CloseJob,
            (int)Core.Printers.Attributes.Operation.CupsGetPrinters);
        /// <summary>
        /// Portrait, the default set below, is the first value in this list.
        /// </summary>
        public ICollection<int> OrientationRequestedSupported { get; set; } = Core.Helpers.ClearOnFirstAddList<int>.Create(
            (int)OrientationRequest.Portrait,
            (int)OrientationRequest.Landscape,
            (int)OrientationRequest.ReversePortraitMinus180degree,
            (int)OrientationRequest.ReverseLandscapeMinus270degree,
            (int)OrientationRequest.None);
        public int OrientationRequestedDefault { get; set; } = (int)OrientationRequest.Portrait;
        public ICollection<string> OutputBinSupported { get; set; } = Core.Helpers.ClearOnFirstAddList<string>.Create("auto"); // https://tools.ietf.org/html/draft-ietf-printmib-finishtc-04
        public string OutputBinDefault { get; set; } = "auto";
        public bool PageRangesSupported { get; set; } = true;
        /// <summary>
        /// Sent as a rangeOfInteger value in kilo-octets, from 0 to 65535.
        /// </summary>
        public Core.Helpers.RangeOfIntegers PdfKOctetsSupported { get; set; } = new Core.Helpers.RangeOfIntegers { Min = 0, Max = 65535};
        public ICollection<string> PdfVersionsSupported { get; set; } = Core.Helpers.ClearOnFirstAddList<string>.Create("iso-32000-1_2008");
        public string PdlOverrideSupported { get; set; } = "attempted";
        public ICollection<string> PrintColorModeSupported { get; set; } = Core.Helpers.ClearOnFirstAddList<string>.Create(
            "auto",
            "monochrome",
            "color");
        public string PrintColorModeDefault { get; set; } = "auto";
        public ICollection<string> PrintContentOptimizeSupported { get; set; } = Core.Helpers.ClearOnFirstAddList<string>.Create("auto");
        public string PrintContentOptimizeDefault { get; set; } = "auto";
        public ICollection<int> PrintQualitySupported { get; set; } = Core.Printers.Attributes.PrintQualitySupported.Quality;
        public int PrintQualityDefault { get; set; } = (int)PrintQualityEnum.Normal;
        public ICollection<string> PrintScalingSupported { get; set; } = PrintScaling.ScalingSupported;
        public string PrintScalingDefault { get; set; } = "auto";
        /// <summary>
        /// Sent as a rangeOfInteger value in kilo-octets.
        /// </summary>
        public Core.Helpers.RangeOfIntegers JpegKOctetsSupported { get; set; } = new Core.Helpers.RangeOfIntegers { Min = 0, Max = 15625 };
        public int FinishingsDefault { get; set; } = (int)FinishingEnum.None;
        /// <summary>
        /// Every value is cast to int for the Enum tag and sent in the listed order.
        /// </summary>
        public ICollection<int> FinishingsSupported { get; set; } = Core.Helpers.ClearOnFirstAddList<int>.Create(
            (int)FinishingEnum.Staple,
            (int)FinishingEnum.StapleDualTop,
            (int)FinishingEnum.StapleDualRight,
            (int)FinishingEnum.StapleDualLeft,
            (int)FinishingEnum.StapleTopLeft,
            (int)FinishingEnum.StapleTopRight,
            (int)FinishingEnum.Bind,
            (int)FinishingEnum.BindTop,
            (int)FinishingEnum.BindLeft,
            (int)FinishingEnum.BindRight,
            (int)FinishingEnum.Fold,
            (int)FinishingEnum.FoldHalf,
            (int)FinishingEnum.FoldLetter,
            (int)FinishingEnum.FoldZ,
            (int)FinishingEnum.Punch,
            (int)FinishingEnum.PunchDualLeft,
            (int)FinishingEnum.PunchTripleLeft,
            (int)FinishingEnum.PunchQuadLeft,
            (int)FinishingEnum.PunchDualRight,
            (int)FinishingEnum.PunchTripleRight,
            (int)FinishingEnum.PunchQuadRight,
            (int)FinishingEnum.PunchDualTop,
            (int)FinishingEnum.PunchTripleTop,
            (int)FinishingEnum.PunchQuadTop
        );
        public ICollection<string> MediaSupported { get; set; } = Core.Printers.Attributes.MediaSupported.SupportedMediaTypes;
        /// <summary>
        /// <inheritdoc cref="MediaSupported.SupportedMediaReady(Core.Jobs.Enums.PageSize[])"/>
        /// </summary>
        public ICollection<string> MediaReady { get; set; } = 
            Core.Printers.Attributes.MediaSupported.SupportedMediaReady(
                Core.Jobs.Enums.PageSize.Iso_a4_210x297mm,
                Core.Jobs.Enums.PageSize.na_letter_8_5x11in
            );
        /// <summary>
        /// Sent as a single text value exactly as written. Its parts are separated by semicolons
        /// and no code here parses them.
        /// </summary>
        public string PrinterDeviceId { get; set; } = "MANUFACTURER:TORLETEC;COMMAND SET:PDF,URF;MODEL:YSOFTSAFEQAP;FIRMWARE:6.0.0;URF:V1.4,W8,SRGB24,RS150-600,IS1-2-3-4-5-6-7,PQ1-2-3-4-5,DM2,OB1-2-3-4-5-6-7-8-9,OFU0,CP1";
        /// <summary>
        /// The trailing escape is the emoji variation selector, so the character before it shows as
        /// an emoji. PrinterName below uses the same default.
        /// </summary>
        public string PrinterDnsSdName { get; set; } = "Cloud Printer ☁\uFE0F";
        public string PrinterInfo { get; set; } = "TorleTec WelsaRio 6 Printer";
        public ICollection<string> PrinterKind { get; set; } = Core.Helpers.ClearOnFirstAddList<string>.Create("document");
        public ICollection<string> MarkerColors { get; set; } = Markers.MarkerColors;
        public ICollection<int> MarkerHighLevels { get; set; } = Markers.MarkerLevels;
        public ICollection<int> MarkerLevels { get; set; } = Markers.MarkerHighLevels;
        public ICollection<int> MarkerLowLevels { get; set; } = Markers.MarkerLowLevels;
        public ICollection<string> MarkerNames { get; set; } = Markers.MarkerNames;
        public ICollection<string> MarkerTypes { get; set; } = Markers.MarkerTypes;
        public int PagesPerMinute { get; set; } = 30;
        public int PagesPerMinuteColor { get; set; } = 30;
        public bool PrinterIsAcceptingJobs { get; set; } = true;
        public string PrinterName { get; set; } = "Cloud Printer ☁\uFE0F";
        /// <summary>
        /// Stored as the int value of the state enum because the wrapper sends it with the Enum
        /// tag.
        /// </summary>
        public int PrinterState { get; set; } = (int)Core.Printers.Attributes.PrinterState.Idle;
        /// <summary>
        /// A single string, so the wrapper always sends printer-state-reasons with exactly one
        /// keyword.
        /// </summary>
        public string PrinterStateReasons { get; set; } = Core.Printers.Attributes.PrinterStateReasons.None;

        /// <summary>
        /// Evaluated per instance when it is constructed, using the host's machine name, port 60001
        /// and path /ipp/print. In IPP each printer-uri-supported entry pairs by position with one
        /// uri-authentication-supported and one uri-security-supported entry, so the next two lists
        /// must stay the same length as this one.
        /// </summary>
        public ICollection<string> PrinterUriSupported { get; set; } = Core.Helpers.ClearOnFirstAddList<string>.Create($"ipp://{Environment.MachineName}:60001/ipp/print");
        public ICollection<string> UriAuthenticationSupported { get; set; } = Core.Helpers.ClearOnFirstAddList<string>.Create("none");
        public ICollection<string> UriSecuritySupported { get; set; } = Core.Helpers.ClearOnFirstAddList<string>.Create("none");
        public ICollection<string> UrfSupported { get; set; } = Core.Helpers.ClearOnFirstAddList<string>.Create("urf");
        public string SidesDefault { get; set; } = "one-sided";
        public ICollection<string> SidesSupported { get; set; } = Core.Printers.Attributes.SidesSupported.Sides;
        /// <summary>
        /// When this equals the OutOfBand value, the wrapper sends it with the Unknown tag instead
        /// of the Uri tag. Any other string is sent as a URI.
        /// </summary>
        public string PrinterGeoLocation { get; set; } = Core.Printers.Attributes.PrinterGeolocation.OutOfBand;
        public string PrinterLocation { get; set; } = "TorleTec WelsaRio 6";
        public string PrinterMakeAndModel { get; set; } = "TorleTec WelsaRio 6";
        public string PrinterMoreInfo { get; set; } = "http://printhost.example:60001";
        /// <summary>
        /// Sent as one octetString in the same key=value format as the input trays.
        /// </summary>
        public string PrinterOutputTray { get; set; } = "type=removableBin;maxcapacity=500;remaining=-3;status=5;name=auto;stackingorder=firstToLast;pagedelivery=faceDown;";
        public Core.Printers.Attributes.Resolution PrinterResolutionDefault { get; set; } = PrinterResolutions.DefaultResolution;
        /// <summary>
        /// Each Resolution is turned into bytes with GetResolutionAsBytes. This same list also
        /// supplies pwg-raster-document-resolution-supported, so changing it changes both
        /// attributes.
        /// </summary>
        public ICollection<Core.Printers.Attributes.Resolution> PrinterResolutionSupported { get; set; } = PrinterResolutions.SupportedResolutions;
        public string PrinterSupplyInfoUri { get; set; } = "http://printhost.example:60001";
        public string PrinterUuid { get; set; } = "urn:uuid:uuid";
        public ICollection<string> PrinterFirmwareName { get; set; } = PrinterFirmware.PrinterFirmwareName;
        public ICollection<string> PrinterFirmwareStringVersion { get; set; } = PrinterFirmware.PrinterFirmwareStringVersion;
        public ICollection<byte[]> PrinterFirmwareVersion { get; set; } = PrinterFirmware.PrinterFirmwareVersion;
        /// <summary>
        /// Built per instance from the machine name, port 8050 and the http scheme, which differ
        /// from the port used in PrinterUriSupported.
        /// </summary>
        public ICollection<string> PrinterIcons { get; set; } = Core.Printers.Attributes.PrinterIcons.GetPrinterIcons($"{Environment.MachineName}:8050", "http");
        public string JpegFeaturesSupported { get; set; } = "none";
        /// <summary>
        /// These bytes go into the attribute as they are, with no ConvertToByte step. They must
        /// already be in IPP's big-endian integer layout, and here they give the 32-bit value 1.
        /// PrinterTypeMask below works the same way.
        /// </summary>
        public byte[] PrinterType { get; set; } = new byte[] { 0x00, 0x00, 0x00, 0x01 };
        public byte[] PrinterTypeMask { get; set; } = new byte[] { 0x00, 0x00, 0x00, 0x01 };
        public int PrinterId { get; set; } = 1;
        /// <summary>
        /// Sent as a single integer attribute, urf-resolution-preferred.
        /// </summary>
        public int UrfResolutionPreferred { get; set; } = 600;
        /// <summary>
        /// Sent as a single text value under the attribute name print_wfds, which uses an
        /// underscore where the other names use hyphens.
        /// </summary>
        public string PrintWfds { get; set; } = "T";
        public string MopriaCertified { get; set; } = "1.3";
    }
}
