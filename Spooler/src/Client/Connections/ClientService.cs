/*
 * Brokers access tokens from connected clients and sends them notification and status commands. A
 * token request creates a fresh Nonce, parks a TaskCompletionSource under it in nonceToTokenCache
 * and sends the client a command carrying the nonce. When ProvideToken receives that nonce back,
 * the parsed copy finds the same source and completes it, which resumes the waiting
 * RetrieveTokenInternal. Each received token also records which client ID its username belongs to,
 * and the notification methods fall back to that client ID when sending by username fails. All
 * caches are concurrent dictionaries because requests and replies can run concurrently.
 */
using System;
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using WelsaRio.Api.Spooler.Models;
using Spooler.Client.Authentication;
using Spooler.Domain;
using Spooler.Options;

namespace Spooler.Client.Connections;

internal class ClientService : IClientService
{
    private readonly IClientCommandService clientCommandService;
    private readonly ILogger<ClientService> logger;
    /// <summary>
    /// Client ID each pending request was sent to, keyed by its nonce, so a token arriving for that
    /// nonce can be tied back to the client.
    /// </summary>
    private readonly ConcurrentDictionary<Nonce, string> nonceToClientIdCache = new();
    /// <summary>
    /// One pending result per outstanding nonce; the first TrySetResult wins, whether it carries a
    /// token, null from expiry or null from cancellation.
    /// </summary>
    private readonly ConcurrentDictionary<Nonce, TaskCompletionSource<string>> nonceToTokenCache = new();
    private readonly IOptionsModifiedMonitor<SpoolerApiOptions> spoolerApiOptions;
    /// <summary>
    /// Username read from a received token, mapped to the client ID that supplied it; TryAdd keeps
    /// the first mapping for a username and ignores later ones.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> usernameToClientIdCache = new();

    public ClientService(
        IClientCommandService clientCommandService,
        IOptionsModifiedMonitor<SpoolerApiOptions> spoolerApiOptions,
        ILogger<ClientService> logger)
    {
        this.clientCommandService = clientCommandService;
        this.spoolerApiOptions = spoolerApiOptions;
        this.logger = logger;
    }

    /// <summary>
    /// Completes the pending request for a nonce with the token the client returned, and drops a
    /// raw nonce that fails to parse without a log entry. GetOrAdd finds the source created by
    /// RetrieveTokenInternal because a parsed Nonce equals the original; if none exists, it adds a
    /// new source that no request awaits.
    /// </summary>
    public void ProvideToken(string rawNonce, string accessToken)
    {
        if (!Nonce.TryParse(rawNonce, out var nonce))
        {
            return;
        }

        var tokenSource = nonceToTokenCache.GetOrAdd(nonce, _ => new TaskCompletionSource<string>());

        // The nonce's own creation time bounds its life: with a 2-minute timeout, a nonce created
        // at 10:00:00 and answered at 10:02:30 is rejected, and the waiter receives null instead
        // of the token.
        if (!IsTimestampValid(nonce))
        {
            tokenSource.TrySetResult(null);
            return;
        }

        // A null token still completes the request below, so the waiter resumes at once and treats
        // it as not received.
        if (accessToken != null)
        {
            MapUsernameToClientId(nonce, accessToken);
        }
        else
        {
            logger.LogDebug("Token for nonce {Nonce} is null", rawNonce);
        }

        // Returns false when the source is already complete, for example after the waiter's
        // cancellation has set it to null.
        if (tokenSource.TrySetResult(accessToken))
        {
            logger.LogDebug("Token for nonce {Nonce} stored in the cache", rawNonce);
        }
        else
        {
            logger.LogWarning("Token for nonce {Nonce} could not be stored in the cache", rawNonce);
        }
    }

    /// <summary>
    /// Asks the client for a fresh token and passes clearCachedCredentials on in the command.
    /// Returns null when the command fails, the wait times out or is cancelled, or the token is
    /// empty.
    /// </summary>
    public async Task<string> RetrieveToken(string clientId, bool clearCachedCredentials, CancellationToken cancellationToken)
    {
        return await RetrieveTokenInternal(clientId, clearCachedCredentials, cancellationToken, RequestAccessToken);
    }

