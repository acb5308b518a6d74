/*
 * Adapts a byte stream to and from a hex text form. Write splits the input into chunks of at most
 * 2048 bytes and encodes each one into a reused buffer as uppercase hex pairs. Read fills the
 * caller's buffer with raw text from the inner stream. It then drops whitespace, checks that each
 * remaining character is a hex digit, and decodes the pairs in place at the front of the same
 * region. A digit left without a partner is carried in overflownByte to the next Read, so pairs
 * may be split across reads. The inner stream is owned and is disposed along with this stream.
 */
using System;
using System.Buffers.Text;
using System.IO;
using System.Threading.Tasks;

namespace Spooler.JobModification
{
    /// <summary>
    /// Stream capable of de/encoding from/to robust ASCII encoding. (Exact format of the string is resilient to white spaces such as CR, LF, space, tab, ...)
    /// This ASCII is capable to be transported through a lot of channels and proxies without any harm. Therefore is suitable for communication with MFPs.
    /// </summary>
    public sealed class HexStream : Stream
    {
        private const int MaxChunkSizeInBytes = 1024 * 2;

        private readonly Stream innerStream;
        /// <summary>
        /// Sized twice the chunk limit because each input byte becomes two hex characters.
        /// </summary>
        private readonly byte[] chunkBuffer = new byte[MaxChunkSizeInBytes * 2];
        /// <summary>
        /// Holds the unpaired trailing hex digit from the previous Read. Null means the last read
        /// ended on a complete pair.
        /// </summary>
        private byte? overflownByte;

        public HexStream(Stream innerStream)
        {
            this.innerStream = innerStream;
        }

        public override bool CanRead => this.innerStream.CanRead;

        public override bool CanSeek => false;

        public override bool CanWrite => this.innerStream.CanWrite;

        public override long Length => throw new NotSupportedException();

        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        /// <remarks>Requested offset and count parameter must be aligned to fit the exact number of bytes that need to be encoded. (Resulting count is 2*bytes and respectively half of that for decoding...)</remarks>
        public override int Read(byte[] buffer, int offset, int count)
        {
            ValidateBufferArguments(buffer, offset, count);
            if (count <= 0)
            {
                return 0;
            }

            int decodedByteCount;
            do
            {
                // The raw text goes straight into the caller's buffer. Decoding never needs more
                // room than the text, because every two digits shrink to one byte.
                var n = this.innerStream.Read(buffer, offset, count);
                if (n == 0)
                {
                    return 0;
                }

                // Compacts the region to just the hex digits and returns their count. A read of
                // only whitespace gives 0, and the loop then reads again.
                var numberOfHexDigits = this.SimplifyBuffer(buffer, offset, n);
                (decodedByteCount, this.overflownByte) = DecodeHex(this.overflownByte, buffer, offset, numberOfHexDigits);
            }
            while (decodedByteCount == 0);

            return decodedByteCount;
        }

        private int SimplifyBuffer(byte[] buffer, int offset, int count)
        {
            var position = 0;
            for (var b = 0; b < count; b++)
            {
                var currentByte = buffer[offset + b];
                var c = (char)currentByte;
                if (char.IsWhiteSpace(c))
                {
                    continue;
                }

                // Called only for validation. A non-hex, non-whitespace character raises
                // IOException before any decoding.
                HexToInt(c);

                buffer[offset + position] = currentByte;
                position++;
            }

            return position;
        }

        private (int decodedByteCount, byte? overflow) DecodeHex(byte? overflow, byte[] buffer, int offset, int numberOfHexDigits)
        {
            var decodedByteCount = 0;

            if (numberOfHexDigits == 0)
            {
                return (decodedByteCount, overflow);
            }

            // Pairs the carried digit with the first new digit. Example: a previous read ended in
            // '4' and this read is "142". Then '4'+'1' gives 0x41 at offset, and "42" gives 0x42
            // next, for 2 decoded bytes.
            if (overflow.HasValue)
            {
                var firstDigit = overflow.Value;
                buffer[offset] = HexPairToByte(firstDigit, buffer[offset]);
                ++offset;
                --numberOfHexDigits;
                ++decodedByteCount;
            }

            // Pair b/b+1 is written to index b/2, which is never ahead of the pair being read, so
            // the in-place overwrite is safe.
            for (var b = 0; b + 1 < numberOfHexDigits; b += 2)
            {
                buffer[offset + (b / 2)] = HexPairToByte(buffer[offset + b], buffer[offset + b + 1]);
                ++decodedByteCount;
            }

            // An odd digit count leaves the last digit unpaired; it becomes the new overflow.
            // Example: "414" gives 0x41 and carries '4'.
            if (numberOfHexDigits % 2 == 1)
            {
                return (decodedByteCount, buffer[offset + numberOfHexDigits - 1]);
            }

            return (decodedByteCount, null);
        }

        private static int HexToInt(byte hexDigit)
        {
            return HexToInt((char)hexDigit);
        }

        private static int HexToInt(char hexDigit)
        {
            int ascii;
            switch (hexDigit)
            {
                case >= '0' and <= '9':
                    ascii = '0';
                    break;
                case >= 'A' and <= 'F':
                    // Subtracting 'A'-10 maps 'A'..'F' to 10..15; the lowercase case works the
                    // same way.
                    ascii = 'A' - 10;
                    break;
                case >= 'a' and <= 'f':
                    ascii = 'a' - 10;
                    break;
                default:
                    throw new IOException($"Invalid hex digit '{hexDigit}'");
            }

            return hexDigit - ascii;
        }

        private static byte HexPairToByte(byte high, byte low)
        {
            // The first digit is the high nibble: '4','1' gives (4<<4)|1 = 0x41.
            return (byte)((HexToInt(high) << 4) | HexToInt(low));
        }

        /// <remarks>Requested offset and count parameter must be aligned to fit the exact number of bytes that need to be encoded. (Resulting count is 2*bytes and respectively half of that for decoding...)</remarks>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Example: count 5000 is written as chunks of 2048, 2048 and 904 bytes, which produce
            // 4096, 4096 and 1808 hex characters.
            for (var position = 0; position < count; position += MaxChunkSizeInBytes)
            {
                var chunkLength = Math.Min(count - position, MaxChunkSizeInBytes);
                EncodeHex(this.chunkBuffer, buffer, offset + position, chunkLength);
                this.innerStream.Write(this.chunkBuffer, 0, chunkLength * 2);
            }
        }

        private static void EncodeHex(byte[] dest, byte[] src, int offset, int length)
        {
            ReadOnlySpan<byte> hexAlphabet = "0123456789ABCDEF"u8;
            for (var b = 0; b < length; b++)
            {
                var c = src[offset + b];
                // The high nibble comes first, matching the order HexPairToByte expects when
                // decoding.
                dest[b * 2] = hexAlphabet[c >> 4];
                dest[(b * 2) + 1] = hexAlphabet[c & 0x0F];
            }
        }

        public override void Flush()
        {
            this.innerStream.Flush();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        protected override void Dispose(bool disposing)
        {
            // The inner stream is disposed with this wrapper, so callers must not keep using it
            // afterwards.
            this.innerStream.Dispose();
            base.Dispose(disposing);
        }

        public override async ValueTask DisposeAsync()
        {
            await this.innerStream.DisposeAsync();
            await base.DisposeAsync();
        }
    }
}
