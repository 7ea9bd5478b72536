/*
 * StringEnumConverter makes Json.NET write these as names such as "Targeted" rather than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Torrovio.Design.Models
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RecordingMode
    {
        Targeted = 0,
        Automatic
    }
}
