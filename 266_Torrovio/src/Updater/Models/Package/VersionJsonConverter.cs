/*
 * Writes a Version as its dotted string and reads it back with the Version constructor. An empty
 * or null token reads as a default Version, and non-Version values are written with ToString.
 */
using Newtonsoft.Json;

namespace Torrovio.Updater.Models.Package;

internal class VersionJsonConverter : JsonConverter
{
    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        if (value?.GetType() == typeof(Version))
        {
            var ver = (Version)value;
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
            writer.WriteValue(value?.ToString() ?? string.Empty);
        }
    }

    public override object ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        string? value = (string?)reader.Value;
        if (string.IsNullOrEmpty(value))
        {
            return new Version();
        }
        // "1.2.3" parses, while a single part like "1" or non-numeric text throws.
        return new Version(value);
    }

    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(Version);
    }
}
