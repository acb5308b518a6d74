// Shared part of the native stand-ins in this folder (see DocumentScan.h). It reads only what a
// job states in plain structure: PJL settings, PDF page trees and MediaBoxes, PostScript DSC
// comments, XPS FixedPage sizes, PCL XL BeginPage attributes and PCL 5 page commands. Colour is
// what the job's own colour operators, colour spaces or DSC process colours show. Modification
// rewrites the page size and orientation in the same places (PDF MediaBox and Rotate, with the
// cross-reference offsets moved; PostScript PageSize, Orientation and DSC DocumentMedia; PCL 5
// page-size and orientation commands) and nothing else.
#include "DocumentScan.h"

#include <algorithm>
#include <cmath>
#include <cstdint>
#include <cstdio>
#include <cstdlib>
#include <cstring>
#include <fstream>
#include <map>
#include <set>
#include <sstream>

#include <png.h>
#include <zlib.h>

namespace scan
{
    namespace
    {
        struct NamedSize
        {
            const char* name;
            double width;
            double height;
        };

        const NamedSize namedSizes[] = {
            {"A3", 842, 1191}, {"A4", 595, 842}, {"A5", 420, 595}, {"A6", 298, 420},
            {"B4", 729, 1032}, {"B5", 516, 729}, {"LETTER", 612, 792}, {"LEGAL", 612, 1008},
            {"LEDGER", 792, 1224}, {"TABLOID", 792, 1224}, {"EXECUTIVE", 522, 756},
        };

        std::string Upper(std::string text)
        {
            std::transform(text.begin(), text.end(), text.begin(), [](unsigned char c) { return std::toupper(c); });
            return text;
        }

        bool SizeByName(const std::string& name, PageInfo& page)
        {
            std::string upper = Upper(name);
            for (const auto& size : namedSizes)
            {
                if (upper == size.name)
                {
                    page.width = size.width;
                    page.height = size.height;
                    return true;
                }
            }
            return false;
        }

        bool StartsWith(const std::string& text, size_t pos, const char* prefix)
        {
            return pos <= text.size() && text.compare(pos, std::strlen(prefix), prefix) == 0;
        }

        bool Inflate(const char* data, size_t size, std::string& out, int windowBits)
        {
            z_stream stream{};
            if (inflateInit2(&stream, windowBits) != Z_OK)
            {
                return false;
            }
            stream.next_in = reinterpret_cast<Bytef*>(const_cast<char*>(data));
            stream.avail_in = static_cast<uInt>(size);
            char buffer[65536];
            int result;
            do
            {
                stream.next_out = reinterpret_cast<Bytef*>(buffer);
                stream.avail_out = sizeof buffer;
                result = inflate(&stream, Z_NO_FLUSH);
                if (result != Z_OK && result != Z_STREAM_END)
                {
                    break;
                }
                out.append(buffer, sizeof buffer - stream.avail_out);
            } while (result != Z_STREAM_END);
            inflateEnd(&stream);
            return result == Z_STREAM_END || !out.empty();
        }

        // --- PostScript and PDF content: colour operators -----------------------------------

        bool IsSpace(char c)
        {
            return c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\f' || c == '\0';
        }

        bool IsDelimiter(char c)
        {
            return IsSpace(c) || std::strchr("()<>[]{}/%", c) != nullptr;
        }

        size_t SkipString(const std::string& s, size_t i)
        {
            int depth = 0;
            for (; i < s.size(); ++i)
            {
                if (s[i] == '\\')
                {
                    ++i;
                }
                else if (s[i] == '(')
                {
                    ++depth;
                }
                else if (s[i] == ')' && --depth == 0)
                {
                    return i + 1;
                }
            }
            return s.size();
        }

        bool Differ(double a, double b)
        {
            return std::fabs(a - b) > 1e-6;
        }

        bool IsColorRgb(const double* v)
        {
            return Differ(v[0], v[1]) || Differ(v[1], v[2]);
        }

        bool IsColorCmyk(const double* v)
        {
            return Differ(v[0], 0) || Differ(v[1], 0) || Differ(v[2], 0);
        }

        // True when the content sets a non-grey colour: an RGB operator with unequal components
        // or a CMYK operator with cyan, magenta or yellow. Operators in anyOps take their colour
        // space from their operand count.
        bool SetsColor(const std::string& text, std::set<std::string> rgbOps, std::set<std::string> cmykOps,
                       std::set<std::string> anyOps)
        {
            std::vector<double> operands;
            size_t i = 0;
            while (i < text.size())
            {
                char c = text[i];
                if (IsSpace(c))
                {
                    ++i;
                    continue;
                }
                if (c == '%')
                {
                    i = text.find('\n', i);
                    i = i == std::string::npos ? text.size() : i;
                    continue;
                }
                if (c == '(')
                {
                    i = SkipString(text, i);
                    operands.clear();
                    continue;
                }
                if (std::strchr("<>[]{}", c) != nullptr)
                {
                    ++i;
                    operands.clear();
                    continue;
                }
                size_t end = i + 1;
                while (end < text.size() && !IsDelimiter(text[end]))
                {
                    ++end;
                }
                std::string token = text.substr(i, end - i);
                i = end;
                char* parsed = nullptr;
                double value = std::strtod(token.c_str(), &parsed);
                if (c != '/' && parsed == token.c_str() + token.size())
                {
                    operands.push_back(value);
                    continue;
                }
                size_t n = operands.size();
                const double* last3 = n >= 3 ? &operands[n - 3] : nullptr;
                const double* last4 = n >= 4 ? &operands[n - 4] : nullptr;
                if ((rgbOps.count(token) && last3 && IsColorRgb(last3)) ||
                    (cmykOps.count(token) && last4 && IsColorCmyk(last4)) ||
                    (anyOps.count(token) && n == 3 && IsColorRgb(last3)) ||
                    (anyOps.count(token) && n == 4 && IsColorCmyk(last4)))
                {
                    return true;
                }
                operands.clear();
            }
            return false;
        }

        bool PdfSetsColor(const std::string& content)
        {
            return SetsColor(content, {"rg", "RG"}, {"k", "K"}, {"sc", "SC", "scn", "SCN"});
        }

        bool PostScriptSetsColor(const std::string& content)
        {
            return SetsColor(content, {"setrgbcolor"}, {"setcmykcolor"}, {});
        }

        // --- PJL -------------------------------------------------------------------------------

        struct PjlSettings
        {
            int copies = 0;
            int duplex = -1;
            PageInfo paper;
        };

        // Reads the PJL header and returns where the page description data starts.
        size_t ReadPjl(const std::string& data, PjlSettings& settings)
        {
            size_t pos = 0;
            while (pos < data.size())
            {
                if (StartsWith(data, pos, "\x1B%-12345X"))
                {
                    pos += 9;
                    continue;
                }
                if (IsSpace(data[pos]))
                {
                    ++pos;
                    continue;
                }
                if (!StartsWith(data, pos, "@PJL"))
                {
                    break;
                }
                size_t eol = data.find('\n', pos);
                eol = eol == std::string::npos ? data.size() : eol;
                std::string line = Upper(data.substr(pos, eol - pos));
                pos = std::min(eol + 1, data.size());
                line.erase(std::remove_if(line.begin(), line.end(), [](char c) { return IsSpace(c); }), line.end());
                if (StartsWith(line, 0, "@PJLENTER"))
                {
                    break;
                }
                size_t equals = line.find('=');
                if (!StartsWith(line, 0, "@PJLSET") || equals == std::string::npos)
                {
                    continue;
                }
                std::string key = line.substr(7, equals - 7);
                std::string value = line.substr(equals + 1);
                if (key == "COPIES" || key == "QTY")
                {
                    settings.copies = std::atoi(value.c_str());
                }
                else if (key == "DUPLEX")
                {
                    settings.duplex = value == "ON";
                }
                else if (key == "PAPER")
                {
                    SizeByName(value, settings.paper);
                }
            }
            return pos;
        }

