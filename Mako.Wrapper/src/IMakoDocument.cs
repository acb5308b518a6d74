/*
 * Read-only queries on one document: page count and sizes, colour pages, duplex and copies.
 */
using System;

namespace Mako.Wrapper
{
    public interface IMakoDocument : IDisposable
    {
        MakoSize GetPageSize(int pageIndex);
        int GetPageCount();
        int GetColorPageCount();
        bool IsPageColor(int pageIndex);
        bool IsDocumentDuplex();
        int GetCopiesCount();
    }
}
