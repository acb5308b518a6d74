/*
 * Adapts the IPP job printer to HTTPS: it switches the transport protocol and attaches a
 * certificate check to each web request the base class builds. The check passes when
 * IgnoreIppsMfdCertificateErrors is on, or when the handshake reports no SslPolicyErrors.
 */
using System.Net;
using AutoMapper;
using Ipp.Client;
using Microsoft.Extensions.Logging;
using Spooler.JobDelivery.Ipp.Services;
using Spooler.Options;

namespace Spooler.JobDelivery.Ipp
{
    public class IppsJobPrinter : IppJobPrinter
    {
        public IppsJobPrinter(IIppClient ippClient, IMapper mapper, IPrintJobMonitor monitor, IOptionsModifiedMonitor<JobDeliveryOptions> deliveryOptionsMonitor, ILogger<IppsJobPrinter> logger) : base(ippClient, mapper, monitor, deliveryOptionsMonitor, logger)
        {
        }

        protected override string TransportProtocol => "https";

        protected override WebRequest CreateWebRequest(string printerUri)
        {
            // The cast throws if the base returns a request that is not an HttpWebRequest.
            var printWebRequest = (HttpWebRequest)base.CreateWebRequest(printerUri);
            if(deliveryOptionsMonitor.CurrentValue.IgnoreIppsMfdCertificateErrors)
            {
                // The warning is logged on every request created while the option is on.
                logger.LogWarning("{IgnoreIppsMfdCertificateErrors} configuration option enabled. MFD certificate validation will be suppressed.",deliveryOptionsMonitor.CurrentValue.IgnoreIppsMfdCertificateErrors);
            }
            // CurrentValue is read again at handshake time, so an option change also reaches
            // requests already created.
            printWebRequest.ServerCertificateValidationCallback = (_, _, _, errors) => deliveryOptionsMonitor.CurrentValue.IgnoreIppsMfdCertificateErrors || ValidateMfdCertificate(errors);

            return printWebRequest;
        }

        private bool ValidateMfdCertificate(System.Net.Security.SslPolicyErrors errors)
        {
            if (errors == System.Net.Security.SslPolicyErrors.None)
                return true;
            // Any nonzero flags, such as RemoteCertificateNameMismatch, are logged and the
            // connection is refused.
            logger.LogError("Found {{{Errors}}} error(s) while validating MFD certificate", errors);
            return false;

        }
    }
}
