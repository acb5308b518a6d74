// Stand-in for the outside IPP library that this repository does not hold: the RFC 8010 reader.
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ipp.Converter;
using Ipp.Converter.Exceptions;

namespace Ipp.Core.Serialization.Abstraction.Deserializer
{
    /// <summary>
    /// Reads an IPP message through its own buffer with async reads only, and hands the bytes read
    /// past end-of-attributes on as the start of the message's data.
    /// </summary>
    internal class IppReader
    {
        private readonly Stream stream;
        private readonly byte[] buffer = new byte[8192];
        private int position;
        private int length;

        public IppReader(Stream stream)
        {
            this.stream = stream;
        }

        public async Task<IppMessage> ReadMessage(bool isResponse)
        {
            var message = new IppMessage
            {
                VersionMajor = await ReadByte(),
                VersionMinor = await ReadByte(),
            };
            var code = await ReadUInt16();
            if (isResponse)
            {
                message.StatusCode = (StatusCode)code;
            }
            else
            {
                message.OperationId = (OperationId)code;
            }
            message.RequestId = await ReadInt32();

            IppGroup group = null;
            IppAttribute last = null;
            while (true)
            {
                var tag = await ReadByte();
                if (tag == (byte)IppTag.EndOfAttributes)
                {
                    break;
                }
                if (tag < 0x10)
                {
                    group = tag == (byte)IppTag.GroupJob && message.JobAttributes != null
                        ? AddJobGroup(message)
                        : tag is 0x01 or 0x02 or 0x04 or 0x05 ? message.GetOrAddGroup((IppTag)tag) : new IppGroup();
                    last = null;
                    continue;
                }
                if (group == null)
                {
                    throw new IppConverterException($"Value tag 0x{tag:X2} comes before any group tag.");
                }
                var name = await ReadString();
                if (tag == (byte)IppTag.BegCollection)
                {
                    await ReadValue();
                    var collectionName = name.Length > 0 || group.Collections.Count == 0 ? name : group.Collections[^1].Name;
                    group.Collections.Add(await ReadCollection(collectionName));
                    last = null;
                    continue;
                }
                var value = await ReadValue();
                if (name.Length == 0 && last != null)
                {
                    last.Values.Add(value);
                }
                else
                {
                    last = new IppAttribute((IppTag)tag, name, value);
                    group.Attributes.Add(last);
                }
            }

            message.Data = new DataStream(stream, buffer, position, length - position);
            return message;
        }

        private static IppGroup AddJobGroup(IppMessage message)
        {
            var group = new IppGroup();
            message.JobAttributesList.Add(group);
            return group;
        }

        private async Task<IppCollection> ReadCollection(string name)
        {
            var collection = new IppCollection { Name = name };
            string memberName = null;
            IppAttribute last = null;
            while (true)
            {
                var tag = await ReadByte();
                await ReadString();
                if (tag == (byte)IppTag.EndCollection)
                {
                    await ReadValue();
                    return collection;
                }
                if (tag == (byte)IppTag.MemberAttrName)
                {
                    memberName = Encoding.UTF8.GetString(await ReadValue());
                    last = null;
                    continue;
                }
                if (memberName == null)
                {
                    throw new IppConverterException($"Collection '{name}' has a value without a member name.");
                }
                if (tag == (byte)IppTag.BegCollection)
                {
                    await ReadValue();
                    collection.IppCollections.Add(await ReadCollection(memberName));
                    continue;
                }
                var value = await ReadValue();
                if (last != null)
                {
                    last.Values.Add(value);
                }
                else
                {
                    last = new IppAttribute((IppTag)tag, memberName, value);
                    collection.Attributes.Add(last);
                }
            }
        }

        private async Task<string> ReadString() => Encoding.UTF8.GetString(await ReadValue());

        /// <summary>A two-byte big-endian length and that many bytes.</summary>
        private async Task<byte[]> ReadValue() => await ReadBytes(await ReadUInt16());

        private async Task<int> ReadUInt16()
        {
            var bytes = await ReadBytes(2);
            return bytes[0] << 8 | bytes[1];
        }

        private async Task<int> ReadInt32()
        {
            var bytes = await ReadBytes(4);
            return bytes[0] << 24 | bytes[1] << 16 | bytes[2] << 8 | bytes[3];
        }

        private async Task<byte> ReadByte() => (await ReadBytes(1))[0];

        private async Task<byte[]> ReadBytes(int count)
        {
            var result = new byte[count];
            var copied = 0;
            while (copied < count)
            {
                if (position == length)
                {
                    position = 0;
                    length = await stream.ReadAsync(buffer, 0, buffer.Length);
                    if (length == 0)
                    {
                        throw new IppConverterException("The IPP message ends before its end-of-attributes tag.");
                    }
                }
                var chunk = Math.Min(count - copied, length - position);
                Buffer.BlockCopy(buffer, position, result, copied, chunk);
                position += chunk;
                copied += chunk;
            }
            return result;
        }

        /// <summary>
        /// Forward-only stream that yields the bytes already read ahead, then the rest of the source.
        /// </summary>
        private class DataStream : Stream
        {
            private readonly Stream source;
            private readonly byte[] readAhead;
            private int offset;
            private readonly int end;

            public DataStream(Stream source, byte[] readAhead, int offset, int count)
            {
                this.source = source;
                this.readAhead = readAhead;
                this.offset = offset;
                end = offset + count;
            }

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

            public override int Read(byte[] target, int targetOffset, int count) =>
                offset < end ? CopyReadAhead(target.AsSpan(targetOffset, count)) : source.Read(target, targetOffset, count);

            public override async ValueTask<int> ReadAsync(Memory<byte> target, CancellationToken cancellationToken = default) =>
                offset < end ? CopyReadAhead(target.Span) : await source.ReadAsync(target, cancellationToken);

            public override Task<int> ReadAsync(byte[] target, int targetOffset, int count, CancellationToken cancellationToken) =>
                ReadAsync(target.AsMemory(targetOffset, count), cancellationToken).AsTask();

            private int CopyReadAhead(Span<byte> target)
            {
                var count = Math.Min(target.Length, end - offset);
                readAhead.AsSpan(offset, count).CopyTo(target);
                offset += count;
                return count;
            }

            public override void Flush()
            {
            }

            public override long Seek(long seekOffset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] source, int sourceOffset, int count) => throw new NotSupportedException();
        }
    }
}
