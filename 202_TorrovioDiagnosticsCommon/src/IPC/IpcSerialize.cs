using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Torrovio.Diagnostics.Common.IPC;

/// <summary>
/// The JSON form of what goes over the IPC pipe.
/// </summary>
public static class IpcSerialize
{
    private static readonly JsonSerializerSettings sSettings = new JsonSerializerSettings
    {
        NullValueHandling = NullValueHandling.Ignore,
        Converters = { new StringEnumConverter() }
    };

    /// <summary>
    /// The object as JSON on one line.
    /// </summary>
    public static string ToJson(object value)
    {
        return JsonConvert.SerializeObject(value, Formatting.None, sSettings);
    }

    /// <summary>
    /// The object of the given JSON.
    /// </summary>
    public static T FromJson<T>(string json)
    {
        return JsonConvert.DeserializeObject<T>(json, sSettings);
    }
}
