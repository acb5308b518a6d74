/*
 * Opens the HTTP transport for the SignalR hub connection each time it starts. Every call asks the
 * MultiUriEndPoint for the current site server URI, attaches spooler identity headers from
 * ISpoolerInfoProvider and the entry assembly version, and applies the transport types and
 * certificate settings from SiteServerOptions. The connection is started before it is returned,
 * and disposed again if starting fails.
 */
using System.Net;
using System.Net.Http;
using System.Net.Security;
using System.Net.WebSockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using Microsoft.AspNetCore.Connections;
using Microsoft.AspNetCore.Http.Connections.Client;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Spooler.JobServiceCommunication.StatusReporting;
using Spooler.Options;

namespace Spooler.JobServiceCommunication.Commands;

internal sealed class MultiHttpConnectionFactory : IConnectionFactory
{
    /// <summary>
    /// Header names sent on every connection request; the version header is only added by
    /// AddVersion.
    /// </summary>
    private const string SpoolerIdHeader = "X-Spooler-ID";
    private const string SpoolerModeHeader = "X-Spooler-Mode";
    private const string SpoolerNameHeader = "X-Spooler-Name";
    private const string SpoolerVersionHeader = "X-Spooler-Version";
    private const string SpoolerArchitectureHeader = "X-Spooler-Architecture";
    private readonly ILoggerFactory loggerFactory;
    private readonly IOptions<SiteServerOptions> siteServerOptions;
    private readonly ISpoolerInfoProvider spoolerInfoProvider;

    public MultiHttpConnectionFactory(ISpoolerInfoProvider spoolerInfoProvider, IOptions<SiteServerOptions> siteServerOptions, ILoggerFactory loggerFactory)
    {
        this.spoolerInfoProvider = spoolerInfoProvider;
        this.siteServerOptions = siteServerOptions;
        this.loggerFactory = loggerFactory;
    }
    
    public async ValueTask<ConnectionContext> ConnectAsync(EndPoint endpoint, CancellationToken cancellationToken = default)
    {
        if (endpoint == null)
        {
            throw new ArgumentNullException(nameof(endpoint));
        }

        // Only MultiUriEndPoint is accepted, since the URL comes from its async GetUri call; any
        // other endpoint type throws NotSupportedException.
        if (endpoint is not MultiUriEndPoint multiUriEndPoint)
        {
            throw new NotSupportedException("The provided EndPoint must be of type MultiUriEndPoint.");
        }

        var details = spoolerInfoProvider.RetrieveDetails();

        // Options are rebuilt on every connect, so a changed site server or changed spooler
        // details take effect on the next reconnect.
        var httpConnectionOptions = new HttpConnectionOptions
        {
            Url = await multiUriEndPoint.GetUri(),
            Headers =
            {
                { SpoolerIdHeader, details.Id.ToString() },
                { SpoolerModeHeader, details.Mode.ToString() },
                { SpoolerNameHeader, details.Name },
                { SpoolerArchitectureHeader, details.Platform.ToString() }
            },
            Transports = siteServerOptions.Value.PersistentTransportType,
            HttpMessageHandlerFactory = (_) =>
            {
                // When DisableCertificateValidation is set, the HTTP handler and the WebSocket
                // options both get callbacks that return true for every server certificate;
                // otherwise the default validation applies.
                if (!siteServerOptions.Value.DisableCertificateValidation)
                {
                    return new HttpClientHandler();
                }
                    
                return new HttpClientHandler()
                {
                    ServerCertificateCustomValidationCallback = DisabledHttpClientCertificateValidationCallback
                };
            },
            WebSocketConfiguration = options =>
            {
                if (siteServerOptions.Value.DisableCertificateValidation)
                {
                    options.RemoteCertificateValidationCallback = DisabledWebSocketCertificateValidation;
                }
            }
        };
        // Added after the initializer because the version header is conditional: it is left out
        // when the entry assembly or its version is null.
        AddVersion(httpConnectionOptions);
        var connection = new HttpConnection(httpConnectionOptions, loggerFactory);
        try
        {
            // If StartAsync throws or is cancelled, the unstarted connection is disposed and the
            // exception is rethrown to the hub connection's start.
            await connection.StartAsync(cancellationToken);
            return connection;
        }
        catch
        {
            await connection.DisposeAsync();
            throw;
        }
    }

    private static bool DisabledWebSocketCertificateValidation(
        object sender,
        X509Certificate certificate,
        X509Chain chain,
        SslPolicyErrors sslpolicyerrors)
    {
        return true;
    }
    
    private static bool DisabledHttpClientCertificateValidationCallback(HttpRequestMessage sender, X509Certificate2? certificate, X509Chain? chain, SslPolicyErrors sslPolicyErrors)
    {
        return true;
    }
    
    private static void AddVersion(HttpConnectionOptions httpConnectionOptions)
    {
        var entryAssembly = Assembly.GetEntryAssembly();
        var version = entryAssembly?.GetName().Version;
        if (version is not null)
        {
            httpConnectionOptions.Headers.Add(SpoolerVersionHeader, version.ToString());
        }
    }
}