        // --- PDF -------------------------------------------------------------------------------

        size_t SkipSpace(const std::string& s, size_t i)
        {
            while (i < s.size() && (IsSpace(s[i]) || s[i] == '%'))
            {
                if (s[i] == '%')
                {
                    while (i < s.size() && s[i] != '\n' && s[i] != '\r')
                    {
                        ++i;
                    }
                    continue;
                }
                ++i;
            }
            return i;
        }

        size_t TokenEnd(const std::string& s, size_t i)
        {
            while (i < s.size() && !IsDelimiter(s[i]))
            {
                ++i;
            }
            return i;
        }

        bool IsInteger(const std::string& s, size_t from, size_t to)
        {
            if (from >= to)
            {
                return false;
            }
            for (size_t i = from; i < to; ++i)
            {
                if (!std::isdigit(static_cast<unsigned char>(s[i])))
                {
                    return false;
                }
            }
            return true;
        }

        // Returns the position just past the PDF value that starts at i.
        size_t SkipValue(const std::string& s, size_t i)
        {
            i = SkipSpace(s, i);
            if (i >= s.size())
            {
                return i;
            }
            char c = s[i];
            if (c == '[' || StartsWith(s, i, "<<"))
            {
                int depth = 0;
                while (i < s.size())
                {
                    if (StartsWith(s, i, "<<") || s[i] == '[')
                    {
                        ++depth;
                        i += s[i] == '[' ? 1 : 2;
                    }
                    else if (StartsWith(s, i, ">>") || s[i] == ']')
                    {
                        i += s[i] == ']' ? 1 : 2;
                        if (--depth == 0)
                        {
                            return i;
                        }
                    }
                    else if (s[i] == '(')
                    {
                        i = SkipString(s, i);
                    }
                    else
                    {
                        ++i;
                    }
                }
                return i;
            }
            if (c == '(')
            {
                return SkipString(s, i);
            }
            if (c == '<')
            {
                size_t end = s.find('>', i);
                return end == std::string::npos ? s.size() : end + 1;
            }
            size_t end = TokenEnd(s, i + 1);
            if (c != '/' && IsInteger(s, i, end))
            {
                size_t j = SkipSpace(s, end);
                size_t generationEnd = TokenEnd(s, j);
                size_t k = SkipSpace(s, generationEnd);
                if (IsInteger(s, j, generationEnd) && k < s.size() && s[k] == 'R' &&
                    (k + 1 == s.size() || IsDelimiter(s[k + 1])))
                {
                    return k + 1;
                }
            }
            return end;
        }

        std::string Trim(const std::string& s)
        {
            size_t from = SkipSpace(s, 0);
            size_t to = s.size();
            while (to > from && IsSpace(s[to - 1]))
            {
                --to;
            }
            return s.substr(from, to - from);
        }

        // Where the value of a key at the top level of the dictionary that starts at i begins and
        // ends; npos when the key is absent.
        std::pair<size_t, size_t> Find(const std::string& dict, size_t i, const std::string& key)
        {
            const std::pair<size_t, size_t> absent{std::string::npos, std::string::npos};
            i = SkipSpace(dict, i);
            if (!StartsWith(dict, i, "<<"))
            {
                return absent;
            }
            i += 2;
            while (true)
            {
                i = SkipSpace(dict, i);
                if (i >= dict.size() || StartsWith(dict, i, ">>"))
                {
                    return absent;
                }
                if (dict[i] != '/')
                {
                    i = std::max(SkipValue(dict, i), i + 1);
                    continue;
                }
                size_t keyEnd = TokenEnd(dict, i + 1);
                size_t valueEnd = SkipValue(dict, keyEnd);
                if (dict.compare(i, keyEnd - i, key) == 0)
                {
                    return {keyEnd, valueEnd};
                }
                i = valueEnd;
            }
        }

        // The value of a key at the top level of the dictionary that starts the text.
        std::string Get(const std::string& dict, const std::string& key)
        {
            std::pair<size_t, size_t> value = Find(dict, 0, key);
            return value.first == std::string::npos ? "" : Trim(dict.substr(value.first, value.second - value.first));
        }

        std::vector<double> Numbers(const std::string& text)
        {
            std::vector<double> numbers;
            const char* p = text.c_str();
            while (*p)
            {
                char* end = nullptr;
                double value = std::strtod(p, &end);
                if (end == p)
                {
                    ++p;
                    continue;
                }
                numbers.push_back(value);
                p = end;
            }
            return numbers;
        }

        // --- Modification: replacements by position in the job ------------------------------------

        using Edits = std::multimap<size_t, std::pair<size_t, std::string>>; // position -> (length, text)

        // Where a position of the job lands once the edits before it are made.
        size_t Shifted(const Edits& edits, size_t offset)
        {
            for (auto edit = edits.begin(); edit != edits.end() && edit->first < offset; ++edit)
            {
                offset += edit->second.second.size() - edit->second.first;
            }
            return offset;
        }

        std::string Apply(const std::string& data, const Edits& edits)
        {
            std::string out;
            size_t copied = 0;
            for (const auto& edit : edits)
            {
                out.append(data, copied, edit.first - copied).append(edit.second.second);
                copied = edit.first + edit.second.first;
            }
            return out.append(data, std::min(copied, data.size()), std::string::npos);
        }

        // Page sizes go out in whole points, as PostScript page sizes and the named sizes are.
        std::string Number(double value)
        {
            return std::to_string(std::lround(value));
        }

        // Gives the page the edges asked for (in points), keeping its orientation; an edge of 0 stays.
        void Resize(double& width, double& height, double longEdge, double shortEdge)
        {
            bool landscape = width > height;
            double longSide = longEdge > 0 ? longEdge : std::max(width, height);
            double shortSide = shortEdge > 0 ? shortEdge : std::min(width, height);
            width = landscape ? longSide : shortSide;
            height = landscape ? shortSide : longSide;
        }

        struct PdfObject
        {
            std::string dict;
            std::string stream;
            size_t at = std::string::npos; // where the dictionary starts in the file; npos in an object stream
        };

        class Pdf
        {
        public:
            explicit Pdf(const std::string& data)
                : data(data)
            {
                ReadObjects();
                ReadObjectStreams();
            }

