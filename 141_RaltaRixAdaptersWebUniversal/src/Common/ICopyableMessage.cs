namespace RaltaRix.Adapters.Virtual.VirtualInterop
{
    /// <summary>
    /// A virtual control message that can be copied, so that each registered sharing service gets its own copy
    /// (BrowserMessagingHostSynchronization.SendVirtualControlMessageToRemotes).
    /// </summary>
    public interface ICopyableMessage
    {
        /// <summary>
        /// Returns a copy of the message.
        /// </summary>
        object Copy();
    }
}
