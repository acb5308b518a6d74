// Stand-in for the outside IPP library that this repository does not hold: the RFC 8010 writer.
using System.Collections.Generic;
using System.IO;
using System.Text;
using Ipp.Converter;

namespace Ipp.Core.Serialization.Abstraction.Serializer
{
    internal static class IppWriter
    {
        /// <summary>
        /// Encodes the header, then the operation, unsupported, job and printer groups, then
        /// end-of-attributes.
        /// </summary>
        public static byte[] Write(IppMessage message)
        {
            var output = new MemoryStream();
            output.WriteByte(message.VersionMajor);
            output.WriteByte(message.VersionMinor);
            WriteUInt16(output, message.OperationId.HasValue ? (int)message.OperationId.Value : (int)(message.StatusCode ?? StatusCode.OK));
            WriteInt32(output, message.RequestId);
            WriteGroup(output, IppTag.GroupOperation, message.OperationAttributes);
            WriteGroup(output, IppTag.Unsupported, message.UnsupportedAttributes);
            WriteGroup(output, IppTag.GroupJob, message.JobAttributes);
            foreach (var jobGroup in message.JobAttributesList ?? new List<IppGroup>())
            {
                WriteGroup(output, IppTag.GroupJob, jobGroup);
            }
            WriteGroup(output, IppTag.GroupPrinter, message.PrinterAttributes);
            output.WriteByte((byte)IppTag.EndOfAttributes);
            return output.ToArray();
        }

        private static void WriteGroup(Stream output, IppTag tag, IppGroup group)
        {
            if (group == null)
            {
                return;
            }
            output.WriteByte((byte)tag);
            foreach (var attribute in group.Attributes)
            {
                WriteAttribute(output, attribute.Tag, attribute.Name, attribute.Values);
            }
            string previous = null;
            foreach (var collection in group.Collections)
            {
                // Consecutive collections of one name are the additional values of one attribute.
                WriteCollection(output, collection.Name == previous ? string.Empty : collection.Name, collection);
                previous = collection.Name;
            }
        }

        private static void WriteAttribute(Stream output, IppTag tag, string name, IList<byte[]> values)
        {
            if ((byte)tag is >= 0x10 and < 0x20 || values.Count == 0)
            {
                // Out-of-band values carry no bytes; an attribute without values is sent as no-value.
                WriteValue(output, (byte)tag is >= 0x10 and < 0x20 ? tag : IppTag.NoValue, name, new byte[0]);
                return;
            }
            for (var i = 0; i < values.Count; i++)
            {
                WriteValue(output, tag, i == 0 ? name : string.Empty, values[i]);
            }
        }

        private static void WriteCollection(Stream output, string name, IppCollection collection)
        {
            WriteValue(output, IppTag.BegCollection, name, new byte[0]);
            foreach (var member in collection.Attributes)
            {
                WriteValue(output, IppTag.MemberAttrName, string.Empty, Encoding.UTF8.GetBytes(member.Name));
                WriteAttribute(output, member.Tag, string.Empty, member.Values);
            }
            string previous = null;
            foreach (var nested in collection.IppCollections)
            {
                if (nested.Name != previous)
                {
                    WriteValue(output, IppTag.MemberAttrName, string.Empty, Encoding.UTF8.GetBytes(nested.Name));
                }
                WriteCollection(output, string.Empty, nested);
                previous = nested.Name;
            }
            WriteValue(output, IppTag.EndCollection, string.Empty, new byte[0]);
        }

        private static void WriteValue(Stream output, IppTag tag, string name, byte[] value)
        {
            var nameBytes = Encoding.UTF8.GetBytes(name ?? string.Empty);
            output.WriteByte((byte)tag);
            WriteUInt16(output, nameBytes.Length);
            output.Write(nameBytes);
            WriteUInt16(output, value.Length);
            output.Write(value);
        }

        private static void WriteUInt16(Stream output, int value)
        {
            output.WriteByte((byte)(value >> 8));
            output.WriteByte((byte)value);
        }

        private static void WriteInt32(Stream output, int value)
        {
            WriteUInt16(output, value >> 16);
            WriteUInt16(output, value);
        }
    }
}
