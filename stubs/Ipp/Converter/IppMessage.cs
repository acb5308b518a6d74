// Stand-in for the outside IPP library that this repository does not hold: the message class and
// its RFC 8010 binary codec.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ipp.Core;
using Ipp.Core.Serialization.Abstraction.Deserializer;
using Ipp.Core.Serialization.Abstraction.Serializer;

namespace Ipp.Converter
{
    public class IppMessage : IIppMessage
    {
        public byte VersionMajor { get; set; }
        public byte VersionMinor { get; set; }
        public int RequestId { get; set; }
        public OperationId? OperationId { get; set; }
        public StatusCode? StatusCode { get; set; }
        public IppGroup OperationAttributes { get; set; }
        public IppGroup JobAttributes { get; set; }
        public ICollection<IppGroup> JobAttributesList { get; set; } = new List<IppGroup>();
        public IppGroup PrinterAttributes { get; set; }
        public IppGroup UnsupportedAttributes { get; set; }
        public Stream Data { get; set; }

        /// <summary>
        /// Reads a message with async reads. The header's second field is a status code when
        /// <paramref name="isResponse"/> is set and an operation id otherwise. <see cref="Data"/> is
        /// left as a non-seekable stream over the bytes after end-of-attributes.
        /// </summary>
        /// <exception cref="Exceptions.IppConverterException">The bytes are not a whole IPP message.</exception>
        public static Task<IppMessage> Parse(Stream stream, bool isResponse = true) =>
            new IppReader(stream).ReadMessage(isResponse);

        /// <summary>
        /// The encoded message is written with a single write, so it is in the stream once this
        /// returns on a buffering stream; the stream is left open and <see cref="Data"/> is not written.
        /// </summary>
        public Task Serialize(Stream stream) => stream.WriteAsync(IppWriter.Write(this)).AsTask();

        public void AddAttribute(IppTag tag, IppAttribute attribute) => GetOrAddGroup(tag).Attributes.Add(attribute);

        public void AddCollection(IppTag tag, IppCollection collection) => GetOrAddGroup(tag).Collections.Add(collection);

        public void ReplaceAttribute(IppTag tag, IppAttribute attribute)
        {
            var attributes = GetOrAddGroup(tag).Attributes;
            var index = attributes.FindIndex(a => a.Name == attribute.Name);
            if (index < 0)
            {
                attributes.Add(attribute);
            }
            else
            {
                attributes[index] = attribute;
            }
        }

        internal IppGroup GetOrAddGroup(IppTag tag)
        {
            switch (tag)
            {
                case IppTag.GroupOperation:
                    return OperationAttributes ??= new IppGroup();
                case IppTag.GroupJob:
                    return JobAttributes ??= new IppGroup();
                case IppTag.GroupPrinter:
                    return PrinterAttributes ??= new IppGroup();
                case IppTag.Unsupported:
                    return UnsupportedAttributes ??= new IppGroup();
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(tag), tag, "Not a group tag this message holds.");
            }
        }
    }
}

namespace Ipp.Converter.Exceptions
{
    /// <summary>Raised when bytes can't be read as an IPP message.</summary>
    public class IppConverterException : System.Exception
    {
        public IppConverterException(string message) : base(message)
        {
        }
    }
}
