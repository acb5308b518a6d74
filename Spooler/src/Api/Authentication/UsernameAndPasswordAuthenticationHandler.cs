/*
 * Authenticates a user from a username and password sent under the UsernameAndPassword scheme, in
 * the user:password layout. The base handler parses the header and builds the claims. This class
 * decodes the credentials and passes the two parts to the token provider, and null from any step
 * means rejection.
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
    public class UsernameAndPasswordAuthenticationHandler : CustomAuthenticationHandler
    {
        public UsernameAndPasswordAuthenticationHandler(
            IOptionsMonitor<JwtBearerOptions> options,
            IOptionsMonitor<SpoolerOptions> spoolerOptions, 
            ILoggerFactory logger,
            UrlEncoder encoder,
            ISystemClock clock,
            IAuthenticationTokenProvider tokenProvider) :
            base(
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
            // Any other type gives null, which the base reports as a failure.
            if (authenticationType != AuthenticationType.UsernameAndPassword)
            {
                return Task.FromResult<ApiUser?>(null);
            }

            string decodedCredentials;

            // Base64 is tried first, and if decoding throws, the parameter is used as plain text.
            // So both "dXNlcjpwYXNz" and "user:pass" give user and pass.
            try
            {
                decodedCredentials = System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(credentials));
            }
            catch (Exception)
            {
                decodedCredentials = credentials;
            }

            // Exactly one colon is required. "a:b:c" splits into three parts and yields null,
            // while ":" gives two empty parts, which are passed on.
            var credentialsParts = decodedCredentials.Split(':');

            if (credentialsParts.Length == 2)
            {
                return tokenProvider.RetrieveTokenForUser(credentialsParts[0], credentialsParts[1]);
            }

            return Task.FromResult<ApiUser?>(null);
        }
    }
}
