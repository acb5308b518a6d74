/*
 * Thin wrapper that puts the static NetworkInterface and NetworkChange APIs behind INetwork;
 * subscriptions go straight through to NetworkChange.NetworkAddressChanged.
 */
using System.Net.NetworkInformation;

namespace Spooler.Configuration.Remote.Dhcp;

public class Network : INetwork
{
	public NetworkInterface[] GetAllNetworkInterfaces()
	{
		return NetworkInterface.GetAllNetworkInterfaces();
	}

	public event NetworkAddressChangedEventHandler NetworkAddressChanged
	{
		add
		{
			NetworkChange.NetworkAddressChanged += value;
		}
		remove
		{
			NetworkChange.NetworkAddressChanged -= value;
		}
	}
}
