namespace Torrovio.Shared.Remoting.Messages
{
    /// <summary>
    /// Base message to be sent to connect or disconnect.
    /// </summary>
    public abstract class BaseConnectMessage
    {
        public string? ClientId { get; set; }

        /// <summary>
        /// For a ConnectMessage with ClientId 7 this yields "[ConnectMessage] clientId 7".
        /// </summary>
        public virtual string LogData => $"[{ this.GetType().Name }] clientId {this.ClientId}";
    }
}
