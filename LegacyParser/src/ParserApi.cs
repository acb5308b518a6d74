/*
 * Declares the P/Invoke entry points of the native JobParser library, each using the C calling
 * convention. Strings cross the boundary as null-terminated UTF-8 through Utf8Marshaler. The
 * native page-property functions return a pointer to a page along with one out value per property.
 * The public GetFirstPageProperties and GetNextPageProperties overloads hide these behind a
 * PageProperties object. The class also supplies the font directory for ParserInit and the rule
 * that decides which processing statuses count as errors.
 */
namespace LegacyParser
{
    using System;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.IO;
    using System.Reflection;

    public class ParserApi
    {
        /// <summary>
        /// Native library name, resolved by the runtime's library loading rules; every import below
        /// uses it.
        /// </summary>
        private const string libraryName = "JobParser";

        /// <summary>
        /// Position passed to GetLibraryVersion by GetGhostScritpInfo.
        /// </summary>
        private const int ghostScriptIndex = 0;

        /// <summary>
        /// Native signature for a stream callback. A delegate of this type must be converted to a
        /// function pointer before SetModifierStreamCallback accepts it, and it must stay
        /// referenced for as long as native code may call it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool ModDeviceFilterCallback(IntPtr buffer, uint bufferLength, IntPtr parserInstanceHandle);

        /// <summary>
        /// Returns the handle and reports status through returnCode; LegacyParser treats any
        /// negative value as an error.
        /// </summary>
        [DllImport(libraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr ParserInit([In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "LegacyParser.Utf8Marshaler")] string fontDirectory, [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "LegacyParser.Utf8Marshaler")] string fontMap, out ParserReturnCode returnCode);

        [DllImport(libraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void ParserClose(IntPtr handle);

        /// <summary>
        /// buffLen tells the native side how many leading bytes of buffer are valid, so a partly
        /// filled array can be passed.
        /// </summary>
        [DllImport(libraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern ParserReturnCode ProcessData(IntPtr handle, byte[] buffer, int buffLen);

        [DllImport(libraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern ParserReturnCode FlushData(IntPtr handle);

        [DllImport(libraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetMode(IntPtr handle, bool renderJob, bool modifyJob);

        [DllImport(libraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetPageLimit(IntPtr handle, uint pageCountLimit);

        [DllImport(libraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetOutputDevice(IntPtr handle, [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "LegacyParser.Utf8Marshaler")] string device);

        [DllImport(libraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetParam(IntPtr handle, ParserParamType type, [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "LegacyParser.Utf8Marshaler")] string param, [In][MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "LegacyParser.Utf8Marshaler")] string value);

        [DllImport(libraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool SetModifierStreamCallback(IntPtr handle, IntPtr modificationCallback, IntPtr parserInstance);

        /// <summary>
        /// Arguments must stay in the native order. The public overload maps bitmapSizex and
        /// bitmapSizey to PaperWidth and PaperHeight.
        /// </summary>
        [DllImport(libraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GetFirstPageProperties(
            IntPtr handle,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "LegacyParser.Utf8Marshaler")]out StringBuilder parserName,
            out int pageNumber,
            out uint copies,
            out PageDuplex duplex,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "LegacyParser.Utf8Marshaler")]out StringBuilder paperName,
            out bool rendered,
            out int dpi,
            out uint bitmapSizex,
            out uint bitmapSizey,
            out bool colorSet,
            out bool color,
            out bool coverageValid,
            out double coverageC,
            out double coverageM,
            out double coverageY,
            out double coverageK,
            out double coverageGrey,
            out double coverageArea);

        /// <summary>
        /// Takes the pointer returned for the previous page and returns the next one; zero ends the
        /// list.
        /// </summary>
        [DllImport(libraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern IntPtr GetNextPageProperties(
            IntPtr handle,
            IntPtr page,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "LegacyParser.Utf8Marshaler")] out StringBuilder parserName,
            out int pageNumber,
            out uint copies,
            out PageDuplex duplex,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "LegacyParser.Utf8Marshaler")] out StringBuilder paperName,
            out bool rendered,
            out int dpi,
            out uint bitmapSizex,
            out uint bitmapSizey,
            out bool colorSet,
            out bool color,
            out bool coverageValid,
            out double coverageC,
            out double coverageM,
            out double coverageY,
            out double coverageK,
            out double coverageGrey,
            out double coverageArea);

        [DllImport(libraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetPrintingLanguagesCount(IntPtr handle);

        [DllImport(libraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetPrintingLanguageInfo(IntPtr handle, int language, out bool isUsed, out double version);

        /// <summary>
        /// The return value is decoded from UTF-8 by Utf8Marshaler. Since that marshaler frees only
        /// buffers it allocated itself, the native string is left to the library.
        /// </summary>
        [DllImport(libraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "LegacyParser.Utf8Marshaler")]
        public static extern string GetParserVersion();

        /// <summary>
        /// Reports the name and version of the library at the given position.
        /// </summary>
        [DllImport(libraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern void GetLibraryVersion(
            uint position,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "LegacyParser.Utf8Marshaler")] out string library,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "LegacyParser.Utf8Marshaler")] out string version);

        /// <summary>
        /// LegacyParser calls this in the finally block of both Parse and Render.
        /// </summary>
        [DllImport(libraryName, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        public static extern void FreeStaticSharedData();

        public static string FontPath
        {
            get
            {
                // Gives the assembly directory plus Font and a trailing separator, e.g. /app/Font/
                // on Unix. A null directory leaves the relative path Font/.
                return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? "", $"Font{Path.DirectorySeparatorChar}");
            }
        }

        /// <summary>
        /// Only Continue and PageLimitReached pass. Finished (0), NoError (2) and HeaderComplete
        /// (100) count as errors here, just like the negative codes.
        /// </summary>
        public static bool IsParserErrorCode(ParserReturnCode returnCode)
        {
            return returnCode != ParserReturnCode.Continue && returnCode != ParserReturnCode.PageLimitReached;
        }

        public static IntPtr GetFirstPageProperties(IntPtr handle, PageProperties page)
        {
            // The out arguments write straight into the page's fields, so the same object must not
            // be reused for a later page while a caller still holds it.
            var pointer = GetFirstPageProperties(handle, out page.ParserName, out page.PageNumber, out page.Copies, out page.Duplex, out page.PaperFormat, out page.IsRendered, out page.Dpi, out page.PaperWidth, out page.PaperHeight, out page.IsColorSet, out page.IsColor, out page.IsCoverageValid, out page.C, out page.M, out page.Y, out page.K, out page.Grey, out page.Area);
            return pointer;
        }

        public static IntPtr GetNextPageProperties(IntPtr handle, IntPtr pagePointer, PageProperties page)
        {
            var pointer = GetNextPageProperties(handle, pagePointer, out page.ParserName, out page.PageNumber, out page.Copies, out page.Duplex, out page.PaperFormat, out page.IsRendered, out page.Dpi, out page.PaperWidth, out page.PaperHeight, out page.IsColorSet, out page.IsColor, out page.IsCoverageValid, out page.C, out page.M, out page.Y, out page.K, out page.Grey, out page.Area);
            return pointer;
        }

        /// <summary>
        /// Formats the result as the library name, then " v", then the version; for example,
        /// library X at version 1.0 gives "X v1.0".
        /// </summary>
        public static string GetGhostScritpInfo()
        {
            GetLibraryVersion(ghostScriptIndex, out var library, out var version);
            return $"{library} v{version}";
        }
    }
}
