/*
 * An HTTP API, reachable only from localhost and guarded by the "IdentityServer" authorization
 * policy, that exposes the spooler's effective configuration and lets a local client change which
 * site server is used. The GET action builds one flat object from the current values of several
 * options monitors and the currently retrieved site server. PUT site-server selects a site server
 * by alias and registers a change callback that reconnects the command receiving service once the
 * site server options actually change. PUT remote-edge-site-servers fetches the edge site server
 * list from the remote source, persists it, and replaces the list held in the current options.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Spooler.Configuration;
using Spooler.Configuration.ParseSiteServerService;
using Spooler.Configuration.SiteServerResolution;
using Spooler.JobServiceCommunication.Commands;
using Spooler.Options;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Spooler.Api;

[Route("[controller]")]
[RestrictToLocalhost]
[Authorize("IdentityServer")]
public sealed class ConfigurationController : ControllerBase
{
    private readonly IOptionsModifiedMonitor<AuthenticationOptions> authenticationOptionsMonitor;
    private readonly ICommandReceivingService commandReceivingService;
    private readonly IOptionsModifiedMonitor<IdentityProviderOptions> identityProviderOptionsMonitor;
    private readonly ILocalOptions localOptions;
    private readonly ILogger<ConfigurationController> logger;
    private readonly IScopedRemoteEdgeSiteServersService scopedRemoteEdgeSiteServerService;
    private readonly IOptionsModifiedMonitor<SiteServerOptions> siteServerOptionsMonitor;
    private readonly ISiteServerProvider siteServerProvider;
    private readonly IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor;

    /// <summary>
    /// Subscription registered in SetSiteServer; the callback disposes it itself, so one selection
    /// triggers at most one reconnect.
    /// </summary>
    private IDisposable? serverOptionsChangeHandle;

    public ConfigurationController(ISiteServerProvider siteServerProvider, ICommandReceivingService commandReceivingService,
        IOptionsModifiedMonitor<SiteServerOptions> siteServerOptionsMonitor, IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor,
        IOptionsModifiedMonitor<AuthenticationOptions> authenticationOptionsMonitor,
        IOptionsModifiedMonitor<IdentityProviderOptions> identityProviderOptionsMonitor,
        ILocalOptions localOptions, IScopedRemoteEdgeSiteServersService scopedRemoteEdgeSiteServerService, ILogger<ConfigurationController> logger)
    {
        this.siteServerProvider = siteServerProvider;
        this.commandReceivingService = commandReceivingService;
        this.siteServerOptionsMonitor = siteServerOptionsMonitor;
        this.spoolerOptionsMonitor = spoolerOptionsMonitor;
        this.authenticationOptionsMonitor = authenticationOptionsMonitor;
        this.identityProviderOptionsMonitor = identityProviderOptionsMonitor;
        this.localOptions = localOptions;
        this.scopedRemoteEdgeSiteServerService = scopedRemoteEdgeSiteServerService;
        this.logger = logger;
    }

    [HttpGet]
    public async Task<object> Configuration()
    {
        string identityProvider;

        // Null, empty or whitespace-only IdentityProviderUrl falls back to the site server's job
        // service address; for example "  " makes the job service address the identity provider.
        if (String.IsNullOrWhiteSpace(identityProviderOptionsMonitor.CurrentValue.IdentityProviderUrl))
        {
            identityProvider = (await siteServerProvider.Retrieve()).GetJobServiceAddress();
        }
        else
        {
            identityProvider = identityProviderOptionsMonitor.CurrentValue.IdentityProviderUrl;
        }

        SiteServer siteServer = await siteServerProvider.Retrieve();

        // Members without an explicit name take the source property's name. With ASP.NET Core's
        // default JSON settings all names are camel-cased in the response.
        return new
        {
            siteServerOptionsMonitor.CurrentValue.DisableCertificateValidation,
            spoolerOptionsMonitor.CurrentValue.CacheCredentials,
            spoolerOptionsMonitor.CurrentValue.EnableFeedbackForm,
            siteServerOptionsMonitor.CurrentValue.AnySiteServers,
            spoolerOptionsMonitor.CurrentValue.UserInterfacePort,
            jobServiceAddress = siteServer.GetJobServiceAddress(),
            siteServerAlias = siteServer.Alias,
            siteServerOptionsMonitor.CurrentValue.EnableManualSiteServerSelection,
            enableRemoteEdgeSiteServerRefresh = siteServerOptionsMonitor.CurrentValue.SiteServerSources.Contains(SiteServerSource.RESSC),
            spoolerOptionsMonitor.CurrentValue.EnableQueueManagementInClient,
            spoolerOptionsMonitor.CurrentValue.OfflinePrintEnabled,
            spoolerOptionsMonitor.CurrentValue.EnableFarRoaming,
            authenticationType = authenticationOptionsMonitor.CurrentValue.AuthenticationType.ToString(),
            username = authenticationOptionsMonitor.CurrentValue.Username,
            IdentityProviderUrl = identityProvider,
            brand = spoolerOptionsMonitor.CurrentValue.Branding.ToString(),
            identityProviderOptionsMonitor.CurrentValue.Clientv3AuthProviderClientId
        };
    }

    [HttpPut]
    [Route("site-server")]
    public IActionResult SetSiteServer([FromBody] SiteServerBody siteServerBody)
    {
        // Checked before the body is validated, so a disabled setup answers 403 even for an empty
        // alias.
        if (!siteServerOptionsMonitor.CurrentValue.EnableManualSiteServerSelection)
        {
            logger.LogError("Not allowed to set site server when manual selection of site server is disabled");
            return StatusCode(403);
        }

        // Only null or "" is rejected here; a whitespace-only alias passes on to
        // SelectNewSiteServer.
        if (string.IsNullOrEmpty(siteServerBody.SiteServerAlias))
        {
            logger.LogError("No site server alias set");
            return StatusCode(400);
        }

        try
        {
            // Registered before SelectNewSiteServer so the options change caused by the selection
            // is observed. The null-conditional covers a callback running while the handle is not
            // yet assigned.
            serverOptionsChangeHandle = siteServerOptionsMonitor.OnActualChange(_ =>
            {
                serverOptionsChangeHandle?.Dispose();

                // CancellationToken.None keeps the reconnect independent of the HTTP request that
                // started it.
                commandReceivingService.Reconnect(CancellationToken.None);
            });

            siteServerProvider.SelectNewSiteServer(siteServerBody.SiteServerAlias);

            // The response does not wait for the reconnect; that happens in the change callback.
            return StatusCode(204);
        }
        catch (CannotSelectGivenSiteServerException e)
        {
            logger.LogError(e,
                "Error processing the selection to site server {siteServer}. Alias is in site servers list multiple times or not at all",
                siteServerBody.SiteServerAlias);
            // Per the log text, this exception means the alias occurs several times or not at all
            // in the site server lists; the client gets a 400 problem response.
            return Problem(
                "Site server with alias " + siteServerBody.SiteServerAlias + " could not be selected, because its missing in site servers lists or is not there at all", null, 400);
        }
        catch (Exception e)
        {
            // Any other failure is reported as 500 with the alias in the message.
            logger.LogError(e, "Error processing the selection to site server {siteServer}", siteServerBody.SiteServerAlias);
            return Problem("Site server with alias " + siteServerBody.SiteServerAlias + " could not be selected", null, 500);
        }
    }

    [HttpPut]
    [Route("remote-edge-site-servers")]
    public async Task<IActionResult> RefreshRemoteEdgeSiteServer()
    {
        // Refreshing is allowed only while RESSC is one of the configured site server sources.
        if (!siteServerOptionsMonitor.CurrentValue.SiteServerSources.Contains(SiteServerSource.RESSC))
        {
            logger.LogInformation("Refreshing remote edge Site Servers is not allowed");
            return Problem("Access to remote source is not allowed in the current configuration", null, 403);
        }

        try
        {
            // The list is persisted before the in-memory options are replaced, so if persisting
            // throws, the current options keep the old list and 500 is returned.
            var edgeSiteServers = await scopedRemoteEdgeSiteServerService.RetrieveEdgeSiteServers();

            scopedRemoteEdgeSiteServerService.PersistRemoteEdgeSiteServers(edgeSiteServers);
            siteServerOptionsMonitor.CurrentValue.RemoteEdgeSiteServers = edgeSiteServers;
        }
        catch (ResscCommunicationException e)
        {
            logger.LogError(e, "Request to obtain remote Edge Site Servers was unsuccessful.");
            // The problem detail carries the exception's full string form, not only its message.
            return Problem($"Request returned: {e}", null, 400);
        }
        catch (Exception e)
        {
            logger.LogError(e, "Error during refreshing remote Edge Site Servers");
            return Problem("Remote Edge Site Servers could not be updated", null, 500);
        }

        return StatusCode(204);
    }

    /// <summary>
    /// Request body of SetSiteServer; only the alias is read.
    /// </summary>
    public record SiteServerBody(string SiteServerAlias);
}
