/*
 * Writes a JobIdsFilter as a JSON object holding one printJobIds array of GUID strings, and is
 * reachable only through an IUtf8JsonSerializable reference.
 */
using System.Text.Json;
using Azure.Core;

namespace WelsaRio.Api.PrintJobStorage.Models
{
    public partial class JobIdsFilter : IUtf8JsonSerializable
    {
        void IUtf8JsonSerializable.Write(Utf8JsonWriter writer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName("printJobIds"u8);
            writer.WriteStartArray();
            // An empty list still writes {"printJobIds":[]}, so the property is never omitted.
            foreach (var item in PrintJobIds)
            {
                writer.WriteStringValue(item);
            }

            writer.WriteEndArray();
            writer.WriteEndObject();
        }
    }
}
