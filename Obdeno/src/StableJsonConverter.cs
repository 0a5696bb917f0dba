/*
 * Newtonsoft.Json converter for T and nullable T that keeps a bad value from aborting
 * serialization. On read it converts the token's raw value to T. Any failure is logged and
 * replaced by default(T) on read or by a JSON null on write.
 */
using System;
using Newtonsoft.Json;

namespace Obdeno
{
    public class StableJsonConverter<T> : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (ReflectionUtils.IsNullableType(objectType) ? Nullable.GetUnderlyingType(objectType) : objectType) == typeof(T);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            try
            {
                if (ReflectionUtils.IsNullableType(objectType))
                {
                    objectType = Nullable.GetUnderlyingType(objectType);
                }
                // A JSON null yields default(T); otherwise the reader's raw value is converted, so
                // the number 5, read as Int64, becomes Int32 5 when T is int.
                return reader.Value == null ? (object)default(T) : Convert.ChangeType(reader.Value, objectType);
            }
            catch
            {
                Logging.Log($"Exception reading JSON for type {objectType}");
            }
            return default(T);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            try
            {
                writer.WriteValue(value);
            }
            catch (Exception exception)
            {
                Logging.LogError("Exception writing JSON", exception);
                writer.WriteNull();
            }
        }
    }
}
