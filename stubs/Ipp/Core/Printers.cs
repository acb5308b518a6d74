// Stand-in for the outside IPP library that this repository does not hold: printer attribute
// values and tables (RFC 8011, PWG 5100.x) for the printer that Ipp.Server presents.
using System;
using System.Collections.Generic;
using System.Linq;
using Ipp.Core.Helpers;
using Ipp.Core.Jobs.Enums;

namespace Ipp.Core.Printers.Attributes
{
    public static class MediaSupported
    {
        /// <summary>PWG media name and size in hundredths of a millimetre.</summary>
        internal static readonly IReadOnlyDictionary<PageSize, (string Name, int X, int Y)> PageSizes = new Dictionary<PageSize, (string, int, int)>
        {
            [PageSize.Iso_a4_210x297mm] = ("iso_a4_210x297mm", 21000, 29700),
            [PageSize.na_letter_8_5x11in] = ("na_letter_8.5x11in", 21590, 27940),
        };

        private const int Margin = 423;

        public static IEnumerable<IppCollection> MediaColDatabase { get; } =
            PageSizes.Keys.Select(size => MediaCol("media-col-database", size)).ToList();

        public static ICollection<string> MediaColSupported { get; } = ClearOnFirstAddList<string>.Create(
            "media-size", "media-top-margin", "media-bottom-margin", "media-left-margin", "media-right-margin",
            "media-source", "media-type");

        public static ICollection<string> SupportedMediaTypes { get; } =
            ClearOnFirstAddList<string>.Create(PageSizes.Values.Select(v => v.Name).ToArray());

        public static IEnumerable<IppCollection> MediaSizeSupported { get; } =
            PageSizes.Keys.Select(size => MediaSize("media-size-supported", size)).ToList();

        /// <summary>The media loaded in the printer, as media-col-ready entries keyed by size.</summary>
        public static IEnumerable<Tuple<PageSize, IppCollection>> MediaColReady(params PageSize[] sizes) =>
            sizes.Select(size => Tuple.Create(size, MediaCol("media-col-ready", size))).ToList();

        /// <summary>The media-ready names of the given sizes.</summary>
        public static ICollection<string> SupportedMediaReady(params PageSize[] sizes) =>
            ClearOnFirstAddList<string>.Create(sizes.Select(size => PageSizes[size].Name).ToArray());

        private static IppCollection MediaSize(string name, PageSize size) => new IppCollection
        {
            Name = name,
            Attributes =
            {
                new IppAttribute(IppTag.Integer, "x-dimension", PageSizes[size].X.ConvertToByte()),
                new IppAttribute(IppTag.Integer, "y-dimension", PageSizes[size].Y.ConvertToByte()),
            },
        };

        private static IppCollection MediaCol(string name, PageSize size) => new IppCollection
        {
            Name = name,
            Attributes =
            {
                new IppAttribute(IppTag.Integer, "media-top-margin", Margin.ConvertToByte()),
                new IppAttribute(IppTag.Integer, "media-bottom-margin", Margin.ConvertToByte()),
                new IppAttribute(IppTag.Integer, "media-left-margin", Margin.ConvertToByte()),
                new IppAttribute(IppTag.Integer, "media-right-margin", Margin.ConvertToByte()),
                new IppAttribute(IppTag.Keyword, "media-source", "auto".ConvertToByte()),
                new IppAttribute(IppTag.Keyword, "media-type", "auto".ConvertToByte()),
            },
            IppCollections = { MediaSize("media-size", size) },
        };
    }

    /// <summary>IPP operation codes.</summary>
    public enum Operation
    {
        PrintJob = 0x0002,
        ValidateJob = 0x0004,
        CreateJob = 0x0005,
        SendDocument = 0x0006,
        CancelJob = 0x0008,
        GetJobAttributes = 0x0009,
        GetJobs = 0x000A,
        GetPrinterAttributes = 0x000B,
        CancelMyJobs = 0x0039,
        CloseJob = 0x003B,
        CupsGetPrinters = 0x4002,
    }

    public enum PrinterState
    {
        Idle = 3,
        Processing = 4,
        Stopped = 5,
    }

    public static class PrinterStateReasons
    {
        public const string None = "none";
        public const string ServerErrorBusy = "server-error-busy";
    }

    public static class PrinterGeolocation
    {
        /// <summary>Marks an unknown location, sent as the out-of-band unknown value.</summary>
        public const string OutOfBand = "unknown";
    }

    public static class SidesSupported
    {
        public static ICollection<string> Sides { get; } = ClearOnFirstAddList<string>.Create("one-sided", "two-sided-long-edge", "two-sided-short-edge");
    }

    public static class PrintQualitySupported
    {
        public static ICollection<int> Quality { get; } = ClearOnFirstAddList<int>.Create((int)PrintQualityEnum.Draft, (int)PrintQualityEnum.Normal, (int)PrintQualityEnum.High);
    }

    public class Resolution
    {
        public int X { get; set; }
        public int Y { get; set; }
        /// <summary>3 is dots per inch, 4 dots per centimetre.</summary>
        public byte Units { get; set; } = 3;

        /// <summary>RFC 8010 resolution: cross-feed, feed, then the unit byte.</summary>
        public byte[] GetResolutionAsBytes() => X.ConvertToByte().Concat(Y.ConvertToByte()).Append(Units).ToArray();
    }

    public static class PrinterResolutions
    {
        public static Resolution DefaultResolution { get; } = new Resolution { X = 600, Y = 600 };
        public static ICollection<Resolution> SupportedResolutions { get; } = ClearOnFirstAddList<Resolution>.Create(
            new Resolution { X = 150, Y = 150 }, new Resolution { X = 300, Y = 300 }, DefaultResolution);
    }

