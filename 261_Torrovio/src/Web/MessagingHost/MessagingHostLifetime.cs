using System;
using RaltaRix.Adapters.Web.Universal.Service;
using Torrovio.Web.MessagingHost.Runtime19_1;

namespace Torrovio.Web.MessagingHost
{
    /// <summary>
    /// Starting, running and stopping the messaging host.
    /// </summary>
    public partial class MessagingHost
    {
        private VirtualControlMessageHandler mMessageHandler;

        /// <summary>
        /// Starts the handling of the virtual controls' messages and, where a 19.1 installation stands side
        /// by side, the 19.1 messaging host whose messages go to the browser as well.
        /// </summary>
        public void Initialize(BrowserType browserType, string infixName)
        {
            const string methodName = ClassName + ".Initialize";

            BrowserType = browserType;
            mMessageHandler = new VirtualControlMessageHandler();
            mMessageHandler.Start(infixName);

            var messagingHost19_1 = new MessagingHost19_1(browserType);
            messagingHost19_1.MessagingHostMessageRead += OnMessagingHost19_1MessageRead;
            try
            {
                if (messagingHost19_1.Start())
                {
                    MessagingHost19_1 = messagingHost19_1;
                }
            }
            catch (InvalidOperationException ex)
            {
                Tracing.TraceError(methodName, "19.1 MessagingHost not started: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Reads the browser's messages from stdin until the browser closes it, then stops the handling.
        /// </summary>
        public void Run()
        {
            new StdInReader(mMessageHandler).Run();

            mMessageHandler.Stop();
            StdOutWriter.DisposeInstance();
        }

        /// <summary>
        /// Sends the feature flags (trace options and the adapter's features) to the extension.
        /// </summary>
        public void HandleFeatureFlags()
        {
            mMessageHandler.HandleFeatureFlags();
        }

        private void OnMessagingHost19_1MessageRead(byte[] header, byte[] message)
        {
            HeaderMessage headerMessage = MessagingHost19_1Translation.Instance.Handle19_1Message(header, message);
            if (headerMessage != null)
            {
                StdOutWriter.Instance.WriteRaw(headerMessage.Header, headerMessage.Message);
            }
        }
    }
}
