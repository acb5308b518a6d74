/*
 * Contract for an opened file that yields documents by index and saves page thumbnails to disk.
 */
using System;

namespace Mako.Wrapper
{
    public interface IMakoAssembly : IDisposable
    {
        IMakoDocument GetDocument(bool skipColorAnalysis = false, int documentIndex = 0);
        bool SaveThumbnail(string outputFilePath, int dpi, int pageIndex = 0);
    }
}
