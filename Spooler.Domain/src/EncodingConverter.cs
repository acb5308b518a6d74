/*
 * Lets Json.NET write any Encoding as its WebName string and rebuild it with Encoding.GetEncoding
 * when reading.
 */
using Newtonsoft.Json;
using System.Text;

namespace Spooler.Domain;

internal class EncodingConverter : JsonConverter
{
	public override bool CanConvert(Type objectType)
	{
		return typeof(Encoding).IsAssignableFrom(objectType);
	}

	public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
	{
		writer.WriteValue(((Encoding)value!).WebName);
	}

	public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
	{
		// An unknown name makes GetEncoding throw.
		return Encoding.GetEncoding((string)reader.Value!);
	}
}
