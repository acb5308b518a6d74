using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Ipp.Converter;
using Ipp.Converter.Exceptions;
using Ipp.Core;
using Xunit;

namespace Spooler.Tests.Ipp;

public class IppCodecTests
{
    /// <summary>
    /// A Print-Job request laid out by hand after RFC 8010 section 3: a 1setOf enum, a collection
    /// with a nested member collection, then the document.
    /// </summary>
    internal static byte[] PrintJobRequest(byte[] document) => Bytes(
        new byte[] { 2, 0, 0x00, 0x02, 0, 0, 0, 7 },
        new byte[] { 0x01 },
        Value(0x47, "attributes-charset", Encoding.ASCII.GetBytes("utf-8")),
        Value(0x48, "attributes-natural-language", Encoding.ASCII.GetBytes("en")),
        Value(0x45, "printer-uri", Encoding.ASCII.GetBytes("ipp://localhost/ipp/print")),
        new byte[] { 0x02 },
        Value(0x23, "finishings", new byte[] { 0, 0, 0, 20 }),
        Value(0x23, "", new byte[] { 0, 0, 0, 93 }),
        Value(0x34, "media-col", new byte[0]),
        Value(0x4A, "", Encoding.ASCII.GetBytes("media-size")),
        Value(0x34, "", new byte[0]),
        Value(0x4A, "", Encoding.ASCII.GetBytes("x-dimension")),
        Value(0x21, "", new byte[] { 0, 0, 0x52, 0x08 }),
        Value(0x4A, "", Encoding.ASCII.GetBytes("y-dimension")),
        Value(0x21, "", new byte[] { 0, 0, 0x74, 0x04 }),
        Value(0x37, "", new byte[0]),
        Value(0x37, "", new byte[0]),
        new byte[] { 0x03 },
        document);

    [Fact]
    public async Task PrintJobRequestParsesIntoGroupsAndDataAndSerializesToTheSameBytes()
    {
        var document = Encoding.ASCII.GetBytes("%PDF-1.4 document bytes");
        var request = PrintJobRequest(document);

        var message = await IppMessage.Parse(new MemoryStream(request), false);

        Assert.Equal(OperationId.PrintJob, message.OperationId);
        Assert.Null(message.StatusCode);
        Assert.Equal(7, message.RequestId);
        Assert.Equal(new[] { "attributes-charset", "attributes-natural-language", "printer-uri" },
            message.OperationAttributes.Attributes.Select(a => a.Name));
        var finishings = Assert.Single(message.JobAttributes.Attributes);
        Assert.Equal(2, finishings.Values.Count);
        var mediaSize = Assert.Single(Assert.Single(message.JobAttributes.Collections, c => c.Name == "media-col").IppCollections);
        Assert.Equal("media-size", mediaSize.Name);
        Assert.Equal(new[] { "x-dimension", "y-dimension" }, mediaSize.Attributes.Select(a => a.Name));
        Assert.False(message.Data.CanSeek);
        var data = new MemoryStream();
        await message.Data.CopyToAsync(data);
        Assert.Equal(document, data.ToArray());

        var written = new MemoryStream();
        await message.Serialize(written);
        Assert.Equal(request[..^document.Length], written.ToArray());
    }

    [Fact]
    public async Task MessageCutBeforeEndOfAttributesIsRejected()
    {
        var request = PrintJobRequest(new byte[0]);

        await Assert.ThrowsAsync<IppConverterException>(() => IppMessage.Parse(new MemoryStream(request[..^10]), false));
    }

    internal static byte[] Value(byte tag, string name, byte[] value) => Bytes(
        new[] { tag, (byte)(name.Length >> 8), (byte)name.Length },
        Encoding.ASCII.GetBytes(name),
        new[] { (byte)(value.Length >> 8), (byte)value.Length },
        value);

    private static byte[] Bytes(params byte[][] parts) => parts.SelectMany(p => p).ToArray();
}
