/*
 * Pairs the replying DHCP server's address with its advertised LPR servers, which are null when
 * absent.
 */
using System.Collections.Generic;
using System.Net;

namespace Spooler.Configuration.Remote.Dhcp;

public record DhcpClientDiscoverLprServersResult(IPAddress DhcpServer, ICollection<IPAddress>? LprServers);
