/*
 * Handles a Send-Document request that adds document data to a job created earlier. After base
 * validation it requires an uncompressed request with a last-document flag and an unlocked
 * printer. It then finds the job by job-id, or by job-uri when no id is given. A final empty send
 * to a completed job is acknowledged unchanged; otherwise the job's state decides the status. On
 * success the job is set to processing with the request's document format, saved, and described in
 * the response under the job tag.
 */
using Ipp.Core;
using Ipp.Core.Jobs;
using Ipp.Core.Jobs.Enums;
using Ipp.Server.JobDelivery;
using Microsoft.Extensions.Logging;
using System;

namespace Ipp.Server.IppHandling.Operations
{
    internal class SendDocumentOperation : IppOperation
    {
        private readonly ILogger<SendDocumentOperation> logger;

        public SendDocumentOperation(
            IPrinterRepository printerRepository,
            JobRepository.IJobIppMetadataRepository jobIppMetadataRepository,
            MessageValidation.IRequestMessageValidator requestMessageValidator,
            ILoggerFactory loggerFactory
        ) : base(printerRepository, jobIppMetadataRepository, requestMessageValidator)
        {
            this.logger = loggerFactory.CreateLogger<SendDocumentOperation>();
        }

        public override OperationId OperationId => OperationId.SendDocument;

        public override IIppMessage Execute(IIppMessage requestMessage)
        {
            IIppMessage responseMessage = base.Execute(requestMessage);

            // validate message
            StatusCode requestMessageStatusCode = RequestMessageValidation(requestMessage, responseMessage);
            // Any error, including one already set by the validator in base.Execute, is copied
            // onto the response and ends processing.
            if (requestMessageStatusCode != StatusCode.SuccessfulOk)
            {
                responseMessage.StatusCode = requestMessageStatusCode;
                return responseMessage;
            }

            // check if printer is locked
            if (printerRepository.GetPrinter().PrinterState == 4)
            {
                responseMessage.StatusCode = StatusCode.ServerErrorDeviceBusy;
                return responseMessage;
            }

            // -1 is ParseIntegerAttribute's default and tells GetJobFromRepository that no job-id
            // was sent.
            var jobId = ParseIntegerAttribute(requestMessage.OperationAttributes, "job-id");
            var jobUri = ParseStringAttribute(requestMessage.OperationAttributes, "job-uri");
            var documentFormat = ParseStringAttribute(requestMessage.OperationAttributes, "document-format");
            var lastDocument = ParseBooleanAttribute(requestMessage.OperationAttributes, "last-document");

            // try to get job
            var job = GetJobFromRepository(jobId, jobUri);

            // A closing send-document without data for an already completed job is answered with
            // SuccessfulOk and no job attributes, and the job is not touched.
            if (lastDocument == true && job != null &&
                job.JobState == JobState.JobCompleted &&
                !RequestMessageContainsData(requestMessage))
            {
                return responseMessage;
            }

            responseMessage.StatusCode = RequestedJobValidationStatus(job, requestMessage);
            if (responseMessage.StatusCode != StatusCode.SuccessfulOk)
            {
                return responseMessage;
            }


            // The job is stored again with a recomputed uri, the request's document format and
            // processing state; a missing document-format stores string.Empty.
            SetJobAttributes(ref job, documentFormat, JobState.JobProcessing, JobStateReasons.None);
            jobIppMetadataRepository.Save(job);

            SetResponseMessageAttributes(ref responseMessage, job);


            return responseMessage;
        }

        /// <summary>
        /// Checks run in order, so a validator error wins over a compression error, which wins over
        /// a missing last-document flag.
        /// </summary>
        private StatusCode RequestMessageValidation(IIppMessage requestMessage, IIppMessage responseMessage)
        {
            // If we already have a possible error from the request validator, we return it
            if (responseMessage.StatusCode != StatusCode.SuccessfulOk)
            {
                return (StatusCode)responseMessage.StatusCode;
            }

            // check for compression requested
            if (IsCompressionRequested(requestMessage))
            {
                return StatusCode.ClientErrorCompressionNotSupported;
            }

            // check if document flag is set
            bool? lastDocument = ParseBooleanAttribute(requestMessage.OperationAttributes, "last-document");
            // Null here means the attribute or the operation group was absent; an explicit false
            // passes.
            if (lastDocument == null)
            {
                return StatusCode.ClientErrorBadRequest;
            }

            return StatusCode.SuccessfulOk;
        }

        /// <summary>
        /// job-id takes precedence, so when both are sent job-uri is not consulted. With neither,
        /// the null result leads to ClientErrorNotFound.
        /// </summary>
        private Job GetJobFromRepository(int jobId, string jobUri)
        {
            // try to get job
            if (jobId != -1)
            {
                return jobIppMetadataRepository.GetJob(jobId);
            }

            if (!string.IsNullOrEmpty(jobUri))
            {
                return jobIppMetadataRepository.GetJob(jobUri);
            }

            return null;
        }