            void Scan(DocumentInfo& doc, bool colorAnalysis)
            {
                std::string catalog = Resolve(LastRootReference());
                if (Get(catalog, "/Type") != "/Catalog")
                {
                    catalog.clear();
                    for (const auto& object : objects)
                    {
                        if (Get(object.second.dict, "/Type") == "/Catalog")
                        {
                            catalog = object.second.dict;
                        }
                    }
                }
                std::set<int> visited;
                CollectPages(Resolve(Get(catalog, "/Pages")), {}, "", doc, colorAnalysis, visited, 0);

                std::string preferences = Resolve(Get(catalog, "/ViewerPreferences"));
                std::string copies = Get(preferences, "/NumCopies");
                if (!copies.empty())
                {
                    doc.copies = std::atoi(copies.c_str());
                }
                std::string duplex = Get(preferences, "/Duplex");
                doc.duplex = duplex == "/DuplexFlipLongEdge" || duplex == "/DuplexFlipShortEdge";
            }

            // After Scan: sets each page's own MediaBox (and Rotate: 90 where the page's shape is not
            // the orientation asked for) and moves the cross-reference table offsets, startxref and
            // Prev behind the edits. A file without a cross-reference table stays as it is.
            Edits Modify(const DocumentInfo& doc, double longEdge, double shortEdge, int orientation)
            {
                Edits edits;
                size_t base = data.find("%PDF-");
                size_t last = data.rfind("startxref");
                if (last == std::string::npos || !StartsWith(data, base + std::atol(data.c_str() + SkipSpace(data, last + 9)), "xref"))
                {
                    return edits;
                }
                for (size_t k = 0; k < pageAt.size(); ++k)
                {
                    PageInfo page = doc.pages[k];
                    size_t open = pageAt[k] == std::string::npos ? pageAt[k] : SkipSpace(data, pageAt[k]);
                    if (open == std::string::npos || !StartsWith(data, open, "<<") || page.width <= 0 || page.height <= 0)
                    {
                        continue;
                    }
                    Resize(page.width, page.height, longEdge, shortEdge);
                    if (longEdge > 0 || shortEdge > 0)
                    {
                        Set(edits, open, "/MediaBox", "[0 0 " + Number(page.width) + " " + Number(page.height) + "]");
                    }
                    if (orientation >= 0)
                    {
                        Set(edits, open, "/Rotate", (page.width > page.height) != (orientation == 1) ? "90" : "0");
                    }
                }
                // The offsets point back into the file, so each is moved by the edits made before it.
                std::vector<std::pair<size_t, size_t>> offsets;
                for (size_t pos = 0; !edits.empty() && (pos = data.find("xref", pos)) != std::string::npos; pos += 4)
                {
                    size_t i = SkipSpace(data, pos + 4);
                    if (pos >= 5 && data.compare(pos - 5, 5, "start") == 0)
                    {
                        offsets.emplace_back(i, TokenEnd(data, i));
                        continue;
                    }
                    if (pos > 0 && data[pos - 1] != '\n' && data[pos - 1] != '\r')
                    {
                        continue;
                    }
                    while (true)
                    {
                        size_t firstEnd = TokenEnd(data, i);
                        size_t countAt = SkipSpace(data, firstEnd);
                        size_t countEnd = TokenEnd(data, countAt);
                        if (!IsInteger(data, i, firstEnd) || !IsInteger(data, countAt, countEnd))
                        {
                            break;
                        }
                        i = SkipSpace(data, countEnd);
                        for (long n = std::atol(data.c_str() + countAt); n > 0 && i < data.size(); --n)
                        {
                            size_t type = SkipSpace(data, TokenEnd(data, SkipSpace(data, TokenEnd(data, i))));
                            if (type < data.size() && data[type] == 'n')
                            {
                                offsets.emplace_back(i, TokenEnd(data, i));
                            }
                            i = SkipSpace(data, type + 1);
                        }
                    }
                    std::pair<size_t, size_t> prev = Find(data, StartsWith(data, i, "trailer") ? i + 7 : data.size(), "/Prev");
                    if (prev.first != std::string::npos)
                    {
                        offsets.emplace_back(SkipSpace(data, prev.first), prev.second);
                    }
                }
                for (const auto& offset : offsets)
                {
                    std::string value = std::to_string(Shifted(edits, base + std::atol(data.c_str() + offset.first)) - base);
                    size_t width = offset.second - offset.first;
                    edits.emplace(offset.first, std::make_pair(width, std::string(width > value.size() ? width - value.size() : 0, '0') + value));
                }
                return edits;
            }

        private:
            const std::string& data;
            std::map<int, PdfObject> objects;
            std::vector<size_t> pageAt; // where each page's dictionary starts, in page order

            // Replaces the value of the key in the dictionary that starts at open, or adds the key.
            void Set(Edits& edits, size_t open, const std::string& key, const std::string& value)
            {
                std::pair<size_t, size_t> found = Find(data, open, key);
                if (found.first == std::string::npos)
                {
                    edits.emplace(open + 2, std::make_pair(0, " " + key + " " + value));
                }
                else
                {
                    edits.emplace(found.first, std::make_pair(found.second - found.first, " " + value));
                }
            }

            static int ReferencedObject(const std::string& value)
            {
                size_t end = TokenEnd(value, 0);
                return IsInteger(value, 0, end) && !value.empty() && value.back() == 'R' ? std::atoi(value.c_str()) : -1;
            }

            std::string Resolve(const std::string& value, int depth = 0)
            {
                int number = ReferencedObject(value);
                if (number < 0 || depth > 8)
                {
                    return value;
                }
                auto found = objects.find(number);
                return found == objects.end() ? "" : Resolve(Trim(found->second.dict), depth + 1);
            }

            std::string StreamOf(const std::string& reference)
            {
                auto found = objects.find(ReferencedObject(reference));
                return found == objects.end() ? "" : found->second.stream;
            }

            std::string LastRootReference()
            {
                size_t pos = data.rfind("/Root");
                return pos == std::string::npos ? "" : Trim(data.substr(pos + 5, SkipValue(data, pos + 5) - pos - 5));
            }

            void ReadObjects()
            {
                size_t pos = 0;
                while ((pos = data.find("obj", pos)) != std::string::npos)
                {
                    size_t bodyStart = pos + 3;
                    int number = ObjectNumberBefore(pos);
                    pos = bodyStart;
                    if (number < 0 || (bodyStart < data.size() && !IsDelimiter(data[bodyStart])))
                    {
                        continue;
                    }
                    size_t end = data.find("endobj", bodyStart);
                    end = end == std::string::npos ? data.size() : end;
                    size_t streamAt = data.find("stream", bodyStart);
                    PdfObject object;
                    if (streamAt == std::string::npos || streamAt > end)
                    {
                        object.dict = data.substr(bodyStart, end - bodyStart);
                    }
                    else
                    {
                        object.dict = data.substr(bodyStart, streamAt - bodyStart);
                        size_t streamStart = streamAt + 6;
                        streamStart += StartsWith(data, streamStart, "\r\n") ? 2 : (streamStart < data.size() && data[streamStart] == '\n');
                        std::string length = Get(object.dict, "/Length");
                        size_t streamEnd;
                        if (IsInteger(length, 0, length.size()) && streamStart + std::atol(length.c_str()) <= data.size())
                        {
                            streamEnd = streamStart + std::atol(length.c_str());
                        }
                        else
                        {
                            streamEnd = data.find("endstream", streamStart);
                            streamEnd = streamEnd == std::string::npos ? data.size() : streamEnd;
                        }
                        Decode(object, data.substr(streamStart, streamEnd - streamStart));
                        end = data.find("endobj", streamEnd);
                        end = end == std::string::npos ? data.size() : end;
                    }
                    object.at = bodyStart;
                    objects[number] = std::move(object);
                    pos = end;
                }
            }

