/*
 * Holds the identity and access token of a signed-in API user; CreateFromToken builds it from the
 * claims of a JWT.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;

using IdentityModel;

namespace Spooler.Client.Authentication
{
    public class ApiUser
    {
        private string? displayName;

        internal ApiUser(string id, string name, string familyName, string username, string displayName, string accessToken, DateTime? validTo = null)
        {
            Id = id;
            Name = name;
            FamilyName = familyName;
            Username = username;
            DisplayName = displayName;
            AccessToken = accessToken;
            ValidTo = validTo;
        }

        public string Id { get; }

        public string Name { get; }

        public string FamilyName { get; }

        public string Username { get; }

        public string AccessToken { get; }

        public DateTime? ValidTo { get; }

        public string DisplayName
        {
            // Falls back to the given and family names joined by a space, so Name "A" and
            // FamilyName "B" give "A B" when no display name is set.
            get => displayName ?? $"{Name} {FamilyName}";
            set => displayName = value;
        }

        public static ApiUser CreateFromToken(string accessToken)
        {
            // ReadJwtToken only parses the token and does not check its signature or lifetime. A
            // claim that is missing or is not a string becomes null through the as casts.
            var token = new JwtSecurityTokenHandler().ReadJwtToken(accessToken);
            var givenName = token.Payload.GetValueOrDefault("given_name") as string;
            var familyName = token.Payload.GetValueOrDefault("family_name") as string;
            // The username claim comes first; preferred_username is used only when username is
            // absent or is not a string.
            var username = token.Payload.GetValueOrDefault("username") as string
                           ?? token.Payload.GetValueOrDefault("preferred_username") as string;
            var displayName = token.Payload.GetValueOrDefault("name") as string;
            // The handler reports a token with no expiry as DateTime.MinValue, which is stored
            // here as null; any other expiry is stored in UTC.
            var validToUtc = token.ValidTo != DateTime.MinValue ? token.ValidTo.ToUniversalTime() : (DateTime?)null;
            return new ApiUser(token.Subject, givenName, familyName, username, displayName, accessToken, validToUtc);
        }
    }
}
