/*
 * Commands the server can push to a connected client, each wrapped in its own command object:
 * access tokens (fresh or cached), print and undelivered job notifications, connection status
 * changes and emergency print display.
 */
using WelsaRio.Api.Spooler.Models;

namespace Spooler.Client.Connections;

public interface IClient
{
    Task SendAccessToken(SendAccessTokenCommand sendAccessTokenCommand);
    Task SendCachedAccessToken(SendCachedAccessTokenCommand sendCachedAccessTokenCommand);
    Task SendPrintJobNotification(ShowNotificationCommand showNotificationCommand);
    Task SendServerConnectionStatusChanged(ConnectionStatusChangedCommand connectionStatusChangedCommand);
    Task SendUndeliveredJobNotification(ShowUndeliveredJobNotificationCommand showUndeliveredJobNotificationCommand);
    Task ShowEmergencyPrint(ShowEmergencyPrintCommand showEmergencyPrintCommand);
}
