/*
 * Sniffs the leading bytes of a print job to tell which page-description languages it uses, and
 * reads colour, duplex and copy settings from the embedded job ticket text. GetLanguages checks
 * the trimmed header for a CPCA signature, then for plain-text prefixes and PJL, then for a ZIP
 * signature (reported as XPS), and falls back to the caller's default. GetProperties takes that
 * language list back in and extracts only the sources whose language is present. Each setting is
 * then looked up in those sources in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Spooler.Domain;

namespace Spooler.ReceivingPipeline.Internal;

/// <inheritdoc cref="IJobHeaderAnalyzer"/>
internal class JobHeaderAnalyzer : IJobHeaderAnalyzer
{
    /// <summary>
    /// ZIP record signatures, compared with the first four header bytes as BitConverter reads them
    /// in the machine's byte order.
    /// </summary>
    private const int xpsZipLocalFile = 0x04034b50;
    private const int xpsZipCentralDirectoryRecord = 0x02014b50;
    private const int xpsZip64CentralDirectoryEnd = 0x06064b50;
    private const int xpsZipCentralDirectoryEnd = 0x06054b50;

    /// <summary>
    /// Neutral default value. In documentation it is described as 1 in favor of being one sheet, but both are the same.
    /// </summary>
    private const int defaultCountOfCopiesInPrintJob = 1;

    /// <inheritdoc cref="IJobHeaderAnalyzer.GetLanguages" />
    public IEnumerable<JobLanguage> GetLanguages(ReadOnlyMemory<byte> header, Encoding headerEncoding,
        JobLanguage defaultLanguage)
    {
        var buffer = header.Span;
        var languages = new List<JobLanguage>();

        // Discard any leading empty space
        var emptySpaceOffset = 0;
        // Leading NUL bytes are skipped so the checks below see the first real byte. An all-zero
        // header ends as an empty span and gets the default language.
        while (emptySpaceOffset < buffer.Length && buffer[emptySpaceOffset] == 0x00)
        {
            emptySpaceOffset++;
        }
        buffer = buffer.Slice(emptySpaceOffset);

        // The length guards keep IsCpcaJob and IsJobPlainText from indexing past the span, since
        // they read the first three and two bytes unconditionally.
        if (buffer.Length >= 3 && buffer.IsCpcaJob())
        {
            languages.Add(JobLanguage.Cpca);
        }
        else if (buffer.Length >= 2 && buffer.IsJobPlainText())
        {
            var plainText = headerEncoding.GetString(buffer);
            if (plainText.StartsWith("%!PS"))
            {
                languages.Add(JobLanguage.PostScript);
            }
            else if (plainText.StartsWith("%PDF-"))
            {
                languages.Add(JobLanguage.Pdf);
            }
            else if (plainText.StartsWith("\u001B%-12345X\u001BE") || plainText.StartsWith("\u001BE"))
            {
                // A header starting with the PJL escape sequence directly followed by ESC E, or
                // with ESC E alone, is taken as PCL. The escape sequence followed by anything else
                // falls to the PJL branch.
                languages.Add(JobLanguage.Pcl);
            }
            else if (plainText.Contains("\u001B%-12345X"))
            {
                // For example, a header that opens with the escape sequence and then '@PJL ENTER
                // LANGUAGE=POSTSCRIPT' yields Pjl, then PostScript.
                DetectPjlLanguages(languages, plainText, defaultLanguage);
            }

            // XCPT detection runs for every plain-text header, so Xcpt is added on top of whatever
            // was found above.
            DetectXcpt(languages, plainText);
        }

        // The ZIP test runs only when nothing has matched so far, and it reads the first four
        // bytes of the untrimmed header.
        if (languages.Any() == false && header.Length >= sizeof(int))
        {
            var identifierAsInt = BitConverter.ToInt32(header.Span);
            // ... and check if it's a valid zip content identifier
            // https://en.wikipedia.org/wiki/ZIP_(file_format)#Structure
            if (identifierAsInt is
                xpsZipLocalFile or
                xpsZip64CentralDirectoryEnd or
                xpsZipCentralDirectoryEnd or
                xpsZipCentralDirectoryRecord)
            {
                languages.Add(JobLanguage.Xps);
            }
        }

        // There was still not found any specific type ... => Likely default langauge
        if (languages.Any() == false)
        {
            // The default is added only when the list is still empty, so the result always has at
            // least one entry.
            languages.Add(defaultLanguage);
        }

        return languages;
    }

    /// <inheritdoc cref="IJobHeaderAnalyzer.GetProperties" />
    public PrintJobPropertiesFromHeaders GetProperties(ReadOnlyMemory<byte> header, ICollection<JobLanguage> jobLanguages,
        Encoding headerEncoding)
    {
        var buffer = header.Span;
        // Each source is built only when its language was detected; otherwise it stays null and
        // the parsers below skip it.
        var xcptSource = jobLanguages.Contains(JobLanguage.Xcpt) ? buffer.ExtractXcpt() : null;
        // PJL lines run from the escape sequence up to the first '@PJL ENTER LANGUAGE', and
        // PostScript lines from '%!PS' to the header's end. ExtractLines gives null when the start
        // is missing or not before the end.
        var pjlSource = jobLanguages.Contains(JobLanguage.Pjl)
            ? buffer.ExtractLines("\u001B%-12345X", "@PJL ENTER LANGUAGE", headerEncoding)
            : null;
        var psSource = jobLanguages.Contains(JobLanguage.PostScript) ? buffer.ExtractLines("%!PS", null, headerEncoding) : null;

        var isBw = ParseBw(xcptSource, pjlSource, psSource);
        var forceToBw = ParseForceBw(pjlSource);
        var isDuplex = ParseDuplex(xcptSource, pjlSource, psSource);

        var numCopiesInPostScript = ParseNumCopiesInPostScript(psSource);
        var numCopies = ParseNumCopies(xcptSource, pjlSource);
        // PostScript copies take precedence, then XCPT or PJL copies, then 1. With NumCopies 3 in
        // PostScript and COPIES=2 in PJL, the count is 3.
        var count = numCopiesInPostScript ?? numCopies ?? defaultCountOfCopiesInPrintJob;

        return new PrintJobPropertiesFromHeaders(isBw, isDuplex, count, forceToBw);
    }

    /// <summary>
    /// Always records Pjl, then adds the language named by the first ENTER LANGUAGE command. The
    /// value is upper-cased, so 'pcl5e' maps to Pcl. An unknown name adds the default language, and
    /// if no such command exists only Pjl is added.
    /// </summary>
    private void DetectPjlLanguages(ICollection<JobLanguage> languages, string jobData, JobLanguage defaultLanguage)
    {
        languages.Add(JobLanguage.Pjl);

        var enterLanguageMatch = Regex.Match(jobData, @"@PJL\s+ENTER\s+LANGUAGE\s*=\s*(?<enterLanguage>\w+)", RegexOptions.Compiled);
        if (enterLanguageMatch.Success == false)
        {
            return;
        }

        var enterLanguageValue = enterLanguageMatch.Groups["enterLanguage"].Value.ToUpperInvariant();

        switch (enterLanguageValue)
        {
            case "POSTSCRIPT":
                languages.Add(JobLanguage.PostScript);
                break;
            case "PDF":
                languages.Add(JobLanguage.Pdf);
                break;
            case "PCL":
            case "PCL5":
            case "PCL5E":
            case "PCL5C":
                languages.Add(JobLanguage.Pcl);
                break;
            case "PCL6":
            case "PCLXL":
                languages.Add(JobLanguage.PclXl);
                break;
            case "PCL3GUI":
                languages.Add(JobLanguage.Pcl3Gui);
                break;
            case "HPGL":
            case "HPGL2":
                languages.Add(JobLanguage.HpGl);
                break;
            case "RPCS":
                languages.Add(JobLanguage.Rpcs);
                break;
            case "QPDL":
                languages.Add(JobLanguage.Qpdl);
                break;
            case "LAVAFLOW":
                languages.Add(JobLanguage.LavaFlow);
                break;
            default:
                languages.Add(defaultLanguage);
                break;
        }
    }

    private static void DetectXcpt(List<JobLanguage> languages, string jobData)
    {
        var xcptMatcher = new Regex(@"@PJL\s+XCPT|<\s*xpif", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
        if (xcptMatcher.IsMatch(jobData))
        {
            languages.Add(JobLanguage.Xcpt);
        }
    }

    /// <summary>
    /// Returns true only when a PJL line mentioning YST-COLOR contains GRAYSCALE anywhere, in any
    /// case.
    /// </summary>
    private bool ParseForceBw(List<string>? pjl)
    {
        if (pjl is null || pjl.Count == 0)
        {
            return false;
        }

        return TryParseTextValue(
            @"^@PJL[^=]*YST-COLOR.*",
            "GRAYSCALE",
            pjl,
            out _
        );
    }

    private bool ParseDuplex(XmlDocument? xcptSource, List<string>? pjlSource, List<string>? psSource)
    {
        // Sources are tried in the order XCPT, PJL, PostScript and stop at the first hit. A source
        // that is absent or has no match does not veto, so the next one still gets a say: '@PJL
        // SET DUPLEX=ON' gives true even when XCPT lacks a two-sided value.
        return
            TryParseXmlValue(
                nodeName: "sides",
                valueRule: "two-sided-short-edge|two-sided-long-edge",
                document: xcptSource,
                out _
            ) ||
            TryParseTextValue(
                lineRule: @"^@PJL[^=]*DUPLEX.*",
                valueRule: "ON|1|=DUPLEX",
                lines: pjlSource,
                out _
            ) ||
            TryParseTextValue(
                lineRule: @"<<\s*\/Duplex\s[^(\s|>>)]*",
                valueRule: "true",
                lines: psSource,
                out _
            );
    }

    /// <summary>
    /// Uses the same order and short-circuit as ParseDuplex. Any one source reporting grayscale,
    /// monochrome or black marks the job black and white.
    /// </summary>
    private bool ParseBw(XmlDocument? xcptSource, List<string>? pjlSource, List<string>? psSource)
    {
        return
            TryParseXmlValue(
                nodeName: "color-effects-type",
                valueRule: "monochrome-grayscale",
                document: xcptSource,
                out _
            ) ||
            TryParseTextValue(
                lineRule: @"^@PJL[^=]*(RENDERMODE|COLORMODE).*",
                valueRule: "GRAYSCALE|BW|MONO|BLACK",
                lines: pjlSource,
                out _
            ) ||
            TryParseTextValue(
                lineRule: @"ProcessColorModel|%%.*:\s+colorbw\s+",
                valueRule: "gray|black|blackAndWhite",
                lines: psSource,
                out _
            );
    }

    /// <summary>
    /// Looks for NumCopies in a '%%' comment, a '/NumCopies' dictionary entry or a '%RBINumCopies'
    /// line. The first digit run on the first matching line is the count.
    /// </summary>
    private int? ParseNumCopiesInPostScript(List<string>? psSource)
    {
        if (!TryParseTextValue(
                lineRule: @"(%%.*:\s+NumCopies|<<*.\/NumCopies|%RBINumCopies)[:\s]+",
                valueRule: "[0-9]+",
                lines: psSource,
                out var value))
        {
            return null;
        }

        // The value is a digit run, so int.Parse fails only when it exceeds the int range, and
        // then it throws.
        return int.Parse(value!);
    }

    private int? ParseNumCopies(XmlDocument? xcptSource, List<string>? pjlSource)
    {
        if (!(
                TryParseXmlValue(
                    nodeName: "copies",
                    valueRule: @"[0-9]+",
                    document: xcptSource,
                    out var value
                ) ||
                TryParseTextValue(
                    lineRule: @"^@PJL[^=]*(QTY|COPIES).*",
                    valueRule: @"[0-9]+",
                    lines: pjlSource,
                    out value)))
        {
            return null;
        }

        return int.Parse(value!);
    }

    /// <summary>
    /// Reads a setting under the first job-template-attributes element. A missing document or
    /// element gives false; otherwise the value rule is searched in the setting's text, ignoring
    /// case.
    /// </summary>
    private static bool TryParseXmlValue(string nodeName, string valueRule, XmlDocument? document, out string? result)
    {
        if (document is not null)
        {
            var node = document.DocumentElement?.SelectSingleNode($"//job-template-attributes");
            if (node is not null)
            {
                var nodeValue = ReadValueFromNode(node, nodeName);
                var match = Regex.Match(nodeValue, valueRule, RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                result = match.Success ? match.Value : null;
                return match.Success;
            }
        }

        result = null;
        return false;
    }

    /// <summary>
    /// Returns the inner text of the first element the '//' XPath query finds, or an empty string
    /// when none exists or the query throws. The value rules never match an empty string.
    /// </summary>
    private static string ReadValueFromNode(XmlNode destinationNode, string nodeName)
    {
        try
        {
            var node = destinationNode.SelectSingleNode($"//{nodeName}");
            if (node is null)
            {
                return string.Empty;
            }

            return node.InnerText;
        }
        catch (Exception)
        {
            return string.Empty;
        }
    }

    private bool TryParseTextValue(string lineRule, string valueRule, List<string>? lines, out string? result)
    {
        if (lines is not null)
        {
            foreach (var line in lines)
            {
                if (Regex.Match(
                        line,
                        lineRule,
                        RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant
                    ).Success)
                {
                    var match = Regex.Match(
                        line,
                        valueRule,
                        RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant
                    );

                    if (match.Success)
                    {
                        result = match.Value;
                        return true;
                    }
                }
            }
        }

        result = null;
        return false;
    }
}
