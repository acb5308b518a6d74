/*
 * MVC output formatter that writes IPP messages as application/ipp response bodies.
 */
using Ipp.Core;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.Extensions.Primitives;
using Microsoft.Net.Http.Headers;
using System;
using System.Text;
using System.Threading.Tasks;

namespace Spooler.JobReception.Ipp
{
    public class IppOutputFormatter : TextOutputFormatter
    {
        public IppOutputFormatter()
        {
            SupportedMediaTypes.Add(MediaTypeHeaderValue.Parse(new StringSegment("application/ipp")));
            SupportedEncodings.Add(Encoding.UTF8);
        }

        protected override bool CanWriteType(Type type)
        {
            // Matches any type implementing IIppMessage, so subclasses are covered too.
            return typeof(IIppMessage).IsAssignableFrom(type);
        }

        public override Task WriteResponseBodyAsync(OutputFormatterWriteContext context, Encoding selectedEncoding)
        {
            // The message serializes itself straight into the response body; the selected text
            // encoding is not used.
            return (context.Object as IIppMessage)!.Serialize(context.HttpContext.Response.Body);
        }
    }
}
