/*
 * Broadcasts a DHCP query from one local address and waits for the matching reply to learn which
 * LPR servers the DHCP server advertises. DiscoverLprServers binds a UDP socket to the client port
 * on that address and sends the serialized request to the broadcast address on the server port. It
 * then reads replies until one parses and carries the request's transaction id. Option code 9 of
 * that reply is decoded into addresses and returned together with the address of the server that
 * replied.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace Spooler.Configuration.Remote.Dhcp;

public class DhcpClient : IDhcpClient
{
    private const int clientPort = 68;
    private const int serverPort = 67;
    /// <summary>
    /// Code of the DHCP option whose payload lists the LPR server addresses.
    /// </summary>
    private const int lprServerOptionCode = 9;

    private readonly ILogger<DhcpClient> logger;

    public DhcpClient(ILogger<DhcpClient> logger) => this.logger = logger;

    public async Task<DhcpClientDiscoverLprServersResult?> DiscoverLprServers(NetworkInterface networkInterface, IPAddress? ipAddress, CancellationToken cancellationToken = default)
    {
        // Without an address no socket can be bound, so the caller gets null instead of a result
        // naming a DHCP server.
        if (ipAddress == null)
        {
            logger.LogError("Could not retrieve IP address from the network interface {NetworkInterface}", networkInterface.Name);
            return null;
        }

        using var udpClient = CreateUdpClient(ipAddress);

        var request = DhcpPacket.CreateQueryLprServerPacket(ipAddress, networkInterface.GetPhysicalAddress());
        await SendDhcpRequest(udpClient, request, cancellationToken);

        DhcpPacket? response = null;

        IPAddress? dhcpServerAddress;
        do
        {
            // ReceiveAsync gets no token here, so only the cancellation token ends the loop when
            // no matching reply ever arrives.
            var receiveResult = await udpClient.ReceiveAsync().WithCancellation(cancellationToken);
            dhcpServerAddress = receiveResult.RemoteEndPoint.Address;
            try
            {
                response = DhcpPacket.Parse(receiveResult.Buffer);
                logger.LogTrace("DHCP discovery on {LocalIpAddress} of {NetworkInterface}, DHCP server {DhcpServerAddress}: Received DHCP packet: {@DhcpPacket}", ipAddress, networkInterface.Name, dhcpServerAddress, response);
            }
            catch (DhcpPacketParseException e)
            {
                logger.LogTrace(e, "DHCP discovery on {LocalIpAddress} of {NetworkInterface}, DHCP server {DhcpServerAddress}: Received invalid packet", ipAddress, networkInterface.Name, dhcpServerAddress);
            }
        } while (response is null || response.TransactionId != request.TransactionId);

        var lprServersOption = response.Options.FirstOrDefault(option => option.Code == lprServerOptionCode);
        if (lprServersOption == null)
        {
            logger.LogWarning("DHCP discovery on {LocalIpAddress} of {NetworkInterface}, DHCP server {DhcpServerAddress}: LPR Server option was not in the DHCP response (only these options were present: {@DhcpOptions})",
                ipAddress, networkInterface.Name, dhcpServerAddress, response.Options.Select(opt => opt.Code));
            // A reply without the option still yields the server address, with LprServers set to
            // null.
            return new DhcpClientDiscoverLprServersResult(dhcpServerAddress, null);
        }

        return new DhcpClientDiscoverLprServersResult(dhcpServerAddress, DhcpOption.ParseIpAddresses(lprServersOption));
    }

    private static UdpClient CreateUdpClient(IPAddress localIpAddress)
    {
        var udpClient = new UdpClient
        {
            ExclusiveAddressUse = false,
            EnableBroadcast = true
        };
        udpClient.Client.Bind(new IPEndPoint(localIpAddress, clientPort));
        return udpClient;
    }

    private static async Task SendDhcpRequest(UdpClient localUdpClient, DhcpPacket dhcpPacket, CancellationToken cancellationToken)
    {
        var requestBytes = dhcpPacket.Serialize();
        await localUdpClient.SendAsync(requestBytes, requestBytes.Length, new IPEndPoint(IPAddress.Broadcast, serverPort)).WithCancellation(cancellationToken);
    }
}
