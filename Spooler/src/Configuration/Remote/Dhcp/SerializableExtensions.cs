/*
 * Turns an ISerializable into a byte array by letting it write through a BinaryWriter into an
 * in-memory stream.
 */
namespace Spooler.Configuration.Remote.Dhcp;

public static class SerializableExtensions
{
	public static byte[] Serialize(this ISerializable serializable)
	{
		using MemoryStream memoryStream = new MemoryStream();
		using BinaryWriter binaryWriter = new BinaryWriter(memoryStream);
		serializable.Serialize(binaryWriter);
		return memoryStream.ToArray();
	}
}
