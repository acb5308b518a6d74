/*
 * Turns configuration text into an IPAddress. Null, empty or non-string input gives null, and text
 * that IPAddress.Parse cannot read throws FormatException rather than being skipped.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Net;

namespace Spooler.Options;

public class IpAddressTypeConverter : TypeConverter
{
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        return value is string stringValue && !string.IsNullOrEmpty(stringValue)
                   ? IPAddress.Parse(stringValue)
                   : default;
    }

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        return sourceType == typeof(string);
    }
}
