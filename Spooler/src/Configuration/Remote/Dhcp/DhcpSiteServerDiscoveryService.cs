/*
 * Finds site servers by asking DHCP for LPR server addresses on each usable local IPv4 address and
 * returning the distinct answers as SiteServer entries. Discover keeps interfaces that are up and
 * support IPv4, pre-filters each address with the configured rules, and starts one query per
 * address, all running concurrently. Each query runs inside a retry-and-timeout policy; a failure
 * gives an empty result instead of failing the whole call. Server addresses are filtered again by
 * rule. The first Discover call subscribes to network address changes, and each change cancels the
 * token behind Watch so that callers know to run discovery again.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Primitives;
using Polly;
using Polly.Retry;
using Polly.Timeout;
using Spooler.Options;

namespace Spooler.Configuration.Remote.Dhcp;

public sealed class DhcpSiteServerDiscoveryService : ISiteServerDiscoveryService
{
	private readonly IDhcpClient dhcpClient;

	private readonly DhcpDiscoveryOptions dhcpDiscoveryOptions;

	private readonly ILogger<DhcpSiteServerDiscoveryService> logger;

	private readonly INetwork network;

	/// <summary>
	/// Guards the swap of currentCancellationTokenSource in the network-change handler.
	/// </summary>
	private readonly object lockObject = new();

	/// <summary>
	/// Source of the tokens handed out by Watch; it is replaced by a fresh one on each network
	/// change.
	/// </summary>
	private CancellationTokenSource currentCancellationTokenSource;

	private bool networkAddressMonitoringEnabled;

	public DhcpSiteServerDiscoveryService(
		IDhcpClient dhcpClient,
		INetwork network,
		DhcpDiscoveryOptions dhcpDiscoveryOptions,
		ILogger<DhcpSiteServerDiscoveryService> logger)
	{
		this.dhcpClient = dhcpClient;
		this.network = network;
		this.dhcpDiscoveryOptions = dhcpDiscoveryOptions;
		this.logger = logger;
		currentCancellationTokenSource = new CancellationTokenSource();
	}

	public async Task<ICollection<SiteServer>> Discover(CancellationToken cancellationToken = default(CancellationToken))
	{
		// Subscription starts only on the first Discover call, so tokens from Watch cannot fire
		// for network changes before discovery has run once.
		StartNetworkAddressMonitoring();
		logger.LogInformation("Running DHCP discovery");
		List<Task<IEnumerable<IPAddress>>> list = new List<Task<IEnumerable<IPAddress>>>();
		NetworkInterface[] allNetworkInterfaces = network.GetAllNetworkInterfaces();
		foreach (NetworkInterface nic in allNetworkInterfaces)
		{
			if (!nic.Supports(NetworkInterfaceComponent.IPv4))
			{
				logger.LogInformation("Skipping {NetworkInterface} because it does not support IPv4", nic.Name);
				continue;
			}
			if (nic.OperationalStatus != OperationalStatus.Up)
			{
				logger.LogInformation("Skipping {NetworkInterface} because it is not up", nic.Name);
				continue;
			}
			foreach (IPAddress nicAddress in GetNicAddresses(nic))
			{
				var (flag, preFilteringRule) = RuleMatcher.PreFilterInterface(dhcpDiscoveryOptions.FilterRules, nic, nicAddress);
				if (!flag)
				{
					logger.LogInformation("Skipping address {NetworkInterfaceAddress} of {NetworkInterface} because it has been filtered by rule: {RuleName}", new object[3] { nicAddress, nic.Name, preFilteringRule?.Name });
					continue;
				}
				if (preFilteringRule != null)
				{
					logger.LogInformation("Retrieving DHCP information from {NetworkInterface} network interface on address {NetworkInterfaceAddress} because it has been accepted by rule: {RuleName}", new object[3] { nic.Name, nicAddress, preFilteringRule.Name });
				}
				else
				{
					logger.LogInformation("Retrieving DHCP information from {NetworkInterface} network interface on address {NetworkInterfaceAddress}", nic.Name, nicAddress);
				}
				// Tasks are collected without awaiting, so queries on all accepted addresses run
				// at the same time.
				list.Add(RunDiscoveryForSingleLocalIpAddress(nic, nicAddress, cancellationToken));
			}
		}
		// Distinct uses IPAddress value equality, so a server reported through several interfaces
		// appears only once.
		IEnumerable<IPAddress> input = (await Task.WhenAll(list)).SelectMany((IEnumerable<IPAddress> x) => x).Distinct();
		return input.Select((IPAddress address) => new SiteServer
		{
			Host = address.ToString()
		}).ToList();
	}

	public IChangeToken Watch()
	{
		// The token belongs to the source that is current now; once a change cancels it, Watch
		// must be called again to observe the next change.
		return new CancellationChangeToken(currentCancellationTokenSource.Token);
	}

	private async Task<IEnumerable<IPAddress>> RunDiscoveryForSingleLocalIpAddress(NetworkInterface nic, IPAddress nicAddress, CancellationToken cancellationToken)
	{
		try
		{
			// The caller's token goes into the policy, which passes a token to the DHCP call; the
			// timeout policy cancels that token when its limit runs out.
			return GetResultsInternal(nic, nicAddress, await BuildRequestPolicy(nic, nicAddress).ExecuteAsync((CancellationToken token) => dhcpClient.DiscoverLprServers(nic, nicAddress, token), cancellationToken));
		}
		catch (TimeoutRejectedException)
		{
			logger.LogWarning("DHCP discovery on {LocalIpAddress} of {NetworkInterface}: Timed out", nicAddress, nic.Name);
		}
		catch (Exception exception)
		{
			// Any other failure, including retries running out or cancellation, is logged and
			// treated as no result.
			logger.LogWarning(exception, "DHCP discovery on {LocalIpAddress} of {NetworkInterface}: Failed for unknown reasons", nicAddress, nic.Name);
		}
		return Enumerable.Empty<IPAddress>();
	}

	private void StartNetworkAddressMonitoring()
	{
		if (!networkAddressMonitoringEnabled)
		{
			networkAddressMonitoringEnabled = true;
			network.NetworkAddressChanged += delegate
			{
				logger.LogInformation("Change in network detected");
				lock (lockObject)
				{
					using CancellationTokenSource cancellationTokenSource = currentCancellationTokenSource;
					currentCancellationTokenSource = new CancellationTokenSource();
					cancellationTokenSource.Cancel();
				}
			};
		}
	}

	private AsyncPolicy BuildRequestPolicy(NetworkInterface nic, IPAddress nicAddress)
	{
		// Polly's HandleInner retries only when the SocketException appears as an inner exception.
		// The wait before retry n is 2^(n-1) × RetryBackoff, so with a 1 s backoff the waits are 1
		// s, 2 s, 4 s, and so on.
		AsyncRetryPolicy first = Policy.HandleInner<SocketException>().WaitAndRetryAsync(dhcpDiscoveryOptions.MaxNumRetries, (int attempt) => (1 << attempt - 1) * dhcpDiscoveryOptions.RetryBackoff, delegate(Exception ex, TimeSpan delay, int attempt, Context _)
		{
			logger.LogInformation(ex, "Attempt {Attempt} to discover LPR server addresses on {NetworkInterface} on {LocalIpAddress} failed, will retry in {Delay}", attempt, nic.Name, nicAddress, delay);
		});
		// Retry is the outer policy and timeout the inner one, so the Timeout applies to each
		// attempt separately. A TimeoutRejectedException is not retried and reaches the catch in
		// RunDiscoveryForSingleLocalIpAddress.
		return first.WrapAsync(Policy.TimeoutAsync(dhcpDiscoveryOptions.Timeout));
	}

	/// <summary>
	/// As an iterator, this body runs only when Discover flattens the results after Task.WhenAll,
	/// so its logging and filtering happen then.
	/// </summary>
	private IEnumerable<IPAddress> GetResultsInternal(NetworkInterface nic, IPAddress nicAddress, DhcpClientDiscoverLprServersResult result)
	{
		ICollection<IPAddress> lprServers = result.LprServers;
		// A null or empty server list yields nothing.
		if (lprServers != null && lprServers.Count > 0)
		{
			logger.LogInformation("DHCP discovery on {LocalIpAddress} of {NetworkInterface}, DHCP server {DhcpServerAddress}: Retrieved following addresses: {@RetrievedAddresses}", new object[4]
			{
				nicAddress,
				nic.Name,
				result.DhcpServer,
				result.LprServers.Select((IPAddress ip) => ip.ToString())
			});
			foreach (IPAddress lprServer in result.LprServers)
			{
				var (flag, preFilteringRule) = RuleMatcher.FilterResult(dhcpDiscoveryOptions.FilterRules, nic, nicAddress, result.DhcpServer, lprServer);
				if (!flag && preFilteringRule == null)
				{
					logger.LogInformation("DHCP discovery on {LocalIpAddress} of {NetworkInterface}, DHCP server {DhcpServerAddress}: Skipping site server address {SiteServerAddress} because it has been filtered (but there was no rule that did that?)", nicAddress, nic.Name, result.DhcpServer, lprServer);
				}
				else if (!flag)
				{
					logger.LogInformation("DHCP discovery on {LocalIpAddress} of {NetworkInterface}, DHCP server {DhcpServerAddress}: Skipping site server address {SiteServerAddress} because it has been filtered by rule: {RuleName}", new object[5] { nicAddress, nic.Name, result.DhcpServer, lprServer, preFilteringRule?.Name });
				}
				else
				{
					yield return lprServer;
				}
			}
		}
	}

	private static IEnumerable<IPAddress> GetNicAddresses(NetworkInterface networkInterface)
	{
		return from ua in networkInterface.GetIPProperties().UnicastAddresses
				where ua.Address.AddressFamily == AddressFamily.InterNetwork
				select ua into ua
				where !ua.Address.Equals(IPAddress.Any)
				select ua into address
				select address.Address;
	}
}
