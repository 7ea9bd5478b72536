/*
 * Frames and writes messages to standard output through a single lazily created instance. Browsers
 * receive each JSON message behind a 4-byte UTF-8 byte length, while Electron receives it between
 * fixed begin and end delimiter strings instead. WriteObject serializes with the process-wide
 * JsonConvert defaults and hands the text to WriteJson, which checks its outer shape and writes
 * the whole frame under a lock.
 */
using System;
using System.IO;
using RaltaRix.Adapters.Web.Universal.Service;
using System.Text;
using Newtonsoft.Json;

namespace Torrovio.Web.MessagingHost
{
    public class StdOutWriter : IDisposable
    {
        private static StdOutWriter sInstance;
        /// <summary>
        /// Guards creation and disposal of the singleton only; frame writes use mStreamLock.
        /// </summary>
        private static object sLock = new object();
        private Stream mStdOutStream;
        /// <summary>
        /// Captured once when the singleton is built, but BrowserType is read on every write, so
        /// framing follows the host's type at the moment each message goes out.
        /// </summary>
        private readonly MessagingHost mMessagingHost = MessagingHost.Instance;
        private readonly object mStreamLock = new object();

        // this is what is expected by the Electron Framework
        private const string BEGIN_ELECTRON_DELIMITER = "!!BEGIN_TORROVIO_DELIMITER!!";
        private const string END_ELECTRON_DELIMITER = "!!END_TORROVIO_DELIMITER!!";

        public static StdOutWriter Instance
        {
            get
            {
                lock (sLock)
                {
                    if (sInstance == null)
                    {
                        sInstance = new StdOutWriter();
                    }

                    return sInstance;
                }
            }
        }

        /// <summary>
        /// Closes stdout and clears the singleton; a later Instance call opens the stream again.
        /// </summary>
        public static void DisposeInstance()
        {
            lock (sLock)
            {
                if (sInstance != null)
                {
                    sInstance.Dispose();
                    sInstance = null;
                }
            }
        }
        
        private StdOutWriter()
        {
            mStdOutStream = Console.OpenStandardOutput();
        }

        /// <summary>
        /// Writes a prebuilt frame as is for browsers; for Electron the given header is replaced by
        /// the begin delimiter and the end delimiter follows the body.
        /// </summary>
        public void WriteRaw(byte[] header, byte[] message)
        {
            byte[] messageHeader = header;

            if (mMessagingHost.BrowserType == BrowserType.Electron)
            {
                messageHeader = Encoding.UTF8.GetBytes(BEGIN_ELECTRON_DELIMITER);
            }

            mStdOutStream.Write(messageHeader, 0, messageHeader.Length);
            mStdOutStream.Write(message, 0, message.Length);

            if (mMessagingHost.BrowserType == BrowserType.Electron)
            {
                byte[] footer = Encoding.UTF8.GetBytes(END_ELECTRON_DELIMITER);
                mStdOutStream.Write(footer, 0, footer.Length);
            }
        }

        public bool WriteObject(object o)
        {
            const string methodName = "StdOutWriter.WriteObject";
            if (o == null)
            {
                Tracing.TraceError(methodName, "Object parameter is null");
                return false;
            }

            try
            {
                string json = JsonConvert.SerializeObject(o);
                return WriteJson(json);
            }
            catch (Exception e)
            {
                Tracing.TraceException(e);
            }
            return false;
        }

        public bool WriteJson(string json)
        {
            const string methodName = "StdOutWriter.WriteJson";
            if (!CheckJson(json))
            {
                return false;
            }

            try
            {
                Tracing.TraceVerbose(methodName, "Writing JSON '{0}' to stdout", json);

                // The prefix counts UTF-8 bytes, not characters: {"a":"é"} is 9 characters but 10
                // bytes, so 10 is written.
                byte[] utf8JsonString = Encoding.UTF8.GetBytes(json);
                var length = utf8JsonString.Length;

                // Holding the lock across prefix, body, suffix and flush keeps frames from
                // concurrent callers from interleaving.
                lock (mStreamLock)
                {
                    if (mMessagingHost.BrowserType == BrowserType.Electron)
                    {
                        byte[] beginDelimiter = Encoding.UTF8.GetBytes(BEGIN_ELECTRON_DELIMITER);
                        mStdOutStream.Write(beginDelimiter, 0, beginDelimiter.Length);
                    }
                    else
                    {
                        // Native byte order, mirroring how StdInReader reads the prefix.
                        var lengthBytes = BitConverter.GetBytes(length);
                        mStdOutStream.Write(lengthBytes, 0, lengthBytes.Length);
                    }

                    mStdOutStream.Write(utf8JsonString, 0, length);

                    if (mMessagingHost.BrowserType == BrowserType.Electron)
                    {
                        byte[] endDelimiter = Encoding.UTF8.GetBytes(END_ELECTRON_DELIMITER);
                        mStdOutStream.Write(endDelimiter, 0, endDelimiter.Length);
                    }
                    // Flushing sends each frame at once so the reader is not left waiting on a
                    // buffered message.
                    mStdOutStream.Flush();
                }

                return true;
            }
            catch (Exception e)
            {
                Tracing.TraceException(e);
            }
            return false;
        }

        public void Dispose()
        {
            mStdOutStream.Close();
            mStdOutStream = null;
        }

        private bool CheckJson(string json)
        {
            const string methodName = "StdOutWriter.CheckJson";
            if (!string.IsNullOrEmpty(json))
            {
                // Only the outer shape is checked: {} and arrays fail because they do not start
                // with {", and the content is not parsed.
                if (json.StartsWith("{\"") && json.EndsWith("}"))
                {
                    return true;
                }
                Tracing.TraceError(methodName, "JSON string '{0}' does not start with {{\" and/or end with }}", json);
                
            }
            else
            {
                Tracing.TraceError(methodName, "JSON string is null or empty string");
            }
            return false;
        }
    }
}
