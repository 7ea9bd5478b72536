/*
 * Sends JSON messages to the standalone process over the named pipe held by MessagingHost, using
 * the framing PipeReader expects: a 4-byte length from BitConverter followed by the UTF-8 bytes.
 * WriteObject serializes with Json.NET and hands the text to WriteJson, which checks its shape,
 * writes header then body, and turns every failure into a trace and a false result. The pipe is
 * fetched lazily under mLock the first time a write needs it.
 */
using System;
using System.Text;

using Newtonsoft.Json;
using System.IO;
using System.IO.Pipes;

namespace RaltaRix.Translators.Web.MessagingHost
{
    /// <summary>
    /// Handles writing to the named pipe
    /// </summary>
    public class PipeWriter : IDisposable
    {
        #region Constants

        private const string ClassName = "PipeWriter";

        #endregion

        #region Fields

        private Stream mStdOutStream;
        private MessagingHost mMessagingHost;
        private NamedPipeClientStream mPipeWriter;
        /// <summary>
        /// Guards the lazy pipe lookup in Pipe and the stream close in Dispose.
        /// </summary>
        private object mLock = new object();

        #endregion

        #region Instance methods

        /// <summary>
        /// Writes the object.
        /// </summary>
        /// <param name="o">The IPC object.</param>
        public bool WriteObject(object o)
        {
            string sFunctionName = "StdOutWriter.WriteObject";
            if (o == null)
            {
                Tracing.TraceError(sFunctionName, "Object parameter is null");
                return false;
            }

            try
            {
                // Serialization errors are caught below and reported as false.
                string json = JsonConvert.SerializeObject(o);
                return this.WriteJson(json);
            }
            catch (Exception ex)
            {
                Tracing.TraceException(ex);
            }

            return false;
        }

        /// <summary>
        /// Writes the json.
        /// </summary>
        /// <param name="json">The json.</param>
        public bool WriteJson(string json)
        {
            string sFunctionName = "StdOutWriter.WriteJson";

            // Rejects text that does not look like a JSON object before anything is written.
            if (!this.CheckJson(json))
            {
                return false;
            }

            if (this.mMessagingHost == null)
            {
                this.mMessagingHost = MessagingHost.GetMessagingHostInstance();
            }

            // write the JSON out to the pipe
            try
            {
                Tracing.TraceVerbose(sFunctionName, "Writing JSON '{0}'", json);
                // https://developer.chrome.com/extensions/nativeMessaging#native-messaging-host-protocol
                // write the length prior to writing the message
                byte[] bytes = Encoding.UTF8.GetBytes(json);
                int bytesAdded = bytes.Length;
                // Four bytes in machine byte order, read back by BitConverter.ToInt32 in
                // PipeReader.
                byte[] byteBufferLength = BitConverter.GetBytes(bytesAdded);
                // The header goes first so the reader can size its body buffer; any exception from
                // either write is caught below and gives false.
                this.Write(byteBufferLength);
                this.Write(bytes);
                return true;
            }
            catch (Exception ex)
            {
                Tracing.TraceException(ex);
            }

            return false;
        }

        public void Dispose()
        {
            // Closes and clears mStdOutStream under the same lock as Pipe; the pipe obtained from
            // MessagingHost is not closed here.
            lock (this.mLock)
            {
                if (this.mStdOutStream != null)
                {
                    this.mStdOutStream.Close();
                    this.mStdOutStream = null;
                }
            }
        }

        private bool CheckJson(string json)
        {
            string sFunctionName = "StdOutWriter.CheckJson";
            if (!String.IsNullOrEmpty(json))
            {
                // Only a shape test: {"a":1} passes, while {}, an array or text with trailing
                // whitespace fails.
                if (json.StartsWith("{\"") && json.EndsWith("}"))
                {
                    return true;
                }
                else
                {
                    Tracing.TraceError(sFunctionName, "JSON string '{0}' does not start with {{\" and/or end with }}", json);
                }
            }
            else
            {
                Tracing.TraceError(sFunctionName, "JSON string is null or empty string");
            }
            return false;
        }

        /// <summary>
        /// Writes the specified buffer.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        private void Write(Byte[] buffer)
        {
            this.Pipe.Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Gets the pipe.
        /// </summary>
        /// <value>The pipe.</value>
        private NamedPipeClientStream Pipe
        {
            get
            {
                string sFunctionName = ClassName + ".Pipe";

                // use a lock so that only one pipe gets instantiated - just performance
                // optimization really since there is no harm in accidentally creating
                // multiple pipes
                lock (this.mLock)
                {
                    // Looked up once; after that the cached pipe is returned without consulting
                    // the command line again.
                    if (this.mPipeWriter == null)
                    {
                        // get the one true MessagingHost to get the command line instance
                        var commandLine = MessagingHost.GetMessagingHostInstance().CommandLine;
                        switch (commandLine.StartType)
                        {
                            case StartType.StartedByStandalone:
                                this.mPipeWriter = MessagingHost.GetMessagingHostInstance().Pipe;
                                break;
                            // Without the standalone start type no pipe is set and null is
                            // returned, so Write throws and WriteJson reports false; the null is
                            // not cached, so the next call looks again.
                            default:
                                Tracing.TraceError(sFunctionName, string.Format("Unhandled type {0}", commandLine.StartType));
                                break;
                        }
                    }
                    return this.mPipeWriter;
                }
            }
        }

        #endregion
    }
}
