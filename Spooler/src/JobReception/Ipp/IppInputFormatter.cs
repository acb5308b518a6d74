/*
 * Lets model binding read an IppMessage from a request body whose media type is application/ipp,
 * by parsing the raw body stream.
 */
using System;
using System.Threading.Tasks;

using global::Ipp.Converter;

using global::Ipp.Core;
using global::Ipp.Core.Exceptions;
using global::Ipp.Core.IppAttributes;
using global::Ipp.Core.IppAttributes.Support;
using global::Ipp.Core.Serialization.Abstraction.Deserializer;
using global::Ipp.Core.Serialization.Abstraction.Serializer;

using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;

namespace Spooler.JobReception.Ipp;

public class IppInputFormatter : TextInputFormatter
{
    public IppInputFormatter()
    {
        SupportedMediaTypes.Add(MediaTypeHeaderValue.Parse(new StringSegment("application/ipp")));
        SupportedEncodings.Add(System.Text.Encoding.UTF8);
    }

    /// <summary>
    /// Only IppMessage targets use this formatter; other types are left to other formatters.
    /// </summary>
    protected override bool CanReadType(Type type) =>
        type == typeof(IppMessage);

    public override async Task<InputFormatterResult> ReadRequestBodyAsync(InputFormatterContext context, System.Text.Encoding encoding)
    {
        try
        {
            return await InputFormatterResult.SuccessAsync(
                await IppMessage.Parse(context.HttpContext.Request.Body, false)
            );
        }
        catch
        {
            // Any parsing exception becomes a failed binding result instead of escaping the
            // formatter.
            return await InputFormatterResult.FailureAsync();
        }
    }
}
