/*
 * Wraps Json.NET so that every call shares the same settings: type names are embedded, reference
 * loops are skipped and null members are left out. Null or empty input short-circuits both ways.
 */
using System.Linq;
using Newtonsoft.Json;

namespace RaltaRix.Utils
{
	public static class JsonHelper
	{
		public static string Serialize(object value)
		{
			if (value == null) {
				// Deserialize maps this empty string back to default or null.
				return string.Empty;
			}

			return JsonConvert.SerializeObject(value, Formatting.None, GetDefaultSettings());
		}

		public static T Deserialize<T>(string json)
		{
			if (string.IsNullOrEmpty(json)) {
				return default(T);
			}

			return JsonConvert.DeserializeObject<T>(json, GetDefaultSettings());
		}

		public static object Deserialize(string json)
		{
			if (string.IsNullOrEmpty(json)) {
				return null;
			}

			return JsonConvert.DeserializeObject(json, GetDefaultSettings());
		}

		private static JsonSerializerSettings GetDefaultSettings()
		{
			// A new settings object is built on each call. Type names written here are used on
			// read to choose the concrete type.
			return new JsonSerializerSettings {
				TypeNameHandling = TypeNameHandling.All,
				ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
				NullValueHandling = NullValueHandling.Ignore
			};
		}
	}
}
