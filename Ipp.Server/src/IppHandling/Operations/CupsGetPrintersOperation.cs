/*
 * Answers the CUPS-Get-Printers request by reporting the printer held by the printer repository.
 * Execute first builds the base response. It then picks either the attributes the client listed in
 * requested-attributes or the full attribute set, and copies them into the printer group. Finally
 * it adds printer-uri-supported to the operation group.
 */
namespace Ipp.Server.IppHandling.Operations
{
    using System.Linq;
    using System.Text;
    using Ipp.Server.JobRepository;
    using Ipp.Core;
    using Ipp.Core.Printer.Attributes;
    using Ipp.Server.IppHandling.MessageValidation;

    internal class CupsGetPrintersOperation : IppOperation
    {
        public CupsGetPrintersOperation(
            IPrinterRepository printerRepository,
            IJobIppMetadataRepository jobIppMetadataRepository,
            IRequestMessageValidator requestMessageValidator) :
            base(printerRepository, jobIppMetadataRepository, requestMessageValidator)
        {
        }

        public override OperationId OperationId => OperationId.CupsGetPrinters;

        public override IIppMessage Execute(IIppMessage requestMessage)
        {
            IIppMessage responseMessage = PrepareResponseMessage(requestMessage);
            IppGroup ippPrinterGroup = GetAllOrRequestedAttributes(requestMessage);
            FillResponseMessage(responseMessage, ippPrinterGroup);
            // This is added after the printer group has been filled, and it is read from the
            // repository's current printer.
            responseMessage.AddAttribute(IppTag.GroupOperation, printerRepository.GetPrinter().PrinterUriSupportedAttribute);
            return responseMessage;
        }

        private IppGroup GetAllOrRequestedAttributes(IIppMessage requestMessage)
        {
            // The attribute values arrive as raw bytes and are decoded as UTF-8 names. If the
            // attribute is absent, every printer attribute is returned.
            IppAttribute requestedAttributesAttr = requestMessage.OperationAttributes.Attributes
                .FirstOrDefault(x => x.Name == OperationAttributes.RequestedAttributes);
            if (requestedAttributesAttr != null)
            {
                return printerRepository.GetRequestedAttributes(
                    requestedAttributesAttr.Values.Select(v => Encoding.UTF8.GetString(v)));
            }

            return printerRepository.GetAllPrinterAttributes(null);
        }

        private void FillResponseMessage(IIppMessage responseMessage, IppGroup ippPrinterGroup)
        {
            foreach (var attribute in ippPrinterGroup.Attributes)
            {
                responseMessage.AddAttribute(IppTag.GroupPrinter, attribute);
            }

            // Only the children of each top-level collection are written into the printer group.
            // The wrapping collection itself is not emitted.
            foreach (var collection in ippPrinterGroup.Collections)
            {
                foreach (var childCollection in collection.IppCollections)
                {
                    responseMessage.AddCollection(IppTag.GroupPrinter, childCollection);
                }
            }
        }
    }
}
