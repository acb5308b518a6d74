/*
 * Authenticates a card holder for the Card and CardPlain header schemes by handing the card number
 * to the token provider. The base handler parses the header, runs the optional device JWT check
 * and builds the claims, and calls this method only when the header scheme equals this handler's
 * scheme.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using WelsaRio.Api.Spooler.Models;
using AuthenticationType = WelsaRio.Api.Spooler.Models.AuthenticationType;
using System.Text.Encodings.Web;
using Spooler.Client.Authentication;
using Spooler.Options;

namespace Spooler.Api.Authentication
{
    public class CardAuthenticationHandler : CustomAuthenticationHandler
    {
        public CardAuthenticationHandler(
            IOptionsMonitor<JwtBearerOptions> options,
            IOptionsMonitor<SpoolerOptions> spoolerOptions,
            ILoggerFactory logger,
            UrlEncoder encoder,
            ISystemClock clock,
            IAuthenticationTokenProvider tokenProvider) : base(
            options,
            spoolerOptions,
            logger,
            encoder,
            clock,
            tokenProvider)
        {
        }

        protected override Task<ApiUser?> HandleCustomAuthentication(AuthenticationType authenticationType, string credentials)
        {
            // Card carries the number Base64-encoded as UTF-8 text ("MTIzNA==" gives "1234"),
            // while CardPlain carries it as is. Any other type yields null, which the base reports
            // as a failure. Malformed Base64 throws a FormatException, which the base catches and
            // returns as a failed result.
            return authenticationType switch
            {
                AuthenticationType.Card => tokenProvider.RetrieveTokenForUser(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(credentials))),
                AuthenticationType.CardPlain => tokenProvider.RetrieveTokenForUser(credentials),
                _ => Task.FromResult<ApiUser?>(null)
            };
        }
    }
}