    /// <summary>
    /// Same flow as RetrieveToken, but asks the client for its cached token; the
    /// credential-clearing flag is always false, and this request delegate ignores it.
    /// </summary>
    public async Task<string> RetrieveCachedToken(string clientId, CancellationToken cancellationToken)
    {
        return await RetrieveTokenInternal(clientId, false, cancellationToken, (string username, Nonce nonce, bool _) =>
        {
            var command = new SendCachedAccessTokenCommand() {Nonce = nonce.ToString()};

            return clientCommandService.SendCommandToClient(username, command);
        });
    }

    /// <summary>
    /// Tries the username as the client ID first. Only when that fails does it look up the client
    /// ID learned from an earlier token for that username and retry there; it returns false when no
    /// mapping exists or both sends fail.
    /// </summary>
    public async Task<bool> SendPrintJobNotification(string username, string notificationMessage)
    {
        if (await clientCommandService.SendCommandToClient(username, new ShowNotificationCommand {NotificationMessage = notificationMessage}))
        {
            logger.LogInformation("Notification for user {User} successfully sent to client", username);
            return true;
        }

        if (!usernameToClientIdCache.TryGetValue(username, out var clientId))
        {
            logger.LogError("Error sending notification for user {User} to client.", username);
            return false;
        }

        if (await clientCommandService.SendCommandToClient(
                clientId,
                new ShowNotificationCommand {NotificationMessage = notificationMessage}))
        {
            logger.LogInformation("Notification for user {User} successfully sent to client.", username);
            return true;
        }

        logger.LogError("Error sending notification for user {User} to client.", username);

        return false;
    }

    /// <summary>
    /// Broadcasts availability to all clients without checking per-client results.
    /// </summary>
    public Task SendServerConnectionStatusChanged(bool isAvailable)
    {
        return clientCommandService.SendCommandToAllClients(new ConnectionStatusChangedCommand
        {
            IsAvailable = isAvailable
        });
    }

    /// <summary>
    /// Same two-step delivery as SendPrintJobNotification: by username first, then by the client ID
    /// recorded for that username.
    /// </summary>
    public async Task<bool> SendUndeliveredPrintJobNotification(string username, string jobTitle, ShowUndeliveredJobNotificationCommandErrorCode? errorCode = null)
    {
        if (await clientCommandService.SendCommandToClient(
                username,
                new ShowUndeliveredJobNotificationCommand
                {
                    JobTitle = jobTitle,
                    ErrorCode = errorCode
                }))
        {
            logger.LogInformation("Undelivered print job for user {User} successfully sent to client.", username);
            return true;
        }

        if (!usernameToClientIdCache.TryGetValue(username, out var clientId))
        {
            logger.LogError("Error sending undelivered print job for user for user {User} to client.", username);
            return false;
        }

        if (await clientCommandService.SendCommandToClient(
                clientId,
                new ShowUndeliveredJobNotificationCommand
                {
                    JobTitle = jobTitle
                }))
        {
            logger.LogInformation("Notification for user {User} successfully sent to client.", username);
            return true;
        }

        logger.LogError("Error sending undelivered print job for user for user {User} to client.", username);

        return false;
    }

    /// <summary>
    /// Sends only to the job's ReceivedUserName as client ID, with no fallback through the username
    /// mapping.
    /// </summary>
    public async Task<bool> SendEmergencyPrintSessionUpdate(JobInfo jobInfo)
    {
        if (jobInfo == null)
        {
            throw new ArgumentNullException(nameof(jobInfo), "Job Info cannot be null.");
        }

        if (await clientCommandService.SendCommandToClient(
                jobInfo.ReceivedUserName,
                new ShowEmergencyPrintCommand
                {
                    JobId = jobInfo.Id,
                    JobTitle = jobInfo.Title
                }))
        {
            logger.LogInformation("Request to show emergency print window sent to client {Client}.", jobInfo.ReceivedUserName);
            return true;
        }

        logger.LogError("Error sending request to show emergency print window to client {Client}.", jobInfo.ReceivedUserName);

        return false;
    }

