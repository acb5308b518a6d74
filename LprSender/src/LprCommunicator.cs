/*
 * Writes the line-printer protocol messages for one job over a NetworkStream and checks the
 * server's single-byte acknowledgements. LprBufferSender calls SendQueue, SendControlFile and
 * BeginLprDataStream in that order, then CopyDataFile or SendBuffer for the data, then
 * EndLprDataStream. Every network step first calls CancelAfter on the job's cancellation source,
 * which restarts a timer of networkOperationTimeout, so the timeout applies to each step rather
 * than to the whole job. The file names are built from jobSequence and hostName, so the control
 * file's f and U lines match the name sent with the data file command.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;

namespace LprSender
{
    internal class LprCommunicator
    {
        /// <summary>
        /// The same job number goes into both file names; with hostName "pc" they become cfA000pc
        /// and dfA000pc.
        /// </summary>
        private const string jobSequence = "000";
        private readonly int bufferSize;
        private readonly Encoding encoding;
        private readonly string hostName;
        private readonly ILogger<LprCommunicator> logger;
        private readonly TimeSpan networkOperationTimeout;

        public LprCommunicator(string hostName, Encoding encoding, TimeSpan networkOperationTimeout, int bufferSize, ILogger<LprCommunicator> logger)
        {
            this.networkOperationTimeout = networkOperationTimeout;
            this.encoding = encoding;
            this.hostName = hostName;
            this.bufferSize = bufferSize;
            this.logger = logger;
        }

        /// <summary>
        /// Overlaps reading the next chunk from inputStream with writing the previous chunk to the
        /// network. Each pass waits for both the current read and the prior write before swapping,
        /// so a buffer is never refilled while its write is pending. The last write is awaited by
        /// that same WhenAll before a zero-byte read breaks the loop.
        /// </summary>
        public async Task CopyDataFile(Stream inputStream, long dataLength, NetworkStream outputStream, CancellationTokenSource cancellationTokenSource)
        {
            CancellationToken ct = cancellationTokenSource.Token;
            // dual buffering
            int activeBuffer = 0;
            var buffers = new[] { new byte[bufferSize], new byte[bufferSize] };
            Task writing = null;
            while (true)
            {
                // Restarts the timeout for each chunk, so the copy is cancelled only when one
                // read-and-write round takes longer than networkOperationTimeout.
                cancellationTokenSource.CancelAfter(networkOperationTimeout);
                Task<int> reading = inputStream.ReadAsync(buffers[activeBuffer], 0, buffers[activeBuffer].Length, ct);
                if (writing != null)
                {
                    await Task.WhenAll(reading, writing).ConfigureAwait(false);
                }
                var bytesRead = await reading.ConfigureAwait(false);
                ct.ThrowIfCancellationRequested();
                // End of input ends the copy, even before dataLength bytes have been read.
                if (bytesRead == 0)
                {
                    break;
                }
                writing = outputStream.WriteAsync(buffers[activeBuffer], 0, bytesRead, ct);
                // Toggles between index 0 and 1, so the next read fills the buffer that is not
                // being written.
                activeBuffer ^= 1; // switch buffer
            }
        }

        public async Task SendBuffer(byte[] data, NetworkStream outputStream, CancellationTokenSource cancellationTokenSource)
        {
            cancellationTokenSource.CancelAfter(networkOperationTimeout);
            CancellationToken ct = cancellationTokenSource.Token;
            ct.ThrowIfCancellationRequested();
            await outputStream.WriteAsync(data, 0, data.Length, ct).ConfigureAwait(false);
        }

        public async Task SendBuffer(byte[] data, int offset, int count, NetworkStream outputStream,
            CancellationTokenSource cancellationTokenSource)
        {
            // The token is checked only before the write starts; if cancellation fires later, the
            // callback set in LprBufferSender closes the stream.
            cancellationTokenSource.CancelAfter(networkOperationTimeout);
            cancellationTokenSource.Token.ThrowIfCancellationRequested();
            await outputStream.WriteAsync(data, offset, count).ConfigureAwait(false);
        }

        public async Task SendQueue(PrintJob printJob)
        {
            logger.LogTrace($"Sending queue {printJob.QueueName}");
            // "\x02" followed by the queue name is the receive-job command; the server answers
            // with one zero byte when it accepts the queue.
            byte[] message = encoding.GetBytes(FormatLprCommand("\x02", printJob.QueueName));
            await Send(message, printJob).ConfigureAwait(false);
            await CheckResponse(printJob).ConfigureAwait(false);
        }

        public static string FormatLprCommand(string command, string commandData)
        {
            // A newline inside the data would end the command early, so newlines become spaces;
            // for example ("\x02", "lp\nq") gives "\x02lp q\n".
            commandData = commandData.Replace("\n", " ");
            return command + commandData + "\n";
        }

        private async Task Send(byte[] data, PrintJob printJob)
        {
            CancellationToken cancellationToken = printJob.CancellationSource.Token;
            cancellationToken.ThrowIfCancellationRequested();
            printJob.CancellationSource.CancelAfter(networkOperationTimeout);
            await printJob.Output.WriteAsync(data, 0, data.Length, cancellationToken).ConfigureAwait(false);
            // Flushing pushes the command out before CheckResponse waits for the reply.
            await printJob.Output.FlushAsync(cancellationToken).ConfigureAwait(false);
        }
        private async Task CheckResponse(PrintJob printJob)
        {
            CancellationToken cancellationToken = printJob.CancellationSource.Token;
            cancellationToken.ThrowIfCancellationRequested();
            var result = new byte[1];
            printJob.CancellationSource.CancelAfter(networkOperationTimeout);
            // Anything but exactly one byte equal to 0 is treated as a rejection, and that
            // includes a closed connection that reads 0 bytes.
            if ((await printJob.Output.ReadAsync(result, 0, result.Length, cancellationToken).ConfigureAwait(false) != 1) || (result[0] != 0))
            {
                throw new IOException("Invalid response from LPR server");
            }
        }

        public async Task SendControlFile(PrintJob printJob)
        {
            logger.LogTrace($"Sending control file username = {printJob.UserName}, fileName = {printJob.FileName}, title = {printJob.Title}, hostname = {hostName}.");
            byte[] controlFileData = encoding.GetBytes(GetLprControlFile(printJob.UserName, hostName, printJob.FileName, printJob.Title));
            // The subcommand announces the byte count of the encoded control file, e.g. "\x0242
            // cfA000pc\n" for 42 bytes. The count therefore comes from controlFileData, not from
            // the string length.
            byte[] message = encoding.GetBytes(FormatLprCommand("\x02", 
                controlFileData.Length + " " + "cfA" + jobSequence + hostName));
            await Send(message, printJob).ConfigureAwait(false);
            await CheckResponse(printJob).ConfigureAwait(false);
            await Send(controlFileData, printJob).ConfigureAwait(false);
            // A single zero byte ends the control file, and the server acknowledges only after it.
            await Send(new byte[1], printJob).ConfigureAwait(false);
            await CheckResponse(printJob).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds the control file lines: H for the host, an optional P user, f and U naming the
        /// data file to print and then remove, then an optional N file name and T title. A null
        /// user, file name or title leaves its line out.
        /// </summary>
        private string GetLprControlFile(string userName, string hostName, string fileName, string title)
        {
            string hostLine = FormatLprCommand("H", hostName);
            string userLine = userName != null ? FormatLprCommand("P", userName) : string.Empty;
            string printLine = FormatLprCommand("f", "dfA" + jobSequence + hostName);
            string unlinkLine = FormatLprCommand("U", "dfA" + jobSequence + hostName);
            string fileNameLine = fileName != null ? FormatLprCommand("N", fileName) : string.Empty;
            string titleLine = title != null ? FormatLprCommand("T", title) : string.Empty;
            return hostLine + userLine + printLine + unlinkLine + fileNameLine + titleLine;
        }

        public async Task BeginLprDataStream(PrintJob printJob)
        {
            logger.LogTrace($"Sending data file length = {printJob.Length}.");
            // "\x03" announces the data file with its length, which is defaultDataLength from
            // LprBufferSender when the caller gave none.
            var message = encoding.GetBytes(FormatLprCommand("\x03", printJob.Length + " " + "dfA" + jobSequence + hostName));
            await Send(message, printJob).ConfigureAwait(false);
            await CheckResponse(printJob).ConfigureAwait(false);
        }

        public async Task EndLprDataStream(PrintJob printJob, bool waitForResponse)
        {
            // The zero byte after the data ends the data file, just as a zero byte ends the
            // control file.
            await Send(new[] { ( byte) 0}, printJob).ConfigureAwait(false);
            if (!waitForResponse)
            {
                // Without waiting, only the bytes already received are drained and logged.
                await ReadIncomingDataIfAvailable(printJob.Output).ConfigureAwait(false);
                return;
            }

            // A missing or non-zero final acknowledgement is only logged, so Finalize still goes
            // on to close the connection.
            try
            {
                await CheckResponse(printJob).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                logger.LogWarning($"Final response after data file not received {ex.Message}.");
            }
        }

        private async Task ReadIncomingDataIfAvailable(NetworkStream stream)
        {
            var readBuffer = new byte[bufferSize];
            // Stops as soon as no bytes are buffered locally, and never waits for the server to
            // send more.
            while (stream.CanRead && stream.DataAvailable)
            {
                var length = await stream.ReadAsync(readBuffer, 0, bufferSize).ConfigureAwait(false);
                logger.LogDebug($"Data read when printing {encoding.GetString(readBuffer, 0, length).Trim()}].");
            }
        }
    }
}
