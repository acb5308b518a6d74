using System;
using Microsoft.Rest.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelsaRio.Api.JobService
{
    /// <summary>
    /// Reads and writes a polymorphic TBase with a discriminator field, like the Microsoft.Rest
    /// polymorphic converters, but reads an object whose discriminator is missing or unknown as
    /// TDefault when TBase itself is asked for.
    /// </summary>
    public class ExtendedPolymorphicConverter<TBase, TDefault> : PolymorphicJsonConverter
        where TBase : class
        where TDefault : TBase
    {
        private readonly PolymorphicSerializeJsonConverter<TBase> writer;

        public ExtendedPolymorphicConverter(string discriminatorField)
        {
            Discriminator = discriminatorField;
            writer = new PolymorphicSerializeJsonConverter<TBase>(discriminatorField);
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(TBase).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var item = JObject.Load(reader);
            var discriminator = (string)item[Discriminator];
            var resultType = (discriminator == null ? null : GetDerivedType(objectType, discriminator))
                ?? (objectType == typeof(TBase) ? typeof(TDefault) : objectType);

            var result = serializer.ContractResolver.ResolveContract(resultType).DefaultCreator();
            using (var itemReader = item.CreateReader())
            {
                serializer.Populate(itemReader, result);
            }
            return result;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            this.writer.WriteJson(writer, value, serializer);
        }
    }
}
