/*
 * Settings passed by value to the native job-stream modification: optional resizing by edge
 * lengths, optional orientation, and a page range.
 */
using System;

namespace Mako.Wrapper
{
    public enum PageOrientation
    {
        Portrait,
        Landscape
    }

    public struct PageRange
    {
        public Int32 start;
        public Int32 end;
    }

    public struct ModificationOptions
    {
        public bool doSize;
        public double longEdge;
        public double shortEdge;

        public bool doOrientation;
        public PageOrientation orientation;

        public PageRange pageRange;
    }
}
