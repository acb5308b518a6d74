using Ipp.Core;
using Ipp.Core.Helpers;
using Ipp.Core.Jobs.Enums;
using Ipp.Core.Printers.Attributes;
using Newtonsoft.Json;
using System.Linq;
using static Ipp.Core.Helpers.Utility;

namespace Ipp.Server.Printers
{
    public partial class Printer
    {
        /// <summary>
        /// Every attribute property below is marked JsonIgnore so that serializing the printer
        /// stores only the plain setting values, and each one builds a new attribute on every read,
        /// so later changes to a setting show up on the next request.
        /// </summary>
        [JsonIgnore]
        public IppAttribute CharsetConfiguredAttribute =>
            new IppAttribute(IppTag.Charset, "charset-configured", new[] { CharsetConfigured }.ConvertToByte());

        /// <summary>
        /// The configured charset and the single supported charset are sent as one value each, so
        /// the queue advertises exactly one charset to clients.
        /// </summary>
        [JsonIgnore]
        public IppAttribute CharsetSupportedAttribute =>
            new IppAttribute(IppTag.Charset, "charset-supported", new[] { CharsetSupported }.ConvertToByte());

        /// <summary>
        /// Booleans are passed as one already-encoded value rather than through an array
        /// conversion, because a boolean attribute carries a single value.
        /// </summary>
        [JsonIgnore]
        public IppAttribute ColorSupportedAttribute =>
            new IppAttribute(IppTag.Boolean, "color-supported", new[] { ColorSupported.ConvertToByte() });

        /// <summary>
        /// Only one compression keyword is advertised, taken from a single string rather than a
        /// list.
        /// </summary>
        [JsonIgnore]
        public IppAttribute CompressionSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "compression-supported", new[] { CompressionSupported }.ConvertToByte());

        /// <summary>
        /// The default copy count should fall inside the range that copies-supported advertises,
        /// which runs from 1 to 9999 by default.
        /// </summary>
        [JsonIgnore]
        public IppAttribute CopiesDefaultAttribute =>
            new IppAttribute(IppTag.Integer, "copies-default", new[] { CopiesDefault }.ConvertToByte());

        /// <summary>
        /// A range is encoded as a single value holding both bounds, so it is wrapped in a
        /// one-element array.
        /// </summary>
        [JsonIgnore]
        public IppAttribute CopiesSupportedAttribute =>
            new IppAttribute(IppTag.RangeOfInteger, "copies-supported", new[] { CopiesSupported.ConvertToByte() });

        /// <summary>
        /// Both the default and the preferred format should also appear in the
        /// document-format-supported list.
        /// </summary>
        [JsonIgnore]
        public IppAttribute DocumentFormatDefaultAttribute =>
            new IppAttribute(IppTag.MimeMediaType, "document-format-default", new[] { DocumentFormatDefault }.ConvertToByte());

        /// <summary>
        /// The property name keeps its spelling as it stands, while the attribute name sent to
        /// clients is spelled document-format-preferred.
        /// </summary>
        [JsonIgnore]
        public IppAttribute DocumentFormatPreferedAttribute =>
            new IppAttribute(IppTag.MimeMediaType, "document-format-preferred", new[] { DocumentFormatPreferred }.ConvertToByte());

        /// <summary>
        /// Each supported format becomes one value of a multi-valued attribute, so the order of the
        /// collection is the order clients see.
        /// </summary>
        [JsonIgnore]
        public IppAttribute DocumentFormatSupportedAttribute =>
            new IppAttribute(IppTag.MimeMediaType, "document-format-supported", DocumentFormatSupported.ConvertToByte());

        /// <summary>
        /// Every value listed here is sent with the natural-language tag.
        /// </summary>
        [JsonIgnore]
        public IppAttribute GeneratedNaturalLanguageSupportedAttribute =>
            new IppAttribute(IppTag.NaturalLanguage, "generated-natural-language-supported", GeneratedNaturalLanguageSupported.ConvertToByte());

        /// <summary>
        /// Both identify-actions attributes advertise only the keyword none by default.
        /// </summary>
        [JsonIgnore]
        public IppAttribute IdentifyActionsDefaultAttribute =>
            new IppAttribute(IppTag.Keyword, "identify-actions-default", new[] { IdentifyActionsDefault }.ConvertToByte());

