/*
 * Writes System.Version values as JSON strings and reads them back, handling only the Version
 * type.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;

namespace Torrovio.Shared.Persistence
{
    [ExcludeFromCodeCoverage]
    public class VersionJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value.GetType() == typeof(Version))
            {
                var version = (Version)value;

                // Only an all-zero four-part version becomes an empty string: new Version() still
                // writes "0.0" because its Build and Revision are -1, and new Version(1,2) writes
                // "1.2".
                if (version.Major != 0 || version.Minor != 0 || version.Build != 0 || version.Revision != 0)
                {
                    writer.WriteValue(version.ToString());
                }
                else
                {
                    writer.WriteValue(string.Empty);
                }
            }
            else
            {
                writer.WriteValue(value.ToString());
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var value = (string)reader.Value;
            // Null, empty or whitespace text reads back as new Version(), that is 0.0; other text
            // is parsed, and malformed text throws.
            return string.IsNullOrWhiteSpace(value) ? new Version() : new Version(value);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Version);
        }
    }
}
