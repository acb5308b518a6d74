// Stand-in for libMakoWrapper, the native bridge to a commercial document SDK (a renderer and
// document analyser) that cannot be had here. It exports exactly the entry points that
// Mako.Wrapper's MakoDll imports. It opens PDF, PostScript/EPS, XPS, PCL XL and PCL 5 jobs and
// reports what they plainly state (DocumentScan.cpp); it does not render: a thumbnail is a blank
// white PNG of the page's size. A modified job stream gets the page size and orientation asked
// for in PDF, PostScript and PCL 5 (in its own format: the output format is not converted to);
// the page range is not applied, and XPS and PCL XL pass through unchanged.
#include "DocumentScan.h"

#include <cctype>
#include <cstdint>
#include <unistd.h>

#define EXPORT extern "C" __attribute__((visibility("default")))

namespace
{
    // Page sizes go out in 1/96 inch.
    constexpr double UnitsPerPoint = 96.0 / 72.0;

    // fnOpenAssemblyWithFormat results other than 0.
    constexpr int32_t CannotReadFile = 1;
    constexpr int32_t FormatNotSupported = 2;
    constexpr int32_t NotInThisFormat = 3;

    // fnGetThumbnail results other than 0.
    constexpr int32_t NoSuchPage = 1;
    constexpr int32_t CannotWriteImage = 2;

    struct Assembly
    {
        scan::DocumentInfo document;
    };

    struct Document
    {
        const scan::DocumentInfo* info;
        bool skipColorAnalysis;
    };

    // The FileFormat values of Mako.Wrapper: PDF, XPS, PS, EPS, SVG, PCL5, PCLXL, IJPDS, PPML, OXPS.
    scan::Kind KindOf(int32_t format)
    {
        switch (format)
        {
        case 0: return scan::Kind::Pdf;
        case 1: case 9: return scan::Kind::Xps;
        case 2: case 3: return scan::Kind::PostScript;
        case 5: return scan::Kind::Pcl;
        case 6: return scan::Kind::PclXl;
        default: return scan::Kind::Unknown;
        }
    }

    const scan::PageInfo* PageOf(void* document, int32_t page)
    {
        auto* doc = static_cast<Document*>(document);
        return doc != nullptr && page >= 0 && page < static_cast<int32_t>(doc->info->pages.size()) ? &doc->info->pages[page] : nullptr;
    }

    // Mirrors the engine's options passed by value; field order matches ModificationOptions.
    struct PageRange
    {
        int32_t start;
        int32_t end;
    };

    struct ModificationOptions
    {
        int32_t doSize;
        double longEdge;
        double shortEdge;
        int32_t doOrientation;
        int32_t orientation;
        PageRange pageRange;
    };
}

EXPORT uint8_t fnInitialize()
{
    return 1;
}

EXPORT void fnShutdown()
{
}

EXPORT int32_t fnOpenAssemblyWithFormat(const char* file, int32_t format, void** assembly)
{
    *assembly = nullptr;
    std::string data;
    if (file == nullptr || !scan::ReadFile(file, data))
    {
        return CannotReadFile;
    }
    scan::Kind kind = KindOf(format);
    if (kind == scan::Kind::Unknown)
    {
        return FormatNotSupported;
    }
    scan::DocumentInfo document = scan::ScanJob(data, true);
    if (document.kind != kind)
    {
        return NotInThisFormat;
    }
    *assembly = new Assembly{document};
    return 0;
}

EXPORT void fnCloseAssembly(void* assembly)
{
    delete static_cast<Assembly*>(assembly);
}

EXPORT void* fnOpenDocument(void* assembly, int32_t documentIndex, int32_t skipColorAnalysis)
{
    // An assembly holds one document.
    return assembly == nullptr || documentIndex != 0 ? nullptr : new Document{&static_cast<Assembly*>(assembly)->document, skipColorAnalysis != 0};
}

