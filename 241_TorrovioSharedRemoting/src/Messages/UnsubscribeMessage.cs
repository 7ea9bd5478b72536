using Newtonsoft.Json;

namespace Torrovio.Shared.Remoting.Messages
{
    /// <summary>
    /// Represents the message to unsubscribe events.
    /// This is actually received as notification, to remove the corresponding object.
    /// </summary>
    [MessageName( "Unsubscribe" )]
    public class UnsubscribeMessage : ProxyMessage
    {
        [JsonProperty( "Event" )]
        public string EventName { get; set; } = null!;
        /// <summary>
        /// A null EventName concatenates as empty text instead of throwing.
        /// </summary>
        public override string LogData => $"[{ this.GetType().Name }] eventName " + this.EventName + ". " + base.LogData;
    }
}
