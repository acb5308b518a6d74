/*
 * Attaches a bearer token from the token manager to each outgoing HTTP request. When the server
 * answers 401 Unauthorized, it disposes that response, forces a token renewal and sends the
 * request once more. The second response is returned whatever its status, so a rejected token
 * causes at most one retry per request.
 */
using Microsoft.Extensions.Configuration;
using Spooler.Options;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;

namespace Spooler.JobReception.Store.Cloud
{
    /// <summary>
    /// Adds cloud access token to requests. 
    /// </summary>
    internal class AccessTokenHandler : DelegatingHandler
    {
        private readonly ICloudTokenManager<PrintJobStorageAccountOptions> tokenManager;

        public AccessTokenHandler(ICloudTokenManager<PrintJobStorageAccountOptions> tokenManager)
        {
            this.tokenManager = tokenManager;
        }

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Add token to request
            await SetToken(request, forceRenewal: false, cancellationToken);

            // Send request
            var response = await base.SendAsync(request, cancellationToken);                
            if (response.StatusCode == HttpStatusCode.Unauthorized)
            {
                // Resend request with new token
                response.Dispose();
                // forceRenewal makes the manager fetch a fresh token even if its cached one has
                // not reached its refresh time.
                await SetToken(request, forceRenewal: true, cancellationToken);
                return await base.SendAsync(request, cancellationToken);
            }

            return response;
        }

        protected virtual async Task SetToken(HttpRequestMessage request, bool forceRenewal, CancellationToken cancellationToken)
        {
            var token = await tokenManager.GetToken(forceRenewal, cancellationToken);
            // A null, empty or blank token leaves the Authorization header as it was, so no new
            // bearer value is set.
            if (!string.IsNullOrWhiteSpace(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }
    }
}
