/*
 * Defines the call sequence for streaming one LPR print job: Initialize first, then CopyFile or
 * SendBuffer calls for the data, then Finalize.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace LprSender
{
    public interface ILprBufferSender
    {
        Task Initialize(string userName, string queueName, string fileName, string title, CancellationToken cancellationToken, long length = 0);

        Task CopyFile(Stream inputStream, long dataLength);

        Task SendBuffer(byte[] buffer);

        Task SendBuffer(byte[] buffer, int offset, int count);

        Task Finalize(bool waitForResponse = false);
    }
}
