/*
 * Handles a Print-Job request by turning its operation and job attributes into a stored job. After
 * base validation it rejects compressed requests and a locked printer, then creates a job from the
 * job metadata repository and fills it from the request, using defaults where values are absent.
 * It checks the page range, saves the job and returns its id, guid, uri, state and state reasons
 * under the job tag. Each rejection returns early with a status on the response and skips the
 * save.
 */
using System;
using Ipp.Converter;
using Ipp.Core;
using Microsoft.Extensions.Logging;


namespace Ipp.Server.IppHandling.Operations
{
    internal class PrintJobOperation : IppOperation
    {
        private readonly ILogger<PrintJobOperation> logger;

        public PrintJobOperation(
            IPrinterRepository printerRepository,
            JobRepository.IJobIppMetadataRepository jobIppMetadataRepository,
            MessageValidation.IRequestMessageValidator requestMessageValidator,
            ILoggerFactory loggerFactory
        ) : base(printerRepository, jobIppMetadataRepository, requestMessageValidator)
        {
            this.logger = loggerFactory.CreateLogger<PrintJobOperation>();
        }

        public override OperationId OperationId => OperationId.PrintJob;

        public override IIppMessage Execute(IIppMessage requestMessage)
        {
            IIppMessage responseMessage = base.Execute(requestMessage);

            // a failed validation creates no job
            if (responseMessage.StatusCode != StatusCode.SuccessfulOk)
            {
                return responseMessage;
            }

            // check for compression requested
            if (IsCompressionRequested(requestMessage))
            {
                responseMessage.StatusCode = StatusCode.ClientErrorCompressionNotSupported;
                return responseMessage;
            }

            // check if printer is locked
            if (printerRepository.GetPrinter().PrinterState == 4)
            {
                responseMessage.StatusCode = StatusCode.ServerErrorDeviceBusy;
                return responseMessage;
            }

            // create new job
            var job = jobIppMetadataRepository.Create();

            // set the job location
            job.JobPrinterUri = ParseStringAttribute(requestMessage.OperationAttributes, "printer-uri");
            // The job uri is the printer uri with a jobs segment and the job id appended:
            // printer-uri "X" and id 7 give "X/jobs/7", and a missing printer-uri gives "/jobs/7".
            job.JobUri = $"{job.JobPrinterUri}/jobs/{job.JobId}";

            // set the document format
            job.DocumentFormat = ParseStringAttribute(requestMessage.OperationAttributes, "document-format");

            logger.LogInformation("Created a new job for the {IppOperation} with IPP id {IppJobId}, and job guid {JobGuid}",
                nameof(PrintJobOperation), job.JobId, job.JobGuid);

            // The name of the print job
            job.JobName = ParseStringAttribute(requestMessage.OperationAttributes, "job-name");
            job.PageSize = ParsePageSize(requestMessage.JobAttributes);
            job.OutputMode = ParseStringAttribute(requestMessage.JobAttributes, "output-mode");

            var printer = printerRepository.GetPrinter();
            // An absent copies attribute falls back to the printer's default rather than the -1
            // sentinel.
            job.Copies = ParseIntegerAttribute(requestMessage.JobAttributes, "copies", printer.CopiesDefault);
            job.Duplex = ParseStringAttribute(requestMessage.JobAttributes, "sides");

            // no multiple page ranges can be given
            if (ContainsMultiplePageRanges(requestMessage.JobAttributes))
            {
                // Reached when the first page-ranges attribute has two or more values;
                // ParseRangeAttribute below reads only the first value, so this check keeps extra
                // ranges from being dropped unnoticed.
                responseMessage.StatusCode = StatusCode.ClientErrorAttributesOrValuesNotSupported;
                return responseMessage;
            }

            // Page-Range
            job.PageRange = ParseRangeAttribute(requestMessage.JobAttributes, "page-ranges");
            // A missing page-ranges attribute leaves PageRange null and skips the order check,
            // while a range such as 5 to 2 is rejected as a bad request.
            if (job.PageRange != null)
            {
                // Page end before page start.
                if (job.PageRange.First > job.PageRange.Last)
                {
                    responseMessage.StatusCode = StatusCode.ClientErrorBadRequest;
                    return responseMessage;
                }
            }

            // Page-Scaling
            job.PrintScaling = ParseStringAttribute(requestMessage.JobAttributes, "print-scaling");
            if (string.IsNullOrEmpty(job.PrintScaling))
            {
                // Without a print-scaling value, JPEG documents scale automatically and all other
                // formats print unscaled.
                job.PrintScaling = job.DocumentFormat == "image/jpeg" ? "auto" : "none";
            }

            if (string.IsNullOrEmpty(job.JobName))
            {
                job.JobName = "unknown";
            }

            job.JobOriginatingUsername = ParseStringAttribute(requestMessage.OperationAttributes, "requesting-user-name");

            // try to store or update the job
            jobIppMetadataRepository.Save(job);


            // The response carries the same five job attributes that SendDocumentOperation
            // returns.
            responseMessage.AddAttribute(IppTag.JobTag,  job.JobIdAttribute);
            responseMessage.AddAttribute(IppTag.JobTag, job.JobGuidAttribute);
            responseMessage.AddAttribute(IppTag.JobTag, job.JobUriAttribute);
            responseMessage.AddAttribute(IppTag.JobTag, job.JobStateAttribute);
            responseMessage.AddAttribute(IppTag.JobTag, job.JobStateReasonsAttribute);

            return responseMessage;
        }
    }
}
