/*
 * Replies to any operation the server does not handle by logging the operation id and returning a
 * prepared response whose status is always ClientErrorBadRequest.
 */
using Ipp.Core;
using Microsoft.Extensions.Logging;

namespace Ipp.Server.IppHandling.Operations
{
    /// <summary>
    /// Represents an IPP operation not supported by this printer. Replies with a client error message
    /// indicating we don't support this.
    /// </summary>
    internal class UnsupportedOperation : IppOperation
    {
        private readonly ILogger<UnsupportedOperation> logger;

        public UnsupportedOperation(
            IPrinterRepository printerRepository,
            JobRepository.IJobIppMetadataRepository jobIppMetadataRepository,
            MessageValidation.IRequestMessageValidator requestMessageValidator,
            ILoggerFactory loggerFactory
        ) : base(printerRepository, jobIppMetadataRepository, requestMessageValidator)
        {
            this.logger = loggerFactory.CreateLogger<UnsupportedOperation>();
        }

        public override OperationId OperationId => OperationId.Unsupported;

        public override IIppMessage Execute(IIppMessage requestMessage)
        {
            logger.LogInformation($"Received IPP message with unsupported operation ID [{requestMessage.OperationId}]");

            // base.Execute still runs the validator and builds the echoed response header, but its
            // status is overwritten below, so even a request that fails validation is answered
            // with ClientErrorBadRequest.
            var responseMessage = base.Execute(requestMessage);
            responseMessage.StatusCode = StatusCode.ClientErrorBadRequest;
            return responseMessage;
        }
    }
}
