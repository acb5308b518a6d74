// Stand-in for libJobParser, the native job parser and renderer behind LegacyParser (and the
// spooler's PclXpsJobModifier), which cannot be had here. It exports the entry points those
// callers use. Parsing reports what the job plainly states (DocumentScan.cpp: PJL, PCL 5 and the
// formats it may carry); rendering writes a blank white PNG of the first page's size (A4 when
// the job states none); modification mode hands every chunk back unchanged through the stream
// callback, so modifier parameters are accepted but not applied. It needs no fonts or ICC profile.
#include "DocumentScan.h"

#include <cmath>
#include <cstdint>
#include <cstdlib>
#include <string>

#define EXPORT extern "C" __attribute__((visibility("default")))

namespace
{
    // ParserReturnCode values of LegacyParser.
    constexpr int32_t Continue = 1;
    constexpr int32_t NoError = 2;
    constexpr int32_t CannotWriteToOutputFileError = -7;
    constexpr int32_t ProcessingAborted = -400;

    const char* const ParserName = "JobParser stand-in";

    using StreamCallback = int32_t (*)(const void* buffer, uint32_t length, void* context);

    struct Parser
    {
        std::string data;
        std::string device = "none";
        std::string outputFile;
        int dpi = 72;
        bool modify = false;
        StreamCallback callback = nullptr;
        void* callbackContext = nullptr;
        scan::DocumentInfo document;
        bool rendered = false;
        std::string paperName;
    };

    std::string PaperName(const scan::PageInfo& page)
    {
        long width = std::lround(page.width);
        long height = std::lround(page.height);
        return width == 595 && height == 842 ? "A4" : width == 842 && height == 1191 ? "A3" : width == 612 && height == 792 ? "Letter" : "";
    }

    // Fills the out values of page index; a null cursor means there is no such page.
    void* FillPage(Parser* parser, size_t index, char** parserName, int32_t* pageNumber, uint32_t* copies,
                   uint32_t* duplex, char** paperName, int32_t* rendered, int32_t* dpi, uint32_t* width,
                   uint32_t* height, int32_t* colorSet, int32_t* color, int32_t* coverageValid, double* c,
                   double* m, double* y, double* k, double* grey, double* area)
    {
        bool exists = parser != nullptr && index < parser->document.pages.size();
        scan::PageInfo page = exists ? parser->document.pages[index] : scan::PageInfo{};
        if (parser != nullptr)
        {
            parser->paperName = PaperName(page);
        }
        *parserName = const_cast<char*>(ParserName);
        *paperName = const_cast<char*>(parser != nullptr ? parser->paperName.c_str() : "");
        *pageNumber = static_cast<int32_t>(index + 1);
        *copies = exists ? parser->document.copies : 0;
        // PageDuplex: None, NextPageSide, FrontPageSide, BackPageSide.
        *duplex = exists && parser->document.duplex ? (index % 2 == 0 ? 2 : 3) : 0;
        *rendered = exists && index == 0 && parser->rendered;
        *dpi = *rendered ? parser->dpi : 0;
        // Paper sizes go out in whole millimetres.
        *width = static_cast<uint32_t>(std::lround(page.width / 72 * 25.4));
        *height = static_cast<uint32_t>(std::lround(page.height / 72 * 25.4));
        *colorSet = exists;
        *color = page.color;
        *coverageValid = 0;
        *c = *m = *y = *k = *grey = *area = 0;
        return exists ? reinterpret_cast<void*>(index + 1) : nullptr;
    }
}

EXPORT void* ParserInit(const char* fontDirectory, const char* fontMap, int32_t* returnCode)
{
    (void)fontDirectory;
    (void)fontMap;
    *returnCode = NoError;
    return new Parser();
}

EXPORT void ParserClose(void* handle)
{
    delete static_cast<Parser*>(handle);
}

EXPORT const char* GetParserVersion()
{
    return "JobParser stand-in 1.0";
}

