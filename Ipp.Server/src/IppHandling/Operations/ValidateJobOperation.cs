/*
 * Answers an IPP Validate-Job request. It starts from the base response and rejects job attributes
 * that ContainsMultiplePageRanges flags. Otherwise it adds the printer's preferred URF resolution
 * and a success status message.
 */
using Ipp.Server.IppHandling.MessageValidation;
using Ipp.Server.JobRepository;
using System.Text;

namespace Ipp.Server.IppHandling.Operations
{
    using Ipp.Core;
    using Ipp.Core.Jobs;
    using Ipp.Server.JobDelivery;

    internal class ValidateJobOperation : IppOperation
    {
        public ValidateJobOperation(IPrinterRepository printerRepository, IJobIppMetadataRepository jobIppMetadataRepository, IRequestMessageValidator requestMessageValidator) : base(printerRepository, jobIppMetadataRepository, requestMessageValidator)
        {
        }

        public override OperationId OperationId => OperationId.ValidateJob;

        public override IIppMessage Execute(IIppMessage requestMessage)
        {

            IIppMessage response = base.Execute(requestMessage);

            if (ContainsMultiplePageRanges(requestMessage.JobAttributes!))
            {
                response.StatusCode = StatusCode.AttributesOrValuesNotSupported;
                // Echoes the last page-ranges attribute in the unsupported group so the client can
                // see which value was refused.
                response.AddAttribute(IppTag.Unsupported, requestMessage.JobAttributes!.Attributes.FindLast(a => a.Name == "page-ranges"));
                return response;
            }

            // Reached only when the page ranges are acceptable; the preferred resolution goes into
            // the job group.
            response.AddAttribute(IppTag.Job, printerRepository.GetPrinter().UrfResolutionPreferredAttribute);

            response.AddAttribute(IppTag.Operation, new IppAttribute(IppTag.TextWithoutLanguage, "status-message", Encoding.UTF8.GetBytes("job sucessfully validated")));
            return response;
        }
    }
}