    public static class PrinterIcons
    {
        /// <summary>Small, normal and large icon URIs (48, 128 and 512 pixels) on the given host.</summary>
        public static ICollection<string> GetPrinterIcons(string hostAndPort, string scheme) => ClearOnFirstAddList<string>.Create(
            $"{scheme}://{hostAndPort}/icon-48.png", $"{scheme}://{hostAndPort}/icon-128.png", $"{scheme}://{hostAndPort}/icon-512.png");
    }

    /// <summary>finishings enum values (PWG 5100.1).</summary>
    public enum FinishingsSupported
    {
        None = 3,
        Staple = 4,
        Punch = 5,
        Bind = 7,
        Fold = 10,
        StapleTopLeft = 20,
        StapleTopRight = 22,
        StapleDualLeft = 28,
        StapleDualTop = 29,
        StapleDualRight = 30,
        BindLeft = 50,
        BindTop = 51,
        BindRight = 52,
        PunchDualLeft = 74,
        PunchDualTop = 75,
        PunchDualRight = 76,
        PunchTripleLeft = 78,
        PunchTripleTop = 79,
        PunchTripleRight = 80,
        PunchQuadLeft = 82,
        PunchQuadTop = 83,
        PunchQuadRight = 84,
        FoldHalf = 93,
        FoldLetter = 96,
        FoldZ = 100,
    }

    /// <summary>The same finishings values under the name the printer settings use.</summary>
    public enum FinishingEnum
    {
        None = FinishingsSupported.None,
        Staple = FinishingsSupported.Staple,
        Punch = FinishingsSupported.Punch,
        Bind = FinishingsSupported.Bind,
        Fold = FinishingsSupported.Fold,
        StapleTopLeft = FinishingsSupported.StapleTopLeft,
        StapleTopRight = FinishingsSupported.StapleTopRight,
        StapleDualLeft = FinishingsSupported.StapleDualLeft,
        StapleDualTop = FinishingsSupported.StapleDualTop,
        StapleDualRight = FinishingsSupported.StapleDualRight,
        BindLeft = FinishingsSupported.BindLeft,
        BindTop = FinishingsSupported.BindTop,
        BindRight = FinishingsSupported.BindRight,
        PunchDualLeft = FinishingsSupported.PunchDualLeft,
        PunchDualTop = FinishingsSupported.PunchDualTop,
        PunchDualRight = FinishingsSupported.PunchDualRight,
        PunchTripleLeft = FinishingsSupported.PunchTripleLeft,
        PunchTripleTop = FinishingsSupported.PunchTripleTop,
        PunchTripleRight = FinishingsSupported.PunchTripleRight,
        PunchQuadLeft = FinishingsSupported.PunchQuadLeft,
        PunchQuadTop = FinishingsSupported.PunchQuadTop,
        PunchQuadRight = FinishingsSupported.PunchQuadRight,
        FoldHalf = FinishingsSupported.FoldHalf,
        FoldLetter = FinishingsSupported.FoldLetter,
        FoldZ = FinishingsSupported.FoldZ,
    }

    /// <summary>orientation-requested enum values.</summary>
    public enum OrientationRequest
    {
        Portrait = 3,
        Landscape = 4,
        ReverseLandscapeMinus270degree = 5,
        ReversePortraitMinus180degree = 6,
        None = 7,
    }

    /// <summary>print-quality enum values.</summary>
    public enum PrintQualityEnum
    {
        Draft = 3,
        Normal = 4,
        High = 5,
    }

    public static class DocumentFormat
    {
        public static ICollection<string> DocumentFormatList { get; } = ClearOnFirstAddList<string>.Create(
            "application/pdf", "application/octet-stream", "image/jpeg", "image/pwg-raster", "image/urf");
    }

    public static class JobCreation
    {
        public static ICollection<string> JobCreationAttributes { get; } = ClearOnFirstAddList<string>.Create(
            "copies", "finishings", "media", "media-col", "output-bin", "page-ranges", "print-color-mode",
            "print-quality", "print-scaling", "printer-resolution", "sides");
    }

    public static class PrintScaling
    {
        public static ICollection<string> ScalingSupported { get; } = ClearOnFirstAddList<string>.Create("auto", "auto-fit", "fill", "fit", "none");
    }

    /// <summary>One black toner marker.</summary>
    public static class Markers
    {
        public static ICollection<string> MarkerColors { get; } = ClearOnFirstAddList<string>.Create("#000000");
        public static ICollection<string> MarkerNames { get; } = ClearOnFirstAddList<string>.Create("Black Toner");
        public static ICollection<string> MarkerTypes { get; } = ClearOnFirstAddList<string>.Create("toner");
        public static ICollection<int> MarkerLevels { get; } = ClearOnFirstAddList<int>.Create(100);
        public static ICollection<int> MarkerHighLevels { get; } = ClearOnFirstAddList<int>.Create(100);
        public static ICollection<int> MarkerLowLevels { get; } = ClearOnFirstAddList<int>.Create(10);
    }

    public static class PrinterFirmware
    {
        public static ICollection<string> PrinterFirmwareName { get; } = ClearOnFirstAddList<string>.Create("firmware");
        public static ICollection<string> PrinterFirmwareStringVersion { get; } = ClearOnFirstAddList<string>.Create("11.14.14.15");
        public static ICollection<byte[]> PrinterFirmwareVersion { get; } = ClearOnFirstAddList<byte[]>.Create(new byte[] { 11, 14, 14, 15 });
    }
}
