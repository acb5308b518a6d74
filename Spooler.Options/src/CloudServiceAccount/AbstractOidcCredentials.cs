/*
 * Base record for OIDC client credential settings, whose constructor presets the grant type to
 * password and the refresh threshold to 30 seconds.
 */
using System;
using System.Net.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Spooler.Options.CloudServiceAccount;

public abstract record AbstractOidcCredentials
{
    /// <summary>
    /// Protected, so only derived records can be created; any later property assignment replaces
    /// these defaults.
    /// </summary>
    protected AbstractOidcCredentials()
    {
        GrantType = "password";
        RefreshThreshold = TimeSpan.FromSeconds(30);
    }

    public string? Authority { get; set; }
    public string? ClientId { get; set; }
    public string? ClientSecret { get; set; }
    public string? GrantType { get; set; }
    public string? Scopes { get; set; }
    public TimeSpan RefreshThreshold { get; set; }
}
