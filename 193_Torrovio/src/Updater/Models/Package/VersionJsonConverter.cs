/*
 * Serializes Version values as their dotted string and parses them back, using the empty string
 * for the all-zero case.
 */
using System;
using Newtonsoft.Json;

namespace Torrovio.Updater.Models.Package
{

	internal class VersionJsonConverter : JsonConverter
	{
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			if (value.GetType() == typeof(Version))
			{
				Version vers = (Version)value;
				if (vers.Major != 0 || vers.Minor != 0 || vers.Build != 0 || vers.Revision != 0)
				{
					writer.WriteValue(vers.ToString());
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
			string strValue = (string)reader.Value;
			if (string.IsNullOrEmpty(strValue))
			{
				// A null or empty string reads back as 0.0 (from the parameterless constructor),
				// not 0.0.0.0.
				return new Version();
			}
			return new Version(strValue);
		}

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(Version);
		}

	}
}
