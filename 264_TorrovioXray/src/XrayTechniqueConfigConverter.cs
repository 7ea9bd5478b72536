/*
 * Json.NET converter that reads and writes XrayTechniqueConfig objects keyed by their Name.
 * Reading asks GetXrayTechniqueConfig for the config matching Name and populates it. Writing emits
 * a $type field with the short class name, then the fixed Enabled, Name and Priority fields, then
 * every AdditionalConfig entry.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torrovio.Xray
{
    public class XrayTechniqueConfigConverter : JsonConverter<XrayTechniqueConfig>
    {
        private const string JSON_TYPE = "$type";
        public override XrayTechniqueConfig ReadJson(JsonReader reader, Type objectType, XrayTechniqueConfig existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            JToken jTechniqueConfig = JToken.Load(reader);
            string technqiueConfigName = jTechniqueConfig["Name"].ToString();
            // An empty Name yields null instead of a config.
            if (!string.IsNullOrEmpty(technqiueConfigName))
            {
                var xTechConfig = XrayTechniqueConfig.GetXrayTechniqueConfig(technqiueConfigName);
                serializer.Populate(jTechniqueConfig.CreateReader(), xTechConfig);
                return xTechConfig;
            }

            return null;
        }

        public override void WriteJson(JsonWriter writer, XrayTechniqueConfig value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            writer.WritePropertyName(JSON_TYPE);
            // Only the short type name is written, not its namespace or assembly.
            writer.WriteValue(value.GetType().Name);

            writer.WritePropertyName("Enabled");
            writer.WriteValue(value.Enabled);

            writer.WritePropertyName("Name");
            writer.WriteValue(value.Name);

            writer.WritePropertyName("Priority");
            writer.WriteValue(value.Priority);

            // HelpMessage is copied into AdditionalConfig, changing the object being written, so
            // it goes out with the other extra entries.
            value.AdditionalConfig["HelpMessage"] = value.HelpMessage;

            foreach (var kvp in value.AdditionalConfig)
            {
                // A $type key in AdditionalConfig is skipped so the object holds only the one
                // written above.
                if (!kvp.Key.Equals(JSON_TYPE))
                {
                    writer.WritePropertyName(kvp.Key);
                    writer.WriteValue(kvp.Value);
                }
            }

            writer.WriteEndObject();
        }
    }
}
