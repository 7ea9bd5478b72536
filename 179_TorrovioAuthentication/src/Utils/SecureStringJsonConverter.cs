/*
 * Lets Newtonsoft.Json write SecureString properties as plain JSON strings and read them back.
 */
using Newtonsoft.Json;
using System;
using System.Security;

namespace Torrovio.Authentication.Utils
{
    internal class SecureStringJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Null is written as an empty string, and ReadJson turns an empty string back into
            // null, so null survives a round trip.
            if (value is null)
            {
                writer.WriteValue(string.Empty);
                return;
            }
            var secureString = (SecureString)value;
            writer.WriteValue(secureString.ToStringExtension());
        }
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The cast needs a string or null token; any other JSON token type throws here.
            var stringValue = (string)reader.Value;
            if (string.IsNullOrEmpty(stringValue))
            {
                return null;
            }
            return stringValue.ToSecureString();
        }
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }
    }
}
