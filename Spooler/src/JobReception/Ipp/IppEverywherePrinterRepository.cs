/*
 * Answers printer attribute queries from a Printer object held in options. It reflects over the
 * object's properties: those whose names end in "Attribute" are read as IPP attributes, and those
 * ending in "Collection" as IPP collections. A full query returns every such value. A targeted
 * query keeps only the ones whose IPP name appears in the requested list.
 */
namespace Spooler.JobReception.Ipp;

using Microsoft.Extensions.Options;
using global::Ipp.Core;
using global::Ipp.Server;

using global::Ipp.Server.Printers;
using System;
using System.Collections.Generic;
using System.Reflection;

using System.Linq;

internal class IppEverywherePrinterRepository : IPrinterRepository
{
    private readonly IOptions<Printer> printerOptions;

    public IppEverywherePrinterRepository(IOptions<Printer> printerOptions)
    {
        this.printerOptions = printerOptions;
    }
    public Printer GetPrinter() {
        return printerOptions.Value;
    }

    public IppGroup GetAllPrinterAttributes(string printerDnssdName)
    {
        var printer = GetPrinter();
        return GetPrinterIppGroup(printer);
    }

    public IppGroup GetRequestedAttributes(IEnumerable<string> attributesNames)
    {
        var printer = GetPrinter();
        var attributes = GetPrinterIppGroup(printer);
        var result = new IppGroup();
        // Matching is on each IppAttribute's or IppCollection's own Name, not the property name;
        // requested names with no match are simply absent, and repeated names give no duplicates.
        var requestedAttributes = attributes.Attributes.Where(a => attributesNames.Contains(a.Name));
        var requestedCollections = attributes.Collections.Where(c => attributesNames.Contains(c.Name));
        result.Attributes = requestedAttributes.ToList();
        result.Collections.AddRange(requestedCollections);

        return result;
    }

    private IppGroup GetPrinterIppGroup(Printer printer) {
        var result = new IppGroup();
        var properties = printer.GetType().GetProperties();
        var attributes = properties.Where(property => property.Name.EndsWith("Attribute")).Select(prop => prop.Name);
        var collections = properties.Where(property => property.Name.EndsWith("Collection")).Select(prop => prop.Name);
        // Each matching property value is cast directly, so a value of another type makes the cast
        // throw.
        result.Attributes = attributes.Select(name => (IppAttribute) GetPropValue(printer, name)).ToList();
        result.Collections = collections.Select(name => (IppCollection) GetPropValue(printer, name)).ToList();
        return result;
    }
    private static object GetPropValue(object obj, string name)
    {
        // Follows a dotted property path one step at a time and returns null as soon as an object
        // or property is missing; the names passed here have no dot, so it is a single lookup.
        foreach (String part in name.Split('.'))
        {
            if (obj == null) {
                return null;
            }
            Type type = obj.GetType();

            PropertyInfo property = type.GetProperty(part);
            if (property == null) {
                return null;
            }

            obj = property.GetValue(obj, null);
        }
        return obj;
    }
}
