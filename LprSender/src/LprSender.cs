/*
 * Offers one-call printing of a stream or file over LPR by wrapping a single LprBufferSender. Each
 * Send runs Initialize, CopyFile and Finalize in order on that sender, opening and closing one TCP
 * connection per job. The overloads only fill in the length from a FileStream and pass
 * CancellationToken.None.
 */
using Microsoft.Extensions.Logging;
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace LprSender
{
    public class LprSender
    {
        private readonly LprBufferSender lprBufferSender;

        public LprSender(ILoggerFactory loggerFactory, string serverAddress, int portNumber = 515, Encoding encoding = null,
            TimeSpan? networkOperationTimeout = null, TimeSpan? connectionLingerTimeout = null, int sendBufferSize = 64 * 1024)
        {
            lprBufferSender = new LprBufferSender(loggerFactory, serverAddress, portNumber, encoding,
                 networkOperationTimeout, connectionLingerTimeout, sendBufferSize);
        }

        /// <summary>
        /// The file's full length is announced, so the data-file command carries the real size
        /// instead of the placeholder.
        /// </summary>
        public Task Send(string userName, string queueName, string fileName, string title, FileStream jobData)
        {
            return Send(userName, queueName, fileName, title, jobData, jobData.Length, CancellationToken.None);
        }

        public Task Send(string userName, string queueName, string fileName, string title, FileStream jobData,
            CancellationToken cancellationToken)
        {
            return Send(userName, queueName, fileName, title, jobData, jobData.Length, cancellationToken);
        }

        /// <summary>
        /// A length of 0 makes LprBufferSender announce its large placeholder size instead.
        /// </summary>
        public Task Send(string userName, string queueName, string fileName, string title, Stream jobData, long length)
        {
            return Send(userName, queueName, fileName, title, jobData, length, CancellationToken.None);
        }

        public async Task Send(string userName, string queueName, string fileName, string title, Stream jobData, long length,
            CancellationToken cancellationToken)
        {
            await lprBufferSender.Initialize(userName, queueName, fileName, title, cancellationToken, length).ConfigureAwait(false);
            await lprBufferSender.CopyFile(jobData, length).ConfigureAwait(false);
            // Finalize is asked to wait for the server's final acknowledgement, which is only
            // logged if it is missing.
            await lprBufferSender.Finalize(waitForResponse: true).ConfigureAwait(false);
        }
    }
}
