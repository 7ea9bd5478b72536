/*
 * Reads the browser's native-messaging input on a dedicated thread and dispatches each message.
 * Each message is a 4-byte length in the machine's byte order followed by that many bytes of UTF-8
 * JSON, which must be an object with a numeric messageType that selects a handler on the injected
 * IVirtualControlExtensionMessageHandler. When a 19.1 host is also running, every typed message is
 * first translated and forwarded to it. A malformed message is logged and skipped, but a short
 * header or body ends the loop, and Run returns only then.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RaltaRix.Adapters.Web.Universal.Service;
using Torrovio.Interop;
using Torrovio.Web.MessagingHost.Messaging;
using Torrovio.Web.MessagingHost.Runtime19_1;

namespace Torrovio.Web.MessagingHost
{
    public class StdInReader
    {
        private const string ClassName = nameof(StdInReader);
        /// <summary>
        /// Run creates and joins this thread, so Run blocks its caller for the life of the input
        /// stream.
        /// </summary>
        private Thread mStreamReadThread;
        private readonly IVirtualControlExtensionMessageHandler mVirtualControlExtensionMessageHandler;

        public StdInReader(IVirtualControlExtensionMessageHandler virtualControlExtensionMessageHandler)
        {
            mVirtualControlExtensionMessageHandler = virtualControlExtensionMessageHandler;
        }

        public void Run()
        {
            // Marked background so a read still blocked on stdin cannot keep the process alive
            // once foreground threads end.
            mStreamReadThread = new Thread(StreamReaderThreadProc) { IsBackground = true, Name = "ConsoleReaderThread" };
            mStreamReadThread.Start();
            mStreamReadThread.Join();

        }

        /// <summary>
        /// Stream.Read may return fewer bytes than asked, so this loops until count bytes arrive or
        /// Read returns 0 at end of stream; a result below count means the input closed mid-read.
        /// </summary>
        private static int ReadFully(Stream stream, byte[] buffer, int count)
        {
            int total = 0;
            while (total < count)
            {
                int read = stream.Read(buffer, total, count - total);
                if (read == 0)
                    break;
                total += read;
            }
            return total;
        }

        /// <summary>
        /// Grows the body in chunks of at most 81920 bytes instead of allocating the declared size
        /// up front, e.g. a 200000-byte message takes at least three reads (81920, 81920, 36160);
        /// at end of stream it returns the shorter array for the caller to compare with the
        /// declared size.
        /// </summary>
        private static byte[] ReadMessage(Stream stream, int count)
        {
            using (var buffered = new MemoryStream())
            {
                var chunk = new byte[Math.Min(count, 81920)];
                int remaining = count;
                while (remaining > 0)
                {
                    int read = stream.Read(chunk, 0, Math.Min(chunk.Length, remaining));
                    if (read == 0)
                        break;
                    buffered.Write(chunk, 0, read);
                    remaining -= read;
                }
                return buffered.ToArray();
            }
        }

        private void StreamReaderThreadProc()
        {
            const string methodName = ClassName + "." + nameof(StreamReaderThreadProc);

            // Becomes true after the first message carrying a messageType, so HandleFeatureFlags
            // runs only once per reader run.
            bool assignedInfixName = false;
            var done = false;
            // Declared outside the loop so the outer catch can log the message that was being
            // processed.
            string json = null;
            using (var stdIn = Console.OpenStandardInput())
            {
                try
                {
                    while (!done)
                    {
                        json = null;
                        var header = new byte[4];
                        int nread = ReadFully(stdIn, header, header.Length);
                        if (nread == header.Length)
                        {
                            // BitConverter uses the machine's byte order, matching the
                            // native-order length prefix of browser native messaging.
                            var messageSize = BitConverter.ToInt32(header, 0);
                            // A negative size reads nothing and fails the size check below, which
                            // stops the loop.
                            var message = messageSize >= 0 ? ReadMessage(stdIn, messageSize) : Array.Empty<byte>();
                            nread = message.Length;
                            if (messageSize >= 0 && nread == messageSize)
                            {
                                // A zero size gives an empty string here, which still goes through
                                // the JSON check.
                                json = Encoding.UTF8.GetString(message);
                                try
                                {
                                if (JSONHelper.IsPossibleJsonObjectString((json))) // JObject.Parse doesn't check for objects?!?
                                {
                                    // The as-cast yields null for valid JSON that is not an
                                    // object, such as an array, and such messages are dropped
                                    // silently.
                                    var jsonObject = JsonConvert.DeserializeObject(json) as JObject;
                                    if (jsonObject != null)
                                    {
                                        // The property name is matched case-insensitively, so
                                        // MessageType or messagetype also works.
                                        if (jsonObject.TryGetValue("messageType", StringComparison.InvariantCultureIgnoreCase, out var messageType))
                                        {
                                            // The number is cast straight to the enum; values
                                            // without a named member reach the default case and
                                            // are only logged.
                                            MessageType messageTypeValue = (MessageType)messageType.Value<int>();

                                            // Translation and forwarding happen before local
                                            // dispatch, so the 19.1 host sees each message whether
                                            // or not this host handles it; a null translation
                                            // forwards nothing.
                                            if (MessagingHost.Instance.Is19_1Running)
                                            {
                                                // We need to translate 22.1 messages to 19.1 format before we reference the messageType value below...
                                                HeaderMessage header19_1 =
                                                    MessagingHost19_1Translation.Instance.HandleExtensionMessage(
                                                        messageTypeValue, jsonObject, header, message);

                                                if (header19_1 != null)
                                                {
                                                    MessagingHost.Instance.MessagingHost19_1.WriteHeaderMessageToChild(
                                                        header19_1.Header,
                                                        header19_1.Message);
                                                }
                                            }

                                            switch (messageTypeValue)
                                            {
                                                case MessageType.InvokeMethodReply:
                                                    var invokeMethodReply = jsonObject.ToObject<InvokeMethodReply>();
                                                    mVirtualControlExtensionMessageHandler.HandleInvokeReply(invokeMethodReply);
                                                    break;

                                                // All control and frame lifecycle and event types
                                                // share one EventRaiseMessage shape and one handler.
                                                case MessageType.ThrowEvent:
                                                case MessageType.ControlCreated:
                                                case MessageType.ControlDestroyed:
                                                case MessageType.FrameControlCreated:
                                                case MessageType.FrameControlDestroyed:
                                                case MessageType.FrameThrowEvent:
                                                case MessageType.ViewControlCreated:
                                                case MessageType.ExternalVirtualControlCreated:
                                                case MessageType.ExternalVirtualControlDestroyed:
                                                    var eventRaiseMessage = jsonObject.ToObject<EventRaiseMessage>();
                                                    mVirtualControlExtensionMessageHandler.HandleVirtualControlEvent(eventRaiseMessage);
                                                    break;

                                                case MessageType.Trace:
                                                    var traceMessage = jsonObject.ToObject<TraceMessage>();
                                                    // The extension's numeric level is cast to
                                                    // TraceLevel and its text passed as a format
                                                    // argument, so braces in it are not treated as
                                                    // placeholders.
                                                    Tracing.Trace((TraceLevel)traceMessage.TraceLevel, methodName, "{0}", traceMessage.Message);
                                                    break;

                                                case MessageType.InvokeMethod:
                                                    var invokeMethodMessage = jsonObject.ToObject<InvokeMethodMessage>();
                                                    // Only invocations addressed to the messaging host
                                                    // are run here; others are logged and dropped.
                                                    if (invokeMethodMessage.Destination == InvokeDestination.MessagingHost)
                                                    {
                                                        MessagingHostInvokeMethodHelper.InvokeMethod(invokeMethodMessage, mVirtualControlExtensionMessageHandler);
                                                    }
                                                    else
                                                    {
                                                        Tracing.TraceError(methodName,
                                                            $"Invoke method message sent to an incorrect destination. Destination={invokeMethodMessage.Destination}");
                                                    }
                                                    break;

                                                case MessageType.XrayDeserialization:
                                                    var xrayDeserializationMessage = jsonObject.ToObject<XrayDeserializationMessage>();
                                                    mVirtualControlExtensionMessageHandler.HandleXrayDeserializationMessage(xrayDeserializationMessage);
                                                    break;
                                                case MessageType.XrayGhostList:
                                                    var xrayGhostListMessage = jsonObject.ToObject<XrayGhostListMessage>();
                                                    mVirtualControlExtensionMessageHandler.HandleSendingGhostListMessage(xrayGhostListMessage);
                                                    break;
                                                default:
                                                    Tracing.TraceWarning(methodName, $"Ignoring unknown message type {messageTypeValue}");
                                                    break;
                                            }

                                            // Runs after the first dispatched message, even one of
                                            // unknown type, since only the presence of messageType
                                            // is required.
                                            if (!assignedInfixName)
                                            {
                                                assignedInfixName = true;
                                                Tracing.TraceVerbose(methodName, $"Sending feature flags for message type {messageTypeValue}");
                                                MessagingHost.Instance.HandleFeatureFlags();
                                            }
                                        }
                                        else
                                        {
                                            Tracing.TraceError(methodName, "JSON does not contain a messageType property: {0}", jsonObject.ToString());
                                        }
                                    }
                                }
                                else
                                {
                                    Tracing.TraceError(methodName, "Message read does not appear to be JSON: {0}", json);
                                }
                                }
                                catch (Exception ex)
                                {
                                    // Errors in one message are logged and the loop goes on with
                                    // the next header.
                                    Tracing.TraceError(methodName, "Exception caught processing JSON: '{0}'", json);
                                    Tracing.TraceException(ex);
                                }
                            }
                            else
                            {
                                // A body shorter than declared means the stream ended, so reading
                                // stops.
                                Tracing.TraceError(methodName, "Expecting to read {0} bytes for message but actually read {1} bytes", messageSize,
                                    nread);
                                done = true;
                            }
                        }
                        else
                        {
                            // Fewer than four header bytes, 0 when stdin closes, ends the loop and
                            // with it Run.
                            Tracing.TraceError(methodName, "Expecting to read 4 byte length header but actually read {0} bytes", nread);
                            done = true;
                        }

                        // Closing the 19.1 pipe ties that host's lifetime to this input stream.
                        if (done && MessagingHost.Instance.Is19_1Running) // MH will be stopping due to extension closing a pipe or the extension not properly writing to the stream
                        {
                            MessagingHost.Instance.MessagingHost19_1.Pipe.Close();
                        }
                    }
                }
                catch (Exception e)
                {
                    // Reaching here means an exception outside per-message handling, such as a
                    // failed read, and the loop is not resumed.
                    if (json != null)
                    {
                        Tracing.TraceError(methodName, "Exception caught processing JSON: '{0}'", json);
                    }
                    Tracing.TraceException(e);
                }
            }
        }
    }
}
