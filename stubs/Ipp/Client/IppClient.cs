// Stand-in for the outside IPP library that this repository does not hold: a client that sends
// IPP requests over HTTP (RFC 8010 section 4) and reads the answers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Ipp.Client.Operations;
using Ipp.Converter;
using Ipp.Core;
using Ipp.Core.Extensions;
using Ipp.Core.Helpers;
using Ipp.Core.Jobs.Enums;
using Ipp.Core.Printers;
using Ipp.Core.Printers.Attributes;

namespace Ipp.Client
{
    public interface IIppClient
    {
        /// <summary>Throws when the printer can't be reached or doesn't answer with success.</summary>
        Task<IppPrinterAttributes> GetPrinterAttributes(string printerUri);

        Task<IppJobAttributes> GetJobAttributes(string printerUri, int jobId, string userName);
    }

    public class IppClient : IIppClient
    {
        private readonly HttpClient httpClient;

        public IppClient(HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        public async Task<IppPrinterAttributes> GetPrinterAttributes(string printerUri)
        {
            var request = IppOperation.CreateRequest(OperationId.GetPrinterAttributes, printerUri, "1.1");
            request.AddAttribute(IppTag.Operation, new IppAttribute(IppTag.Keyword, OperationAttributes.RequestedAttributes, new[]
            {
                "operations-supported", "printer-state", "printer-is-accepting-jobs", "queued-job-count",
                "finishings-supported", "color-supported", "sides-supported", "page-ranges-supported",
            }.ConvertToByte()));
            var printer = (await Send(printerUri, request)).PrinterAttributes;
            var sides = Values(printer, "sides-supported").Select(Encoding.UTF8.GetString);
            return new IppPrinterAttributes
            {
                OperationsSupported = Values(printer, "operations-supported").Select(v => (OperationId)EndianParser.ParseInt32BigEndian(v, 0)).ToList(),
                PrinterState = (PrinterState)IppOperation.ParseIntegerAttribute(printer, "printer-state"),
                PrinterIsAcceptingJobs = Boolean(printer, "printer-is-accepting-jobs"),
                QueuedJobCount = IppOperation.ParseIntegerAttribute(printer, "queued-job-count"),
                FinishingsSupported = Values(printer, "finishings-supported").Select(v => (FinishingsSupported)EndianParser.ParseInt32BigEndian(v, 0)).ToList(),
                ColorSupported = Boolean(printer, "color-supported"),
                SidesSupported = printer?.Attributes.Any(a => a.Name == "sides-supported") == true ? sides.Any(s => s != "one-sided") : null,
                PageRangesSupported = Boolean(printer, "page-ranges-supported"),
            };
        }

        public async Task<IppJobAttributes> GetJobAttributes(string printerUri, int jobId, string userName)
        {
            var request = IppOperation.CreateRequest(OperationId.GetJobAttributes, printerUri, "1.1");
            request.AddAttribute(IppTag.Operation, new IppAttribute(IppTag.Integer, "job-id", jobId.ConvertToByte()));
            request.AddAttribute(IppTag.Operation, new IppAttribute(IppTag.NameWithoutLanguage, OperationAttributes.RequestingUserName, userName.ConvertToByte()));
            request.AddAttribute(IppTag.Operation, new IppAttribute(IppTag.Keyword, OperationAttributes.RequestedAttributes,
                new[] { "job-state", "job-impressions-completed" }.ConvertToByte()));
            var job = (await Send(printerUri, request)).JobAttributes;
            return new IppJobAttributes
            {
                JobState = (JobState)IppOperation.ParseIntegerAttribute(job, "job-state"),
                JobImpressionsCompleted = Math.Max(0, IppOperation.ParseIntegerAttribute(job, "job-impressions-completed")),
            };
        }

        private async Task<IppMessage> Send(string printerUri, IppMessage request)
        {
            var body = new System.IO.MemoryStream();
            await request.Serialize(body);
            var content = new ByteArrayContent(body.ToArray());
            content.Headers.ContentType = new MediaTypeHeaderValue("application/ipp");
            using var response = await httpClient.PostAsync(HttpUri(printerUri), content);
            response.EnsureSuccessStatusCode();
            var message = await IppMessage.Parse(await response.Content.ReadAsStreamAsync());
            if (message.StatusCode is not { } status || !status.IsSuccessful())
            {
                throw new InvalidOperationException($"Printer {printerUri} answered {request.OperationId} with IPP status {message.StatusCode}.");
            }
            return message;
        }

        /// <summary>ipp and ipps URIs are carried over http and https, on port 631 by default.</summary>
        private static Uri HttpUri(string printerUri)
        {
            var uri = new UriBuilder(printerUri);
            if (uri.Scheme is "ipp" or "ipps")
            {
                var port = new Uri(printerUri).IsDefaultPort ? 631 : uri.Port;
                uri.Scheme = uri.Scheme == "ipp" ? "http" : "https";
                uri.Port = port;
            }
            return uri.Uri;
        }

        private static IEnumerable<byte[]> Values(IppGroup group, string name) =>
            group?.Attributes.FirstOrDefault(a => a.Name == name)?.Values ?? Enumerable.Empty<byte[]>();

        private static bool? Boolean(IppGroup group, string name) =>
            group?.Attributes.FirstOrDefault(a => a.Name == name)?.Values.FirstOrDefault() is { Length: > 0 } value ? value[0] != 0 : null;
    }

    /// <summary>The job attributes read while a job is monitored.</summary>
    public class IppJobAttributes
    {
        public JobState JobState { get; set; }
        public int JobImpressionsCompleted { get; set; }
    }
}

namespace Ipp.Core.Printers
{
    using Ipp.Core.Printers.Attributes;

    /// <summary>The printer attributes that decide how a job is delivered.</summary>
    public class IppPrinterAttributes
    {
        public IEnumerable<OperationId> OperationsSupported { get; set; }
        public PrinterState PrinterState { get; set; }
        /// <summary>Null when the printer doesn't send printer-is-accepting-jobs.</summary>
        public bool? PrinterIsAcceptingJobs { get; set; }
        /// <summary>-1 when the printer doesn't send queued-job-count.</summary>
        public int QueuedJobCount { get; set; }
        public IEnumerable<FinishingsSupported> FinishingsSupported { get; set; }
        public bool? ColorSupported { get; set; }
        /// <summary>True when the printer prints two-sided.</summary>
        public bool? SidesSupported { get; set; }
        public bool? PageRangesSupported { get; set; }
    }
}
