/*
 * Helpers for adding or updating XCPT XML elements and their syntax and xml:space attributes, and
 * for turning a Syntax value into its attribute text.
 */
using System.Xml;
using System.Text.RegularExpressions;

namespace Spooler.JobModification.XcptModification;

internal static class XmlNodeExtensions
{
    public static void AddOrModifyXcptNode(this XmlNode destinationNode, string name, string? innerValue, Syntax? syntaxValue = null,
        bool preserveSpaces = false, bool addIfExists = false)
    {
        // The name is joined into an XPath expression, so only letters, digits and '-' are
        // accepted; anything else throws before the query runs.
        Regex alphaNumeric = new(@"^[a-zA-Z0-9\-]+$");
        if (!alphaNumeric.IsMatch(name))
        {
            throw new ArgumentException("Doesn't match expected format. Argument can contain only alphanumeric characters and '-'.", nameof(name));
        }

        // "//" searches from the document root, so the first element with this name anywhere in
        // the document is reused, not only a child of destinationNode.
        XmlNode? newNode = destinationNode.SelectSingleNode("//" + name);

        if (addIfExists || newNode == null)
        {
            newNode = destinationNode.OwnerDocument.CreateElement(name);
            destinationNode.AppendChild(newNode);
        }

        // A null value keeps the element's current text; an empty string clears it.
        if (innerValue is not null)
        {
            newNode.InnerText = innerValue;
        }

        AddOrModifyAttributes(newNode, syntaxValue, preserveSpaces);
    }

    private static void AddOrModifyAttributes(XmlNode node, Syntax? syntaxValue, bool preserveSpaces)
    {
        // Each attribute is written only when it has a value. A null syntax, or preserveSpaces set
        // to false, leaves any existing attribute unchanged.
        AddOrModifyAttribute(node, "syntax", syntaxValue.HasValue ? syntaxValue.Value.ToXmlString() : null, false);
        AddOrModifyAttribute(node, "space", preserveSpaces ? "preserve" : null, true);
    }

    private static void AddOrModifyAttribute(XmlNode node, string attributeName, string? value, bool decorateWithNamespace)
    {
        if (value is null)
        {
            return;
        }

        XmlAttribute attribute;

        if (decorateWithNamespace)
        {
            attribute = node.OwnerDocument.CreateAttribute("xml", attributeName, "http://www.w3.org/XML/1998/namespace");
        }
        else
        {
            attribute = node.OwnerDocument.CreateAttribute(attributeName);
        }

        attribute.Value = value;
        // Appending an attribute whose name is already present replaces the old attribute, so
        // repeated calls update the value instead of duplicating it.
        node.Attributes.Append(attribute);
    }

    public static string ToXmlString(this Syntax syntax)
    {
        // OneSetOf gives "1setOf"; Name, Keyword, Enum and Integer give their lowercased names,
        // for example "integer"; any other value gives an empty string.
        return syntax switch
        {
            //different case - expected by printers
            Syntax.OneSetOf => "1setOf",
            //part of enum string definition - lowercase
            Syntax.Name or Syntax.Keyword or Syntax.Enum or Syntax.Integer => syntax.ToString().ToLowerInvariant(),
            _ => ""
        };
    }
}
