/*
 * Filters messages passing between the browser extension and the 19.1 messaging host, through a
 * singleton created on first use. Messages from the 19.1 host pass through unchanged. Messages
 * from the extension are checked by MessageType, and a null result tells the caller to drop the
 * message. Trace and the Xray kinds are always dropped. ThrowEvent and InvokeMethod are dropped
 * only when their JSON marks them as Xray traffic, and everything else is forwarded as received.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torrovio.Web.MessagingHost.Messaging;
using Torrovio.Xray;

namespace Torrovio.Web.MessagingHost.Runtime19_1
{
    internal class MessagingHost19_1Translation
    {
        private const string ClassName = nameof(MessagingHost19_1Translation);
        private static object sLock = new object();

        #region NESTED MessagingHost19_1Translation
        // created as a singleton        
        private static MessagingHost19_1Translation sInstance = null;
        
        #endregion
        private MessagingHost19_1Translation()
        {
        }

        public static MessagingHost19_1Translation Instance
        {
            get
            {
                lock(sLock)
                {
                    if (sInstance == null)
                    {
                        sInstance = new MessagingHost19_1Translation();
                    }
                    return sInstance;
                }
            }

        }

        /// <summary>
        /// Returns a new HeaderMessage that wraps the same arrays, with nothing altered or dropped.
        /// </summary>
        public HeaderMessage Handle19_1Message(byte[] header, byte[] message)
        {
            // no longer handling language or version changes
            return Translate19_1MessagingHostMessageForExtension(new HeaderMessage(header, message));
        }

        /// <summary>
        /// The caller supplies the already parsed JSON alongside the raw bytes. The raw bytes are
        /// what gets forwarded, and the JObject is only inspected.
        /// </summary>
        public HeaderMessage HandleExtensionMessage(MessageType messageType, JObject messageJsonObject, byte[] header, byte[] message)
        {
            var result = new HeaderMessage(header, message);
            // Passed by ref so that the ThrowEvent and InvokeMethod helpers can replace the result
            // with null.
            return TranslateExtensionMessageFor19_1(messageType, messageJsonObject, ref result);
        }

        HeaderMessage TranslateExtensionMessageFor19_1(MessageType messageType, JObject messageJsonObject, ref HeaderMessage headerMessage)
        {
            switch (messageType)
            {
                // The old version strips off certain messages we don't want
                case MessageType.Trace:
                case MessageType.XrayDeserialization:
                case MessageType.XraySerialization:
                case MessageType.XrayGhostList:
                    return null;

                // and suppresses Xray event raise and method invocation messages
                case MessageType.ThrowEvent:
                    // Example: an eventJson of {"eventName":"XrayEvent"} yields null, while any
                    // other event name is forwarded.
                    TranslateThrowEvent(ref headerMessage, messageJsonObject);
                    break;
                    
                case MessageType.InvokeMethod:
                    TranslateInvokeMethod(ref headerMessage, messageJsonObject);
                    break;
            }
            return headerMessage;
        }

        HeaderMessage Translate19_1MessagingHostMessageForExtension(HeaderMessage headerMessage)
        {
            return headerMessage;
        }

        private void TranslateThrowEvent(ref HeaderMessage headerMessage, JObject messageJsonObject)
        {
            // eventJson holds a nested JSON string, so it is parsed a second time. The key lookups
            // ignore case, but the eventName comparison is exact, so "xrayevent" is forwarded.
            if (messageJsonObject.TryGetValue("eventJson", StringComparison.InvariantCultureIgnoreCase, out var eventJsonToken))
            {
                string sEventJson = eventJsonToken.Value<string>();
                var obj = (JObject)JsonConvert.DeserializeObject(sEventJson);
                if (obj != null && obj.TryGetValue("eventName", StringComparison.InvariantCultureIgnoreCase, out JToken eventNameToken))
                {
                    string sEventName = eventNameToken.Value<string>();
                    if (sEventName == "XrayEvent")
                    {
                        // suppress sending this message to 19.1 to prevent control not initialized issues when receiving an "unknown" event
                        headerMessage = null;
                    }
                }
            }
        }

        private void TranslateInvokeMethod(ref HeaderMessage headerMessage, JObject messageJsonObject)
        {
            if (messageJsonObject.TryGetValue("method", StringComparison.InvariantCultureIgnoreCase, out JToken methodToken))
            {
                string sMethodName = methodToken.Value<string>();
                // This is a case-insensitive substring test: "getXrayData" lowers to
                // "getxraydata", contains "xray", and is dropped. A message with no method key is
                // forwarded.
                if (sMethodName.ToLower().Contains("xray"))
                {
                    // suppress sending this message to 19.1
                    headerMessage = null;
                }
            }
        }

        private void TranslateTrace(ref HeaderMessage headerMessage, JObject messageJsonObject)
        {
            if (messageJsonObject.TryGetValue("message", StringComparison.InvariantCultureIgnoreCase, out JToken messageToken))
            {
                string sMessageName = messageToken.Value<string>();
                if (sMessageName.ToLower().Contains("xray"))
                {
                    // suppress sending this message to 19.1
                    headerMessage = null;
                }
            }
        }
    }
}
