/*
 * Newtonsoft JSON converter for Intrinsic<T>: reading hands off to the serializer, and writing
 * outputs the value only while its Changed flag is false.
 */
using Newtonsoft.Json;

namespace Torrovio.Xray
{
    public class IntrinsicConverter<T> : JsonConverter<Intrinsic<T>>
    {
        public override Intrinsic<T> ReadJson(JsonReader reader, System.Type objectType, Intrinsic<T> existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            return serializer.Deserialize<Intrinsic<T>>(reader);
        }

        public override void WriteJson(JsonWriter writer, Intrinsic<T> value, JsonSerializer serializer)
        {
            if (!value.Changed)
            {
                serializer.Serialize(writer, value);
            }
            else
            {
                // Once Changed is true, the property is written as JSON null and none of its
                // contents are kept.
                writer.WriteNull();
            }
        }
    }
}
