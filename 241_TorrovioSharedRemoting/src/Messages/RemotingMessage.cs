namespace Torrovio.Shared.Remoting.Messages
{
    /// <summary>
    /// Represents a remoting message being passed between the caller and remote proxy host.
    /// </summary>
    public class RemotingMessage
    {
        /// <summary>
        /// This is the envelope: the name tells which message type the serialized MessageContent
        /// holds.
        /// </summary>
        public string MessageName { get; set; } = null!;

        public string MessageContent { get; set; } = null!;
    }
}
