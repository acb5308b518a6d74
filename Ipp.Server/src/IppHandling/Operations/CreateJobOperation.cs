/*
 * Handles a Create-Job request. It gets a new job from the repository, fills it from the request's
 * operation and job attributes, and saves it. It then returns the job's id, guid, uri, state and
 * state-reasons in the job group. The base operation must return SuccessfulOk before any of this
 * runs. A request with more than one page range, or a range whose first page is after its last,
 * returns an error before Save is called.
 */
namespace Ipp.Server.IppHandling.Operations
{
    using System.Linq;
    using Microsoft.Extensions.Logging;
    using Ipp.Server.JobRepository;
    using Ipp.Core;
    using Ipp.Core.Jobs.Attributes;
    using Ipp.Server.IppHandling.MessageValidation;

    internal class CreateJobOperation : IppOperation
    {
        public CreateJobOperation(
            IPrinterRepository printerRepository,
            IJobIppMetadataRepository jobIppMetadataRepository,
            IRequestMessageValidator requestMessageValidator,
            ILoggerFactory loggerFactory) :
            base(printerRepository, jobIppMetadataRepository, requestMessageValidator)
        {
            _logger = loggerFactory.CreateLogger<CreateJobOperation>();
        }

        public override OperationId OperationId => OperationId.CreateJob;
        private readonly ILogger<CreateJobOperation> _logger;

        public override IIppMessage Execute(IIppMessage requestMessage)
        {
            IIppMessage ippMessage = base.Execute(requestMessage);
            if (ippMessage.StatusCode != StatusCode.SuccessfulOk)
            {
                return ippMessage;
            }

            // The repository supplies the job, and its JobId is needed when JobUri is built.
            var job = jobIppMetadataRepository.Create();
            job.JobName = ParseStringAttribute(requestMessage.OperationAttributes, JobAttributes.JobName);
            job.JobPrinterUri = ParseStringAttribute(requestMessage.OperationAttributes, OperationAttributes.PrinterUri);
            // The job URI is the printer URI followed by the job id, so a printer URI P and job id
            // 5 give "P/jobs/5".
            job.JobUri = $"{job.JobPrinterUri}/jobs/{job.JobId}";
            job.PageSize = ParsePageSize(requestMessage.JobAttributes);
            job.PrintColorMode = ParseStringAttribute(requestMessage.JobAttributes, JobAttributes.PrintColorMode);
            var printer = printerRepository.GetPrinter();
            // When the request has no copies attribute, the printer's CopiesDefault is used.
            job.Copies = ParseIntegerAttribute(requestMessage.JobAttributes, JobAttributes.Copies, printer.CopiesDefault);
            job.Duplex = ParseStringAttribute(requestMessage.JobAttributes, "sides");
            // Only one page range is accepted, and this is checked before the single range is
            // parsed.
            if (ContainsMultiplePageRanges(requestMessage.JobAttributes))
            {
                _logger.LogWarning("Request contains multiple page ranges");
                ippMessage.StatusCode = StatusCode.ClientErrorAttributesOrValuesNotSupported;
                return ippMessage;
            }

            job.PageRange = ParseRangeAttribute(requestMessage.JobAttributes, JobAttributes.PageRanges);
            if (job.PageRange != null)
            {
                // A range such as 5 to 2 has First greater than Last and is rejected as a bad
                // request, while 2 to 2 is accepted.
                if (job.PageRange.First > job.PageRange.Last)
                {
                    _logger.LogWarning("Invalid page range.");
                    ippMessage.StatusCode = StatusCode.ClientErrorBadRequest;
                    return ippMessage;
                }
            }
            job.JobOriginatingUsername = ParseStringAttribute(requestMessage.OperationAttributes, OperationAttributes.RequestingUserName);
            // When the request does not give print-scaling, it defaults to "not-specified".
            job.PrintScaling = ParseStringAttribute(requestMessage.JobAttributes, JobAttributes.PrintScaling, "not-specified");
            job.IppAttributeFidelity = ParseBooleanAttribute(requestMessage.OperationAttributes, OperationAttributes.IppAttributeFidelity);
            // Only the presence of the job-mandatory-attributes operation attribute is recorded,
            // not its values.
            job.JobMandatoryAttributesSpecified = requestMessage.OperationAttributes.Attributes.Any(attr => attr.Name == OperationAttributes.JobMandatoryAttribute);

            // Save runs only after every field has been set and validated, so a saved job always
            // has its parsed attributes.
            jobIppMetadataRepository.Save(job);

            // These attributes are read from the job after Save, so the response reports what was
            // stored.
            ippMessage.AddAttribute(IppTag.GroupJob, job.JobIdAttribute);
            ippMessage.AddAttribute(IppTag.GroupJob, job.JobGuidAttribute);
            ippMessage.AddAttribute(IppTag.GroupJob, job.JobUriAttribute);
            ippMessage.AddAttribute(IppTag.GroupJob, job.JobStateAttribute);
            ippMessage.AddAttribute(IppTag.GroupJob, job.JobStateReasonsAttribute);
            return ippMessage;
        }
    }
}
