/*
 * No-op client service: it never contacts a client, discards provided tokens, answers every token
 * request with null and reports each notification as delivered. Callers that treat a null token as
 * not received therefore behave as if the client never answered, while notification paths see
 * success.
 */
using System.Threading;
using System.Threading.Tasks;
using WelsaRio.Api.Spooler.Models;
using Spooler.Client.Authentication;
using Spooler.Domain;

namespace Spooler.Client.Connections.FakeServices;

internal class ServerSpoolingClientService : IClientService
{
    public void ProvideToken(string rawNonce, string accessToken)
    {
    }

    public Task<string> RetrieveToken(string clientId, bool clearCachedCredentials, CancellationToken cancellationToken)
    {
        // Null matches what ClientService returns when no token arrives.
        return Task.FromResult<string>(null);
    }

    public Task<string> RetrieveCachedToken(string clientId, CancellationToken cancellationToken)
    {
        return Task.FromResult<string>(null);
    }

    public Task<bool> SendPrintJobNotification(string username, string notificationMessage)
    {
        return Task.FromResult(true);
    }

    public Task SendServerConnectionStatusChanged(bool isAvailable)
    {
        return Task.CompletedTask;
    }

    public Task<bool> SendUndeliveredPrintJobNotification(string username, string jobTitle, ShowUndeliveredJobNotificationCommandErrorCode? errorCode = null)
    {
        return Task.FromResult(true);
    }

    public Task<bool> SendEmergencyPrintSessionUpdate(JobInfo jobInfo)
    {
        return Task.FromResult(true);
    }
}
