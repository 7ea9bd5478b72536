/*
 * Receives length-prefixed JSON messages from the standalone process over the named pipe held by
 * MessagingHost. It hands them to the virtual control extension message handler or, for method
 * invocations aimed at the messaging host, to MessagingHostInvokeMethodHelper. Run fetches the
 * pipe, starts a reader thread and blocks until it ends. Each message is a 4-byte length header
 * from BitConverter followed by that many UTF-8 bytes, the framing PipeWriter produces. Malformed
 * bodies are traced and skipped, while a short or negative header, or any exception from the pipe,
 * ends reading.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using RaltaRix.Adapters.Web.Universal.Service;
using Torrovio.Web.MessagingHost;
using Torrovio.Web.MessagingHost.Messaging;

using System.IO.Pipes;

namespace RaltaRix.Translators.Web.MessagingHost
{
    public class PipeReader
    {
        #region Constants

        private const string ClassName = "PipeReader";

        #endregion

        #region Fields

        /// <summary>
        /// Created, started and joined by Run.
        /// </summary>
        private Thread mStreamReadThread;
        /// <summary>
        /// Receives invoke replies and control events; supplied at construction and used only from
        /// the reader thread.
        /// </summary>
        private IVirtualControlExtensionMessageHandler mVirtualControlExtensionMessageHandler;
        /// <summary>
        /// Taken from MessagingHost in Run and used by Read; stays null when Run does not reach the
        /// standalone case.
        /// </summary>
        private NamedPipeClientStream mPipe;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor: Takes virtual control extension as a parameter.
        /// </summary>
        /// <param name="virtualControlExtensionMessageHandler">The virtual control extension message handler.</param>
        public PipeReader(IVirtualControlExtensionMessageHandler virtualControlExtensionMessageHandler) //Used in standalone scenario
        {
            mVirtualControlExtensionMessageHandler = virtualControlExtensionMessageHandler;
        }
      
        #endregion

        #region Instance methods

        /// <summary>
        /// Runs this instance.
        /// </summary>
        public void Run()
        {
            string sFunctionName = ClassName + ".Run";

            // The start type decides whether a pipe is available; only the standalone start type
            // has one.
            CommandLine commandLine = MessagingHost.GetMessagingHostInstance().CommandLine;

            bool bStartReading = true;

            switch (commandLine.StartType)
            {
                case StartType.StartedByStandalone:
                    try
                    {
                        // The pipe comes from the MessagingHost singleton; the trace below treats
                        // any exception here as a failed connection to the server named on the
                        // command line, and reading is skipped.
                        mPipe = MessagingHost.GetMessagingHostInstance().Pipe;
                    }
                    catch (Exception ex)
                    {
                        Tracing.TraceError(sFunctionName, string.Format("{0} attempting to connect to pipe server {1}",
                            ex.GetType().Name, commandLine.ServerName));

                        Tracing.TraceException(ex);
                        bStartReading = false;
                    }
                    break;
                default:
                    Tracing.TraceError(sFunctionName, string.Format("Unhandled type {0}", commandLine.StartType));
                    bStartReading = false;
                    break;
            }
            if (bStartReading)
            {
                // The thread is started and immediately joined, so Run blocks its caller until the
                // reader loop ends; IsBackground keeps the thread from holding the process open if
                // the process exits another way.
                this.mStreamReadThread = new Thread(StreamReaderThreadProc);
                this.mStreamReadThread.IsBackground = true;
                this.mStreamReadThread.Name = "InputReaderThread";
                this.mStreamReadThread.Start();
                this.mStreamReadThread.Join();
            }
        }

        /// <summary>
        /// Fills buffer by repeated pipe reads, since one Read may return fewer bytes than asked.
        /// It stops when the buffer is full or a read returns 0 at end of stream, and returns the
        /// count actually read, so a result below buffer.Length means the pipe ended early.
        /// Example: a 10-byte buffer filled by reads of 6 and 4 returns 10, while reads of 6 then 0
        /// return 6.
        /// </summary>
        private int Read(byte[] buffer)
        {
            int offet = 0;
            int bytesRead;
            while (offet < buffer.Length && (bytesRead = mPipe.Read(buffer, offet, buffer.Length - offet)) > 0)
            {
                offet += bytesRead;
            }

            Tracing.TraceVerbose("ReadPipe", string.Format("Read complete: {0}", offet));
            return offet;
        }

        /// <summary>
        /// Reads the Thread proc - where the bulk of work takes place. This is where messages that
        /// come in from the standalone are processed.
        /// </summary>
        private void StreamReaderThreadProc()
        {
            string sFunctionName = ClassName + ".StreamReaderThreadProc";
            bool bReadingComplete = false;

            try
            {
                Tracing.TraceVerbose(sFunctionName, "Thread starting");
                while (!bReadingComplete)
                {
                    // Allocated on each pass because the variable is replaced by the body buffer
                    // below.
                    byte[] buffer = new byte[4];
                    int bytesRead = this.Read(buffer);
                    // A short header read means the pipe ended, which stops the loop through the
                    // else branch.
                    if (bytesRead == buffer.Length)
                    {
                        // Decoded in machine byte order, matching BitConverter.GetBytes in
                        // PipeWriter.
                        int messageLength = BitConverter.ToInt32(buffer, 0);
                        Tracing.TraceVerbose(sFunctionName, string.Format("message length={0}", messageLength));
                        // A negative length cannot size a buffer, so reading stops rather than
                        // continuing.
                        if (messageLength < 0)
                        {
                            Tracing.TraceError(sFunctionName, "Invalid message length {0} in length header", messageLength);
                            bReadingComplete = true;
                            continue;
                        }
                        // A zero length gives an empty body that Read reports as complete, so it
                        // is traced as not being JSON.
                        buffer = new byte[messageLength];
                        bytesRead = this.Read(buffer);
                        // A short body is traced and the loop goes on to the next header read.
                        if (bytesRead == messageLength)
                        {
                            string messageBody = System.Text.Encoding.UTF8.GetString(buffer);
                            // make sure that the message not some garbage that came down the pipe
                            try
                            {
                            // Only bodies opening with "{" are parsed; the inner try keeps a bad
                            // body, such as invalid JSON or a failed conversion, from ending the
                            // reader loop.
                            if (messageBody.StartsWith("{"))
                            {
                                // The leading brace means the parsed value is an object, so the
                                // cast to JObject matches.
                                var jsonMessage = (JObject)JsonConvert.DeserializeObject(messageBody);
                                if (jsonMessage != null)
                                {
                                    JToken messageTypeToken;
                                    // The property name is matched case-insensitively, so
                                    // MessageType and messageType both work.
                                    if (jsonMessage.TryGetValue("messageType",
                                        StringComparison.InvariantCultureIgnoreCase, out messageTypeToken))
                                    {
                                        // transform from the int value to the enum
                                        MessageType messageType = (MessageType)messageTypeToken.Value<int>();
                                        // The integer is cast without a range check; values with
                                        // no named MessageType fall to the default case.
                                        switch (messageType)
                                        {
                                            case MessageType.InvokeMethodReply:
                                                {
                                                    // Expecting an InvokeMethodReply message type
                                                    var invokeMethodReply = jsonMessage.ToObject<InvokeMethodReply>();
                                                    // Replies to earlier invoke requests go to the
                                                    // handler as InvokeMethodReply objects.
                                                    this.mVirtualControlExtensionMessageHandler.HandleInvokeReply(invokeMethodReply);
                                                }
                                                break;
                                            case MessageType.ThrowEvent:
                                            case MessageType.ControlCreated:
                                            case MessageType.ControlDestroyed:
                                            case MessageType.FrameControlCreated:
                                            case MessageType.FrameControlDestroyed:
                                            case MessageType.FrameThrowEvent:
                                            case MessageType.ViewControlCreated:
                                            case MessageType.ExternalVirtualControlCreated:
                                            case MessageType.ExternalVirtualControlDestroyed:
                                                // All control lifecycle and event types share the
                                                // EventRaiseMessage shape and one handler method.
                                                var eventRaiseMessage = jsonMessage.ToObject<EventRaiseMessage>();
                                                this.mVirtualControlExtensionMessageHandler.HandleVirtualControlEvent(eventRaiseMessage);
                                                break;
                                            case MessageType.InvokeMethod:
                                                var invokeMethodMessage = jsonMessage.ToObject<InvokeMethodMessage>();
                                                // is it a methods that needs running locally? If it comes to off browser then it 
                                                // will get passed off to the web browser which we don't want...
                                                if (invokeMethodMessage.Destination == InvokeDestination.MessagingHost)
                                                {
                                                    // Runs the method in this process; invoke messages
                                                    // for any other destination are only traced.
                                                    MessagingHostInvokeMethodHelper.InvokeMethod(invokeMethodMessage);
                                                }
                                                else
                                                {
                                                    Tracing.TraceError(sFunctionName, "Invoke method message sent to an incorrect destination. Destination="
                                                        + invokeMethodMessage.Destination.ToString());
                                                }
                                                break;
                                            default:
                                                // Unknown types are traced as warnings and the loop
                                                // continues.
                                                Tracing.TraceWarning(sFunctionName, string.Format("Ignoring unknown message type {0}", messageType));
                                                break;
                                        }
                                    }
                                    else
                                    {
                                        Tracing.TraceError(sFunctionName, "JSON does not contain a messageType property: {0}", jsonMessage.ToString());
                                    }
                                }
                            } // is JSON?
                            else
                            {
                                Tracing.TraceError(sFunctionName, "Message read does not appear to be JSON: {0}", messageBody);
                            }
                            }
                            catch (Exception ex)
                            {
                                Tracing.TraceError(sFunctionName, "Exception caught processing JSON: {0}", messageBody);
                                Tracing.TraceException(ex);
                            }
                        }
                        else // not as many bytes read as expected
                        {
                            Tracing.TraceError(sFunctionName, "Expecting to read {0} bytes for message but actually read {1} bytes.  Ignoring and moving on", messageLength, bytesRead);
                        }
                    }
                    else //not enough bytes when attempting to read the length
                    {
                        Tracing.TraceError(sFunctionName, "Expecting to read 4 byte length header but actually read {0} bytes", bytesRead);
                        bReadingComplete = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Pipe read failures and other exceptions outside the per-message try end the
                // thread, which lets Run return.
                Tracing.TraceException(ex);
            }
        }
    }
        #endregion
}
