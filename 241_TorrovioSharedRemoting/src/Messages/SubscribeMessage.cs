using Newtonsoft.Json;

namespace Torrovio.Shared.Remoting.Messages
{
    /// <summary>
    /// Represents the subscription status to process incoming events from remote object.
    /// This is actually received as notification to register/remove a event handler in the torrovioRemotingClient.
    /// </summary>
    [MessageName( "Subscribe" )]
    public class SubscribeMessage : ProxyMessage
    {
        /// <summary>
        /// The key "Event" is the same one UnsubscribeMessage and EventFiredMessage use for the
        /// event name.
        /// </summary>
        [JsonProperty( "Event" )]
        public string EventName { get; set; } = null!;
        public override string LogData => $"[{ this.GetType().Name }] eventName " + this.EventName + ". " + base.LogData;
    }
}
