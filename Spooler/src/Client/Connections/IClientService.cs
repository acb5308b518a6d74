/*
 * Server-side operations toward clients: retrieving a client's access token fresh or cached, and
 * accepting a token supplied with a raw nonce. It also notifies users about print jobs,
 * undelivered jobs and emergency print sessions, and broadcasts the server connection status.
 */
using Spooler.Domain;
using WelsaRio.Api.Spooler.Models;

namespace Spooler.Client.Connections
{
    public interface IClientService
    {
        void ProvideToken(string rawNonce, string accessToken);
        Task<string> RetrieveToken(string clientId, bool clearCachedCredentials, CancellationToken cancellationToken);
        Task<string> RetrieveCachedToken(string clientId, CancellationToken cancellationToken);
        Task<bool> SendPrintJobNotification(string username, string notificationMessage);
        Task SendServerConnectionStatusChanged(bool isAvailable);
        Task<bool> SendUndeliveredPrintJobNotification(string username, string jobTitle, ShowUndeliveredJobNotificationCommandErrorCode? errorCode = null);
        Task<bool> SendEmergencyPrintSessionUpdate(JobInfo jobInfo);
    }
}
