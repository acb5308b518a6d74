/*
 * Passes a 3D job to the output callback unchanged, reading it in chunks of the configured buffer
 * size.
 */
using Spooler.Domain;
using Spooler.Options;

namespace Spooler.JobModification;

public class JobModifier3D : IJobModifier
{
    private readonly IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor;

    public JobModifier3D(
        IOptionsModifiedMonitor<SpoolerOptions> spoolerOptionsMonitor)
    {
        this.spoolerOptionsMonitor = spoolerOptionsMonitor;
    }

    // ReSharper disable once AsyncApostle.AsyncMethodNamingHighlighting
    public async Task Modify(PrintRequest request, Stream jobData, Action<byte[]> writeOutput)
    {
        var buffer = new byte[spoolerOptionsMonitor.CurrentValue.BufferSize];
        int readBytes;
        while ((readBytes = await jobData.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false)) > 0)
        {
            // A short read is copied into an array of exactly readBytes, because the callback gets
            // the whole array. For example, with a BufferSize of 4096 and a read of 1000 bytes, a
            // 1000-byte array is passed. That smaller array then serves as the buffer for later
            // reads.
            if (buffer.Length != readBytes)
            {
                var readBuffer = buffer;
                buffer = new byte[readBytes];
                Array.Copy(readBuffer, buffer, readBytes);
            }

            // Full reads pass the same array every time, so the callback must finish with it
            // before the next read overwrites it.
            writeOutput(buffer);
        }
    }

    public void Dispose()
    {
    }
}
