// Stand-in for the outside IPP library that this repository does not hold: the IPP message model
// (RFC 8010 / RFC 8011) with only the members that Ipp.Server and Spooler call.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Ipp.Core
{
    /// <summary>
    /// An IPP request or response: the header, the attribute groups and the document data.
    /// </summary>
    public interface IIppMessage
    {
        byte VersionMajor { get; }
        byte VersionMinor { get; }
        int RequestId { get; }
        /// <summary>Set on requests.</summary>
        OperationId? OperationId { get; }
        /// <summary>Set on responses.</summary>
        StatusCode? StatusCode { get; set; }
        IppGroup OperationAttributes { get; }
        IppGroup JobAttributes { get; }
        /// <summary>Job groups written after <see cref="JobAttributes"/>, one per job.</summary>
        ICollection<IppGroup> JobAttributesList { get; set; }
        /// <summary>The bytes that follow the end-of-attributes tag.</summary>
        Stream Data { get; }
        void AddAttribute(IppTag tag, IppAttribute attribute);
        void AddCollection(IppTag tag, IppCollection collection);
        void ReplaceAttribute(IppTag tag, IppAttribute attribute);
        /// <summary>Writes the header and groups, up to and including end-of-attributes; not the data.</summary>
        Task Serialize(Stream stream);
    }

    public class IppGroup
    {
        public List<IppAttribute> Attributes { get; set; } = new List<IppAttribute>();
        public List<IppCollection> Collections { get; set; } = new List<IppCollection>();
    }

    public class IppAttribute
    {
        public IppAttribute()
        {
        }

        public IppAttribute(IppTag tag, string name, IEnumerable<byte[]> values)
        {
            Tag = tag;
            Name = name;
            Values = values.ToList();
        }

        public IppAttribute(IppTag tag, string name, byte[] value) : this(tag, name, new[] { value })
        {
        }

        public string Name { get; set; }
        public IppTag Tag { get; set; }
        /// <summary>Encoded values; more than one makes a 1setOf.</summary>
        public List<byte[]> Values { get; set; } = new List<byte[]>();
    }

    /// <summary>
    /// One collection value named by its attribute (or member) name. Consecutive collections of the
    /// same name in a group are the values of one 1setOf collection attribute.
    /// </summary>
    public class IppCollection
    {
        public string Name { get; set; }
        public List<IppAttribute> Attributes { get; set; } = new List<IppAttribute>();
        public List<IppCollection> IppCollections { get; set; } = new List<IppCollection>();

        public IppCollection CopyCollectionChangeName(string newName) => new IppCollection
        {
            Name = newName,
            Attributes = Attributes.ToList(),
            IppCollections = IppCollections.ToList(),
        };
    }

    public enum IppTag : byte
    {
        GroupOperation = 0x01,
        Operation = GroupOperation,
        GroupJob = 0x02,
        JobTag = GroupJob,
        Job = GroupJob,
        JobAttributes = GroupJob,
        EndOfAttributes = 0x03,
        GroupPrinter = 0x04,
        PrinterTag = GroupPrinter,
        Unsupported = 0x05,
        Unknown = 0x12,
        NoValue = 0x13,
        Integer = 0x21,
        Boolean = 0x22,
        Enum = 0x23,
        OctetString = 0x30,
        Resolution = 0x32,
        RangeOfInteger = 0x33,
        BegCollection = 0x34,
        EndCollection = 0x37,
        TextWithoutLanguage = 0x41,
        NameWithoutLanguage = 0x42,
        Keyword = 0x44,
        Uri = 0x45,
        Charset = 0x47,
        CharsetTag = Charset,
        NaturalLanguage = 0x48,
        NaturalLanguageTag = NaturalLanguage,
        MimeMediaType = 0x49,
        MemberAttrName = 0x4A,
    }

    public enum StatusCode
    {
        OK = 0x0000,
        SuccessfulOk = OK,
        successfulOk = OK,
        ClientErrorBadRequest = 0x0400,
        ClientErrorNotPossible = 0x0404,
        ClientErrorNotFound = 0x0406,
        ClientErrorAttributesOrValuesNotSupported = 0x040B,
        AttributesOrValuesNotSupported = ClientErrorAttributesOrValuesNotSupported,
        ClientErrorCompressionNotSupported = 0x040F,
        ClientErrorDocumentFormatError = 0x0411,
        ServerInternalError = 0x0500,
        ServerErrorInternalError = ServerInternalError,
        ServerErrorOperationNotSupported = 0x0501,
        ServerErrorVersionNotSupported = 0x0503,
        serverErrorNotAcceptingJobs = 0x0506,
        ServerErrorDeviceBusy = 0x0507,
        ServerErrorJobCanceled = 0x0508,
        serverErrorJobCanceled = ServerErrorJobCanceled,
        ServerErrorMultipleDocumentJobsNotSupported = 0x0509,
    }

    public enum OperationId
    {
        /// <summary>Not an IPP code; the handler for every operation without one of its own.</summary>
        Unsupported = 0x0000,
        PrintJob = 0x0002,
        ValidateJob = 0x0004,
        CreateJob = 0x0005,
        SendDocument = 0x0006,
        CancelJob = 0x0008,
        GetJobAttributes = 0x0009,
        GetJobs = 0x000A,
        GetPrinterAttributes = 0x000B,
        CupsGetPrinters = 0x4002,
    }

    public static class OperationAttributes
    {
        public const string PrinterUri = "printer-uri";
        public const string RequestingUserName = "requesting-user-name";
        public const string IppAttributeFidelity = "ipp-attribute-fidelity";
        public const string JobMandatoryAttribute = "job-mandatory-attributes";
        public const string RequestedAttributes = "requested-attributes";
        public const string WhichJobs = "which-jobs";
    }
}

namespace Ipp.Core.Extensions
{
    public static class StatusCodeExtensions
    {
        /// <summary>The successful-* range, 0x0000 to 0x00FF.</summary>
        public static bool IsSuccessful(this StatusCode statusCode) => (int)statusCode is >= 0 and <= 0xFF;
    }
}