        /// <summary>
        /// An identify action that is listed here should also be one that the queue can actually
        /// carry out.
        /// </summary>
        [JsonIgnore]
        public IppAttribute IdentifyActionsSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "identify-actions-supported", IdentifyActionsSupported.ConvertToByte());

        /// <summary>
        /// Clients use this list to decide which feature set to assume, and it defaults to the
        /// single value ipp-everywhere.
        /// </summary>
        [JsonIgnore]
        public IppAttribute IppFeaturesSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "ipp-features-supported", IppFeaturesSupported.ConvertToByte());

        /// <summary>
        /// Versions go out as keywords in the order given by the collection, which by default is
        /// newest first.
        /// </summary>
        [JsonIgnore]
        public IppAttribute IppVersionsSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "ipp-versions-supported", IppVersionsSupported.ConvertToByte());

        /// <summary>
        /// This tells clients which job template attributes they may send in job creation requests.
        /// </summary>
        [JsonIgnore]
        public IppAttribute JobCreationAttributesSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "job-creation-attributes-supported", JobCreationAttributesSupported.ConvertToByte());

        /// <summary>
        /// Both JPEG dimension ranges default to 0 through 65535 pixels.
        /// </summary>
        [JsonIgnore]
        public IppAttribute JpegXDimensionSupportedAttribute =>
            new IppAttribute(IppTag.RangeOfInteger, "jpeg-x-dimension-supported", new[] { JpegXDimensionSupported.ConvertToByte() });

        [JsonIgnore]
        public IppAttribute JpegYDimensionSupportedAttribute =>
            new IppAttribute(IppTag.RangeOfInteger, "jpeg-y-dimension-supported", new[] { JpegYDimensionSupported.ConvertToByte() });

        /// <summary>
        /// The value is an enum integer and by default is the landscape orientation value.
        /// </summary>
        [JsonIgnore]
        public IppAttribute LandscapeOrientationRequestedPreferredAttribute =>
            new IppAttribute(IppTag.Enum, "landscape-orientation-requested-preferred", new[] { LandscapeOrientationRequestedPreferred }.ConvertToByte());

        /// <summary>
        /// The four margin attributes each carry a single integer, one setting per edge.
        /// </summary>
        [JsonIgnore]
        public IppAttribute MediaBottomMarginSupportedAttribute =>
            new IppAttribute(IppTag.Integer, "media-bottom-margin-supported", new[] { MediaBottomMarginSupported }.ConvertToByte());

        [JsonIgnore]
        public IppAttribute MediaLeftMarginSupportedAttribute =>
            new IppAttribute(IppTag.Integer, "media-left-margin-supported", new[] { MediaLeftMarginSupported }.ConvertToByte());

        [JsonIgnore]
        public IppAttribute MediaTopMarginSupportedAttribute =>
            new IppAttribute(IppTag.Integer, "media-top-margin-supported", new[] { MediaTopMarginSupported }.ConvertToByte());

        [JsonIgnore]
        public IppAttribute MediaRightMarginSupportedAttribute =>
            new IppAttribute(IppTag.Integer, "media-right-margin-supported", new[] { MediaRightMarginSupported }.ConvertToByte());

        /// <summary>
        /// The media database is materialized into a list so that the collection helper gets a
        /// stable sequence to encode.
        /// </summary>
        [JsonIgnore]
        public IppCollection MediaColDatabaseCollection =>
            Utility.CreateIppCollection("media-col-database", MediaColDatabase.ToList());

        /// <summary>
        /// The default media entry is copied under the name media-col-default, because the stored
        /// entry comes from the database and keeps that source's name.
        /// </summary>
        [JsonIgnore]
        public IppCollection MediaColDefaultCollection =>
            Utility.CreateIppCollection("media-col-default", MediaColDefault.CopyCollectionChangeName("media-col-default"));

        /// <summary>
        /// This lists the member attribute names that clients may use inside a media collection.
        /// </summary>
        [JsonIgnore]
        public IppAttribute MediaColSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "media-col-supported", MediaColSupported.ConvertToByte());

        /// <summary>
        /// Only the collection half of each ready-media pair is sent, and the page size half is
        /// dropped, so the ready list can be looked up by size elsewhere without affecting what
        /// clients receive.
        /// </summary>
        [JsonIgnore]
        public IppCollection MediaColReadyCollection =>
            Utility.CreateIppCollection("media-col-ready", MediaColReady.Select(item => item.Item2).ToList());

        /// <summary>
        /// The default should name a medium that is also listed in media-supported.
        /// </summary>
        [JsonIgnore]
        public IppAttribute MediaDefaultAttribute =>
            new IppAttribute(IppTag.Keyword, "media-default", new[] { MediaDefault }.ConvertToByte());

        /// <summary>
        /// (1setOf collection, required) Identifies the media sizes supported by the printer, expressed as collections.
        /// </summary>
        [JsonIgnore]
        public IppCollection MediaSizeSupportedCollection =>
            Utility.CreateIppCollection("media-size-supported", MediaSizeSupported.ToList());

        /// <summary>
        /// The tray names listed here match the name fields inside printer-input-tray, which are
        /// auto, tray-1 and tray-2.
        /// </summary>
        [JsonIgnore]
        public IppAttribute MediaSourceSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "media-source-supported", MediaSourceSupported.ConvertToByte());

        /// <summary>
        /// Each tray description is a semicolon-separated key=value string, sent as an octet string
        /// with one value per tray.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterInputTrayAttribute =>
            new IppAttribute(IppTag.OctetString, "printer-input-tray", PrinterInputTray.ConvertToByte());

        /// <summary>
        /// Only one media type keyword is sent, because the setting holds a single string.
        /// </summary>
        [JsonIgnore]
        public IppAttribute MediaTypeSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "media-type-supported", new[] { MediaTypeSupported }.ConvertToByte());

        /// <summary>
        /// (boolean, required) Indicates whether or not the Printer supports more than one document (and consequently Create-Job Operation)
        /// per each Job object. This attribute is a SHOULD for all Printer objects.
        /// </summary>
        [JsonIgnore]
        public IppAttribute MultipleDocumentJobsSupportedAttribute =>
            new IppAttribute(IppTag.Boolean, "multiple-document-jobs-supported", new[] { MultipleDocumentJobsSupported.ConvertToByte() });

        /// <summary>
        /// (1setOf type2 keyword, required) The different modes for handling multiple documents in a Job.
        /// </summary>
        [JsonIgnore]
        public IppAttribute MultipleDocumentHandlingSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "multiple-document-handling-supported", MultipleDocumentHandlingSupported.ConvertToByte());

        /// <summary>
        /// The default handling mode should be one of the modes listed in
        /// multiple-document-handling-supported.
        /// </summary>
        [JsonIgnore]
        public IppAttribute MultipleDocumentHandlingDefaultAttribute =>
            new IppAttribute(IppTag.Keyword, "multiple-document-handling-default", new[] { MultipleDocumentHandlingDefault }.ConvertToByte());

        /// <summary>
        /// This is a time in seconds, 300 by default, that clients may wait between operations on
        /// the same job.
        /// </summary>
        [JsonIgnore]
        public IppAttribute MultipleOperationTimeOutAttribute =>
            new IppAttribute(IppTag.Integer, "multiple-operation-time-out", new[] { MultipleOperationTimeOut }.ConvertToByte());

        /// <summary>
        /// The configured language, en by default, should also appear in
        /// generated-natural-language-supported.
        /// </summary>
        [JsonIgnore]
        public IppAttribute NaturalLanguageConfiguredAttribute =>
            new IppAttribute(IppTag.NaturalLanguage, "natural-language-configured", new[] { NaturalLanguageConfigured }.ConvertToByte());

        /// <summary>
        /// Operation codes are encoded as enum integers, and a client may only send requests for
        /// operations listed here.
        /// </summary>
        [JsonIgnore]
        public IppAttribute OperationsSupportedAttribute =>
            new IppAttribute(IppTag.Enum, "operations-supported", OperationsSupported.ConvertToByte());

        /// <summary>
        /// (1setOf type2 enum, required) A list of print orientations that can be requested as Job Template attribute values. Default value is portrait.
        /// </summary>
        [JsonIgnore]
        public IppAttribute OrientationRequestedSupportedAttribute =>
            new IppAttribute(IppTag.Enum, "orientation-requested-supported", OrientationRequestedSupported.ConvertToByte());

        /// <summary>
        /// (type2 enum, required) The printer's (and Job's) default print orientation (when the Client doesn't supply an "orientation-requested" attribute  in a Create-Job or Print-Job request), i.e., the orientation used is not specified.
        /// </summary>
        [JsonIgnore]
        public IppAttribute OrientationRequestedDefaultAttribute =>
            new IppAttribute(IppTag.Enum, "orientation-requested-default", new[] { OrientationRequestedDefault }.ConvertToByte());

        /// <summary>
        /// The output bin list and the default bin both default to auto.
        /// </summary>
        [JsonIgnore]
        public IppAttribute OutputBinSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "output-bin-supported", OutputBinSupported.ConvertToByte());

        [JsonIgnore]
        public IppAttribute OutputBinDefaultAttribute =>
            new IppAttribute(IppTag.Keyword, "output-bin-default", new[] { OutputBinDefault }.ConvertToByte());

        /// <summary>
        /// (boolean, required) Indicates whether or not the Printer supports the "page-ranges" Operation attribute and Document Description
        /// attribute in its full generality (as defined here). If a Printer object does not support the "page-ranges" attribute, the Client
        /// still may supply the "page-ranges" Operation attribute and the Printer object will accept the request but will silently ignore the
        /// "page-ranges" Operation attribute in the interest of backwards compatibility. This attribute is a SHOULD for all Printer
        /// objects.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PageRangesSupportedAttribute =>
            new IppAttribute(IppTag.Boolean, "page-ranges-supported", new[] { PageRangesSupported.ConvertToByte() });

        /// <summary>
        /// (rangeOfInteger(1:max), required) This attribute supports the printer vendor advertising the maximum size in kilo bytes for PDF jobs the printer supports.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PdfKOctetsSupportedAttribute =>
            new IppAttribute(IppTag.RangeOfInteger, "pdf-k-octets-supported", new[] { PdfKOctetsSupported.ConvertToByte() });

        /// <summary>
        /// This holds one keyword per PDF version that the queue accepts.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PdfVersionsSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "pdf-versions-supported", PdfVersionsSupported.ConvertToByte());

        /// <summary>
        /// A single keyword describes how attributes given in the job request are weighed against
        /// instructions inside the document.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PdlOverrideSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "pdl-override-supported", new[] { PdlOverrideSupported }.ConvertToByte());

        /// <summary>
        /// (1setOf type2 keyword, required) The supported values of color printing.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrintColorModeSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "print-color-mode-supported", PrintColorModeSupported.ConvertToByte());

        /// <summary>
        /// (type2 keyword, required) The default value MUST be one of the supported values.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrintColorModeDefaultAttribute =>
            new IppAttribute(IppTag.Keyword, "print-color-mode-default", new[] { PrintColorModeDefault }.ConvertToByte());

        /// <summary>
        /// (1setOf type2 keyword, required) The supported values for image-optimizing.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrintContentOptimizeSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "print-content-optimize-supported", PrintContentOptimizeSupported.ConvertToByte());

        /// <summary>
        /// (type2 keyword, required) The default value MUST be one of the supported values.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrintContentOptimizeDefaultAttribute =>
            new IppAttribute(IppTag.Keyword, "print-content-optimize-default", new[] { PrintContentOptimizeDefault }.ConvertToByte());

        /// <summary>
        /// (1setOf type2 enum, required) The print-quality modes that the printer supports for any document format.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrintQualitySupportedAttribute =>
            new IppAttribute(IppTag.Enum, "print-quality-supported", PrintQualitySupported.ConvertToByte());

        /// <summary>
        /// (type2 enum, required) This attribute contains the "print-quality" value that the printer assumes when the client does not supply a "print-quality" attribute with each Job creation request.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrintQualityDefaultAttribute =>
            new IppAttribute(IppTag.Enum, "print-quality-default", new[] { PrintQualityDefault }.ConvertToByte());

        /// <summary>
        /// The scaling keywords come from the shared scaling list.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrintScalingSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "print-scaling-supported", PrintScalingSupported.ConvertToByte());

        /// <summary>
        /// (type2 keyword, required) The default value MUST be one of the supported values.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrintScalingDefaultAttribute =>
            new IppAttribute(IppTag.Keyword, "print-scaling-default", new[] { PrintScalingDefault }.ConvertToByte());

        /// <summary>
        /// (rangeOfInteger(1:max), required) The maximum size in kilo octets (1024s) of JPEG documents that the printer will accept.
        /// </summary>
        [JsonIgnore]
        public IppAttribute JpegKOctetsSupportedAttribute =>
            new IppAttribute(IppTag.RangeOfInteger, "jpeg-k-octets-supported", new[] { JpegKOctetsSupported.ConvertToByte() });

        /// <summary>
        /// (type2 enum, required) The finishing to be applied to each copy made if the client doesn't supply a value for "finishings",
        /// i.e., the finishing to be used is not specified. This attribute is NOT REQUIRED for Printer objects that don't offer finishers.
        /// </summary>
        [JsonIgnore]
        public IppAttribute FinishingsDefaultAttribute =>
            new IppAttribute(IppTag.Enum, "finishings-default", new[] { FinishingsDefault }.ConvertToByte());

        /// <summary>
        /// (1setOf type2 enum, required) Identifies the finishing operations that the Printer is capable of performing.
        /// </summary>
        [JsonIgnore]
        public IppAttribute FinishingsSupportedAttribute =>
            new IppAttribute(IppTag.Enum, "finishings-supported", FinishingsSupported.ConvertToByte());

        /// <summary>
        /// (1setOf type2 keyword | name, required) Identifies the  sizes, types, and names of media supported by a printer, i.e., the Job's Media Keywords or custom/nonstandard media names that are supported.
        /// </summary>
        [JsonIgnore]
        public IppAttribute MediaSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "media-supported", MediaSupported.ConvertToByte());

        /// <summary>
        /// (1setOf type2 keyword | name, conditional) This attribute provides a identifies the media available for printing (PwgMedia) on a device.
        /// </summary>
        [JsonIgnore]
        public IppAttribute MediaReadyAttribute =>
            new IppAttribute(IppTag.Keyword, "media-ready", MediaReady.ConvertToByte());

        /// <summary>
        /// The device ID is one semicolon-separated string of key:value fields, sent as text
        /// without a language.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterDeviceIdAttribute =>
            new IppAttribute(IppTag.TextWithoutLanguage, "printer-device-id", new[] { PrinterDeviceId }.ConvertToByte());

        /// <summary>
        /// (name(MAX), conditional) This attribute enables applications to discover the DNS entry defined that the printer might use for announcement; by contrast, the printer-name attribute is
        /// the name the device wants to be called, and the printer-info attribute human readable string intended to help a user identify
        /// the device.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterDnsSdNameAttribute =>
            new IppAttribute(IppTag.NameWithoutLanguage, "printer-dns-sd-name", new[] { PrinterDnsSdName }.ConvertToByte());

        /// <summary>
        /// (text(127), required) A free-form potentially non-ASCII text description of the device, including human-readable details that may helpful to
        /// users to distinguish one instance of this product from another
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterInfoAttribute =>
            new IppAttribute(IppTag.TextWithoutLanguage, "printer-info", new[] { PrinterInfo }.ConvertToByte());

        /// <summary>
        /// This holds the kinds of output the queue advertises, which is document by default.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterKindAttribute =>
            new IppAttribute(IppTag.Keyword, "printer-kind", PrinterKind.ConvertToByte());

        /// <summary>
        /// The marker attributes describe supplies index by index, so the colors, levels, names and
        /// types collections are expected to stay in step with each other.
        /// </summary>
        [JsonIgnore]
        public IppAttribute MarkerColorsAttribute =>
            new IppAttribute(IppTag.NameWithoutLanguage, "marker-colors", MarkerColors.ConvertToByte());

        /// <summary>
        /// The value comes from the setting named MarkerHighLevels, which by default is filled from
        /// the levels list and not from the high-levels list.
        /// </summary>
        [JsonIgnore]
        public IppAttribute MarkerHighLevelsAttribute =>
            new IppAttribute(IppTag.Integer, "marker-high-levels", MarkerHighLevels.ConvertToByte());

        /// <summary>
        /// The value comes from the setting named MarkerLevels, which by default is filled from the
        /// high-levels list.
        /// </summary>
        [JsonIgnore]
        public IppAttribute MarkerLevelsAttribute =>
            new IppAttribute(IppTag.Integer, "marker-levels", MarkerLevels.ConvertToByte());

        /// <summary>
        /// This holds the low-level threshold for each marker, by marker index.
        /// </summary>
        [JsonIgnore]
        public IppAttribute MarkerLowLevelsAttribute =>
            new IppAttribute(IppTag.Integer, "marker-low-levels", MarkerLowLevels.ConvertToByte());

        /// <summary>
        /// Marker names are sent as names without a language, one value per supply.
        /// </summary>
        [JsonIgnore]
        public IppAttribute MarkerNamesAttribute =>
            new IppAttribute(IppTag.NameWithoutLanguage, "marker-names", MarkerNames.ConvertToByte());

        /// <summary>
        /// Marker types are sent as keywords, one value per supply.
        /// </summary>
        [JsonIgnore]
        public IppAttribute MarkerTypesAttribute =>
            new IppAttribute(IppTag.Keyword, "marker-types", MarkerTypes.ConvertToByte());

        /// <summary>
        /// This is the nominal monochrome speed, 30 pages per minute by default.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PagesPerMinuteAttribute =>
            new IppAttribute(IppTag.Integer, "pages-per-minute", new[] { PagesPerMinute }.ConvertToByte());

        /// <summary>
        /// (integer, conditional) This attribute identifies the nominal number of color impressions per minute for default print quality
        /// (i.e. that normally chosen if the Job has no 'print-quality' attribute) that the device imaging marking process (e.g., laser
        /// or ink jet) is rated by the printer vendor to support.  The PPM values are only 'nominal' as several details are still ignored
        /// with this simplification.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PagesPerMinuteColorAttribute =>
            new IppAttribute(IppTag.Integer, "pages-per-minute-color", new[] { PagesPerMinuteColor }.ConvertToByte());

        /// <summary>
        /// Clients check this flag before they send a job.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterIsAcceptingJobsAttribute =>
            new IppAttribute(IppTag.Boolean, "printer-is-accepting-jobs", new[] { PrinterIsAcceptingJobs.ConvertToByte() });

        /// <summary>
        /// (name(MAX), required) This attribute returns the name of what this Printer Object thinks the printer entity should be called. This
        /// attribute is described here only for completeness, since 'printer-name' is defined in [RFC2911]/[RFC3380].
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterNameAttribute =>
            new IppAttribute(IppTag.NameWithoutLanguage, "printer-name", new[] { PrinterName }.ConvertToByte());

        /// <summary>
        /// The printer state is sent as an enum integer and is Idle by default.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterStateAttribute =>
            new IppAttribute(IppTag.Enum, "printer-state", new[] { PrinterState }.ConvertToByte());

        /// <summary>
        /// (1setOf type2 keyword, required) All the Printer object reasons for the current state. Reasons can indicate problems or warnings.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterStateReasonsAttribute =>
            new IppAttribute(IppTag.Keyword, "printer-state-reasons", new[] { PrinterStateReasons }.ConvertToByte());

        /// <summary>
        /// Every URI listed here is a separate value, and clients pick one of them to send jobs.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterUriSupportedAttribute =>
            new IppAttribute(IppTag.Uri, "printer-uri-supported", PrinterUriSupported.ConvertToByte());

        /// <summary>
        /// Authentication is matched to printer-uri-supported position by position, so this list
        /// needs the same number of entries.
        /// </summary>
        [JsonIgnore]
        public IppAttribute UriAuthenticationSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "uri-authentication-supported", UriAuthenticationSupported.ConvertToByte());

        /// <summary>
        /// Security is matched to printer-uri-supported position by position, in the same way as
        /// authentication.
        /// </summary>
        [JsonIgnore]
        public IppAttribute UriSecuritySupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "uri-security-supported", UriSecuritySupported.ConvertToByte());

        /// <summary>
        /// (type2 keyword, required) The two-sided printing fetures of the printer.
        /// </summary>
        [JsonIgnore]
        public IppAttribute SidesDefaultAttribute =>
            new IppAttribute(IppTag.Keyword, "sides-default", new[] { SidesDefault }.ConvertToByte());

        /// <summary>
        /// The sides-default keyword should be one of the values listed here.
        /// </summary>
        [JsonIgnore]
        public IppAttribute SidesSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "sides-supported", SidesSupported.ConvertToByte());

        /// <summary>
        /// When the location equals the out-of-band marker, the tag becomes Unknown instead of Uri,
        /// so clients receive an out-of-band value rather than text that is not a valid URI.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterGeoLocationAttribute =>
            new IppAttribute(
                PrinterGeoLocation == Ipp.Core.Printers.Attributes.PrinterGeolocation.OutOfBand ? IppTag.Unknown : IppTag.Uri,
                "printer-geo-location",
                new[] { PrinterGeoLocation }.ConvertToByte());

        /// <summary>
        /// Location, make and model are sent as plain text without a language tag.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterLocationAttribute =>
            new IppAttribute(IppTag.TextWithoutLanguage, "printer-location", new[] { PrinterLocation }.ConvertToByte());

        [JsonIgnore]
        public IppAttribute PrinterMakeAndModelAttribute =>
            new IppAttribute(IppTag.TextWithoutLanguage, "printer-make-and-model", new[] { PrinterMakeAndModel }.ConvertToByte());

        /// <summary>
        /// This is a URI that clients can open for further details about the printer.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterMoreInfoAttribute =>
            new IppAttribute(IppTag.Uri, "printer-more-info", new[] { PrinterMoreInfo }.ConvertToByte());

        /// <summary>
        /// Only one output tray description string is sent.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterOutputTrayAttribute =>
            new IppAttribute(IppTag.OctetString, "printer-output-tray", new[] { PrinterOutputTray }.ConvertToByte());

        /// <summary>
        /// The resolution is encoded with its own byte layout by GetResolutionAsBytes, not by
        /// ConvertToByte.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterResolutionDefaultAttribute =>
            new IppAttribute(IppTag.Resolution, "printer-resolution-default", new[] { PrinterResolutionDefault.GetResolutionAsBytes() });

        /// <summary>
        /// Each supported resolution is encoded separately, giving one value per entry.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterResolutionSupportedAttribute =>
            new IppAttribute(IppTag.Resolution, "printer-resolution-supported", PrinterResolutionSupported.Select(r => r.GetResolutionAsBytes()).ToList());

        /// <summary>
        /// This is a URI that clients can use to look up supply information.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterSupplyInfoUriAttribute =>
            new IppAttribute(IppTag.Uri, "printer-supply-info-uri", new[] { PrinterSupplyInfoUri }.ConvertToByte());

        /// <summary>
        /// The up-time is recomputed in seconds from process start on every read.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterUpTimeAttribute =>
            new IppAttribute(IppTag.Integer, "printer-up-time", new[] { PrinterUpTime }.ConvertToByte());

        /// <summary>
        /// This is sent with the Uri tag because the value is a urn:uuid string.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterUuidAttribute =>
            new IppAttribute(IppTag.Uri, "printer-uuid", new[] { PrinterUuid }.ConvertToByte());

        /// <summary>
        /// The queued job count is a plain settable integer, so whatever code adds or removes jobs
        /// must keep it current.
        /// </summary>
        [JsonIgnore]
        public IppAttribute QueuedJobCountAttribute =>
            new IppAttribute(IppTag.Integer, "queued-job-count", new[] { QueuedJobCount }.ConvertToByte());

        /// <summary>
        /// The firmware name is sent as names without a language, and the string version as text
        /// without a language.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterFirmwareNameAttribute =>
            new IppAttribute(IppTag.NameWithoutLanguage, "printer-firmware-name", PrinterFirmwareName.ConvertToByte());

        [JsonIgnore]
        public IppAttribute PrinterFirmwareStringVersionAttribute =>
            new IppAttribute(IppTag.TextWithoutLanguage, "printer-firmware-string-version", PrinterFirmwareStringVersion.ConvertToByte());

        /// <summary>
        /// These fixed bytes are sent as the version value, so changes to the
        /// PrinterFirmwareVersion setting are not reflected here.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterFirmwareVersionAttribute =>
            new IppAttribute(IppTag.OctetString, "printer-firmware-version", new[] { new byte[] { 11, 14, 14, 15 } });

        /// <summary>
        /// Each icon URI becomes one value of the attribute.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterIconsAttribute =>
            new IppAttribute(IppTag.Uri, "printer-icons", PrinterIcons.ConvertToByte());

        /// <summary>
        /// A single keyword, none by default, is sent for JPEG features.
        /// </summary>
        [JsonIgnore]
        public IppAttribute JpegFeaturesSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "jpeg-features-supported", new[] { JpegFeaturesSupported }.ConvertToByte());

        /// <summary>
        /// The raw 4-byte array is used directly as the single value, so it has to hold exactly
        /// four big-endian bytes to be read as an enum.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterTypeAttribute =>
            new IppAttribute(IppTag.Enum, "printer-type", new[] { PrinterType });

        /// <summary>
        /// The mask is sent in the same raw 4-byte form as printer-type.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterTypeMaskAttribute =>
            new IppAttribute(IppTag.Enum, "printer-type-mask", new[] { PrinterTypeMask });

        /// <summary>
        /// The printer ID is 1 by default.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterIdAttribute =>
            new IppAttribute(IppTag.Integer, "printer-id", new[] { PrinterId }.ConvertToByte());

        /// <summary>
        /// The preferred URF resolution is 600 by default.
        /// </summary>
        [JsonIgnore]
        public IppAttribute UrfResolutionPreferredAttribute =>
            new IppAttribute(IppTag.Integer, "urf-resolution-preferred", new[] { UrfResolutionPreferred }.ConvertToByte());

        /// <summary>
        /// This is a vendor text attribute whose value is taken exactly as it is stored.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrintWfdsAttribute =>
            new IppAttribute(IppTag.TextWithoutLanguage, "print_wfds", new[] { PrintWfds }.ConvertToByte());

        /// <summary>
        /// The certification version is sent as text, not as a number.
        /// </summary>
        [JsonIgnore]
        public IppAttribute MopriaCertifiedAttribute =>
            new IppAttribute(IppTag.TextWithoutLanguage, "mopria-certified", new[] { MopriaCertified }.ConvertToByte());

        /// <summary>
        /// The feed orientation values are fixed here and cannot be changed through settings.
        /// </summary>
        [JsonIgnore]
        public IppAttribute FeedOrientationSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "feed-orientation-supported", new[] { "long-edge-first", "short-edge-first" }.ConvertToByte());

        /// <summary>
        /// The default feed orientation, long-edge-first, is one of the two supported values.
        /// </summary>
        [JsonIgnore]
        public IppAttribute FeedOrientationDefaultAttribute =>
            new IppAttribute(IppTag.Keyword, "feed-orientation-default", new[] { "long-edge-first" }.ConvertToByte());

        /// <summary>
        /// These two flags are constants, not settings.
        /// </summary>
        [JsonIgnore]
        public IppAttribute JobIdsSupportedAttribute =>
            new IppAttribute(IppTag.Boolean, "job-ids-supported", new[] { true.ConvertToByte() });

        [JsonIgnore]
        public IppAttribute PreferredAttributesSupportedAttribute =>
            new IppAttribute(IppTag.Boolean, "preferred-attributes-supported", new[] { false.ConvertToByte() });

        /// <summary>
        /// The overrides keywords are fixed here.
        /// </summary>
        [JsonIgnore]
        public IppAttribute OverridesSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "overrides-supported", new[] { "document-number", "pages" }.ConvertToByte());

        /// <summary>
        /// The default rendering intent, auto, is the first of the supported intents.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrintRenderingIntentDefaultAttribute =>
            new IppAttribute(IppTag.Keyword, "print-rendering-intent-default", new[] { "auto" }.ConvertToByte());

        [JsonIgnore]
        public IppAttribute PrintRenderingIntentSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "print-rendering-intent-supported", new[] { "auto", "absolute", "perceptual", "relative", "relative-bpc", "saturation" }.ConvertToByte());

        /// <summary>
        /// The organization and organizational unit share the same fixed text.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PrinterOrganizationAttribute =>
            new IppAttribute(IppTag.TextWithoutLanguage, "printer-organization", new[] { "TorleTec Corporation, a.s." }.ConvertToByte());

        [JsonIgnore]
        public IppAttribute PrinterOrganizationalUnitAttribute =>
            new IppAttribute(IppTag.TextWithoutLanguage, "printer-organizational-unit", new[] { "TorleTec Corporation, a.s." }.ConvertToByte());

        /// <summary>
        /// This reuses the printer resolution list, so raster document resolutions always match
        /// printer-resolution-supported.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PwgRasterDocumentResolutionSupportedAttribute =>
            new IppAttribute(IppTag.Resolution, "pwg-raster-document-resolution-supported", PrinterResolutionSupported.Select(r => r.GetResolutionAsBytes()).ToList());

        /// <summary>
        /// The back-side handling value for raster documents is fixed at normal.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PwgRasterDocumentSheetBackAttribute =>
            new IppAttribute(IppTag.Keyword, "pwg-raster-document-sheet-back", new[] { "normal" }.ConvertToByte());

        /// <summary>
        /// The raster color spaces are fixed here, and any change has to match what the raster
        /// handling can decode.
        /// </summary>
        [JsonIgnore]
        public IppAttribute PwgRasterDocumentTypeSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "pwg-raster-document-type-supported", ClearOnFirstAddList<string>.Create(new[] { "black_1", "cmyk_8", "sgray_8", "srgb_8", "srgb_16" }).ConvertToByte());

        /// <summary>
        /// The only job filters offered are completed and not-completed.
        /// </summary>
        [JsonIgnore]
        public IppAttribute WhichJobsSupportedAttribute =>
            new IppAttribute(IppTag.Keyword, "which-jobs-supported", ClearOnFirstAddList<string>.Create(new[] { "completed", "not-completed" }).ConvertToByte());
    }
}
