/*
 * Holds the fixed settings and shared connection objects of one LPR job;
 * LprBufferSender.Initialize creates it and passes it to every LprCommunicator step.
 */
using System.Net.Sockets;
using System.Threading;

namespace LprSender
{
    internal class PrintJob
    {
        public readonly int BufferSize;
        /// <summary>
        /// Linked to the caller's token. LprCommunicator restarts its CancelAfter timer on each
        /// step, and LprBufferSender disposes it in Finalize.
        /// </summary>
        public readonly CancellationTokenSource CancellationSource;
        public readonly string FileName;
        public readonly long Length;
        public readonly NetworkStream Output;
        public readonly string QueueName;
        public readonly string Title;
        public readonly string UserName;

        public PrintJob(string userName, string queueName, string fileName, string title, long length, NetworkStream output,
            int bufferSize, CancellationTokenSource cancellationSource)
        {
            UserName = userName;
            QueueName = queueName;
            FileName = fileName;
            Title = title;
            Length = length;
            Output = output;
            BufferSize = bufferSize;
            CancellationSource = cancellationSource;
        }
    }
}
