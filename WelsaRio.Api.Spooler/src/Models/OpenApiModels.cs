using System.ComponentModel.DataAnnotations;
using System.Runtime.Serialization;
using Newtonsoft.Json.Converters;
using System.Net.Http;
using Newtonsoft.Json;
using System.CodeDom.Compiler;

namespace WelsaRio.Api.Spooler.Models
{
    #pragma warning disable // Disable all warnings

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum PageSize
    {

        [System.Runtime.Serialization.EnumMember(Value = @"Unset")]
        MEDIA = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"A0")]
        A0 = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"A1")]
        A1 = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"A2")]
        A2 = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"A3")]
        A3 = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"A4")]
        A4 = 5,
        [System.Runtime.Serialization.EnumMember(Value = @"A5")]
        A5 = 6,
        [System.Runtime.Serialization.EnumMember(Value = @"A6")]
        A6 = 7,
        [System.Runtime.Serialization.EnumMember(Value = @"A7")]
        A7 = 8,
        [System.Runtime.Serialization.EnumMember(Value = @"A8")]
        A8 = 9,
        [System.Runtime.Serialization.EnumMember(Value = @"A9")]
        A9 = 10,
        [System.Runtime.Serialization.EnumMember(Value = @"A10")]
        A10 = 11,
        [System.Runtime.Serialization.EnumMember(Value = @"B0")]
        B0 = 12,
        [System.Runtime.Serialization.EnumMember(Value = @"B1")]
        B1 = 13,
        [System.Runtime.Serialization.EnumMember(Value = @"B2")]
        B2 = 14,
        [System.Runtime.Serialization.EnumMember(Value = @"B3")]
        B3 = 15,
        [System.Runtime.Serialization.EnumMember(Value = @"B4")]
        B4 = 16,
        [System.Runtime.Serialization.EnumMember(Value = @"B5")]
        B5 = 17,
        [System.Runtime.Serialization.EnumMember(Value = @"B6")]
        B6 = 18,
        [System.Runtime.Serialization.EnumMember(Value = @"B7")]
        B7 = 19,
        [System.Runtime.Serialization.EnumMember(Value = @"B8")]
        B8 = 20,
        [System.Runtime.Serialization.EnumMember(Value = @"B9")]
        B9 = 21,
        [System.Runtime.Serialization.EnumMember(Value = @"B10")]
        B10 = 22,
        [System.Runtime.Serialization.EnumMember(Value = @"C0")]
        C0 = 23,
        [System.Runtime.Serialization.EnumMember(Value = @"C1")]
        C1 = 24,
        [System.Runtime.Serialization.EnumMember(Value = @"C2")]
        C2 = 25,
        [System.Runtime.Serialization.EnumMember(Value = @"C3")]
        C3 = 26,
        [System.Runtime.Serialization.EnumMember(Value = @"C4")]
        C4 = 27,
        [System.Runtime.Serialization.EnumMember(Value = @"C5")]
        C5 = 28,
        [System.Runtime.Serialization.EnumMember(Value = @"C6")]
        C6 = 29,
        [System.Runtime.Serialization.EnumMember(Value = @"C7")]
        C7 = 30,
        [System.Runtime.Serialization.EnumMember(Value = @"C8")]
        C8 = 31,
        [System.Runtime.Serialization.EnumMember(Value = @"C9")]
        C9 = 32,
        [System.Runtime.Serialization.EnumMember(Value = @"C10")]
        C10 = 33,
        [System.Runtime.Serialization.EnumMember(Value = @"Letter")]
        Letter = 34,
        [System.Runtime.Serialization.EnumMember(Value = @"Legal")]
        Legal = 35,
        [System.Runtime.Serialization.EnumMember(Value = @"JuniorLegal")]
        JuniorLegal = 36,
        [System.Runtime.Serialization.EnumMember(Value = @"Ledger")]
        Ledger = 37,
        [System.Runtime.Serialization.EnumMember(Value = @"Tabloid")]
        Tabloid = 38,
        [System.Runtime.Serialization.EnumMember(Value = @"GovernmentLetter")]
        GovernmentLetter = 39,
        [System.Runtime.Serialization.EnumMember(Value = @"GovernmentLegal")]
        GovernmentLegal = 40,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum JobLanguage
    {

        [System.Runtime.Serialization.EnumMember(Value = @"Pjl")]
        Pjl = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"Pcl")]
        Pcl = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"PclXl")]
        PclXl = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"HpGl")]
        HpGl = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"Emf")]
        Emf = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"PostScript")]
        PostScript = 5,
        [System.Runtime.Serialization.EnumMember(Value = @"Pdf")]
        Pdf = 6,
        [System.Runtime.Serialization.EnumMember(Value = @"Prescribe")]
        Prescribe = 7,
        [System.Runtime.Serialization.EnumMember(Value = @"Rtl")]
        Rtl = 8,
        [System.Runtime.Serialization.EnumMember(Value = @"Pcl3Gui")]
        Pcl3Gui = 9,
        [System.Runtime.Serialization.EnumMember(Value = @"PclXlVu")]
        PclXlVu = 10,
        [System.Runtime.Serialization.EnumMember(Value = @"HiperC")]
        HiperC = 11,
        [System.Runtime.Serialization.EnumMember(Value = @"Qpdl")]
        Qpdl = 12,
        [System.Runtime.Serialization.EnumMember(Value = @"Escp")]
        Escp = 13,
        [System.Runtime.Serialization.EnumMember(Value = @"Rpcs")]
        Rpcs = 14,
        [System.Runtime.Serialization.EnumMember(Value = @"Cpca")]
        Cpca = 15,
        [System.Runtime.Serialization.EnumMember(Value = @"Zimf")]
        Zimf = 16,
        [System.Runtime.Serialization.EnumMember(Value = @"Xps")]
        Xps = 17,
        [System.Runtime.Serialization.EnumMember(Value = @"Tiff")]
        Tiff = 18,
        [System.Runtime.Serialization.EnumMember(Value = @"Cgm")]
        Cgm = 19,
        [System.Runtime.Serialization.EnumMember(Value = @"OceJob")]
        OceJob = 20,
        [System.Runtime.Serialization.EnumMember(Value = @"Rpdl")]
        Rpdl = 21,
        [System.Runtime.Serialization.EnumMember(Value = @"Splc")]
        Splc = 22,
        [System.Runtime.Serialization.EnumMember(Value = @"ZjStream")]
        ZjStream = 23,
        [System.Runtime.Serialization.EnumMember(Value = @"Xpif")]
        Xpif = 24,
        [System.Runtime.Serialization.EnumMember(Value = @"Jdf")]
        Jdf = 25,
        [System.Runtime.Serialization.EnumMember(Value = @"Spl")]
        Spl = 26,
        [System.Runtime.Serialization.EnumMember(Value = @"Ejl")]
        Ejl = 27,
        [System.Runtime.Serialization.EnumMember(Value = @"Other")]
        Other = 28,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum Punching
    {

        [System.Runtime.Serialization.EnumMember(Value = @"Unset")]
        NONE = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"LeftTwoHoles")]
        LeftTwoHoles = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"LeftThreeHoles")]
        LeftThreeHoles = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"LeftFourHoles")]
        LeftFourHoles = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"RightTwoHoles")]
        RightTwoHoles = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"RightThreeHoles")]
        RightThreeHoles = 5,
        [System.Runtime.Serialization.EnumMember(Value = @"RightFourHoles")]
        RightFourHoles = 6,
        [System.Runtime.Serialization.EnumMember(Value = @"TopTwoHoles")]
        TopTwoHoles = 7,
        [System.Runtime.Serialization.EnumMember(Value = @"TopThreeHoles")]
        TopThreeHoles = 8,
        [System.Runtime.Serialization.EnumMember(Value = @"TopFourHoles")]
        TopFourHoles = 9,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum Stapling
    {

        [System.Runtime.Serialization.EnumMember(Value = @"Unset")]
        NONE = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"TopLeftOneStaple")]
        TopLeftOneStaple = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"TopRightOneStaple")]
        TopRightOneStaple = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"TopTwoStaples")]
        TopTwoStaples = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"LeftTwoStaples")]
        LeftTwoStaples = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"RightTwoStaples")]
        RightTwoStaples = 5,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum SideFinishingOption
    {

        [System.Runtime.Serialization.EnumMember(Value = @"Unset")]
        NONE = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"Duplex")]
        Duplex = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"Simplex")]
        Simplex = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"DuplexLongEdge")]
        DuplexLongEdge = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"DuplexShortEdge")]
        DuplexShortEdge = 4,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum Vendor
    {

        [System.Runtime.Serialization.EnumMember(Value = @"Unknown")]
        Unknown = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"SyvozaJalnevo")]
        SyvozaJalnevo = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"Xerox")]
        Xerox = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"Epson")]
        Epson = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"Toshiba")]
        Toshiba = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"Sharp")]
        Sharp = 5,
        [System.Runtime.Serialization.EnumMember(Value = @"Ricoh")]
        Ricoh = 6,
        [System.Runtime.Serialization.EnumMember(Value = @"Samsung")]
        Samsung = 7,
        [System.Runtime.Serialization.EnumMember(Value = @"Develop")]
        Develop = 8,
        [System.Runtime.Serialization.EnumMember(Value = @"Olivetti")]
        Olivetti = 9,
        [System.Runtime.Serialization.EnumMember(Value = @"FujiXerox")]
        FujiXerox = 10,
        [System.Runtime.Serialization.EnumMember(Value = @"FujiXeroxXcp")]
        FujiXeroxXcp = 11,
        [System.Runtime.Serialization.EnumMember(Value = @"FujifilmBi")]
        FujifilmBi = 12,
        [System.Runtime.Serialization.EnumMember(Value = @"FujifilmBiAip7")]
        FujifilmBiAip7 = 13,
        [System.Runtime.Serialization.EnumMember(Value = @"Oki")]
        Oki = 14,
        [System.Runtime.Serialization.EnumMember(Value = @"Lexmark")]
        Lexmark = 15,
        [System.Runtime.Serialization.EnumMember(Value = @"HP")]
        HP = 16,
        [System.Runtime.Serialization.EnumMember(Value = @"Be3D")]
        Be3D = 17,
        [System.Runtime.Serialization.EnumMember(Value = @"OkiSxp")]
        OkiSxp = 18,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "13.20.0.0 (NJsonSchema v10.9.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum WatermarkPosition
    {

        [System.Runtime.Serialization.EnumMember(Value = @"TopLeft")]
        TopLeft = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"TopCenter")]
        TopCenter = 1,

        [System.Runtime.Serialization.EnumMember(Value = @"TopRight")]
        TopRight = 2,
        [System.Runtime.Serialization.EnumMember(Value = @"MiddleLeft")]
        MiddleLeft = 3,
        [System.Runtime.Serialization.EnumMember(Value = @"MiddleCenter")]
        MiddleCenter = 4,
        [System.Runtime.Serialization.EnumMember(Value = @"MiddleRight")]
        MiddleRight = 5,
        [System.Runtime.Serialization.EnumMember(Value = @"BottomLeft")]
        BottomLeft = 6,
        [System.Runtime.Serialization.EnumMember(Value = @"BottomCenter")]
        BottomCenter = 7,
        [System.Runtime.Serialization.EnumMember(Value = @"BottomRight")]
        BottomRight = 8,
    }
}

#pragma warning restore  // Enable all warnings
