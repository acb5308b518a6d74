/*
 * Translates JobLanguage values to and from text, using each listed member's own name as its
 * string, so JobLanguage.PostScript is written as "PostScript" and read back as
 * JobLanguage.PostScript. The two switches list the same 34 names in the same order. A member
 * added to the enum needs a case in both, or it serializes to null and its string parses to null.
 */
namespace WelsaRio.Api.JobService.Models
{
    internal static class JobLanguageEnumExtension
    {
        /// <summary>
        /// Null in, null out, so an unset optional language is not turned into text; a present
        /// value is unwrapped and passed to the overload below.
        /// </summary>
        internal static string ToSerializedValue(this JobLanguage? value)
        {
            return value == null ? (string) null : value.Value.ToSerializedValue();
        }

        internal static string ToSerializedValue(this JobLanguage value)
        {
            // Each case returns a fixed literal, so the output depends only on this table and not
            // on the enum's own formatting.
            switch( value )
            {
                case JobLanguage.Pjl:
                    return "Pjl";
                case JobLanguage.Pcl:
                    return "Pcl";
                // PclXl and PclXlVu are separate members with separate strings; each case compares
                // the whole value, so one never matches the other as a prefix.
                case JobLanguage.PclXl:
                    return "PclXl";
                case JobLanguage.HpGl:
                    return "HpGl";
                case JobLanguage.Emf:
                    return "Emf";
                case JobLanguage.PostScript:
                    return "PostScript";
                case JobLanguage.Pdf:
                    return "Pdf";
                case JobLanguage.Prescribe:
                    return "Prescribe";
                case JobLanguage.Rtl:
                    return "Rtl";
                // Pcl3Gui here and Pcl3 further down are likewise distinct. Casing is part of each
                // string too, as in "HpGl" and "ZjStream".
                case JobLanguage.Pcl3Gui:
                    return "Pcl3Gui";
                case JobLanguage.PclXlVu:
                    return "PclXlVu";
                case JobLanguage.HiperC:
                    return "HiperC";
                case JobLanguage.Qpdl:
                    return "Qpdl";
                case JobLanguage.Escp:
                    return "Escp";
                case JobLanguage.Rpcs:
                    return "Rpcs";
                case JobLanguage.Cpca:
                    return "Cpca";
                case JobLanguage.Zimf:
                    return "Zimf";
                case JobLanguage.Xps:
                    return "Xps";
                case JobLanguage.Tiff:
                    return "Tiff";
                case JobLanguage.Cgm:
                    return "Cgm";
                case JobLanguage.OceJob:
                    return "OceJob";
                case JobLanguage.Rpdl:
                    return "Rpdl";
                case JobLanguage.Splc:
                    return "Splc";
                case JobLanguage.ZjStream:
                    return "ZjStream";
                case JobLanguage.Xpif:
                    return "Xpif";
                case JobLanguage.Jdf:
                    return "Jdf";
                case JobLanguage.Spl:
                    return "Spl";
                case JobLanguage.Ejl:
                    return "Ejl";
                // Other is an ordinary member with its own string, not a fallback; values with no
                // case do not map to it but reach the null return below.
                case JobLanguage.Other:
                    return "Other";
                case JobLanguage.Pcl3:
                    return "Pcl3";
                case JobLanguage.Xcpt:
                    return "Xcpt";
                case JobLanguage.MakoPcl:
                    return "MakoPcl";
                case JobLanguage.GenericText:
                    return "GenericText";
                case JobLanguage.LavaFlow:
                    return "LavaFlow";
            }
            // Reached for a number cast to JobLanguage that matches no listed member, which
            // serializes to null.
            return null;
        }

        /// <summary>
        /// Declared as an extension on string, so it is called on the text itself and returns a
        /// nullable result instead of throwing.
        /// </summary>
        internal static JobLanguage? ParseJobLanguage(this string value)
        {
            // Matching is ordinal and case-sensitive: "pdf" or "PDF" returns null, not
            // JobLanguage.Pdf, and a null string matches no case.
            switch( value )
            {
                case "Pjl":
                    return JobLanguage.Pjl;
                case "Pcl":
                    return JobLanguage.Pcl;
                case "PclXl":
                    return JobLanguage.PclXl;
                case "HpGl":
                    return JobLanguage.HpGl;
                case "Emf":
                    return JobLanguage.Emf;
                case "PostScript":
                    return JobLanguage.PostScript;
                case "Pdf":
                    return JobLanguage.Pdf;
                case "Prescribe":
                    return JobLanguage.Prescribe;
                case "Rtl":
                    return JobLanguage.Rtl;
                case "Pcl3Gui":
                    return JobLanguage.Pcl3Gui;
                case "PclXlVu":
                    return JobLanguage.PclXlVu;
                case "HiperC":
                    return JobLanguage.HiperC;
                case "Qpdl":
                    return JobLanguage.Qpdl;
                case "Escp":
                    return JobLanguage.Escp;
                case "Rpcs":
                    return JobLanguage.Rpcs;
                case "Cpca":
                    return JobLanguage.Cpca;
                case "Zimf":
                    return JobLanguage.Zimf;
                case "Xps":
                    return JobLanguage.Xps;
                case "Tiff":
                    return JobLanguage.Tiff;
                case "Cgm":
                    return JobLanguage.Cgm;
                case "OceJob":
                    return JobLanguage.OceJob;
                case "Rpdl":
                    return JobLanguage.Rpdl;
                case "Splc":
                    return JobLanguage.Splc;
                case "ZjStream":
                    return JobLanguage.ZjStream;
                case "Xpif":
                    return JobLanguage.Xpif;
                case "Jdf":
                    return JobLanguage.Jdf;
                case "Spl":
                    return JobLanguage.Spl;
                case "Ejl":
                    return JobLanguage.Ejl;
                case "Other":
                    return JobLanguage.Other;
                case "Pcl3":
                    return JobLanguage.Pcl3;
                case "Xcpt":
                    return JobLanguage.Xcpt;
                case "MakoPcl":
                    return JobLanguage.MakoPcl;
                case "GenericText":
                    return JobLanguage.GenericText;
                case "LavaFlow":
                    return JobLanguage.LavaFlow;
            }
            // Unrecognized text yields null rather than an exception, so a caller must check the
            // result before reading .Value.
            return null;
        }
    }
}
