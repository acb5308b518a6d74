/*
 * Abstracts listing the network interfaces and subscribing to network address changes.
 */
using System.Net.NetworkInformation;

namespace Spooler.Configuration.Remote.Dhcp
{
    public interface INetwork
    {
        NetworkInterface[] GetAllNetworkInterfaces();
        event NetworkAddressChangedEventHandler NetworkAddressChanged;
    }
}
