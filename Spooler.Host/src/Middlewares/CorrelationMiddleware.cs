/*
 * Reads a correlation id from the first request header whose name starts with the correlation
 * prefix, and runs the rest of the pipeline inside an ActivityScope built from that id.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using TorleTec.Logging.Scope;

namespace Spooler.Host.Middlewares
{
    /// <summary>
    /// Manages cross-middleware scopes (for example for logging)
    /// </summary>
    public sealed class CorrelationMiddleware
    {
        /// <summary>
        /// The prefix is matched ordinally and ignoring case, so a lowercase header name
        /// also matches.
        /// </summary>
        private const string correlationHeaderPrefix = "X-Correlation-";

        private readonly RequestDelegate next;

        public CorrelationMiddleware(RequestDelegate next)
        {
            this.next = next;
        }

        public async Task Invoke(HttpContext httpContext)
        {
            // Any suffix after the prefix matches, so several headers can qualify, but only the
            // first in header order is used below.
            var correlationHeaders = httpContext.Request?.Headers?.Where(header => header.Key.StartsWith(correlationHeaderPrefix, StringComparison.OrdinalIgnoreCase))?.ToList();

            Guid? correlationId = null;
            var correlationIdHeader = correlationHeaders?.FirstOrDefault();

            if (correlationIdHeader.HasValue)
            {
                // A value that is not a GUID leaves correlationId null, and the scope is then
                // still created, with null.
                if (Guid.TryParse(correlationIdHeader.Value.Value, out var correlationIdValue))
                {
                    correlationId = correlationIdValue;
                }
            }

            // The scope stays open until the downstream middleware completes.
            using (_ = new ActivityScope(correlationId))
            {
                await this.next(httpContext);
            }
        }
    }
}
