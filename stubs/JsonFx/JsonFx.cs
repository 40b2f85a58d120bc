// Stand-in for the JsonFx serializer, which NuGet does not serve. It holds only the members that
// FrameHelper and the RabbitMQ management client call, and hands the work to Newtonsoft.Json.
using System;
using Newtonsoft.Json;
using JsonFx.Json.Resolvers;
using JsonFx.Model;
using JsonFx.Serialization;

namespace JsonFx.Model
{
    public enum ModelTokenType { None }
}

namespace JsonFx.Serialization
{
    public interface IDataFilter<TTokenType> { }

    public class DataWriterSettings
    {
        public DataWriterSettings(JsonResolverStrategy resolverStrategy, params IDataFilter<ModelTokenType>[] filters) { }
    }
}

namespace JsonFx.Json.Resolvers
{
    public class JsonResolverStrategy { }
}

namespace JsonFx.Json
{
    public class JsonReader
    {
        public T Read<T>(string input)
        {
            return JsonConvert.DeserializeObject<T>(input);
        }
    }

    public class JsonWriter
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { Converters = { new ByteArrayAsNumbers() } };

        public JsonWriter(DataWriterSettings settings) { }

        public string Write(object value)
        {
            return JsonConvert.SerializeObject(value, Settings);
        }

        // JsonFx writes a byte[] as an array of numbers, not as base64.
        private class ByteArrayAsNumbers : JsonConverter
        {
            public override bool CanConvert(Type objectType) { return objectType == typeof(byte[]); }
            public override bool CanRead { get { return false; } }
            public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) { throw new NotSupportedException(); }

            public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartArray();
                foreach (byte b in (byte[])value)
                    writer.WriteValue(b);
                writer.WriteEndArray();
            }
        }
    }
}
