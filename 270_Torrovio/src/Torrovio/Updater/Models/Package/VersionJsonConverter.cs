using Newtonsoft.Json;

using System;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Updater.Models.Package
{
    internal class VersionJsonConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            if (value!.GetType() == typeof(Version))
            {
                var version = (Version)value;
                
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

        public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
        {
            var sVersion = (string)reader.Value!;

            return string.IsNullOrEmpty(sVersion) ? new Version() : new Version(sVersion);
        }

        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(Version));
        }
    }
}