        /// <summary>
        /// Order matters: a missing job is checked first, then a canceled job, then any non-pending
        /// job with no data, which succeeds. Example: a completed job with data gives
        /// ServerErrorMultipleDocumentJobsNotSupported, the same job without data gives
        /// SuccessfulOk, and a pending job gives SuccessfulOk with or without data.
        /// </summary>
        private StatusCode RequestedJobValidationStatus(Job job, IIppMessage requestMessage)
        {
            // check if job was not found
            if (job == null)
            {
                return StatusCode.ClientErrorNotFound;
            }

            //check if job got canceled in the mean time
            if (job.JobState == JobState.JobCanceled)
            {
                return StatusCode.ClientErrorNotPossible;
            }

            if (job.JobState != JobState.JobPending && !RequestMessageContainsData(requestMessage))
            {
                return StatusCode.SuccessfulOk;
            }

            if (job.JobState == JobState.JobCompleted)
            {
                return StatusCode.ServerErrorMultipleDocumentJobsNotSupported;
            }

            return StatusCode.SuccessfulOk;
        }

        private bool RequestMessageContainsData(IIppMessage requestMessage)
        {
            // if no message data found, return false;
            if (requestMessage.Data == null)
            {
                return false;
            }

            // create a small array and read into it: a seekable stream counts as data only if more than three bytes are read
            var buffer = new byte[1024];
            // A non-seekable stream is assumed to hold data without reading it. A seekable one is
            // rewound to its prior position after the read, so later readers see all bytes.
            if (!requestMessage.Data.CanSeek)
            {
                return true;
            }

            var position = requestMessage.Data.Position;
            // Example: a read returning three bytes counts as empty, while four counts as data.
            var containsData = requestMessage.Data.Read(buffer, 0, 1024) > 3;
            requestMessage.Data.Position = position;
            return containsData;
        }

        /// <summary>
        /// Maps a delivery result to a stored job state. Aborted and ProcessingFailed also set an
        /// error status on the response, while Canceled and Completed leave the status as it was.
        /// Any other value throws ArgumentOutOfRangeException.
        /// </summary>
        private void SetJobStateAndResponseStatus(SendJobStatus jobDeliveryResult, int jobId,
            IIppMessage responseMessage)
        {
            switch (jobDeliveryResult)
            {
                case SendJobStatus.Aborted:
                {
                    jobIppMetadataRepository.UpdateJobState(jobId, JobState.JobAborted,
                        JobStateReasons.JobAbortedBySystem);
                    responseMessage.StatusCode = StatusCode.ServerErrorInternalError;
                    break;
                }
                case SendJobStatus.ProcessingFailed:
                {
                    jobIppMetadataRepository.UpdateJobState(jobId, JobState.JobAborted,
                        JobStateReasons.DocumentFormatError);
                    responseMessage.StatusCode = StatusCode.ClientErrorDocumentFormatError;
                    break;
                }
                case SendJobStatus.Canceled:
                {
                    jobIppMetadataRepository.UpdateJobState(jobId, JobState.JobCanceled,
                        JobStateReasons.JobCanceledByUser);
                    break;
                }
                case SendJobStatus.Completed:
                {
                    jobIppMetadataRepository.UpdateJobState(jobId, JobState.JobCompleted,
                        JobStateReasons.JobCompletedSuccessfully);
                    break;
                }
                default:
                {
                    throw new ArgumentOutOfRangeException(nameof(jobDeliveryResult), jobDeliveryResult, null);
                }
            }
        }

        private void SetJobAttributes(ref Job job, string mimetype, JobState state, string reason)
        {
            // The uri is rebuilt from the stored printer uri and id in the same form
            // PrintJobOperation uses, and a blank job name becomes "unknown".
            job.JobUri = $"{job.JobPrinterUri}/jobs/{job.JobId}";
            job.DocumentFormat = mimetype;
            job.JobState = state;
            job.JobStateReasons = reason;

            if (string.IsNullOrEmpty(job.JobName))
            {
                job.JobName = "unknown";
            }
        }

        /// <summary>
        /// Adds the same five job attributes that PrintJobOperation returns.
        /// </summary>
        private void SetResponseMessageAttributes(ref IIppMessage responseMessage, Job job)
        {
            responseMessage.AddAttribute(IppTag.JobTag, job.JobIdAttribute);
            responseMessage.AddAttribute(IppTag.JobTag, job.JobGuidAttribute);
            responseMessage.AddAttribute(IppTag.JobTag, job.JobUriAttribute);
            responseMessage.AddAttribute(IppTag.JobTag, job.JobStateAttribute);
            responseMessage.AddAttribute(IppTag.JobTag, job.JobStateReasonsAttribute);
        }
    }
}
