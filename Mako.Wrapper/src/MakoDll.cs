/*
 * Declares the entry points of the native MakoWrapper library through P/Invoke with the cdecl
 * calling convention. Handles are opaque pointers. fnOpenAssemblyWithFormat fills in an assembly
 * handle, and fnOpenDocument returns a document handle from it. Per-document queries take that
 * handle until fnCloseDocument, and fnCloseAssembly releases the assembly. MakoInstance calls
 * fnInitialize when it is created and fnShutdown when it shuts down.
 */
using System;
using System.Runtime.InteropServices;

namespace Mako.Wrapper
{
    public static class MakoDll
    {
        /// <summary>
        /// The runtime resolves this name by its usual native library probing, adding the platform
        /// prefix and extension where needed. If the library is missing, the first call throws
        /// DllNotFoundException.
        /// </summary>
        private const string libraryName = "MakoWrapper";

        [DllImport(libraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int fnGetThumbnail(IntPtr assemblyHandle, int pageIndex, int dpi, [MarshalAs(UnmanagedType.LPStr)] string outputFilePath);

        /// <summary>
        /// FileFormat and ModificationOptions are passed by value, so the enum ordinals and the
        /// struct's field order and types define what the native side receives.
        /// </summary>
        [DllImport(libraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int fnModifyJobStream(FileFormat inputFormat, FileFormat outputFormat, ModificationOptions modificationOptions);


        /// <summary>
        /// The return value is marshalled as a one-byte bool.
        /// </summary>
        [DllImport(libraryName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool fnInitialize();

        [DllImport(libraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void fnShutdown();

        /// <summary>
        /// The path is marshalled as a null-terminated ANSI string. The handle is written back
        /// through the ref parameter, and MakoInstance.Open reads any non-zero return as failure.
        /// </summary>
        [DllImport(libraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int fnOpenAssemblyWithFormat([MarshalAs(UnmanagedType.LPStr)] string assemblyFile, FileFormat format, ref IntPtr assemblyHandle);

        [DllImport(libraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void fnCloseAssembly(IntPtr assemblyHandle);

        /// <summary>
        /// Unlike fnOpenAssemblyWithFormat, this returns the handle directly and gives no status
        /// code.
        /// </summary>
        [DllImport(libraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr fnOpenDocument(IntPtr assemblyHandle, int documentIndex, bool skipColorAnalysis);

        [DllImport(libraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern void fnCloseDocument(IntPtr documentHandle);

        [DllImport(libraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int fnGetPageCount(IntPtr documentHandle);

        [DllImport(libraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int fnGetColorPageCount(IntPtr documentHandle);

        /// <summary>
        /// Width and height come from two separate calls, which MakoDocument.GetPageSize combines.
        /// </summary>
        [DllImport(libraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern double fnGetPageWidth(IntPtr documentHandle, int pageIndex);

        [DllImport(libraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern double fnGetPageHeight(IntPtr documentHandle, int pageIndex);

        [DllImport(libraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool fnIsPageColor(IntPtr documentHandle, int pageIndex);

        [DllImport(libraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern bool fnGetDuplex(IntPtr documentHandle);

        [DllImport(libraryName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int fnGetCopiesCount(IntPtr documentHandle);
    }
}