EXPORT int32_t SetOutputDevice(void* handle, const char* device)
{
    std::string name = device == nullptr ? "" : device;
    if (name != "none" && name != "png")
    {
        return 0;
    }
    static_cast<Parser*>(handle)->device = name;
    return 1;
}

EXPORT int32_t SetParam(void* handle, uint32_t type, const char* name, const char* value)
{
    (void)type;
    auto* parser = static_cast<Parser*>(handle);
    std::string key = name == nullptr ? "" : name;
    if (key == "outfile")
    {
        parser->outputFile = value == nullptr ? "" : value;
    }
    else if (key == "dpi")
    {
        parser->dpi = value == nullptr ? 0 : std::atoi(value);
    }
    return 1;
}

EXPORT int32_t SetPageLimit(void* handle, uint32_t pageCountLimit)
{
    (void)handle;
    (void)pageCountLimit;
    return 1;
}

EXPORT int32_t SetMode(void* handle, int32_t renderJob, int32_t modifyJob)
{
    (void)renderJob;
    static_cast<Parser*>(handle)->modify = modifyJob != 0;
    return 1;
}

EXPORT int32_t SetModifierStreamCallback(void* handle, StreamCallback callback, void* context)
{
    auto* parser = static_cast<Parser*>(handle);
    parser->callback = callback;
    parser->callbackContext = context;
    return 1;
}

EXPORT int32_t ProcessData(void* handle, const uint8_t* buffer, int32_t length)
{
    auto* parser = static_cast<Parser*>(handle);
    if (parser->modify)
    {
        return parser->callback == nullptr || parser->callback(buffer, static_cast<uint32_t>(length), parser->callbackContext)
                   ? Continue
                   : ProcessingAborted;
    }
    parser->data.append(reinterpret_cast<const char*>(buffer), length);
    return Continue;
}

EXPORT int32_t FlushData(void* handle)
{
    auto* parser = static_cast<Parser*>(handle);
    if (parser->modify)
    {
        return NoError;
    }
    parser->document = scan::ScanJob(parser->data, true);
    parser->data.clear();
    if (parser->device != "png")
    {
        return NoError;
    }
    scan::PageInfo first = parser->document.pages.empty() ? scan::PageInfo{} : parser->document.pages.front();
    bool sized = first.width > 0 && first.height > 0;
    parser->rendered = scan::WriteBlankPng(parser->outputFile, sized ? first.width : scan::DefaultWidth,
                                           sized ? first.height : scan::DefaultHeight, parser->dpi);
    return parser->rendered ? NoError : CannotWriteToOutputFileError;
}

EXPORT void* GetFirstPageProperties(void* handle, char** parserName, int32_t* pageNumber, uint32_t* copies,
                                    uint32_t* duplex, char** paperName, int32_t* rendered, int32_t* dpi,
                                    uint32_t* width, uint32_t* height, int32_t* colorSet, int32_t* color,
                                    int32_t* coverageValid, double* c, double* m, double* y, double* k,
                                    double* grey, double* area)
{
    return FillPage(static_cast<Parser*>(handle), 0, parserName, pageNumber, copies, duplex, paperName, rendered,
                    dpi, width, height, colorSet, color, coverageValid, c, m, y, k, grey, area);
}

EXPORT void* GetNextPageProperties(void* handle, void* cursor, char** parserName, int32_t* pageNumber,
                                   uint32_t* copies, uint32_t* duplex, char** paperName, int32_t* rendered,
                                   int32_t* dpi, uint32_t* width, uint32_t* height, int32_t* colorSet,
                                   int32_t* color, int32_t* coverageValid, double* c, double* m, double* y,
                                   double* k, double* grey, double* area)
{
    return FillPage(static_cast<Parser*>(handle), reinterpret_cast<size_t>(cursor), parserName, pageNumber, copies,
                    duplex, paperName, rendered, dpi, width, height, colorSet, color, coverageValid, c, m, y, k,
                    grey, area);
}

// The stand-in keeps no data shared between parser instances.
EXPORT void FreeStaticSharedData()
{
}
