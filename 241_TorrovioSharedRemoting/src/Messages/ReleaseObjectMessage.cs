namespace Torrovio.Shared.Remoting.Messages
{
    /// <summary>
    /// Represents the proxy object release state passed from the caller process to the remote host.
    /// This is actually received as a notification, releasing all resources and objects associated with the proxy object on the remote side.
    /// </summary>
    [MessageName( "ReleaseObject" )]
    public class ReleaseObjectMessage : ProxyMessage
    {
        /// <summary>
        /// The message carries only the three ids from ProxyMessage, and they alone name the object
        /// to release.
        /// </summary>
        public override string LogData => $"[{ this.GetType().Name }] " + base.LogData;
    }
}