            // The object number of "N G obj" whose keyword starts at pos, or -1.
            int ObjectNumberBefore(size_t pos) const
            {
                size_t i = pos;
                auto skipBack = [&](bool digits) {
                    size_t start = i;
                    while (i > 0 && (digits ? std::isdigit(static_cast<unsigned char>(data[i - 1])) != 0 : IsSpace(data[i - 1])))
                    {
                        --i;
                    }
                    return i != start;
                };
                if (!skipBack(false) || !skipBack(true) || !skipBack(false))
                {
                    return -1;
                }
                size_t numberEnd = i;
                if (!skipBack(true) || (i > 0 && !IsDelimiter(data[i - 1])))
                {
                    return -1;
                }
                return std::atoi(data.substr(i, numberEnd - i).c_str());
            }

            static void Decode(PdfObject& object, const std::string& raw)
            {
                std::string filter = Get(object.dict, "/Filter");
                if (filter.empty())
                {
                    object.stream = raw;
                }
                else if (filter == "/FlateDecode" || filter == "[/FlateDecode]" || filter == "[ /FlateDecode ]")
                {
                    Inflate(raw.data(), raw.size(), object.stream, 15);
                }
            }

            void ReadObjectStreams()
            {
                std::map<int, PdfObject> found;
                for (const auto& object : objects)
                {
                    if (Get(object.second.dict, "/Type") != "/ObjStm")
                    {
                        continue;
                    }
                    const std::string& stream = object.second.stream;
                    int count = std::atoi(Get(object.second.dict, "/N").c_str());
                    size_t first = std::atol(Get(object.second.dict, "/First").c_str());
                    std::vector<double> header = Numbers(stream.substr(0, std::min(first, stream.size())));
                    for (int k = 0; k < count && 2 * k + 1 < static_cast<int>(header.size()); ++k)
                    {
                        size_t from = first + static_cast<size_t>(header[2 * k + 1]);
                        size_t to = 2 * k + 3 < static_cast<int>(header.size()) ? first + static_cast<size_t>(header[2 * k + 3]) : stream.size();
                        if (from < to && to <= stream.size())
                        {
                            found[static_cast<int>(header[2 * k])].dict = stream.substr(from, to - from);
                        }
                    }
                }
                for (auto& object : found)
                {
                    objects.emplace(object.first, std::move(object.second));
                }
            }

            bool ColorSpaceIsColor(const std::string& colorSpace)
            {
                for (const char* name : {"/DeviceRGB", "/DeviceCMYK", "/CalRGB", "/Lab"})
                {
                    if (colorSpace.find(name) != std::string::npos)
                    {
                        return true;
                    }
                }
                size_t icc = colorSpace.find("/ICCBased");
                return icc != std::string::npos && Get(Resolve(Trim(colorSpace.substr(icc + 9, SkipValue(colorSpace, icc + 9) - icc - 9))), "/N") != "1";
            }

            // Image colour spaces and the content of form XObjects that the resources name.
            bool ResourcesShowColor(const std::string& resources, int depth)
            {
                std::string xobjects = Resolve(Get(resources, "/XObject"));
                size_t i = SkipSpace(xobjects, 0) + 2;
                while (depth < 4 && i < xobjects.size())
                {
                    i = SkipSpace(xobjects, i);
                    if (i >= xobjects.size() || xobjects[i] != '/')
                    {
                        break;
                    }
                    size_t valueStart = TokenEnd(xobjects, i + 1);
                    size_t valueEnd = SkipValue(xobjects, valueStart);
                    std::string reference = Trim(xobjects.substr(valueStart, valueEnd - valueStart));
                    std::string xobject = Resolve(reference);
                    if (Get(xobject, "/Subtype") == "/Image" && Get(xobject, "/ImageMask") != "true" &&
                        ColorSpaceIsColor(Resolve(Get(xobject, "/ColorSpace"))))
                    {
                        return true;
                    }
                    if (Get(xobject, "/Subtype") == "/Form" &&
                        (PdfSetsColor(StreamOf(reference)) || ResourcesShowColor(Resolve(Get(xobject, "/Resources")), depth + 1)))
                    {
                        return true;
                    }
                    i = valueEnd;
                }
                return false;
            }

            bool PageShowsColor(const std::string& page, const std::string& resources)
            {
                std::string contents = Get(page, "/Contents");
                contents = StreamOf(contents).empty() ? Resolve(contents) : contents;
                std::string content;
                for (size_t i = 0; i < contents.size();)
                {
                    size_t start = SkipSpace(contents, contents[i] == '[' ? i + 1 : i);
                    size_t end = SkipValue(contents, start);
                    if (end <= start)
                    {
                        break;
                    }
                    content += StreamOf(Trim(contents.substr(start, end - start))) + "\n";
                    i = end;
                }
                return PdfSetsColor(content) || ResourcesShowColor(resources, 0);
            }

            void CollectPages(const std::string& node, std::vector<double> mediaBox, std::string resources,
                              DocumentInfo& doc, bool colorAnalysis, std::set<int>& visited, int depth,
                              size_t at = std::string::npos)
            {
                std::string box = Get(node, "/MediaBox");
                if (!box.empty())
                {
                    mediaBox = Numbers(Resolve(box));
                }
                std::string ownResources = Get(node, "/Resources");
                if (!ownResources.empty())
                {
                    resources = Resolve(ownResources);
                }
                std::string type = Get(node, "/Type");
                if (type == "/Page")
                {
                    PageInfo page;
                    if (mediaBox.size() == 4)
                    {
                        page.width = std::fabs(mediaBox[2] - mediaBox[0]);
                        page.height = std::fabs(mediaBox[3] - mediaBox[1]);
                    }
                    page.color = colorAnalysis && PageShowsColor(node, resources);
                    doc.pages.push_back(page);
                    pageAt.push_back(at);
                    return;
                }
                std::string kids = Resolve(Get(node, "/Kids"));
                for (size_t i = SkipSpace(kids, 0) + 1; depth < 64 && i < kids.size();)
                {
                    size_t end = SkipValue(kids, i);
                    int number = ReferencedObject(Trim(kids.substr(i, end - i)));
                    if (end <= i)
                    {
                        break;
                    }
                    i = end;
                    if (number >= 0 && visited.insert(number).second && objects.count(number))
                    {
                        CollectPages(Trim(objects[number].dict), mediaBox, resources, doc, colorAnalysis, visited, depth + 1, objects[number].at);
                    }
                }
            }
        };

        // --- PostScript (DSC) ------------------------------------------------------------------

        // The rest of the first line starting with the comment, from pos on.
        std::string Comment(const std::string& text, const char* name, size_t from = 0, size_t to = std::string::npos)
        {
            size_t pos = from;
            while ((pos = text.find(name, pos)) != std::string::npos && pos < to)
            {
                if (pos == 0 || text[pos - 1] == '\n' || text[pos - 1] == '\r')
                {
                    size_t start = pos + std::strlen(name);
                    size_t eol = text.find_first_of("\r\n", start);
                    std::string value = Trim(text.substr(start, eol == std::string::npos ? std::string::npos : eol - start));
                    if (value != "(atend)")
                    {
                        return value;
                    }
                }
                pos += std::strlen(name);
            }
            return "";
        }