    /// <summary>
    /// Core of both token requests; requestAccessToken sends the command and reports whether it was
    /// delivered. The nonce is registered before sending, so a reply that arrives before the await
    /// below still finds its source.
    /// </summary>
    private async Task<string> RetrieveTokenInternal(string clientId, bool clearCachedCredentials, CancellationToken cancellationToken,
        Func<string, Nonce, bool, Task<bool>> requestAccessToken)
    {
        if (string.IsNullOrEmpty(clientId))
        {
            throw new ArgumentNullException(nameof(clientId), "Job Info cannot be null.");
        }

        var nonce = new Nonce();
        var tokenSource = nonceToTokenCache.GetOrAdd(nonce, _ => new TaskCompletionSource<string>());
        // Caller cancellation and the configured authentication timeout both end the wait. Either
        // one fires the callback below, which completes the source with null so the await returns
        // even if the client never answers; if the token is already cancelled, Register runs the
        // callback at once.
        var compoundCancellationToken = CancellationTokenSource.CreateLinkedTokenSource(
            cancellationToken,
            CreateTimedCancellationToken()).Token;

        compoundCancellationToken.Register(() => { tokenSource.TrySetResult(null); });

        logger.LogInformation("Requesting access token for user with username {Username}", clientId);

        // After a failed send no reply can arrive, so the pending source is removed and null is
        // returned without waiting.
        if (!await requestAccessToken(clientId, nonce, clearCachedCredentials))
        {
            logger.LogError("Error requesting authentication for user {Username}", clientId);
            nonceToTokenCache.TryRemove(nonce, out _);
            return null;
        }

        // Added only after a successful send. A token that reaches ProvideToken before this line
        // cannot be mapped there, which is why the mapping runs again after the await.
        nonceToClientIdCache.TryAdd(nonce, clientId);
        var token = await tokenSource.Task;

        // remove nonce from cache
        if (!nonceToTokenCache.TryRemove(nonce, out _))
        {
            logger.LogWarning("Token for nonce {Nonce} could not be removed from the cache", nonce);
        }

        // Null here covers expiry, cancellation and a client that returned no token.
        if (string.IsNullOrEmpty(token))
        {
            logger.LogError("Access token for user with username {Username} was not received", clientId);
            return null;
        }

        logger.LogInformation("Received token for user with username {Username}, old nonce {Nonce} removed from cache", clientId, nonce);
        MapUsernameToClientId(nonce, token);

        return token;
    }

    /// <summary>
    /// Reads the username from the token and links it to the client ID stored for the nonce; when
    /// no client ID is stored yet, nothing is recorded. Any failure, including one while reading
    /// the token, is logged and swallowed so token delivery continues.
    /// </summary>
    private void MapUsernameToClientId(Nonce nonce, string accessToken)
    {
        try
        {
            var username =
                ApiUser.CreateFromToken(accessToken).Username;


            nonceToClientIdCache.TryGetValue(nonce, out string clientId);

            if (clientId != null)
            {
                usernameToClientIdCache.TryAdd(username, clientId);
            }
        }
        catch
        {
            logger.LogWarning("Mapping for ClientId to SQ Username could not be completed");
        }
    }

    private bool IsTimestampValid(Nonce nonce)
    {
        // Reads the current option value on each call, so a changed timeout also applies to nonces
        // already issued.
        if (nonce.CreatedAt + spoolerApiOptions.CurrentValue.UserAuthenticationTimeout < DateTime.UtcNow)
        {
            logger.LogError("Timestamp in the nonce {Nonce} is expired. Ignoring access token", nonce);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Reads the timeout once at creation; a later option change does not move this deadline.
    /// </summary>
    private CancellationToken CreateTimedCancellationToken()
    {
        var cancellationTokenSource = new CancellationTokenSource();

        cancellationTokenSource.CancelAfter(spoolerApiOptions.CurrentValue.UserAuthenticationTimeout);

        return cancellationTokenSource.Token;
    }

    /// <summary>
    /// Default request delegate: sends the nonce in the string form that ProvideToken parses back,
    /// together with the clear-credentials flag.
    /// </summary>
    private Task<bool> RequestAccessToken(string clientId, Nonce nonce, bool clearCachedCredentials)
    {
        var command = new SendAccessTokenCommand()
        {
            Nonce = nonce.ToString(),
            ClearCachedCredentials = clearCachedCredentials
        };

        return clientCommandService.SendCommandToClient(clientId, command);
    }
}
