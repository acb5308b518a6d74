/*
 * Checks an IPP request against the printer's supported versions and operations and against the
 * required layout of its operation attributes. Validate returns the first failure in a fixed
 * order: version, then operation, then a single bad-request check. An unsupported version
 * therefore outranks every other error, and OK comes back only when all the checks pass.
 */
using Ipp.Core;
using Ipp.Server.Printers;
using Microsoft.Extensions.Logging;

namespace Ipp.Server.IppHandling.MessageValidation
{
    public class StrictRequestMessageValidator : IRequestMessageValidator
    {
        private readonly ILogger logger;

        public StrictRequestMessageValidator(ILoggerFactory loggerFactory)
        {
            logger = loggerFactory.CreateLogger<StrictRequestMessageValidator>();
        }

        public StatusCode Validate(IIppMessage requestMessage, Printer printer)
        {
            if (!VersionIsSupported(requestMessage, printer.IppVersionsSupported))
            {
                return StatusCode.ServerErrorVersionNotSupported;
            }
            if (!OperationIsSupported(requestMessage, printer.OperationsSupported))
            {
                return StatusCode.ServerErrorOperationNotSupported;
            }
            // RequestId must be at least 1. The || chain short-circuits, so the attribute checks
            // run only after at least one operation attribute is known to exist, which keeps
            // ElementAt(0) from throwing on an empty list.
            if (requestMessage.RequestId < 1 ||
                !HasSomeOperationsAttributes(requestMessage) ||
                !FirstOperationAttributeIsCharset(requestMessage) ||
                !SecondOperationAttributeIsNaturalLanguage(requestMessage) ||
                !RequestContainsPrinterOrJobUri(requestMessage))
            {
                return StatusCode.ClientErrorBadRequest;
            }

            return StatusCode.OK;
        }

        private bool VersionIsSupported(IIppMessage requestMessage, IEnumerable<string> supportedVersions)
        {
            string version = $"{requestMessage.VersionMajor}.{requestMessage.VersionMinor}";
            if (supportedVersions.Any(v => v == version))
            {
                return true;
            }
            // Falls back to the major version alone: if "2.0" is supported, a 2.1 request passes
            // because the text before the first dot parses to 2. Each supported entry must begin
            // with a byte-sized number, or byte.Parse throws.
            if (supportedVersions.Select(v => byte.Parse(v.Split('.').First())).Any(v => v == requestMessage.VersionMajor))
            {
                return true;
            }

            logger.LogError($"Version [{version}] is not supported.");

            return false;
        }

        private bool OperationIsSupported(IIppMessage requestMessage, IEnumerable<int> supportedOpperations)
        {
            // A request with no operation id never matches; otherwise its numeric value must
            // appear in the printer's list.
            return requestMessage.OperationId != null && supportedOpperations.Any(operation => operation == (int)requestMessage.OperationId);
        }

        private bool HasSomeOperationsAttributes(IIppMessage requestMessage)
        {
            return requestMessage.OperationAttributes?.Attributes?.Count > 0;
        }

        private bool FirstOperationAttributeIsCharset(IIppMessage requestMessage)
        {
            return requestMessage.OperationAttributes?.Attributes?.ElementAt(0).Name == "attributes-charset";
        }

        private bool SecondOperationAttributeIsNaturalLanguage(IIppMessage requestMessage)
        {
            // Count > 1 guards ElementAt(1), so a request with only a charset attribute fails here
            // instead of throwing.
            return requestMessage.OperationAttributes?.Attributes?.Count > 1 &&
                    requestMessage.OperationAttributes.Attributes.ElementAt(1).Name == "attributes-natural-language";
        }

        private bool RequestContainsPrinterOrJobUri(IIppMessage requestMessage)
        {
            // The == true comparisons turn a missing attribute group into false. Either URI
            // anywhere among the operation attributes is enough.
            return requestMessage.OperationAttributes?.Attributes?.Any(x => x.Name == "printer-uri") == true ||
                    requestMessage.OperationAttributes?.Attributes?.Any(x => x.Name == "job-uri") == true;
        }
    }
}
