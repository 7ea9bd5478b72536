/*
 * Converts objects to and from compact JSON text, with every call sharing one settings recipe from
 * GetDefaultSettings, so type names written during serialization are read back during
 * deserialization.
 */
using Newtonsoft.Json;

namespace RaltaRix.Utils
{
  public static class JsonHelper
  {
    public static string Serialize(object value)
    {
      // A null value yields an empty string, which either Deserialize overload maps back to
      // default or null.
      if (value == null)
        return string.Empty;

      string result = JsonConvert.SerializeObject(value, Formatting.None, GetDefaultSettings());

      return result;
    }

    public static T Deserialize<T>(string json)
    {
      if (string.IsNullOrEmpty(json))
        return default(T);

      T result = JsonConvert.DeserializeObject<T>(json, GetDefaultSettings());

      return result;
    }

    public static object Deserialize(string json)
    {
      if (string.IsNullOrEmpty(json))
        return null;

      object result = JsonConvert.DeserializeObject(json, GetDefaultSettings());

      return result;
    }

    private static JsonSerializerSettings GetDefaultSettings()
    {
      JsonSerializerSettings settings = new JsonSerializerSettings()
      {
        TypeNameHandling = TypeNameHandling.All,
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        NullValueHandling = NullValueHandling.Ignore
      };

      return settings;
    }

  }
}
