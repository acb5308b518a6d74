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
    public class PinAuthenticationHandler : CustomAuthenticationHandler
    {
        public PinAuthenticationHandler(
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
            // PIN authentication is not allowed when in CLIENT mode and without the use of JWT (To prevent un-securely sending PINs to the server)
            if (SpoolerOptions.Mode == SpoolerMode.Client && !SpoolerOptions.RequireClientJwtAuthentication)
            {
                logger.LogWarning("PIN Authentication is not allowed without JWT Validation. Set 'requireClientJwtAuthentication' property to TRUE in Management");
                return Task.FromResult<ApiUser?>(null);
            }

            // Pin carries the PIN Base64-encoded as UTF-8 and PinPlain carries
            // it as is; other types give null, which the base reports as a failure.
            return authenticationType switch
            {
                AuthenticationType.Pin => tokenProvider.RetrieveTokenForUserByPin(System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(credentials))),
                AuthenticationType.PinPlain => tokenProvider.RetrieveTokenForUserByPin(credentials),
                _ => Task.FromResult<ApiUser?>(null),
            };
        }
    }
}
