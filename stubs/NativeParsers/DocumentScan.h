// Shared part of the two native stand-ins in this folder: libMakoWrapper (for the commercial
// document SDK behind 009_MakoWrapper) and libJobParser (for the job parser library behind
// 006_LegacyParser). Neither real library can be had; this code only reads what a job plainly
// states and does no rendering.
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

    // Writes a white one-bit PNG of the given size in points at dpi; false when it cannot.
    bool WriteBlankPng(const std::string& path, double width, double height, int dpi);

    // A4 in points, for a preview of a job that states no page size.
    constexpr double DefaultWidth = 595;
    constexpr double DefaultHeight = 842;
}
