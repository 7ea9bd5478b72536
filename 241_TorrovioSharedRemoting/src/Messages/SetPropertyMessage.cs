/*
 * Property write request; the new value travels as ObjectInfo under the Value key.
 */
using Torrovio.Shared.Remoting.Common;
using Newtonsoft.Json;

namespace Torrovio.Shared.Remoting.Messages
{
    [MessageName( "SetProperty" )]
    public class SetPropertyMessage : ProxyMessage
    {
        [JsonProperty( "Property" )]
        public string PropertyName { get; set; } = null!;

        [JsonProperty( "Value" )]
        public ObjectInfo ValueObjectInfo { get; set; } = null!;

        /// <summary>
        /// The log text shows the property name and the raw value being set.
        /// </summary>
        public override string LogData => $"[{ this.GetType().Name }] propertyName [{this.PropertyName}] value [{this.ValueObjectInfo.Value}]. {base.LogData}";
    }
}
