/*
 * Wraps a native assembly handle and passes it to each native call. Documents are returned as new
 * handle wrappers, and Dispose closes the assembly handle.
 */
using System;

namespace Mako.Wrapper
{
    public class MakoAssembly : IMakoAssembly
    {
        private readonly IntPtr handle;

        public MakoAssembly(IntPtr handle)
        {
            this.handle = handle;
        }

        /// <summary>
        /// Each call opens a new native document handle, so each returned document needs its own
        /// Dispose.
        /// </summary>
        public IMakoDocument GetDocument(bool skipColorAnalysis = false, int documentIndex = 0) {
            var documentHandle = MakoDll.fnOpenDocument(handle, documentIndex, skipColorAnalysis);

            return new MakoDocument(documentHandle);
        }

        public bool SaveThumbnail(string outputFilePath, int dpi, int pageIndex = 0) {

            // A native result code of 0 means success; any other code gives false rather than an
            // exception.
            return MakoDll.fnGetThumbnail(handle, pageIndex, dpi, outputFilePath) == 0;
        }

        public void Dispose() {
            MakoDll.fnCloseAssembly(handle);
        }
    }
}
