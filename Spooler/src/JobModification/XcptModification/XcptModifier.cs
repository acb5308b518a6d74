/*
 * Applies print-request settings to an XCPT XML header and serializes it back to text. ModifyXcpt
 * parses the text, PerformModifications writes accounting and finishing attributes into the
 * job-template-attributes element through AddOrModifyXcptNode, and GetXcptHeaders turns the
 * document back into text. When the input was PJL-wrapped, GetXcptHeaders prefixes each output
 * line with "@PJL XCPT". Punching, stapling and folding all add their values to one shared
 * finishings element, so their codes accumulate there.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Extensions.Logging;
using Spooler.Domain;

namespace Spooler.JobModification.XcptModification;

public class XcptModifier : IXcptModifier
{
    /// <summary>
    /// Every "[]&gt;" in the serialized text is replaced with "&gt;".
    /// </summary>
    private const string problematicTagEnd = @"[]>";
    private const string properTagEnd = @">";

    private const string finishingsNodeName = "finishings";

    // main xcpt attributes value literals
    private const string stapleTopLeft = "20";
    private const string stapleTopRight = "22";
    private const string edgeStitchLeft = "24";
    private const string edgeStitchTop = "25";
    private const string edgeStitchRight = "26";
    private const string stapleDualLeft = "28";
    private const string stapleDualTop = "29";
    private const string stapleDualRight = "30";
    private const string punch2Hole = "90";
    private const string punch3Hole = "91";
    private const string punch4Hole = "92";
    private const string punchLeft = "93";
    private const string punchTop = "94";
    private const string punchRight = "95";
    private const string punch2HoleLeft = "97";
    private const string punch2HoleTop = "98";
    private const string punch2HoleRight = "99";
    private const string punch3HoleLeft = "101";
    private const string punch3HoleTop = "102";
    private const string punch3HoleRight = "103";
    private const string punch4HoleLeft = "105";
    private const string punch4HoleTop = "106";
    private const string punch4HoleRight = "107";
    private const string foldBiShortEdgeNSheetConcave = "113";
    private const string foldBiShortEdgeSingleSheetConcave = "1003";
    private const string foldCShortEdgeBottomInThirdsSingleSheetConcave = "1000";
    private const string foldZShortEdgeInThirdsSingleSheetConcave = "1001";

    private readonly ILogger<XcptModifier> logger;

    public XcptModifier(ILogger<XcptModifier> logger)
    {
        this.logger = logger;
    }

    public string ModifyXcpt(XcptInJob xcpt, PrintRequest request)
    {
        try
        {
            // With a null resolver, external resources such as the DOCTYPE's DTD are not fetched
            // while loading.
            XmlDocument xmlDocument = new() { XmlResolver = null };
            xmlDocument.LoadXml(xcpt.Xcpt);

            PerformModifications(xmlDocument, request);

            return GetXcptHeaders(xmlDocument, xcpt.Wrapped);
        }
        catch (Exception ex)
        {
            logger.LogWarning(ex, "Exception caused by modification for print request: {@PrintRequest} on XCPT header: {@XcptHeader}", request, xcpt);
            throw;
        }
    }

    private void PerformModifications(XmlDocument xml, PrintRequest request)
    {
        // The "//" query searches the whole document. When no such element exists, the document is
        // left unchanged but is still serialized by the caller.
        XmlNode? jobTemplateAttributesNode = xml.DocumentElement?.SelectSingleNode("//job-template-attributes");
        if (jobTemplateAttributesNode is null)
        {
            return;
        }

        ApplyAccountingInfo(jobTemplateAttributesNode, request);

        FinishingOptions finishingOptions = request.PrintJob.FinishingOptions;

        ApplyBw(jobTemplateAttributesNode, finishingOptions.ForceBw);
        ApplyCopies(jobTemplateAttributesNode, finishingOptions.CopiesCount);
        ApplySide(jobTemplateAttributesNode, finishingOptions.Side);
        ApplyPunching(jobTemplateAttributesNode, finishingOptions.Punching);
        ApplyStapling(jobTemplateAttributesNode, finishingOptions.Stapling);
        ApplyFolding(jobTemplateAttributesNode, finishingOptions.Folding);
    }

    private void ApplyAccountingInfo(XmlNode jobTemplateAttributesNode, PrintRequest request)
    {
        // True for preserveSpaces adds xml:space="preserve", which keeps spaces inside user names
        // and job IDs.
        jobTemplateAttributesNode.AddOrModifyXcptNode("job-accounting-user-id", request.User.UserName, Syntax.Name, true);
        jobTemplateAttributesNode.AddOrModifyXcptNode("job-account-id", request.PrintJob.JobId, Syntax.Name, true);
        jobTemplateAttributesNode.AddOrModifyXcptNode("job-originating-user-name", request.User.UserName, Syntax.Name, true);
    }

    private void ApplyBw(XmlNode jobTemplateAttributesNode, bool forceBw)
    {
        if (forceBw)
        {
            jobTemplateAttributesNode.AddOrModifyXcptNode("color-effects-type", "monochrome-grayscale", Syntax.Keyword);
        }
    }

    private void ApplyCopies(XmlNode jobTemplateAttributesNode, int? copiesCount)
    {
        if (copiesCount is not null)
        {
            jobTemplateAttributesNode.AddOrModifyXcptNode("copies", copiesCount.Value.ToString(), Syntax.Integer);
        }
    }

    private void ApplySide(XmlNode jobTemplateAttributesNode, SideFinishingOption side)
    {
        // Unset leaves any existing sides element as it is; every other non-duplex value writes
        // "one-sided".
        if (side == SideFinishingOption.Unset)
        {
            return;
        }
    
        string sidesValue = "one-sided";
        if (side.IsDuplex())
        {
            sidesValue = side == SideFinishingOption.DuplexLongEdge ? "two-sided-short-edge" : "two-sided-long-edge";
        }

        jobTemplateAttributesNode.AddOrModifyXcptNode("sides", sidesValue, Syntax.Keyword);
    }

    private void ApplyPunching(XmlNode jobTemplateAttributesNode, Punching punching)
    {
        if (punching == Punching.Unset)
        {
            return;
        }

        // Because addIfExists is false, an existing finishings element is reused; this lets
        // stapling and folding add to the same element.
        jobTemplateAttributesNode.AddOrModifyXcptNode(finishingsNodeName, "", Syntax.OneSetOf);
        XmlNode? finishingsNode = jobTemplateAttributesNode.SelectSingleNode("//" + finishingsNodeName);

        switch (punching)
        {
            case Punching.LeftTwoHoles:
                // Each punching choice adds three codes: the hole count, the edge, and the
                // combined code. For example, LeftTwoHoles adds 90, 93 and 97.
                AddValueNodes(finishingsNode, punch2Hole, punchLeft, punch2HoleLeft);
                break;
            case Punching.LeftThreeHoles:
                AddValueNodes(finishingsNode, punch3Hole, punchLeft, punch3HoleLeft);
                break;
            case Punching.LeftFourHoles:
                AddValueNodes(finishingsNode, punch4Hole, punchLeft, punch4HoleLeft);
                break;
            case Punching.RightTwoHoles:
                AddValueNodes(finishingsNode, punch2Hole, punchRight, punch2HoleRight);
                break;
            case Punching.RightThreeHoles:
                AddValueNodes(finishingsNode, punch3Hole, punchRight, punch3HoleRight);
                break;
            case Punching.RightFourHoles:
                AddValueNodes(finishingsNode, punch4Hole, punchRight, punch4HoleRight);
                break;
            case Punching.TopTwoHoles:
                AddValueNodes(finishingsNode, punch2Hole, punchTop, punch2HoleTop);
                break;
            case Punching.TopThreeHoles:
                AddValueNodes(finishingsNode, punch3Hole, punchTop, punch3HoleTop);
                break;
            case Punching.TopFourHoles:
                AddValueNodes(finishingsNode, punch4Hole, punchTop, punch4HoleTop);
                break;
            default:
                break;
        }
    }

    private void AddValueNodes(XmlNode? parent, params string[] innerTexts)
    {
        foreach (string innerText in innerTexts)
        {
            // addIfExists is true, so each call appends a new value element instead of overwriting
            // the first one found.
            parent.AddOrModifyXcptNode("value", innerText, Syntax.Enum, false, true);
        }
    }

    private void ApplyStapling(XmlNode jobTemplateAttributesNode, Stapling stapling)
    {
        if (stapling == Stapling.Unset)
        {
            return;
        }
        
        jobTemplateAttributesNode.AddOrModifyXcptNode(finishingsNodeName, "", Syntax.OneSetOf);
        XmlNode? finishingsNode = jobTemplateAttributesNode.SelectSingleNode("//" + finishingsNodeName);

        switch (stapling)
        {
            case Stapling.TopLeftOneStaple:
                AddValueNodes(finishingsNode, stapleTopLeft);
                break;
            case Stapling.TopRightOneStaple:
                AddValueNodes(finishingsNode, stapleTopRight);
                break;
            case Stapling.TopTwoStaples:
                // Two-staple choices add both the edge-stitch code and the dual-staple code for
                // the same edge, for example 25 and 29 for the top.
                AddValueNodes(finishingsNode, edgeStitchTop, stapleDualTop);
                break;
            case Stapling.LeftTwoStaples:
                AddValueNodes(finishingsNode, edgeStitchLeft, stapleDualLeft);
                break;
            case Stapling.RightTwoStaples:
                AddValueNodes(finishingsNode, edgeStitchRight, stapleDualRight);
                break;
            default:
                break;
        }
    }

    private void ApplyFolding(XmlNode jobTemplateAttributesNode, Folding folding)
    {
        if (folding == Folding.Unset)
        {
            return;
        }
        
        jobTemplateAttributesNode.AddOrModifyXcptNode(finishingsNodeName, "", Syntax.OneSetOf);
        XmlNode? finishingsNode = jobTemplateAttributesNode.SelectSingleNode("//" + finishingsNodeName);

        switch (folding)
        {
            case Folding.InHalf:
                AddValueNodes(finishingsNode, foldBiShortEdgeSingleSheetConcave);
                break;
            case Folding.InHalfAllTogether:
                AddValueNodes(finishingsNode, foldBiShortEdgeNSheetConcave);
                break;
            case Folding.Letter:
                AddValueNodes(finishingsNode, foldCShortEdgeBottomInThirdsSingleSheetConcave);
                break;
            case Folding.ZShaped:
                AddValueNodes(finishingsNode, foldZShortEdgeInThirdsSingleSheetConcave);
                break;
            default:
                break;
        }
    }

    private string GetXcptHeaders(XmlDocument xcpt, bool wrappedInPjl)
    {
        string xml = GetXmlString(xcpt);

        // In multiline mode "^\s*" matches at each line start, so leading indentation is replaced
        // by "@PJL XCPT " on every line.
        string headers = wrappedInPjl
            ? new Regex(@"^\s*", RegexOptions.Multiline).Replace(xml, XcptConstants.PjlPrefix + " ")
            : xml;

        // A trailing line feed is always appended, whether or not the text is wrapped.
        return headers + PjlConstants.LineFeed;
    }

    private string GetXmlString(XmlDocument xcpt)
    {
        // Output is indented with tabs, uses LF line endings, and is UTF-8 without a byte-order
        // mark, so decoding the bytes below adds no leading BOM character.
        XmlWriterSettings settings = new()
        {
            Indent = true,
            IndentChars = "\t",
            NewLineChars = PjlConstants.LineFeed,
            Encoding = new UTF8Encoding(false)
        };

        using MemoryStream ms = new();
        // The writer is disposed before the stream is read, so all buffered output is in the
        // stream first.
        using (XmlWriter xw = XmlWriter.Create(ms, settings))
        {
            xcpt.Save(xw);
        }

        return Encoding.UTF8.GetString(ms.ToArray()).Replace(problematicTagEnd, properTagEnd);
    }
}
