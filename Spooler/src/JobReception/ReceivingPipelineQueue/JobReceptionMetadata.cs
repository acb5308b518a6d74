/*
 * Carries a received job, its correlation id and an optional IPP job id.
 */
using Spooler.Domain;

namespace Spooler.JobReception.ReceivingPipelineQueue;

public record JobReceptionMetadata(JobInfo JobInfo, Guid CorrelationId, int? IppJobId = null);
