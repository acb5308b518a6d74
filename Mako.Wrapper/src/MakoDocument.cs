/*
 * Wraps one native document handle and forwards each query to the matching MakoDll function. The
 * page-indexed methods first query the page count again, so an index past the end raises a managed
 * exception before any native page lookup. Dispose closes the handle.
 */
using System;

namespace Mako.Wrapper
{
    public class MakoDocument : IMakoDocument
    {
        private readonly IntPtr handle;

        public MakoDocument(IntPtr documentHandle) {
            this.handle = documentHandle;
        }

        public int GetPageCount() {
            return MakoDll.fnGetPageCount(handle);
        }

        public int GetColorPageCount() {
            return MakoDll.fnGetColorPageCount(handle);
        }

        public bool IsPageColor(int pageIndex) {
            // Example: in a 3-page document, indexes 0 to 2 pass and 3 throws. The count is
            // fetched from the native side on every call.
            if(pageIndex >= MakoDll.fnGetPageCount(handle))
            {
                throw new ArgumentOutOfRangeException(nameof(pageIndex));
            }
            return MakoDll.fnIsPageColor(handle, pageIndex);
        }

        public MakoSize GetPageSize(int pageIndex) {
            if (pageIndex >= MakoDll.fnGetPageCount(handle))
            {
                throw new ArgumentOutOfRangeException(nameof(pageIndex));
            }
            // Width and height are fetched in two separate native calls and returned without unit
            // conversion.
            return new MakoSize()
            {
                width = MakoDll.fnGetPageWidth(handle, pageIndex),
                height = MakoDll.fnGetPageHeight(handle, pageIndex)
            };
        }

        public bool IsDocumentDuplex() {
            return MakoDll.fnGetDuplex(handle);
        }

        public int GetCopiesCount() {
            return MakoDll.fnGetCopiesCount(handle);
        }

        /// <summary>
        /// This releases the handle that fnOpenDocument returned; any later query would pass the
        /// closed handle.
        /// </summary>
        public void Dispose() {
            MakoDll.fnCloseDocument(handle);
        }
    }
}
