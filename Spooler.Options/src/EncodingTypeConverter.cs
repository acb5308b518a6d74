/*
 * Turns configuration text into an Encoding. A non-empty name goes to Encoding.GetEncoding, which
 * throws for an unknown name, while null, empty or non-string input yields Encoding.Default.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text;

namespace Spooler.Options;

public class EncodingTypeConverter : TypeConverter
{
    public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
    {
        if (value is string text && !string.IsNullOrEmpty(text))
        {
            return Encoding.GetEncoding(text);
        }

        return Encoding.Default;
    }

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        return sourceType == typeof(string);
    }
}
