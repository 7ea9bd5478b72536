using System;

namespace RaltaRix.Adapters.Windows
{
    /// <summary>
    /// A custom IPC message that a process received for an application id, as IWindow.OnCustomIpcMessageReceived
    /// gets it: the message id, its data, and whether the data is already unmarshalled.
    /// </summary>
    public class CustomIpcMessageEventArgs : EventArgs
    {
        public CustomIpcMessageEventArgs(uint applicationId, uint messageId, object messageData, bool messageUnmarshalled)
        {
            ApplicationId = applicationId;
            MessageId = messageId;
            MessageData = messageData;
            MessageUnmarshalled = messageUnmarshalled;
        }

        public uint ApplicationId { get; }
        public uint MessageId { get; }
        public object MessageData { get; }
        public bool MessageUnmarshalled { get; }
    }
}
