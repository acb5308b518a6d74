// Stand-in for the outside IPP library that this repository does not hold: builders of the IPP
// requests that deliver a job to a printer (RFC 8011 sections 4.2.1, 4.2.4 and 4.3.1).
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Ipp.Converter;
using Ipp.Core;
using Ipp.Core.Helpers;
using Ipp.Core.Printers.Attributes;

namespace Ipp.Client.Operations
{
    public static class IppOperation
    {
        private static int lastRequestId;

        /// <summary>The first value of the integer attribute, or -1 when the group doesn't hold it.</summary>
        public static int ParseIntegerAttribute(IppGroup group, string name) =>
            group?.Attributes.FirstOrDefault(a => a.Name == name)?.Values.FirstOrDefault() is { Length: 4 } value
                ? EndianParser.ParseInt32BigEndian(value, 0)
                : -1;

        /// <summary>
        /// A request of version "major.minor" with a new request id and the operation attributes
        /// that every request starts with.
        /// </summary>
        internal static IppMessage CreateRequest(OperationId operationId, string printerUri, string ippVersion)
        {
            var version = ippVersion.Split('.');
            var message = new IppMessage
            {
                VersionMajor = byte.Parse(version[0]),
                VersionMinor = version.Length > 1 ? byte.Parse(version[1]) : (byte)0,
                OperationId = operationId,
                RequestId = Interlocked.Increment(ref lastRequestId),
            };
            message.AddAttribute(IppTag.Operation, new IppAttribute(IppTag.Charset, "attributes-charset", "utf-8".ConvertToByte()));
            message.AddAttribute(IppTag.Operation, new IppAttribute(IppTag.NaturalLanguage, "attributes-natural-language", "en".ConvertToByte()));
            message.AddAttribute(IppTag.Operation, new IppAttribute(IppTag.Uri, OperationAttributes.PrinterUri, printerUri.ConvertToByte()));
            return message;
        }

        internal static void AddOperationAttribute(IppMessage message, IppTag tag, string name, byte[] value) =>
            message.AddAttribute(IppTag.Operation, new IppAttribute(tag, name, value));
    }

    public static class CreateJobOperation
    {
        public static IppMessage CreateIppMessage(string printerUri, string userName, string ippVersion)
        {
            var message = IppOperation.CreateRequest(OperationId.CreateJob, printerUri, ippVersion);
            IppOperation.AddOperationAttribute(message, IppTag.NameWithoutLanguage, OperationAttributes.RequestingUserName, userName.ConvertToByte());
            return message;
        }
    }

    public static class PrintJobOperation
    {
        public static IppMessage CreateIppMessage(string printerUri, string userName, string jobTitle, string documentFormat, string ippVersion)
        {
            var message = CreateJobOperation.CreateIppMessage(printerUri, userName, ippVersion);
            message.OperationId = OperationId.PrintJob;
            IppOperation.AddOperationAttribute(message, IppTag.NameWithoutLanguage, "job-name", jobTitle.ConvertToByte());
            IppOperation.AddOperationAttribute(message, IppTag.MimeMediaType, "document-format", documentFormat.ConvertToByte());
            return message;
        }
    }

    public static class SendDocumentOperation
    {
        /// <summary>Sends the job's only document, so last-document is true.</summary>
        public static IppMessage CreateIppMessage(string printerUri, string userName, string jobTitle, string documentFormat, int jobId, string ippVersion)
        {
            var message = IppOperation.CreateRequest(OperationId.SendDocument, printerUri, ippVersion);
            IppOperation.AddOperationAttribute(message, IppTag.Integer, "job-id", jobId.ConvertToByte());
            IppOperation.AddOperationAttribute(message, IppTag.NameWithoutLanguage, OperationAttributes.RequestingUserName, userName.ConvertToByte());
            IppOperation.AddOperationAttribute(message, IppTag.NameWithoutLanguage, "document-name", jobTitle.ConvertToByte());
            IppOperation.AddOperationAttribute(message, IppTag.MimeMediaType, "document-format", documentFormat.ConvertToByte());
            IppOperation.AddOperationAttribute(message, IppTag.Boolean, "last-document", true.ConvertToByte());
            return message;
        }
    }

    /// <summary>Adds job template attributes to the message it is given and returns that message.</summary>
    public static class IppOperationBuilder
    {
        public static IppMessage ApplyFinishingOptions(IppMessage message, ICollection<FinishingsSupported> finishings)
        {
            if (finishings.Count > 0)
            {
                message.AddAttribute(IppTag.Job, new IppAttribute(IppTag.Enum, "finishings", finishings.Select(f => (int)f).ConvertToByte()));
            }
            return message;
        }

        public static IppMessage ApplyCopies(IppMessage message, int? copies)
        {
            if (copies.HasValue)
            {
                message.AddAttribute(IppTag.Job, new IppAttribute(IppTag.Integer, "copies", copies.Value.ConvertToByte()));
            }
            return message;
        }

        public static IppMessage ApplyPrintColorMode(IppMessage message, string printColorMode)
        {
            message.AddAttribute(IppTag.Job, new IppAttribute(IppTag.Keyword, "print-color-mode", printColorMode.ConvertToByte()));
            return message;
        }

        public static IppMessage ApplySides(IppMessage message, string? sides)
        {
            if (sides != null)
            {
                message.AddAttribute(IppTag.Job, new IppAttribute(IppTag.Keyword, "sides", sides.ConvertToByte()));
            }
            return message;
        }

        /// <summary>An open start is page 1.</summary>
        public static IppMessage ApplyPageRange(IppMessage message, int? first, int last)
        {
            var range = new RangeOfIntegers { Min = first ?? 1, Max = last };
            message.AddAttribute(IppTag.Job, new IppAttribute(IppTag.RangeOfInteger, "page-ranges", range.ConvertToByte()));
            return message;
        }
    }
}
