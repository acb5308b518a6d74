/*
 * Handles a Cancel-Job request by reading the job id from the operation attributes, looking the
 * job up in the repository and marking it canceled. It runs only after the base operation returns
 * SuccessfulOk. A missing job-id attribute, an unknown job or a job already in a completed state
 * all give ClientErrorNotPossible, and the job is left unchanged.
 */
namespace Ipp.Server.IppHandling.Operations
{
    using System.Linq;
    using Ipp.Server.JobRepository;
    using Ipp.Core;
    using Ipp.Core.Helpers;
    using Ipp.Core.Jobs.Attributes;
    using Ipp.Core.Jobs.Enums;
    using Ipp.Server.IppHandling.MessageValidation;
    using Microsoft.Extensions.Logging;

    internal class CancelJobOperation : IppOperation
    {
        public CancelJobOperation(
            IPrinterRepository printerRepository,
            IJobIppMetadataRepository jobIppMetadataRepository,
            IRequestMessageValidator requestMessageValidator,
            ILoggerFactory loggerFactory) :
            base(printerRepository, jobIppMetadataRepository, requestMessageValidator)
        {
            _logger = loggerFactory.CreateLogger<CancelJobOperation>();
        }

        public override OperationId OperationId => OperationId.CancelJob;

        public override IIppMessage Execute(IIppMessage requestMessage)
        {
            var ippMessage = base.Execute(requestMessage);
            if (ippMessage.StatusCode != StatusCode.SuccessfulOk)
            {
                return ippMessage;
            }

            // The job id must be present as an operation attribute; without it there is no job to
            // look up.
            if (!requestMessage.OperationAttributes.Attributes.Any(x => x.Name == JobAttributes.JobId))
            {
                ippMessage.StatusCode = StatusCode.ClientErrorNotPossible;
                return ippMessage;
            }

            // The first value of the job-id attribute is read as a big-endian 32-bit integer
            // starting at byte offset 0.
            var jobId = EndianParser.ParseInt32BigEndian(requestMessage.OperationAttributes.Attributes
                .First(x => x.Name == JobAttributes.JobId).Values.First(), 0);
            var job = jobIppMetadataRepository.GetJob(jobId);

            // Logging runs before the null check, so an unknown id logs empty brackets.
            _logger.LogInformation($"Cancel job with id: [{job?.JobId}], name: [{job?.JobName}]");
            // A job whose state is in CompletedStates has already finished and cannot be canceled
            // again.
            if (job is null || JobStatesGroups.CompletedStates.Contains(job.JobState))
            {
                ippMessage.StatusCode = StatusCode.ClientErrorNotPossible;
                return ippMessage;
            }

            // The state and the reason are written together, so the job records that the user
            // canceled it.
            jobIppMetadataRepository.UpdateJobState(jobId, JobState.Canceled, JobStateReasons.JobCanceledByUser);
            return ippMessage;
        }

        private readonly ILogger _logger;
    }
}
