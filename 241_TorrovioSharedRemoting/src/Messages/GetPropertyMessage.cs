/*
 * Property read request; the JSON key is Property, and the log text includes the property name.
 */
using Newtonsoft.Json;

namespace Torrovio.Shared.Remoting.Messages
{
    [MessageName( "GetProperty" )]
    public class GetPropertyMessage : ProxyMessage
    {
        [JsonProperty( "Property" )]
        public string PropertyName { get; set; } = null!;

        public override string LogData => $"[{ this.GetType().Name }] propertyName [{this.PropertyName}]. " + base.LogData;
    }
}