EXPORT void fnCloseDocument(void* document)
{
    delete static_cast<Document*>(document);
}

EXPORT int32_t fnGetPageCount(void* document)
{
    return document == nullptr ? 0 : static_cast<int32_t>(static_cast<Document*>(document)->info->pages.size());
}

EXPORT int32_t fnIsPageColor(void* document, int32_t page)
{
    const scan::PageInfo* info = PageOf(document, page);
    return info != nullptr && !static_cast<Document*>(document)->skipColorAnalysis && info->color;
}

EXPORT int32_t fnGetColorPageCount(void* document)
{
    int32_t count = 0;
    for (int32_t page = 0; page < fnGetPageCount(document); ++page)
    {
        count += fnIsPageColor(document, page);
    }
    return count;
}

EXPORT double fnGetPageWidth(void* document, int32_t page)
{
    const scan::PageInfo* info = PageOf(document, page);
    return info == nullptr ? 0 : info->width * UnitsPerPoint;
}

EXPORT double fnGetPageHeight(void* document, int32_t page)
{
    const scan::PageInfo* info = PageOf(document, page);
    return info == nullptr ? 0 : info->height * UnitsPerPoint;
}

EXPORT int32_t fnGetDuplex(void* document)
{
    return document != nullptr && static_cast<Document*>(document)->info->duplex;
}

EXPORT int32_t fnGetCopiesCount(void* document)
{
    return document == nullptr ? 0 : static_cast<Document*>(document)->info->copies;
}

EXPORT int32_t fnGetThumbnail(void* assembly, int32_t pageIndex, int32_t dpi, const char* outputPath)
{
    auto* owner = static_cast<Assembly*>(assembly);
    if (owner == nullptr || pageIndex < 0 || pageIndex >= static_cast<int32_t>(owner->document.pages.size()))
    {
        return NoSuchPage;
    }
    const scan::PageInfo& page = owner->document.pages[pageIndex];
    bool sized = page.width > 0 && page.height > 0;
    return scan::WriteBlankPng(outputPath, sized ? page.width : scan::DefaultWidth, sized ? page.height : scan::DefaultHeight, dpi)
               ? 0
               : CannotWriteImage;
}

// The job comes on standard input and goes to standard output as the caller encodes it: two hex
// digits a byte, white space between them skipped.
EXPORT int32_t fnModifyJobStream(int32_t inputFormat, int32_t outputFormat, ModificationOptions options)
{
    (void)outputFormat;
    std::string job;
    char buffer[65536];
    ssize_t count;
    int high = -1;
    while ((count = read(STDIN_FILENO, buffer, sizeof buffer)) > 0)
    {
        for (ssize_t i = 0; i < count; ++i)
        {
            unsigned char c = buffer[i];
            if (!std::isxdigit(c))
            {
                if (!std::isspace(c))
                {
                    return 1;
                }
                continue;
            }
            int digit = std::isdigit(c) ? c - '0' : std::toupper(c) - 'A' + 10;
            if (high < 0)
            {
                high = digit;
                continue;
            }
            job.push_back(static_cast<char>(high << 4 | digit));
            high = -1;
        }
    }
    if (count < 0)
    {
        return 1;
    }
    double edgeScale = options.doSize ? 1 / UnitsPerPoint : 0;
    job = scan::ModifyJob(job, KindOf(inputFormat), options.longEdge * edgeScale, options.shortEdge * edgeScale,
                          options.doOrientation ? options.orientation : -1);
    std::string hex;
    for (unsigned char c : job)
    {
        hex += "0123456789ABCDEF"[c >> 4];
        hex += "0123456789ABCDEF"[c & 15];
    }
    for (size_t written = 0; written < hex.size();)
    {
        ssize_t n = write(STDOUT_FILENO, hex.data() + written, hex.size() - written);
        if (n <= 0)
        {
            return 1;
        }
        written += n;
    }
    return 0;
}
