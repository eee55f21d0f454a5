// Stand-in for the in-house chassis: JSON serialization over Newtonsoft.Json, with the one set of
// settings shared by the serializer, the Redis broker and the status map file.
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Braroro.Elvovia.Libs.Serialization
{
    public interface IJsonSerializer
    {
        string Serialize(object value);
    }

    internal sealed class NewtonsoftJsonSerializer : IJsonSerializer
    {
        public string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value, ChassisJson.Settings);
        }
    }

    internal static class ChassisJson
    {
        public static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Converters = { new StringEnumConverter(), new PlainObjectConverter() },
            DateParseHandling = DateParseHandling.None,
        };

        public static readonly JsonSerializer Serializer = JsonSerializer.Create(Settings);
    }

    // For members typed object: JSON integers that fit come back as Int32 (not Int64), strings as
    // string, booleans as bool, numbers with a fraction as double, objects and arrays as JToken.
    internal sealed class PlainObjectConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(object);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            switch (reader.TokenType)
            {
                case JsonToken.Integer:
                    return reader.Value is long l && l >= int.MinValue && l <= int.MaxValue ? (int)l : reader.Value;
                case JsonToken.StartObject:
                case JsonToken.StartArray:
                    return JToken.ReadFrom(reader);
                default:
                    return reader.Value;
            }
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
