/*
 * Sends one LPR print job over a TCP connection opened per job, and hands the protocol messages to
 * LprCommunicator. Initialize connects and builds a PrintJob that shares the NetworkStream and a
 * linked cancellation source. It then sends the queue, the control file and the data-file header.
 * CopyFile or SendBuffer then stream the data, and Finalize ends the data file and closes
 * everything. Initialize sets the outputStream, tcpClient and printJob fields, and every later
 * call reads them, so Initialize must run first for each job.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace LprSender
{
    public class LprBufferSender : ILprBufferSender
    {
        private const long defaultDataLength = 125899906843000L; // approximation of unknown length of lpr job
        private readonly ILogger<LprBufferSender> logger;
        private readonly int connectionLingerTimeout;
        private readonly IPAddress ipAddress;
        private readonly LprCommunicator lprCommunicator;
        private readonly TimeSpan networkOperationTimeout;
        private readonly int portNumber;
        private NetworkStream outputStream;
        private PrintJob printJob;
        private TcpClient tcpClient;

        /// <summary>
        /// Resolves the server address once. The name passed to LprCommunicator is serverAddress
        /// itself when it is a host name, and the local machine name when it is an IP literal; that
        /// name appears in the control file and in both file names.
        /// </summary>
        public LprBufferSender(ILoggerFactory loggerFactory, string serverAddress, int portNumber = 515, Encoding encoding = null,
            TimeSpan? networkOperationTimeout = null, TimeSpan? connectionLingerTimeout = null, int sendBufferSize = 64 * 1024)
        {
            this.logger = loggerFactory.CreateLogger<LprBufferSender>();
            string localhostName;
            if (!IPAddress.TryParse(serverAddress, out ipAddress))
            {
                ipAddress = ParseIpAddress(serverAddress);
                localhostName = serverAddress;
            }
            else
            {
                localhostName = Dns.GetHostName();
            }
            this.portNumber = portNumber;
            // Null gives 0, which Connect treats as leaving linger unset; fractional seconds are
            // truncated, so 2.7 s becomes 2.
            this.connectionLingerTimeout = connectionLingerTimeout == null ? 0 : (int)connectionLingerTimeout.Value.TotalSeconds;
            encoding = encoding ?? Encoding.UTF8;
            // The 30 s default bounds the connect and, through CancelAfter in LprCommunicator,
            // each later network step.
            this.networkOperationTimeout = networkOperationTimeout ?? TimeSpan.FromSeconds(30);
            lprCommunicator = new LprCommunicator(localhostName, encoding, this.networkOperationTimeout,
                sendBufferSize, loggerFactory.CreateLogger<LprCommunicator>());
        }

        public async Task Initialize(string userName, string queueName, string fileName, string title,
            CancellationToken cancellationToken, long length = 0)
        {
            logger.LogDebug($"Initializing LPR connection, username = {userName}, queue = {queueName}, fileName = {fileName}");
            cancellationToken.ThrowIfCancellationRequested();
            await Connect(cancellationToken).ConfigureAwait(false);
            // The linked source carries both the caller's token and the per-step timeouts that
            // LprCommunicator sets with CancelAfter. Either one runs the callback below, and
            // closing the stream makes any pending read or write fail.
            var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            cts.Token.Register(() =>
            {
                logger.LogWarning($"Closing network stream by force because cancellation of printing of job username = {userName}, queue = {queueName}, fileName = {fileName} is requested.");
                outputStream.Close();
            });
            // A zero length is replaced by defaultDataLength, so the data-file command announces a
            // size even when the caller does not know it.
            printJob = new PrintJob(userName: userName, queueName: queueName, fileName: fileName, title: title,
                length: length == 0 ? defaultDataLength : length,
                output: outputStream, bufferSize: tcpClient.SendBufferSize, cancellationSource: cts);
            // Each step waits for the server's zero acknowledgement byte before the next starts,
            // and BeginLprDataStream must come last so the data bytes can follow it directly.
            await lprCommunicator.SendQueue(printJob).ConfigureAwait(false);
            await lprCommunicator.SendControlFile(printJob).ConfigureAwait(false);
            await lprCommunicator.BeginLprDataStream(printJob).ConfigureAwait(false);
        }

        private async Task Connect(CancellationToken cancellationToken)
        {
            tcpClient = new TcpClient();
            // workaround for some printers, which reset connections immediately or cause large delay of Close
            if (connectionLingerTimeout > 0)
            {
                logger.LogDebug($"Linger timeout set for LPR printing to {connectionLingerTimeout} s");
                // 0 - timeout defaults to timeout of TcpClient
                tcpClient.LingerState = new LingerOption(true, connectionLingerTimeout);
            }
            // Races the connect against a delay of networkOperationTimeout that also ends early on
            // cancellation; if the delay task wins, OperationCanceledException is thrown.
            Task connect = tcpClient.ConnectAsync(ipAddress, portNumber);
            Task cancel = Task.Delay(networkOperationTimeout, cancellationToken);
            Task<Task> connectWithCancellation = Task.WhenAny(connect, cancel);
            if ((await connectWithCancellation.ConfigureAwait(false)) == cancel)
            {
                throw new OperationCanceledException($"Cancelled when connecting to endpoint {ipAddress}:{portNumber}].{(connectWithCancellation.IsCanceled ? "" : " Network operation timeout expired")}");
            }
            // Reached only when the connect task finished first; awaiting connect below still
            // rethrows a failed connection.
            outputStream = tcpClient.GetStream();
            cancellationToken.Register(() =>
            {
                outputStream.Close();
            });
            await connect.ConfigureAwait(false);
        }

        public async Task CopyFile(Stream inputStream, long dataLength)
        {
            await lprCommunicator.CopyDataFile(inputStream, dataLength, outputStream, printJob.CancellationSource)
                .ConfigureAwait(false);
        }

        public async Task SendBuffer(byte[] buffer)
        {
            await lprCommunicator.SendBuffer(buffer, outputStream, printJob.CancellationSource)
                .ConfigureAwait(false);
        }

        public async Task SendBuffer(byte[] buffer, int offset, int count)
        {
            await lprCommunicator.SendBuffer(buffer, offset, count, outputStream, printJob.CancellationSource)
                .ConfigureAwait(false);
        }

        public async Task Finalize(bool waitForResponse = false)
        {
            // The end-of-data marker is sent only while the stream is still writable, for example
            // not after cancellation closed it. The null checks let Finalize run even if
            // Initialize never created the stream or job.
            if (outputStream?.CanWrite ?? false) 
            {
                await lprCommunicator.EndLprDataStream(printJob, waitForResponse).ConfigureAwait(false);
            }
            outputStream?.Close();
            printJob?.CancellationSource?.Dispose();
            tcpClient?.Close();
            logger.LogDebug($"Closing LPR connection username = {printJob?.UserName}, queue = {printJob?.QueueName}, fileName = {printJob?.FileName}");
        }

        /// <summary>
        /// Parse hostname to Ipv4 or Ipv6 address
        /// </summary>
        /// <exception cref="ArgumentException">Thrown when the hostname cannot be resolved</exception>
        public static IPAddress ParseIpAddress(string hostName)
        {
            // The first returned address is used, whether it is IPv4 or IPv6.
            IPAddress[] ipHostInfo = Dns.GetHostAddresses(hostName);
            if (ipHostInfo == null || ipHostInfo.Length == 0)
            {
                throw new ArgumentException($"Cannot resolve IP address of host: {hostName}");
            }
            return ipHostInfo[0];
        }
    }
}
