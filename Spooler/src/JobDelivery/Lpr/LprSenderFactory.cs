/*
 * Builds an LprBufferSender for one job from the target host, port and encoding. It adds the
 * connection timeout, linger timeout and buffer size, read from the delivery options at the moment
 * Create is called.
 */
using System;
using System.Text;
using LprSender;
using Microsoft.Extensions.Logging;
using Spooler.Options;

namespace Spooler.JobDelivery.Lpr
{
    public class LprSenderFactory
    {
        private readonly IOptionsModifiedMonitor<JobDeliveryOptions> deliveryOptionsMonitor;
        private readonly ILoggerFactory loggerFactory;

        public LprSenderFactory(IOptionsModifiedMonitor<JobDeliveryOptions> deliveryOptionsMonitor, ILoggerFactory loggerFactory)
        {
            this.deliveryOptionsMonitor = deliveryOptionsMonitor;
            this.loggerFactory = loggerFactory;
        }

        /// <summary>
        /// The options are read on every Create, so each new sender picks up the settings current
        /// at that time.
        /// </summary>
        private JobDeliveryOptions JobDeliveryOptions => deliveryOptionsMonitor.CurrentValue;

        /// <summary>
        /// Virtual, so a derived factory can override how senders are built. The linger timeout is
        /// stored in seconds and converted here, so 5 becomes a TimeSpan of 5 seconds, while the
        /// connection timeout is passed on unchanged.
        /// </summary>
        public virtual ILprBufferSender Create(string host, int port, string jobTitle, Guid jobGuid, Encoding jobEncoding)
        {
            return new LprBufferSender(
                loggerFactory,
                host,
                port,
                jobEncoding,
                JobDeliveryOptions.LprPrinterConnectionTimeout,
                TimeSpan.FromSeconds(JobDeliveryOptions.LprPrinterConnectionLingerTimeout),
                JobDeliveryOptions.LprBufferSize);
        }
    }
}
