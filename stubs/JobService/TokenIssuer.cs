// STAND-IN: part of the cloud job service, which this repository does not hold (see Program.cs): a plain sign-in that checks no credentials.
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;

namespace JobService.StandIn;

/// <summary>
/// Plain sign-in stand-in: it issues a signed access token for the grant it gets (client
/// credentials, password, card_number or pin) and checks no credentials. A card number or PIN names
/// the user set for it in the settings Cards:{number} or Pins:{pin}, else it is the user name itself.
/// Its signing key lives as long as the process and is published with the discovery document. The
/// setting TenantId, when given, is put into every token as the claim tenant_id.
/// </summary>
public class TokenIssuer
{
    private static readonly TimeSpan Lifetime = TimeSpan.FromHours(1);
    private readonly RsaSecurityKey key = new(RSA.Create(2048)) { KeyId = Guid.NewGuid().ToString("N") };
    private readonly IConfiguration configuration;

    public TokenIssuer(IConfiguration configuration) => this.configuration = configuration;

    public object Discovery(string issuer) => new Dictionary<string, object>
    {
        ["issuer"] = issuer,
        ["token_endpoint"] = issuer + "/connect/token",
        ["jwks_uri"] = issuer + "/.well-known/openid-configuration/jwks",
        ["grant_types_supported"] = new[] { "client_credentials", "password", "card_number", "pin" },
    };

    public object Keys()
    {
        var parameters = key.Rsa.ExportParameters(false);
        return new
        {
            keys = new[]
            {
                new { kty = "RSA", use = "sig", alg = SecurityAlgorithms.RsaSha256, kid = key.KeyId, n = Base64UrlEncoder.Encode(parameters.Modulus), e = Base64UrlEncoder.Encode(parameters.Exponent) },
            },
        };
    }

    /// <summary>
    /// The token response for a token request's form fields, or the OAuth error code.
    /// </summary>
    public (object Token, string Error) Issue(string issuer, IDictionary<string, string> form)
    {
        if (!form.TryGetValue("client_id", out var clientId) || string.IsNullOrEmpty(clientId))
        {
            return (null, "invalid_client");
        }

        form.TryGetValue("grant_type", out var grantType);
        var (userField, users) = grantType switch
        {
            "client_credentials" => (null, null),
            "password" => ("username", null),
            "card_number" => ("card_number", "Cards"),
            "pin" => ("pin", "Pins"),
            _ => (string.Empty, null),
        };
        if (userField == string.Empty)
        {
            return (null, "unsupported_grant_type");
        }

        var claims = new List<Claim> { new("client_id", clientId) };
        // Services that serve several tenants (the print-job storage) read the tenant from the token.
        if (configuration["TenantId"] is { Length: > 0 } tenantId)
        {
            claims.Add(new Claim("tenant_id", tenantId));
        }

        if (userField == null)
        {
            claims.Add(new Claim("sub", clientId));
        }
        else if (form.TryGetValue(userField, out var user) && !string.IsNullOrEmpty(user))
        {
            user = users == null ? user : configuration[$"{users}:{user}"] ?? user;
            claims.Add(new Claim("sub", user));
            claims.Add(new Claim("preferred_username", user));
            claims.Add(new Claim("name", user));
            // The spooler turns both name parts into claims, so neither may be missing.
            claims.Add(new Claim("given_name", user));
            claims.Add(new Claim("family_name", string.Empty));
        }
        else
        {
            return (null, "invalid_request");
        }

        form.TryGetValue("scope", out var scope);
        claims.AddRange((scope ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(value => new Claim("scope", value)));

        var now = DateTime.UtcNow;
        var token = new JwtSecurityToken(issuer, issuer + "/resources", claims, now, now + Lifetime,
            new SigningCredentials(key, SecurityAlgorithms.RsaSha256));
        return (new Dictionary<string, object>
        {
            ["access_token"] = new JwtSecurityTokenHandler().WriteToken(token),
            ["token_type"] = "Bearer",
            ["expires_in"] = (int)Lifetime.TotalSeconds,
            ["scope"] = scope ?? string.Empty,
        }, null);
    }
}
