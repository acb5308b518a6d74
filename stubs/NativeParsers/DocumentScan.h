// Shared part of the two native stand-ins in this folder: libMakoWrapper (for the commercial
// document SDK behind Mako.Wrapper) and libJobParser (for the job parser library behind
// LegacyParser). Neither real library can be had; this code reads what a job plainly states,
// rewrites the page size and orientation it states, and does no rendering.
#pragma once

#include <string>
#include <vector>

namespace scan
{
    enum class Kind
    {
        Unknown,
        Pdf,
        PostScript,
        Xps,
        PclXl,
        Pcl
    };

    // Sizes are in points (1/72 inch); zero means the job does not state the size.
    struct PageInfo
    {
        double width = 0;
        double height = 0;
        bool color = false;
    };

    struct DocumentInfo
    {
        Kind kind = Kind::Unknown;
        std::vector<PageInfo> pages;
        int copies = 1;
        bool duplex = false;
    };

    bool ReadFile(const std::string& path, std::string& data);

    // Reads an optional PJL header, recognises the page description language that follows and
    // reports its pages, page sizes, colour, copies and duplex as far as the job states them.
    DocumentInfo ScanJob(const std::string& data, bool colorAnalysis);

    // The job with each page set to the edges asked for (in points, the page keeping its shape; 0
    // keeps an edge) and, for an orientation of 0 (portrait) or 1 (landscape), turned to it: PDF
    // MediaBox and Rotate, PostScript PageSize and Orientation, PCL 5 page size and orientation
    // commands. A job of another kind, or not of the kind given, comes back as it was.
    std::string ModifyJob(const std::string& data, Kind kind, double longEdge, double shortEdge, int orientation);

    // Writes a white one-bit PNG of the given size in points at dpi; false when it cannot.
    bool WriteBlankPng(const std::string& path, double width, double height, int dpi);

    // A4 in points, for a preview of a job that states no page size.
    constexpr double DefaultWidth = 595;
    constexpr double DefaultHeight = 842;
}