        bool PageSizeOperand(const std::string& text, PageInfo& page)
        {
            size_t pos = text.find("/PageSize");
            if (pos == std::string::npos)
            {
                return false;
            }
            size_t open = text.find('[', pos);
            size_t close = text.find(']', pos);
            std::vector<double> size = open < close && close != std::string::npos ? Numbers(text.substr(open + 1, close - open - 1)) : std::vector<double>{};
            if (size.size() != 2)
            {
                return false;
            }
            page.width = size[0];
            page.height = size[1];
            return true;
        }

        // %%DocumentMedia: name width height weight colour type; more media follow on %%+ lines.
        bool MediaByName(const std::string& text, const std::string& name, PageInfo& page)
        {
            size_t pos = text.find("%%DocumentMedia:");
            for (pos = pos == std::string::npos ? pos : pos + 16; pos != std::string::npos; pos += 3)
            {
                size_t eol = text.find_first_of("\r\n", pos);
                std::istringstream line(text.substr(pos, eol == std::string::npos ? eol : eol - pos));
                std::string medium;
                double width = 0;
                double height = 0;
                if (line >> medium >> width >> height && (name.empty() || medium == name))
                {
                    page.width = width;
                    page.height = height;
                    return true;
                }
                pos = eol == std::string::npos ? eol : text.find_first_not_of("\r\n", eol);
                if (pos == std::string::npos || !StartsWith(text, pos, "%%+"))
                {
                    return false;
                }
            }
            return false;
        }

        bool NamesProcessColor(const std::string& colors)
        {
            return colors.find("Cyan") != std::string::npos || colors.find("Magenta") != std::string::npos ||
                   colors.find("Yellow") != std::string::npos;
        }

        void ScanPostScript(const std::string& text, DocumentInfo& doc, bool colorAnalysis)
        {
            std::vector<size_t> starts;
            for (size_t pos = 0; (pos = text.find("%%Page:", pos)) != std::string::npos; pos += 7)
            {
                if (pos == 0 || text[pos - 1] == '\n' || text[pos - 1] == '\r')
                {
                    starts.push_back(pos);
                }
            }
            size_t trailer = text.find("%%Trailer");
            size_t setupEnd = starts.empty() ? text.size() : starts.front();

            PageInfo defaultPage;
            if (!MediaByName(text.substr(0, setupEnd), "", defaultPage) && !PageSizeOperand(text.substr(0, setupEnd), defaultPage))
            {
                std::vector<double> box = Numbers(Comment(text, "%%BoundingBox:"));
                if (box.size() == 4)
                {
                    defaultPage.width = box[2] - box[0];
                    defaultPage.height = box[3] - box[1];
                }
            }
            bool documentColor = colorAnalysis && NamesProcessColor(Comment(text, "%%DocumentProcessColors:"));

            int declared = std::atoi(Comment(text, "%%Pages:").c_str());
            size_t count = starts.size();
            if (count == 0)
            {
                count = declared;
                for (size_t pos = 0; declared == 0 && (pos = text.find("showpage", pos)) != std::string::npos; pos += 8)
                {
                    ++count;
                }
            }
            bool anyPageColor = false;
            for (size_t index = 0; index < count; ++index)
            {
                PageInfo page = defaultPage;
                size_t from = index < starts.size() ? starts[index] : 0;
                size_t to = index + 1 < starts.size() ? starts[index + 1] : std::min(trailer, text.size());
                std::string section = starts.empty() ? text : text.substr(from, to > from ? to - from : 0);
                std::string medium = Comment(section, "%%PageMedia:");
                if (!PageSizeOperand(section, page) && !medium.empty())
                {
                    MediaByName(text, medium, page);
                }
                if (colorAnalysis)
                {
                    page.color = NamesProcessColor(Comment(section, "%%PageProcessColors:")) || PostScriptSetsColor(section);
                    anyPageColor = anyPageColor || page.color;
                }
                doc.pages.push_back(page);
            }
            // The document names process colours without saying which page uses them.
            for (auto& page : doc.pages)
            {
                page.color = page.color || (documentColor && !anyPageColor);
            }

            for (const char* key : {"/NumCopies", "/#copies"})
            {
                size_t pos = text.find(key);
                if (pos != std::string::npos && std::atoi(text.c_str() + pos + std::strlen(key)) > 0)
                {
                    doc.copies = std::atoi(text.c_str() + pos + std::strlen(key));
                }
            }
            size_t duplex = text.find("/Duplex");
            doc.duplex = duplex != std::string::npos && Trim(text.substr(duplex + 7, 6)).rfind("true", 0) == 0;
        }

        // --- XPS (zip package) -----------------------------------------------------------------

        uint32_t Le(const std::string& d, size_t pos, int bytes)
        {
            uint32_t value = 0;
            for (int i = bytes - 1; i >= 0; --i)
            {
                value = value << 8 | static_cast<unsigned char>(pos + i < d.size() ? d[pos + i] : 0);
            }
            return value;
        }

        std::map<std::string, std::string> ReadZip(const std::string& zip)
        {
            std::map<std::string, std::string> parts;
            size_t end = zip.size() < 22 ? std::string::npos : zip.rfind("PK\x05\x06");
            if (end == std::string::npos)
            {
                return parts;
            }
            size_t entry = Le(zip, end + 16, 4);
            for (uint32_t n = Le(zip, end + 10, 2); n > 0 && StartsWith(zip, entry, "PK\x01\x02"); --n)
            {
                uint32_t method = Le(zip, entry + 10, 2);
                uint32_t compressed = Le(zip, entry + 20, 4);
                uint32_t nameLength = Le(zip, entry + 28, 2);
                std::string name = zip.substr(entry + 46, nameLength);
                size_t local = Le(zip, entry + 42, 4);
                size_t dataStart = local + 30 + Le(zip, local + 26, 2) + Le(zip, local + 28, 2);
                entry += 46 + nameLength + Le(zip, entry + 30, 2) + Le(zip, entry + 32, 2);
                if (!StartsWith(zip, local, "PK\x03\x04") || dataStart + compressed > zip.size())
                {
                    continue;
                }
                if (method == 0)
                {
                    parts[name] = zip.substr(dataStart, compressed);
                }
                else if (method == 8)
                {
                    Inflate(zip.data() + dataStart, compressed, parts[name], -15);
                }
            }
            return parts;
        }

        std::vector<std::string> Attributes(const std::string& xml, const std::string& element, const std::string& attribute)
        {
            std::vector<std::string> values;
            for (size_t pos = 0; (pos = xml.find("<" + element, pos)) != std::string::npos; ++pos)
            {
                size_t close = xml.find('>', pos);
                size_t at = xml.find(" " + attribute + "=\"", pos);
                if (at != std::string::npos && at < close)
                {
                    size_t start = at + attribute.size() + 3;
                    values.push_back(xml.substr(start, xml.find('"', start) - start));
                }
            }
            return values;
        }

