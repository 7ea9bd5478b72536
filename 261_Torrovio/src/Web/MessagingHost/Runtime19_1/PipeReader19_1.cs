/*
 * Reads length-prefixed frames from the parent's pipe server on a background thread and hands each
 * one to MessagingHost19_1.OnMessageRead. Start launches the thread and returns once it is
 * running. WaitForConnection lets the host wait, with a timeout, for the child to connect. Stop
 * sets the stop flag, closes the pipe to unblock the thread, and joins it. The host's Pipe must
 * exist before Start is called.
 */
using System;
using System.IO.Pipes;
using System.Threading;

namespace Torrovio.Web.MessagingHost.Runtime19_1
{
    internal class PipeReader19_1
    {
        private const string ClassName = nameof(PipeReader19_1);
        private readonly MessagingHost19_1 mMessagingHost19_1;
        private Thread mStreamReadThread;
        private bool mStop;

        private ManualResetEvent mThreadStarted;
        private ManualResetEvent mConnectionMade;

        public PipeReader19_1(MessagingHost19_1 messagingHost19_1)
        {
            mMessagingHost19_1 = messagingHost19_1;
        }

        public bool Start()
        {
            mThreadStarted = new ManualResetEvent(false);
            mStreamReadThread = new Thread(StreamReaderThreadProc);
            // Created before the thread starts, so the thread can never try to set it before it
            // exists.
            mConnectionMade = new ManualResetEvent(false);

            mStreamReadThread.IsBackground = true;
            mStreamReadThread.Name = "19.1_MH_StdOutReaderThread";
            mStreamReadThread.Start();

            // Waits with no timeout, so it returns true once the thread has signaled.
            return mThreadStarted.WaitOne();
        }

        public bool WaitForConnection(int timeoutMs)
        {
            return mConnectionMade.WaitOne(timeoutMs);
        }

        /// <summary>
        /// Closing the pipe ends a blocked WaitForConnection or Read with an exception or zero
        /// bytes. Either one ends the thread, so Join returns.
        /// </summary>
        public void Stop()
        {
            mStop = true;
            mMessagingHost19_1.Pipe.Close();
            mStreamReadThread.Join();
        }

        #region Private Utility Methods

        private void StreamReaderThreadProc()
        {
            const string METHOD_NAME = ClassName + ".StreamReaderThreadProc";

            try
            {
                mThreadStarted.Set();

                // Wait for 19.1 MH to connect to our pipe
                mMessagingHost19_1.Pipe.WaitForConnection();
                Tracing.TraceInfo(METHOD_NAME, "19.1 MessagingHost connected");
                mConnectionMade.Set();
                
                while (!mStop)
                {
                    // Each frame is 4 bytes read as an Int32 in machine byte order, giving the
                    // payload length, followed by that many bytes. For example, {5,0,0,0} on a
                    // little-endian machine means a 5-byte payload.
                    byte[] header = new byte[4];
                    int bytesRead = mMessagingHost19_1.Pipe.Read(header, 0, header.Length);
                    // A short header read, including 0 bytes at the end of the stream, stops the
                    // loop.
                    if (bytesRead == header.Length)
                    {
                        int payloadLength = BitConverter.ToInt32(header, 0);

                        byte[] payload = new byte[payloadLength];
                        bytesRead = 0;
                        // Loops because one Read may return fewer bytes than asked. If the stream
                        // ends first, the frame is still delivered with its unread tail left as
                        // zeros.
                        while (bytesRead < payloadLength)
                        {
                            int chunkRead = mMessagingHost19_1.Pipe.Read(payload, bytesRead, payloadLength - bytesRead);
                            if (chunkRead == 0)
                            {
                                break;
                            }
                            bytesRead += chunkRead;
                        }

                        // Send message to parent messaging host
                        mMessagingHost19_1.OnMessageRead(header, payload);
                    }
                    else
                    {
                        // Something wrong with messaging system
                        Tracing.TraceError(METHOD_NAME, $"Message header of size {bytesRead} read.  Expected {header.Length}");
                        mStop = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Tracing.TraceException(ex);
            }
        }
        #endregion
    }
}
