/*
 * Exposes a single IsConnected flag for the site server connection.
 */
namespace Spooler.JobServiceCommunication
{
    public interface ISiteServerConnection
    {
        bool IsConnected { get; }
    }
}
