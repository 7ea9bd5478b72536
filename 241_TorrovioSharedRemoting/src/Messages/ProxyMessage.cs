namespace Torrovio.Shared.Remoting.Messages
{
    /// <summary>
    /// Encapsulates data, Proxy Object Id, Remote Object Id and Client Id, to be sent to a <see cref="IProxyObject"/> instance on this end from a <see cref="IProxyObject"/> instance on the remote side.
    /// </summary>
    public abstract class ProxyMessage : IProxyMessage
    {
        public string? ProxyId { get; set; }

        public string? RemoteId { get; set; }

        public string? ClientId { get; set; }

        /// <summary>
        /// This is the base log text, which subclasses append after their own fields. Null ids
        /// print as empty.
        /// </summary>
        public virtual string LogData => $"RemoteId: {this.RemoteId} ProxyId: {this.ProxyId} ClientId: {this.ClientId}";
    }
}