        std::string PartName(const std::string& base, std::string source)
        {
            if (!source.empty() && source[0] == '/')
            {
                return source.substr(1);
            }
            std::string directory = base.substr(0, base.rfind('/') + 1);
            while (StartsWith(source, 0, "../") && !directory.empty())
            {
                source = source.substr(3);
                directory = directory.substr(0, directory.rfind('/', directory.size() - 2) + 1);
            }
            return directory + source;
        }

        // True for a "#RRGGBB", "#AARRGGBB" or "sc#" colour whose red, green and blue differ.
        bool XpsColorIsColor(const std::string& value)
        {
            if (StartsWith(value, 0, "SC#"))
            {
                std::vector<double> parts = Numbers(value.substr(3));
                return parts.size() >= 3 && IsColorRgb(&parts[parts.size() - 3]);
            }
            if (value.size() != 7 && value.size() != 9)
            {
                return false;
            }
            size_t rgb = value.size() - 6;
            return value.compare(rgb, 2, value, rgb + 2, 2) != 0 || value.compare(rgb + 2, 2, value, rgb + 4, 2) != 0;
        }

        bool XpsPageShowsColor(const std::string& page)
        {
            for (const char* attribute : {" Fill=\"", " Stroke=\"", " Color=\""})
            {
                for (size_t pos = 0; (pos = page.find(attribute, pos)) != std::string::npos; ++pos)
                {
                    size_t start = pos + std::strlen(attribute);
                    if (XpsColorIsColor(Upper(page.substr(start, page.find('"', start) - start))))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        void ScanXps(const std::string& zip, DocumentInfo& doc, bool colorAnalysis)
        {
            std::map<std::string, std::string> parts = ReadZip(zip);
            std::vector<std::string> pages;
            for (const auto& part : parts)
            {
                if (part.first.size() > 6 && part.first.compare(part.first.size() - 6, 6, ".fdseq") == 0)
                {
                    for (const auto& document : Attributes(part.second, "DocumentReference", "Source"))
                    {
                        std::string documentPart = PartName(part.first, document);
                        for (const auto& source : Attributes(parts[documentPart], "PageContent", "Source"))
                        {
                            pages.push_back(PartName(documentPart, source));
                        }
                    }
                    break;
                }
            }
            for (const auto& name : pages)
            {
                const std::string& xml = parts[name];
                std::vector<std::string> width = Attributes(xml, "FixedPage", "Width");
                std::vector<std::string> height = Attributes(xml, "FixedPage", "Height");
                PageInfo page;
                // FixedPage sizes are in 1/96 inch.
                page.width = width.empty() ? 0 : std::atof(width[0].c_str()) * 72 / 96;
                page.height = height.empty() ? 0 : std::atof(height[0].c_str()) * 72 / 96;
                page.color = colorAnalysis && XpsPageShowsColor(xml);
                doc.pages.push_back(page);
            }
            for (const auto& part : parts)
            {
                if (part.first.find("PrintTicket") == std::string::npos && part.first.find("_PT.xml") == std::string::npos)
                {
                    continue;
                }
                doc.duplex = doc.duplex || part.second.find("TwoSided") != std::string::npos;
                size_t copies = part.second.find("JobCopiesAllDocuments");
                size_t value = copies == std::string::npos ? copies : part.second.find("Value", copies);
                size_t close = value == std::string::npos ? value : part.second.find('>', value);
                if (close != std::string::npos && std::atoi(part.second.c_str() + close + 1) > 0)
                {
                    doc.copies = std::atoi(part.second.c_str() + close + 1);
                }
            }
        }

        // --- PCL XL ----------------------------------------------------------------------------

        struct XlValue
        {
            std::vector<double> numbers;
        };

        void ScanPclXl(const std::string& d, size_t pos, DocumentInfo& doc, bool colorAnalysis)
        {
            bool littleEndian = d[pos] == ')';
            pos = d.find('\n', pos);
            const int sizes[] = {1, 2, 4, 2, 4, 4};
            auto read = [&](int type, size_t& at) -> double {
                int size = sizes[type];
                uint32_t raw = 0;
                for (int i = 0; i < size; ++i)
                {
                    uint32_t byte = static_cast<unsigned char>(at + i < d.size() ? d[at + i] : 0);
                    raw |= littleEndian ? byte << (8 * i) : byte << (8 * (size - 1 - i));
                }
                at += size;
                switch (type)
                {
                case 3: return static_cast<int16_t>(raw);
                case 4: return static_cast<int32_t>(raw);
                case 5: { float f; std::memcpy(&f, &raw, 4); return f; }
                default: return raw;
                }
            };
            const double mediaSizes[][2] = {{612, 792}, {612, 1008}, {595, 842}, {522, 756}, {792, 1224}, {842, 1191}};
            XlValue value;
            std::map<int, XlValue> attributes;
            while (pos != std::string::npos && ++pos < d.size())
            {
                unsigned char tag = d[pos];
                if (tag == 0 || (tag >= 0x09 && tag <= 0x0D) || tag == 0x20)
                {
                    continue;
                }
                size_t at = pos + 1;
                if (tag >= 0xC0 && tag <= 0xC5)
                {
                    value.numbers = {read(tag - 0xC0, at)};
                }
                else if (tag >= 0xC8 && tag <= 0xCD)
                {
                    unsigned char lengthTag = at < d.size() ? d[at] : 0;
                    ++at;
                    size_t length = lengthTag == 0xC0 || lengthTag == 0xC1 ? static_cast<size_t>(read(lengthTag - 0xC0, at)) : 0;
                    value.numbers.clear();
                    for (size_t i = 0; i < length && at < d.size(); ++i)
                    {
                        value.numbers.push_back(read(tag - 0xC8, at));
                    }
                }
                else if ((tag >= 0xD0 && tag <= 0xD5) || (tag >= 0xE0 && tag <= 0xE5))
                {
                    value.numbers.clear();
                    for (int i = 0; i < (tag >= 0xE0 ? 4 : 2); ++i)
                    {
                        value.numbers.push_back(read(tag & 0x0F, at));
                    }
                }
                else if (tag == 0xF8 || tag == 0xF9)
                {
                    attributes[static_cast<int>(read(tag - 0xF8, at))] = value;
                }
                else if (tag == 0xFA || tag == 0xFB)
                {
                    at += static_cast<size_t>(read(tag == 0xFA ? 2 : 0, at));
                }
                else if (tag >= 0x41 && tag <= 0xBF)
                {
                    if (tag == 0x43) // BeginPage
                    {
                        PageInfo page;
                        const auto& media = attributes[0x25].numbers; // MediaSize
                        const auto& custom = attributes[0x2F].numbers; // CustomMediaSize
                        if (media.size() == 1 && media[0] < 6)
                        {
                            page.width = mediaSizes[static_cast<int>(media[0])][0];
                            page.height = mediaSizes[static_cast<int>(media[0])][1];
                        }
                        else if (media.size() > 1)
                        {
                            SizeByName(std::string(media.begin(), media.end()), page);
                        }
                        else if (custom.size() == 2)
                        {
                            // CustomMediaSizeUnits: 0 inch, 1 millimetre, 2 tenths of a millimetre.
                            int units = attributes[0x30].numbers.empty() ? 0 : static_cast<int>(attributes[0x30].numbers[0]);
                            double scale = units == 0 ? 72 : units == 1 ? 72 / 25.4 : 72 / 254.0;
                            page.width = custom[0] * scale;
                            page.height = custom[1] * scale;
                        }
                        doc.duplex = doc.duplex || attributes.count(0x35); // DuplexPageMode
                        doc.pages.push_back(page);
                    }
                    else if (tag == 0x44 && !attributes[0x31].numbers.empty()) // EndPage, PageCopies
                    {
                        doc.copies = static_cast<int>(attributes[0x31].numbers[0]);
                    }
                    else if ((tag == 0x63 || tag == 0x79) && colorAnalysis && !doc.pages.empty()) // SetBrushSource, SetPenSource
                    {
                        const auto& rgb = attributes[0x0B].numbers; // RGBColor
                        doc.pages.back().color = doc.pages.back().color || (rgb.size() == 3 && IsColorRgb(rgb.data()));
                    }
                    attributes.clear();
                }
                else
                {
                    break;
                }
                pos = at - 1;
            }
        }

        // --- PCL 5 -----------------------------------------------------------------------------

        // The page sizes of the page-size command (Esc&l#A), portrait, in points.
        const std::map<int, std::pair<double, double>> pclSizes = {
            {1, {522, 756}}, {2, {612, 792}}, {3, {612, 1008}}, {6, {792, 1224}}, {25, {420, 595}},
            {26, {595, 842}}, {27, {842, 1191}}, {45, {516, 729}}, {46, {729, 1032}}};

        // Where the value of a page-size (A) or orientation (O) command stands.
        struct PclValue
        {
            char command;
            size_t from;
            size_t to;
            long value;
        };

        void ScanPcl(const std::string& d, size_t pos, PageInfo paper, DocumentInfo& doc, bool colorAnalysis,
                     std::vector<PclValue>* values = nullptr)
        {
            PageInfo page = paper;
            bool marked = false;
            bool colorMode = false;
            auto endPage = [&]() {
                if (marked)
                {
                    doc.pages.push_back(page);
                }
                marked = false;
                page.color = false;
            };
            while (pos < d.size())
            {
                unsigned char c = d[pos++];
                if (c == 0x0C)
                {
                    endPage();
                    continue;
                }
                if (c != 0x1B)
                {
                    marked = marked || c > 0x20;
                    page.color = page.color || (colorMode && c > 0x20);
                    continue;
                }
                if (pos >= d.size())
                {
                    break;
                }
                char parameterized = d[pos++];
                if (parameterized == 'E')
                {
                    endPage();
                    colorMode = false;
                    continue;
                }
                if (parameterized < 0x21 || parameterized > 0x2F)
                {
                    continue;
                }
                char group = 0;
                if (parameterized != '%' && pos < d.size() && d[pos] >= 0x60 && d[pos] <= 0x7E)
                {
                    group = d[pos++];
                }
                while (pos < d.size())
                {
                    std::string number;
                    size_t numberAt = pos;
                    while (pos < d.size() && std::strchr("+-.0123456789", d[pos]) != nullptr)
                    {
                        number += d[pos++];
                    }
                    long value = std::strtol(number.c_str(), nullptr, 10);
                    char parameter = pos < d.size() ? d[pos++] : 0;
                    char command = static_cast<char>(std::toupper(parameter));
                    if (parameterized == '%' && command == 'X')
                    {
                        endPage(); // Universal Exit Language: the PJL trailer follows.
                        return;
                    }
                    if (parameterized == '&' && group == 'l')
                    {
                        if (command == 'A' && pclSizes.count(value))
                        {
                            page.width = pclSizes.at(value).first;
                            page.height = pclSizes.at(value).second;
                        }
                        if (values != nullptr && (command == 'A' || command == 'O'))
                        {
                            values->push_back({command, numberAt, numberAt + number.size(), value});
                        }
                        doc.copies = command == 'X' && value > 0 ? value : doc.copies;
                        doc.duplex = command == 'S' ? value == 1 || value == 2 : doc.duplex;
                        if (command == 'H' && value == 0)
                        {
                            endPage();
                        }
                    }
                    if (parameterized == '*' && group == 'r' && command == 'U')
                    {
                        colorMode = colorAnalysis && value != 1;
                    }
                    if (parameterized == '*' && group == 'v' && command == 'W')
                    {
                        colorMode = colorAnalysis;
                    }
                    if (command == 'W')
                    {
                        marked = marked || (parameterized == '*' && group == 'b');
                        page.color = page.color || (colorMode && parameterized == '*' && group == 'b');
                        pos += std::max(0L, value);
                    }
                    if (parameter < 0x60 || parameter > 0x7E)
                    {
                        break;
                    }
                }
            }
            endPage();
        }
    }

    namespace
    {
        // Sets every PCL 5 page-size command to the named size nearest the one asked for, and every
        // orientation command; where the job has none, the command goes in after its first reset.
        Edits ModifyPcl(const std::string& d, size_t start, PageInfo paper, double longEdge, double shortEdge, int orientation)
        {
            std::vector<PclValue> values;
            DocumentInfo scanned;
            ScanPcl(d, start, paper, scanned, false, &values);
            auto nearest = [&](std::pair<double, double> size) {
                Resize(size.first, size.second, longEdge, shortEdge);
                int code = 26;
                double best = -1;
                for (const auto& named : pclSizes)
                {
                    double distance = std::fabs(named.second.first - std::min(size.first, size.second)) +
                                      std::fabs(named.second.second - std::max(size.first, size.second));
                    if (best < 0 || distance < best)
                    {
                        code = named.first;
                        best = distance;
                    }
                }
                return std::to_string(code);
            };
            const std::pair<double, double> a4{DefaultWidth, DefaultHeight};
            bool size = longEdge > 0 || shortEdge > 0;
            bool sized = false;
            bool oriented = false;
            Edits edits;
            for (const auto& value : values)
            {
                std::string text = value.command == 'A' && size
                                       ? nearest(pclSizes.count(value.value) ? pclSizes.at(value.value) : a4)
                                   : value.command == 'O' && orientation >= 0 ? std::to_string(orientation) : "";
                if (!text.empty())
                {
                    edits.emplace(value.from, std::make_pair(value.to - value.from, text));
                }
                sized = sized || value.command == 'A';
                oriented = oriented || value.command == 'O';
            }
            std::string commands = size && !sized ? "\x1B&l" + nearest(paper.width > 0 ? std::make_pair(paper.width, paper.height) : a4) + "A" : "";
            commands += orientation >= 0 && !oriented ? "\x1B&l" + std::to_string(orientation) + "O" : "";
            edits.emplace(StartsWith(d, start, "\x1B" "E") ? start + 2 : start, std::make_pair(0, commands));
            return edits;
        }

        // Sets every /PageSize and %%DocumentMedia size and every /Orientation (1 where the first
        // page's shape is not the orientation asked for); what the job does not set goes into a
        // setpagedevice after its header comments.
        Edits ModifyPostScript(const std::string& d, size_t start, PageInfo first, double longEdge, double shortEdge, int orientation)
        {
            Edits edits;
            bool size = longEdge > 0 || shortEdge > 0;
            auto resize = [&](size_t from, size_t to) {
                std::vector<double> edges = Numbers(d.substr(from, to - from));
                if (size && edges.size() == 2)
                {
                    Resize(edges[0], edges[1], longEdge, shortEdge);
                    edits.emplace(from, std::make_pair(to - from, Number(edges[0]) + " " + Number(edges[1])));
                }
                return edges.size() == 2;
            };
            bool sized = false;
            for (size_t pos = start; (pos = d.find("/PageSize", pos)) != std::string::npos; pos += 9)
            {
                size_t open = SkipSpace(d, pos + 9);
                size_t close = d.find(']', open);
                sized = (StartsWith(d, open, "[") && close != std::string::npos && resize(open + 1, close)) || sized;
            }
            for (size_t line = d.find("%%DocumentMedia:", start), tag = 16; line != std::string::npos; tag = 3)
            {
                size_t width = SkipSpace(d, TokenEnd(d, SkipSpace(d, line + tag)));
                resize(width, TokenEnd(d, SkipSpace(d, TokenEnd(d, width))));
                line = d.find_first_of("\r\n", line + tag);
                line = line == std::string::npos ? line : d.find_first_not_of("\r\n", line);
                line = line != std::string::npos && StartsWith(d, line, "%%+") ? line : std::string::npos;
            }
            Resize(first.width, first.height, longEdge, shortEdge);
            std::string rotation = (first.width > first.height) != (orientation == 1) ? "1" : "0";
            bool oriented = false;
            for (size_t pos = start; orientation >= 0 && (pos = d.find("/Orientation", pos)) != std::string::npos; pos += 12)
            {
                size_t value = SkipSpace(d, pos + 12);
                if (IsInteger(d, value, TokenEnd(d, value)))
                {
                    edits.emplace(value, std::make_pair(TokenEnd(d, value) - value, rotation));
                    oriented = true;
                }
            }
            std::string device = size && !sized ? " /PageSize [" + Number(first.width) + " " + Number(first.height) + "]" : "";
            device += orientation >= 0 && !oriented ? " /Orientation " + rotation : "";
            size_t comments = d.find("%%EndComments", start);
            size_t at = d.find('\n', comments == std::string::npos ? start : comments);
            edits.emplace(at == std::string::npos ? d.size() : at + 1, std::make_pair(0, device.empty() ? "" : "<<" + device + " >> setpagedevice\n"));
            return edits;
        }
    }

    std::string ModifyJob(const std::string& data, Kind kind, double longEdge, double shortEdge, int orientation)
    {
        DocumentInfo doc = ScanJob(data, false);
        if (doc.kind != kind)
        {
            return data;
        }
        PjlSettings pjl;
        size_t start = ReadPjl(data, pjl);
        start += StartsWith(data, start, "\x04");
        PageInfo first = doc.pages.empty() || doc.pages[0].width <= 0 ? PageInfo{DefaultWidth, DefaultHeight} : doc.pages[0];
        Edits edits;
        try
        {
            if (kind == Kind::Pdf)
            {
                Pdf pdf(data);
                DocumentInfo pages;
                pdf.Scan(pages, false);
                edits = pdf.Modify(pages, longEdge, shortEdge, orientation);
            }
            else if (kind == Kind::PostScript)
            {
                edits = ModifyPostScript(data, start, first, longEdge, shortEdge, orientation);
            }
            else if (kind == Kind::Pcl)
            {
                edits = ModifyPcl(data, start, pjl.paper, longEdge, shortEdge, orientation);
            }
        }
        catch (const std::exception&)
        {
            edits.clear();
        }
        return Apply(data, edits);
    }

    bool ReadFile(const std::string& path, std::string& data)
    {
        std::ifstream file(path, std::ios::binary);
        if (!file)
        {
            return false;
        }
        std::ostringstream content;
        content << file.rdbuf();
        data = content.str();
        return true;
    }

    DocumentInfo ScanJob(const std::string& data, bool colorAnalysis)
    {
        DocumentInfo doc;
        PjlSettings pjl;
        size_t start = ReadPjl(data, pjl);
        if (StartsWith(data, start, "\x04"))
        {
            ++start;
        }
        // Structure that points outside the data ends the scan with what was read so far; no
        // exception may leave the library.
        try
        {
            size_t pdf = data.find("%PDF-", start);
            if (pdf != std::string::npos && pdf < start + 1024)
            {
                doc.kind = Kind::Pdf;
                Pdf(data).Scan(doc, colorAnalysis);
            }
            else if (StartsWith(data, start, "%!"))
            {
                doc.kind = Kind::PostScript;
                ScanPostScript(data.substr(start), doc, colorAnalysis);
            }
            else if (StartsWith(data, start, "PK\x03\x04"))
            {
                doc.kind = Kind::Xps;
                ScanXps(data.substr(start), doc, colorAnalysis);
            }
            else if (StartsWith(data, start, ") HP-PCL XL") || StartsWith(data, start, "( HP-PCL XL"))
            {
                doc.kind = Kind::PclXl;
                ScanPclXl(data, start, doc, colorAnalysis);
            }
            else if (start < data.size())
            {
                doc.kind = Kind::Pcl;
                ScanPcl(data, start, pjl.paper, doc, colorAnalysis);
            }
        }
        catch (const std::exception&)
        {
        }
        // PJL settings apply where the job data itself states nothing.
        doc.copies = pjl.copies > 0 && doc.copies == 1 ? pjl.copies : doc.copies;
        doc.duplex = doc.duplex || pjl.duplex == 1;
        return doc;
    }

    bool WriteBlankPng(const std::string& path, double width, double height, int dpi)
    {
        png_uint_32 pixelsWide = static_cast<png_uint_32>(std::lround(width / 72 * dpi));
        png_uint_32 pixelsHigh = static_cast<png_uint_32>(std::lround(height / 72 * dpi));
        if (dpi <= 0 || pixelsWide == 0 || pixelsHigh == 0)
        {
            return false;
        }
        FILE* file = std::fopen(path.c_str(), "wb");
        if (file == nullptr)
        {
            return false;
        }
        std::vector<png_byte> row((pixelsWide + 7) / 8, 0xFF);
        png_structp png = png_create_write_struct(PNG_LIBPNG_VER_STRING, nullptr, nullptr, nullptr);
        png_infop info = png ? png_create_info_struct(png) : nullptr;
        volatile bool written = false;
        if (info != nullptr && setjmp(png_jmpbuf(png)) == 0)
        {
            png_init_io(png, file);
            png_set_IHDR(png, info, pixelsWide, pixelsHigh, 1, PNG_COLOR_TYPE_GRAY, PNG_INTERLACE_NONE,
                         PNG_COMPRESSION_TYPE_DEFAULT, PNG_FILTER_TYPE_DEFAULT);
            png_uint_32 perMetre = static_cast<png_uint_32>(std::lround(dpi / 0.0254));
            png_set_pHYs(png, info, perMetre, perMetre, PNG_RESOLUTION_METER);
            png_write_info(png, info);
            for (png_uint_32 y = 0; y < pixelsHigh; ++y)
            {
                png_write_row(png, row.data());
            }
            png_write_end(png, nullptr);
            written = true;
        }
        png_destroy_write_struct(&png, &info);
        return std::fclose(file) == 0 && written;
    }
}
