/*
 * Serves requests that arrive on subscribed Citrix listeners and sends each result back to the
 * listener of the same context. OnMessageReceived marshals and, if needed, decompresses the text,
 * splits off the request id, and queues the payload on the task runner. The distributor handles
 * the payload there, and its result is compressed and sent tagged with the same id so the client
 * channel can match it. Open, Close and the client hooks do nothing, and direct Send is refused,
 * so requests only flow through listener subscriptions.
 */
using System;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Torrovio.Citrix.Services;
using Torrovio.RaltaRix.Citrix;
using Torrovio.Shared;
using Torrovio.Shared.Remoting;
using Torrovio.Shared.Remoting.Client;
using Torrovio.Shared.Remoting.Channels;
using Torrovio.Shared.Remoting.Models;
using Torrovio.Shared.Remoting.Server;
using Torrovio.Shared.Remoting.Services;
using Torrovio.Core;

namespace Torrovio.Citrix.Channel
{
    public class CitrixServerChannel : ICitrixServerChannel
    {
        /// <summary>
        /// Message type sent with every response, as opposed to the client's request type.
        /// </summary>
        private const int CITRIX_MESSAGE_SERVER_RESPONSE = 32773;
        private readonly IDIProvider mProvider;
        private readonly IDistributor mDistributor;
        private readonly ICitrixConnectionManagerService mCitrixConnectionManagerService;
        private readonly IMemoryMarshallService mMemoryMarshallService;
        private readonly ITaskRunner mTaskRunner;
        private readonly ILogger mLogger;
        private IRemotingCompressionService mRemotingCompressionService;

        /// <summary>
        /// The compression service is resolved on first use and cached.
        /// </summary>
        private IRemotingCompressionService RemotingCompressionService
        {
            get
            {
                if (mRemotingCompressionService == null)
                    mRemotingCompressionService = mProvider.GetInstance<IRemotingCompressionService>();
                return mRemotingCompressionService;
            }
        }

        public CitrixServerChannel(IDIProvider provider, IDistributor distributor, ICitrixConnectionManagerService citrixConnectionManagerService,
            IMemoryMarshallService memoryMarshallService, ITaskRunner taskRunner, ILogger logger)
        {
            mProvider = provider;
            mDistributor = distributor;
            mCitrixConnectionManagerService = citrixConnectionManagerService;
            mMemoryMarshallService = memoryMarshallService;
            mTaskRunner = taskRunner;
            mLogger = logger;
        }

        /// <summary>
        /// Nothing is opened; this always reports success.
        /// </summary>
        public bool Open(string serverName)
        {
            return true;
        }

        public void Close()
        {
        }

        /// <summary>
        /// Only request and response is supported; the server never pushes messages of its own.
        /// </summary>
        public string Send(string clientId, string messageData)
        {
            throw new ApplicationException("Operation not currently supported");
        }

        public void OnClientConnect(string clientId, string data)
        {
        }

        public void OnClientDisconnect(string clientId)
        {
        }

        public void SubscribeListener(ICitrixListener listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }

            // Each call adds one handler, so a listener subscribed twice would process every
            // request twice; calls must pair with UnsubscribeListener.
            listener.ContextRequestReceived += OnMessageReceived;
        }

        public void UnsubscribeListener(ICitrixListener listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }

            listener.ContextRequestReceived -= OnMessageReceived;
        }

        private void OnMessageReceived(object sender, CitrixMessageEventArgs eventArgs)
        {
            string messageData;
            string currentMessageId;
            // Marshalling, decompressing, splitting and logging all sit inside this try; any
            // failure drops the request with no reply, and the client then times out.
            try
            {
                var data = mMemoryMarshallService.MarshalMemory(eventArgs.Message.LParam);

                string[] split;
                if (!eventArgs.IsCompressed)
                {
                    split = data.Split(new char[] { '-' }, 2);
                }
                else
                {
                    // Extract message Id and message data
                    var decompressedString = RemotingCompressionService.DecompressNoTag(data);
                    split = decompressedString.Split(new char[] { '-' }, 2);
                }

                // The id, including any context suffix, is echoed back unchanged so the client's
                // lookup succeeds.
                currentMessageId = split.First();
                messageData = split.Last();

                mLogger.LogDebug<CitrixServerChannel>(RuntimeLoggerConsts.CITRIX, $"Received client request '{GetMessageName(messageData)}' with message id {currentMessageId}");
            }
            catch
            {
                return;
            }

            // A request with an empty payload gets no reply.
            if (string.IsNullOrWhiteSpace(messageData))
            {
                return;
            }

            // The distributor runs on the task runner, so the listener's event handler returns
            // without waiting for it.
            mTaskRunner.Run(() => {
                var remoteLogger = new LogObject();
                // Receive returns the serialized result and fills remoteLogger with the status and
                // log text used below.
                var result = mDistributor.Receive(messageData, out remoteLogger);

                var messageWithId = currentMessageId + "-" + result;
                var compressed = RemotingCompressionService.Compress(messageWithId, out var compressedString, false, CompressionLevel.Optimal);
                var byteArray = StringToArray(compressedString);
                mLogger.LogDebug<CitrixServerChannel>(RuntimeLoggerConsts.CITRIX, $"Sending {remoteLogger.ReturnInfoStatus} response for message with Id {currentMessageId}. {remoteLogger.LogData}");
                // The listener is looked up again when the reply is ready; if the context is gone,
                // the reply is dropped.
                mCitrixConnectionManagerService.GetCitrixListener(eventArgs.ContextId)?.SendMessage(
                    new CitrixMessageData(CITRIX_MESSAGE_SERVER_RESPONSE, BitConverter.GetBytes(-1L), byteArray, currentMessageId, compressed));
            });
        }

        /// <summary>
        /// Same framing as the client: UTF-16 bytes plus two zero bytes. An empty string gives just
        /// the two zero bytes.
        /// </summary>
        private byte[] StringToArray(string data)
        {
            UnicodeEncoding encoding = new UnicodeEncoding();
            byte[] result = encoding.GetBytes(data);

            // IMPORTANT: 
            // Without this, text messages 
            // will have a leading character at the end.
            byte[] addNull = new byte[result.Length + 2];
            Array.Copy(result, addNull, result.Length);

            return addNull;
        }

        /// <summary>
        /// Pulls the text between `"MessageName": "` and the next quote for logging, and returns
        /// empty when it is absent. For example, {"MessageName": "Ping"} gives "Ping". The pattern
        /// needs exactly one space after the colon.
        /// </summary>
        private string GetMessageName(string messageData)
        {
            var messageName = string.Empty;
            string searchText = "\"MessageName\": \"";
            int start = messageData.IndexOf(searchText);
            if (start >= 0)
            {
                int contentStart = start + searchText.Length;
                int end = messageData.IndexOf('"', contentStart);
                if (end > contentStart)
                {
                    messageName = messageData.Substring(contentStart, end - contentStart);
                }
            }
            return messageName;
        }
    }
}
