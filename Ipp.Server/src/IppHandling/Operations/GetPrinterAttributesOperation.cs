/*
 * Answers a Get-Printer-Attributes request. The shared base validation and response setup run
 * first, and only when that leaves a successful status does it look up printer attributes in the
 * printer repository and copy them into the response under the printer tag. The request's
 * requested-attributes value decides between a filtered lookup and the full attribute set.
 */
using System;
using System.Linq;
using System.Text;
using Ipp.Core;

namespace Ipp.Server.IppHandling.Operations
{
    internal class GetPrinterAttributesOperation : IppOperation
    {
        public GetPrinterAttributesOperation(IPrinterRepository printerRepository,
            JobRepository.IJobIppMetadataRepository jobIppMetadataRepository,
            MessageValidation.IRequestMessageValidator requestMessageValidator)
            : base(printerRepository, jobIppMetadataRepository, requestMessageValidator)
        {
        }

        public override OperationId OperationId => OperationId.GetPrinterAttributes;

        public override IIppMessage Execute(IIppMessage requestMessage)
        {
            IIppMessage responseMessage = base.Execute(requestMessage);

            // A validation failure returns the bare response with its error status and no printer
            // group.
            if (responseMessage.StatusCode == StatusCode.SuccessfulOk)
            {
                var printerGroup =  GetAllOrRequestedAttributes(requestMessage);

                FillResponseMessage(responseMessage, printerGroup);
            }

            return responseMessage;
        }

        private IppGroup GetAllOrRequestedAttributes(IIppMessage requestMessage)
        {
            var requestedAttributes = requestMessage
                .OperationAttributes
                .Attributes
                .FirstOrDefault(x => x.Name == "requested-attributes");

            var value = requestedAttributes?.Values?.First();
            // Only the first value is compared with "all", so ["all"] or a missing attribute
            // yields everything, while ["printer-name", "all"] goes to the filtered lookup with
            // both names.
            if (value != null && !string.Equals(Encoding.UTF8.GetString(value), "all", StringComparison.InvariantCulture))
            {
                return printerRepository.GetRequestedAttributes(requestedAttributes.Values.Select(v => Encoding.UTF8.GetString(v)));
            }

            return printerRepository.GetAllPrinterAttributes(null); // return all
        }

        private void FillResponseMessage(IIppMessage responseMessage, IppGroup ippPrinterGroup)
        {
            foreach (var attributeGrp in ippPrinterGroup.Attributes)
            {
                responseMessage.AddAttribute(IppTag.PrinterTag, attributeGrp);
            }
            // Collections are flattened one level: each nested collection of every group is added
            // on its own under the printer tag, not the group itself.
            foreach (var group in ippPrinterGroup.Collections)
            {
                foreach (var nestedCol in group.IppCollections)
                {
                    responseMessage.AddCollection(IppTag.PrinterTag, nestedCol);
                }
            }

        }
    }
}
