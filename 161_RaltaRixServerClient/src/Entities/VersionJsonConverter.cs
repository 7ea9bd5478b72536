/*
 * Converts System.Version to and from JSON strings: empty or missing text reads as an empty
 * Version, and a version whose four parts are all zero writes as an empty string.
 */
using Newtonsoft.Json;
using System;

namespace RaltaRix.Server.Client.Entities
{
    public class VersionJsonConverter : JsonConverter
    {
        #region Public Methods

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Version ver = value as Version;

            if (ver != null)
            {
                if (ver.Major != 0 || ver.Minor != 0 || ver.Build != 0 || ver.Revision != 0)
                {
                    writer.WriteValue(ver.ToString());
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
            string value = reader.Value as string;

            // A non-string token, such as a number, also gives null here and reads as an empty
            // Version.
            if (string.IsNullOrWhiteSpace(value))
            {
                return new Version();
            }

            // Text that Version cannot parse, such as a single part like "4", makes the
            // constructor throw.
            return new Version(value);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Version);
        }

        #endregion
    }
}
