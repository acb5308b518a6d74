/*
 * Turns a custom Authorization header, carrying a card number, PIN or username and password, into
 * a signed-in user with a claims identity. HandleAuthenticateAsync parses the header and goes on
 * only when its scheme names an AuthenticationType equal to this handler's scheme. It can first
 * validate a device JWT from a second header through the inherited JwtBearer logic. It then asks
 * the subclass's HandleCustomAuthentication for an ApiUser. The user's data, an access token and
 * the configured tenant become claims on a ticket for this scheme, and the options are read
 * through IOptionsMonitor on each request.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.Net.Http.Headers;
using WelsaRio.Api.Spooler.Models;
using AuthenticationType = WelsaRio.Api.Spooler.Models.AuthenticationType;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text.Encodings.Web;
using Spooler.Client.Authentication;
using Spooler.Options;

namespace Spooler.Api.Authentication
{
    /// <summary>
    /// Subclasses supply only HandleCustomAuthentication; every other step, including JWT bearer
    /// validation inherited from JwtBearerHandler, lives here.
    /// </summary>
    public abstract class CustomAuthenticationHandler : JwtBearerHandler
    {
        /// <summary>
        /// This header carries the device's bearer JWT and is kept apart from Authorization, which
        /// holds the user's credentials.
        /// </summary>
        private const string DeviceAuthorizationHeaderKey = "DeviceAuthorization";
        /// <summary>
        /// The value of a claim of this type lists the granted scopes, separated by spaces.
        /// </summary>
        private const string ScopeType = "scope";

        /// <summary>
        /// Scheme names equal the enum member names, and HandleAuthenticateAsync compares the
        /// handler's scheme with the header scheme. A handler registered under any other name
        /// therefore never gets past that check.
        /// </summary>
        public static readonly string CardScheme = AuthenticationType.Card.ToString();
        public static readonly string CardPlainScheme = AuthenticationType.CardPlain.ToString();
        public static readonly string PinScheme = AuthenticationType.Pin.ToString();
        public static readonly string PinPlainScheme = AuthenticationType.PinPlain.ToString();
        public static readonly string UsernameAndPasswordScheme = AuthenticationType.UsernameAndPassword.ToString();

        protected readonly ILogger<CustomAuthenticationHandler> logger;
        protected readonly IOptionsMonitor<SpoolerOptions> spoolerOptions;
        protected readonly IAuthenticationTokenProvider tokenProvider;

        /// <summary>
        /// Returns the user for the given credentials, or null when they are rejected or the type
        /// is not handled. The caller catches exceptions and reports them as failure.
        /// </summary>
        protected abstract Task<ApiUser?> HandleCustomAuthentication(AuthenticationType authenticationType, string credentials);

        protected CustomAuthenticationHandler(
            IOptionsMonitor<JwtBearerOptions> options,
            IOptionsMonitor<SpoolerOptions> spoolerOptions,
            ILoggerFactory logger,
            UrlEncoder encoder,
            ISystemClock clock,
            IAuthenticationTokenProvider tokenProvider) : base(options, logger, encoder, clock)
        {
            this.spoolerOptions = spoolerOptions;
            this.tokenProvider = tokenProvider;
            this.logger = logger.CreateLogger<CustomAuthenticationHandler>();
        }

        /// <summary>
        /// Reads CurrentValue on each access, so every request sees the options as they are at that
        /// moment.
        /// </summary>
        protected SpoolerOptions SpoolerOptions => spoolerOptions.CurrentValue;

        protected override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            // A missing or unusable header returns NoResult rather than Fail, so another scheme
            // can still authenticate the request.
            if (!Request.Headers.TryGetValue(HeaderNames.Authorization, out var headerValue))
            {
                logger.LogWarning("Authorization header is completely missing");
                return AuthenticateResult.NoResult();
            }

            if (!AuthenticationHeaderValue.TryParse(headerValue, out var header))
            {
                logger.LogWarning("Could not parse the Authorization header {AuthorizationHeader}", headerValue);
                return AuthenticateResult.NoResult();
            }

            // A scheme that is no AuthenticationType name, such as Bearer, ends here. The match is
            // case-sensitive, so "card" does not match Card.
            if (!Enum.TryParse<AuthenticationType>(header.Scheme, out var type))
            {
                logger.LogWarning("Unrecognized authentication type {AuthorizationHeaderScheme} skipping attempt at authentication", header.Scheme);
                return AuthenticateResult.NoResult();
            }

            // Only the handler whose registered scheme name equals the header scheme continues;
            // every other one returns NoResult.
            if (Scheme.Name != header.Scheme)
            {
                logger.LogTrace("Handler Scheme {HandlerScheme} is not the same as the scheme from header {AuthorizationHeaderScheme}", Scheme.Name, header.Scheme);
                return AuthenticateResult.NoResult();
            }

            // When device checking is on, any result that is not a success ends authentication
            // before the credentials are checked. This includes NoResult for a missing
            // DeviceAuthorization header.
            if (SpoolerOptions.RequireClientJwtAuthentication)
            {
                var jwtValidationResult = await DeviceJwtAuthentication();

                if (!jwtValidationResult.Succeeded)
                {
                    return jwtValidationResult;
                }
            }

            ApiUser? apiUser;

            try
            {
                // The header parameter becomes the credentials, e.g. "MTIzNA==" from "Card
                // MTIzNA==".
                apiUser = await HandleCustomAuthentication(type, header.Parameter);
            }
            catch (Exception ex)
            {
                return AuthenticateResult.Fail(ex);
            }

            // Null becomes Fail, unlike the NoResult returns above, so the request is rejected
            // instead of passed on.
            if (apiUser is null)
            {
                return AuthenticateResult.Fail($"Error occurred authenticating user via {type}");
            }

            string userAccessToken;
            // In Client mode the token comes from the provider's client retrieval, with the fixed
            // id shown and no cache clearing. That token replaces the user's own, which is used in
            // every other mode.
            if (SpoolerOptions.Mode == SpoolerMode.Client)
            {
                userAccessToken = (await tokenProvider.RetrieveTokenFromClient("client?", false, CancellationToken.None)).AccessToken;
            }
            else
            {
                userAccessToken = apiUser.AccessToken;
            }

            // The username is stored under both UserClaims.Username and preferred_username, and
            // AuthenticationMethod records which type was used.
            var createdClaims = new List<Claim>
            {
                new(UserClaims.AccessToken, userAccessToken),
                new(UserClaims.Username, apiUser.Username),
                new(ClaimTypes.GivenName, apiUser.Name),
                new(ClaimTypes.Surname, apiUser.FamilyName),
                new(ClaimTypes.Name, apiUser.DisplayName),
                new(UserClaims.UserId, apiUser.Id),
                new(ClaimTypes.AuthenticationMethod, type.ToString()),
                new("preferred_username", apiUser.Username)
            };

            // The tenant claim is added only when a TenantId is configured, and it uses the
            // configured claim type.
            if (!string.IsNullOrEmpty(spoolerOptions.CurrentValue.TenantId))
            {
                createdClaims.Add(new(spoolerOptions.CurrentValue.TenantIdClaimType, spoolerOptions.CurrentValue.TenantId));
            }

            return AuthenticateResult.Success(new AuthenticationTicket(
                new ClaimsPrincipal(new ClaimsIdentity(createdClaims, Scheme.Name)),
                Scheme.Name));
        }

        /// <summary>
        /// Validates the DeviceAuthorization header as a JWT bearer token and then requires the
        /// configured scope. It returns NoResult when the header is missing or unparsable, Fail for
        /// a missing or invalid token or a missing scope, and the base JWT result on success.
        /// </summary>
        private async Task<AuthenticateResult> DeviceJwtAuthentication()
        {
            logger.LogInformation("Validating device by JWT token");

            if (!Request.Headers.TryGetValue(DeviceAuthorizationHeaderKey, out var headerValue))
            {
                logger.LogWarning("Device authorization header is completely missing");
                return AuthenticateResult.NoResult();
            }

            if (!AuthenticationHeaderValue.TryParse(headerValue, out var header))
            {
                logger.LogWarning("Could not parse the Device authorization header {DeviceAuthorizationHeader}", headerValue);
                return AuthenticateResult.NoResult();
            }

            // By default the base handler reads its token from Authorization. The device header is
            // therefore swapped in, and the user's header is put back right after, so the later
            // credential step still sees it.
            var authHeader = Request.Headers[HeaderNames.Authorization];
            Request.Headers.Authorization = headerValue;
            var result = await base.HandleAuthenticateAsync();
            Request.Headers.Authorization = authHeader;

            // The base returns NoResult when it finds no token, for example when the device header
            // lacks the Bearer prefix; this is turned into Fail.
            if (result.None)
            {
                return AuthenticateResult.Fail("Missing device JWT token.");
            }

            if (!result.Succeeded)
            {
                return AuthenticateResult.Fail($"Device JWT token validation FAILED: " + result.Failure?.Message);
            }

            // Even a valid token is rejected unless some scope claim lists RequiredScope.
            if (!ClaimsPrincipalHasRequiredScope(result.Principal, SpoolerOptions.RequiredScope))
            {
                return AuthenticateResult.Fail(
                    $"Device JWT token validation FAILED - Claim '{SpoolerOptions.RequiredScope}' (of type '{ScopeType}') is missing.");
            }

            logger.LogInformation("Device was successfully validated");

            return result;
        }

        private bool ClaimsPrincipalHasRequiredScope(ClaimsPrincipal claimsPrincipal, string requiredScope)
        {
            var scopeClaims = claimsPrincipal.FindAll(claim => claim.Type == ScopeType);

            // Every scope claim is searched, and each value is split on single spaces and matched
            // exactly. So "print admin" satisfies "print", but "printing" does not.
            return scopeClaims.Any(claim => claim.Value.Split(' ').Any(scopeValue => scopeValue == requiredScope));
        }
    }
}
