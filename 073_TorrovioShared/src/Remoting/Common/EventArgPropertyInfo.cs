/*
 * Describes one event-argument property for remoting: its name, whether it may be modified, and
 * its value as an ObjectInfo.
 */
using Newtonsoft.Json;

namespace Torrovio.Shared.Remoting.Common
{
	public class EventArgPropertyInfo
	{
		/// <summary>
		/// In JSON the name is written as Property, and the value below as PropertyValue.
		/// </summary>
		[JsonProperty("Property")]
		public string PropertyName { get; set; }

		public bool CanBeModified { get; set; }

		[JsonProperty("PropertyValue")]
		public ObjectInfo ValueObjectInfo { get; set; }

		/// <summary>
		/// This public parameterless constructor lets Json.NET create instances. Only the protected
		/// internal constructor checks its arguments.
		/// </summary>
		public EventArgPropertyInfo() { }

		protected internal EventArgPropertyInfo(string propertyName, ObjectInfo valueObjectInfo)
		{
			if (string.IsNullOrWhiteSpace(propertyName))
				throw new global::System.ArgumentNullException(nameof(propertyName));
			PropertyName = propertyName;
			ValueObjectInfo = valueObjectInfo ?? throw new global::System.ArgumentNullException(nameof(valueObjectInfo));
		}
	}
}
