/*
 * Handles Get-Job-Attributes by looking up one job in the job metadata repository. Its attributes
 * are appended to the job group of the response that the base operation produced. When no job
 * matches the requested id, the base response is returned without any job attributes.
 */
namespace Ipp.Server.IppHandling.Operations
{
    using Ipp.Server.IppHandling.MessageValidation;
    using Ipp.Server.JobRepository;
    using Ipp.Core;
    using Ipp.Core.Jobs.Attributes;

    internal class GetJobAttributesOperation : IppOperation
    {
        public GetJobAttributesOperation(
            IPrinterRepository printerRepository,
            IJobIppMetadataRepository jobIppMetadataRepository,
            IRequestMessageValidator requestMessageValidator) :
            base(printerRepository, jobIppMetadataRepository, requestMessageValidator)
        {
        }

        public override OperationId OperationId => OperationId.GetJobAttributes;
        public override IIppMessage Execute(IIppMessage requestMessage)
        {
            IIppMessage ippMessage = base.Execute(requestMessage);

            // -1 is passed as the fallback value for the job-id lookup. With the in-memory
            // repository, ids start at 1, so the fallback finds no job and the reply carries no
            // job group.
            var jobId = ParseIntegerAttribute(requestMessage.OperationAttributes, JobAttributes.JobId, -1);
            var job = jobIppMetadataRepository.GetJob(jobId);
            if (job != null)
            {
                // The attributes are written in this order, so the job group lists them as added
                // here. Every one is added without checking requested-attributes.
                ippMessage.AddAttribute(IppTag.GroupJob, job.JobIdAttribute);
                ippMessage.AddAttribute(IppTag.GroupJob, job.JobNameAttribute);
                ippMessage.AddAttribute(IppTag.GroupJob, job.JobStateAttribute);
                ippMessage.AddAttribute(IppTag.GroupJob, job.JobStateReasonsAttribute);
                ippMessage.AddAttribute(IppTag.GroupJob, job.JobUriAttribute);
                ippMessage.AddAttribute(IppTag.GroupJob, job.JobPrinterUriAttribute);
                ippMessage.AddAttribute(IppTag.GroupJob, job.TimeAtCreationAttribute);
                ippMessage.AddAttribute(IppTag.GroupJob, job.TimeAtCompletedAttribute);
                ippMessage.AddAttribute(IppTag.GroupJob, job.TimeAtProcessingAttribute);
                ippMessage.AddAttribute(IppTag.GroupJob, job.JobOriginatingUsernameAttribute);
                ippMessage.AddAttribute(IppTag.GroupJob, job.JobPrinterUpTimeAttribute);
                ippMessage.AddAttribute(IppTag.GroupJob, job.JobUuidAttribute);
                ippMessage.AddAttribute(IppTag.GroupJob, job.JobImpressionsAttribute);
                ippMessage.AddAttribute(IppTag.GroupJob, job.JobImpressionsCompletedAttribute);
            }

            return ippMessage;
        }
    }
}
