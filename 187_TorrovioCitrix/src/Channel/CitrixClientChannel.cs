/*
 * Sends string requests over a Citrix listener and blocks the caller until the matching response
 * arrives or the wait gives up. SetupListener must run first: it finds the listener for a context
 * and subscribes OnMessageReceived to its responses. Send tags each request with an id, records a
 * pending MessageInfo in mMessages, and sends the compressed UTF-16 text. It then waits on that
 * entry's event. OnMessageReceived decompresses each response, splits off the id, stores the
 * payload in the matching entry and sets its event, which releases Send. Failures never throw from
 * Send; they come back as a serialized ReturnInfo with Error status.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading;
using Torrovio.Citrix.Services;
using Torrovio.RaltaRix.Citrix;
using Torrovio.Shared;
using Torrovio.Shared.Remoting;
using Torrovio.Shared.Remoting.Channels;
using Torrovio.Shared.Remoting.Services;
using Torrovio.Core;

namespace Torrovio.Citrix.Channel
{
    public class CitrixClientChannel : IClientChannel, ICitrixClientChannel
    {
        private readonly IDIProvider mProvider;
        private readonly ISerializerService mSerializerService;
        private readonly ISyncEventFactory mSycnEventFactory;
        private readonly IMemoryMarshallService mMemoryMarshallService;

        private readonly ILogger mLogger;
        private readonly IWaitService mWaitService;
        private readonly ICitrixConnectionManagerService mCitrixConnectionManager;
        /// <summary>
        /// Pending requests keyed by full id (number plus any context suffix); every access is
        /// locked because the response handler fills entries while Send is blocked waiting.
        /// </summary>
        private readonly Dictionary<string, MessageInfo> mMessages = new Dictionary<string, MessageInfo>();
        private const string TIMEOUT_ERROR_MESSAGE = "Timed out waiting to get a response message";
        private const string INVALID_MESSAGE_DATA_ERROR_MESSAGE = "Attempting to send invalid message data";
        private const string INVALID_CONNECTION_ERROR_MESSAGE = "Unable to send message to Citrix virtual channel";
        /// <summary>
        /// Ids cycle from 1 to 99999, so the D5 format always yields exactly five digits.
        /// </summary>
        private const int MESSAGE_ID_MAX = 99999;
        private const int CITRIX_MESSAGE_CLIENT_REQUEST = 32772;
        /// <summary>
        /// Last id handed out; it is changed through Interlocked.
        /// </summary>
        private int mMessageId;
        private IRemotingCompressionService mRemotingCompressionService;
        private ICitrixListener mCitrixListener;

        /// <summary>
        /// The compression service is resolved from the provider on first use and cached for later
        /// calls.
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

        public CitrixClientChannel(IDIProvider provider, ISerializerService serializerService, ISyncEventFactory sycnEventFactory, 
            IMemoryMarshallService memoryMarshallService, ILogger logger, ICitrixConnectionManagerService citrixConnectionManager, 
            IWaitService waitService)
        {
            mProvider = provider;
            mSerializerService = serializerService;
            mSycnEventFactory = sycnEventFactory;
            mMemoryMarshallService = memoryMarshallService;
            mLogger = logger;
            mCitrixConnectionManager = citrixConnectionManager;
            mWaitService = waitService;
        }

        public bool IsConnected => mCitrixListener.IsConnected;

        /// <summary>
        /// The arguments are ignored; the result only reflects whether the listener set up by
        /// SetupListener is alive.
        /// </summary>
        public bool Connect(string serverName, string clientId)
        {
            return mCitrixListener.IsAlive;
        }

        public void Disconnect()
        {
        }

        public string Send(string messageData, string logMessage = "")
        {
            // Empty or whitespace data is refused before an id is taken.
            if (string.IsNullOrWhiteSpace(messageData))
            {
                mLogger.LogDebug<CitrixClientChannel>(RuntimeLoggerConsts.CITRIX, $"Message will not be sent. {INVALID_MESSAGE_DATA_ERROR_MESSAGE}");
                return CreateFailMessage(INVALID_MESSAGE_DATA_ERROR_MESSAGE);
            }

            // For example, a counter value of 42 becomes "00042".
            var localMessageId = $"{GenerateMessageId():D5}";

            // The listener is null until SetupListener runs and again after Dispose; the id is
            // still consumed here.
            if (mCitrixListener == null)
            {
                return CreateFailMessage($"{INVALID_CONNECTION_ERROR_MESSAGE} for local message {localMessageId}");
            }

            // On the non-client side the id becomes, for example, "00042_" plus the context
            // suffix; the reply must echo this exact string to find the entry.
            var contextSuffix = !mCitrixListener.IsClient ? $"_{mCitrixListener.ContextData.ContextSuffix}" : "";
            var messageInfo = new MessageInfo
            {
                Id = localMessageId + contextSuffix,
                WaitHandle = mSycnEventFactory.CreateManualResetEvent(false),
                LogMessage = logMessage
            };

            // The entry is registered before sending so that even an immediate response finds it.
            lock (mMessages)
            {
                mMessages.Add(messageInfo.Id, messageInfo);
            }

            // The wire text is "id-payload"; the receiver splits only at the first '-', so the
            // payload may itself contain dashes.
            var messageDataWithId = messageInfo.Id + "-" + messageData;
            // The value returned by Compress travels with the message, and the receiver reads it
            // as IsCompressed to decide whether to decompress.
            var compressed = RemotingCompressionService.Compress(messageDataWithId, out var compressedString, false, CompressionLevel.Optimal);
            var byteArray = StringToArray(compressedString);
            mLogger.LogDebug<CitrixClientChannel>(RuntimeLoggerConsts.CITRIX, $"Sending message with Id {messageInfo.Id}. {logMessage}");
            // BitConverter.GetBytes(-1L) supplies eight bytes that are all 0xFF.
            mCitrixListener.SendMessage(new CitrixMessageData(CITRIX_MESSAGE_CLIENT_REQUEST, BitConverter.GetBytes(-1L), byteArray, messageInfo.Id, compressed));

            // This timeout applies to each single wait, not to the whole exchange.
            var waitTimeMs = mCitrixListener.ContextData.CitrixMessageResponseWaitTimeout;
            // The flag stays set for the whole wait and is cleared on both the success and the
            // timeout exit.
            mCitrixListener.ReceivingMessage = true;
            var canRun = true;
            var pingRequested = false;

            // Index 0 means the response arrived. Index 1 means a chunk arrived, so the ping state
            // resets and the wait restarts. A first silent timeout sends a ping and waits again; a
            // second consecutive one fails. With a 5000 ms timeout and no activity, Send gives up
            // after about 10000 ms.
            while (canRun)
            {
                var index = mWaitService.WaitAny(new[]
                {
                    messageInfo.WaitHandle,
                    mCitrixListener.MessageChunkReceived
                },
                waitTimeMs);
                    
                switch (index)
                {
                    case 0:
                        lock (mMessages)
                        {
                            mMessages.Remove(messageInfo.Id);
                        }
                        canRun = false;
                        pingRequested = false;
                        break;
                    case 1:
                        pingRequested = false;
                        break;
                    // Any index other than 0 or 1 is treated as the timeout result of WaitAny.
                    default:
                        if (!pingRequested)
                        {
                            pingRequested = true;
                            mCitrixListener.SendPingRequest();
                        }
                        else
                        {
                            mLogger.LogDebug<CitrixClientChannel>(RuntimeLoggerConsts.CITRIX, $"Failed to receive message response for message ID {messageInfo.Id} " +
                                $"after {waitTimeMs} milliseconds");
                            // Removing the entry makes a late response miss in OnMessageReceived,
                            // so it is dropped.
                            lock (mMessages)
                            {
                                mMessages.Remove(messageInfo.Id);
                            }
                            mCitrixListener.ReceivingMessage = false;
                            return CreateFailMessage($"{TIMEOUT_ERROR_MESSAGE} for {messageInfo.Id}");
                        }
                        break;
                }
            }
            mCitrixListener.ReceivingMessage = false;
            // OnMessageReceived sets ResponseData before signalling the event, so the value is in
            // place when the wait returns 0.
            return messageInfo.ResponseData;
        }

        /// <summary>
        /// Throws when no listener exists for the context id; otherwise this channel starts
        /// receiving that listener's responses.
        /// </summary>
        public void SetupListener(string contextId)
        {
            mCitrixListener = mCitrixConnectionManager.GetCitrixListener(contextId);
            if (mCitrixListener == null)
                throw new ApplicationException($"Citrix listener with context id: {contextId} was not found.");
            
            mCitrixListener.ContextResponseReceived += OnMessageReceived;
        }

        /// <summary>
        /// After this, Send returns the connection failure message until SetupListener is called
        /// again.
        /// </summary>
        public void Dispose()
        {
            if (mCitrixListener != null)
            {
                mCitrixListener.ContextResponseReceived -= OnMessageReceived;
                mCitrixListener = null;
            }
        }

        /// <summary>
        /// Responses that cannot be marshalled, or that are empty, are dropped silently, and the
        /// waiting Send eventually times out.
        /// </summary>
        private void OnMessageReceived(object sender, CitrixMessageEventArgs eventArgs)
        {
            string data;
            try
            {
                data = mMemoryMarshallService.MarshalMemory(eventArgs.Message.LParam);
            }
            catch
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(data))
            {
                return;
            }

            string[] split;
            if (!eventArgs.IsCompressed)
            {
                // The split gives at most two parts; with no '-', First and Last are both the
                // whole string, so the id lookup almost surely misses.
                split = data.Split(new char[] { '-' }, 2);
            }
            else
            {
                var decompressedString = RemotingCompressionService.DecompressNoTag(data);
                split = decompressedString.Split(new char[] { '-' }, 2);
            }

            var messageId = split.First();
            var messageData = split.Last();
            lock (mMessages)
            {
                // Responses for unknown ids, such as requests that already timed out, are ignored.
                if (mMessages.TryGetValue(messageId, out var messageInfo))
                {
                    mLogger.LogDebug<CitrixClientChannel>(RuntimeLoggerConsts.CITRIX, $"Received message response for Id {messageInfo.Id}. {messageInfo.LogMessage}");
                    messageInfo.ResponseData = messageData;
                    messageInfo.WaitHandle.Set();
                }
            }
        }

        /// <summary>
        /// Encodes as UTF-16 and appends two zero bytes as a terminator; null or empty input gives
        /// null. For example, "ab" becomes 4 bytes plus 2, so 6 bytes.
        /// </summary>
        private byte[] StringToArray(string data)
        {
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }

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
        /// Failures are returned as serialized ReturnInfo text, in the same form a caller parses
        /// for a normal response.
        /// </summary>
        private string CreateFailMessage(string errorMessage)
        {
            var returnInfo = new ReturnInfo { Status = ResultStatus.Error, ErrorMessage = errorMessage };
            return mSerializerService.Serialize(returnInfo);
        }

        /// <summary>
        /// When the counter reaches 99999 it resets to 0, so the next id is 1.
        /// </summary>
        private int GenerateMessageId()
        {
            if (mMessageId == MESSAGE_ID_MAX)
            {
                Interlocked.Exchange(ref mMessageId, 0);
            }

            return Interlocked.Increment(ref mMessageId);
        }

        /// <summary>
        /// One outstanding request: its wire id, the response text filled in by the handler, the
        /// event Send waits on, and text used in log lines.
        /// </summary>
        private class MessageInfo
        {
            public string Id { get; set; }
            public string ResponseData { get; set; }
            public ISyncEvent WaitHandle { get; set; }
            public string LogMessage { get; set; }
        }
    }
}
