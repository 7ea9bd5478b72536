using System;

namespace RaltaRix.Adapters.Windows
{
    /// <summary>
    /// Carries a custom IPC message that an application sent to the adapter.
    /// </summary>
    public class CustomIpcMessageEventArgs : EventArgs
    {
        private readonly uint mApplicationId;
        private readonly uint mMessageId;
        private readonly object mMessageData;
        private readonly bool mMessageUnmarshalled;

        public CustomIpcMessageEventArgs(uint applicationId, uint messageId, object messageData, bool messageUnmarshalled)
        {
            mApplicationId = applicationId;
            mMessageId = messageId;
            mMessageData = messageData;
            mMessageUnmarshalled = messageUnmarshalled;
        }

        public uint ApplicationId
        {
            get { return mApplicationId; }
        }

        public uint MessageId
        {
            get { return mMessageId; }
        }

        public object MessageData
        {
            get { return mMessageData; }
        }

        /// <summary>True when MessageData has already been unmarshalled from the sender's memory.</summary>
        public bool MessageUnmarshalled
        {
            get { return mMessageUnmarshalled; }
        }
    }
}
