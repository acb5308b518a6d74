/*
 * Discovers LPR servers over DHCP on a given network interface and local IP address, and returns a
 * result object; the call can be cancelled.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace Spooler.Configuration.Remote.Dhcp
{
    public interface IDhcpClient
    {
        Task<DhcpClientDiscoverLprServersResult> DiscoverLprServers(
            NetworkInterface networkInterface,
            IPAddress ipAddress,
            CancellationToken cancellationToken = default);
    }
}
