/*
 * Pairs the modified job stream with the task that writes it and an optional process, and releases
 * the stream and process together on disposal.
 */
using System.Diagnostics;
using System.Security.Cryptography;

namespace Spooler.JobModification
{
    public sealed record StreamJobModification : IDisposable
    {
        public StreamJobModification(Task writing, Stream modifiedJobStream, Process? process = null)
        {
            this.Writing = writing;
            this.ModifiedJobStream = modifiedJobStream;
            this.Process = process;
        }

        public Task Writing { get; init; }

        public Stream ModifiedJobStream { get; init; }

        private Process? Process { get; }

        /// <summary>
        /// Disposes the process before the stream. The Writing task is neither awaited nor observed
        /// here.
        /// </summary>
        public void Dispose()
        {
            this.Process?.Dispose();
            this.ModifiedJobStream.Dispose();
        }
    }
}
