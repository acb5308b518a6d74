/*
 * Handles an LPR session over a pipe reader and writer for a job id and source address, returning
 * a bool.
 */
using System.Buffers;
using System.IO.Pipelines;

namespace Spooler.JobReception.Lpr;

public interface ILprHandler
{
    Task<bool> Start(PipeReader pipeReader, PipeWriter pipeWriter, Guid jobGuid, string sourceAddress);
}
