/*
 * Server end of the LPC remoting protocol. It owns an IpcServer queue, decodes each incoming
 * buffer into a RemotingMessage and passes the id and data to the derived HandleMessage. For
 * synchronous messages it writes a RemotingAnswer into the caller's answer buffer. When the
 * handler throws, the exception text goes into shared memory and its page is returned for the
 * client to read and free, and every caught exception is also raised through the RemotingException
 * event. Start must be called to create the queue.
 */
using System;
using Torrovio.Interop;

namespace Torrovio.Ipc
{
    /// <summary>
    /// Server side implementation of LocalRemotingMessage
    /// </summary>
    public abstract class RemotingServer
    {
        public delegate void RemotingExceptionDelegate(Exception ex);

        public event RemotingServer.RemotingExceptionDelegate RemotingException;

        protected abstract bool HandleMessage(int messageId, ulong messageData, ref ulong functionResult, bool isSynchronous);

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="queueName"></param>
        /// <param name="hMemory"></param>
        public RemotingServer(string queueName, IntPtr hMemory)
        {
            mIpcServer = new IpcServer(queueName, IpcTransport.Lpc, null, 1, 4096);
            this.mIpcServer.DataReceived += new IpcCallbackDelegate(this.OnDataReceived);
            this.mhMemory = hMemory;
        }

        public RemotingServer(string queueBaseName, int token, IntPtr hMemory)
        {
            string queueName = string.Format("{0}_{1}", queueBaseName, token);
            mIpcServer = new IpcServer(queueName, IpcTransport.Lpc, null, 1, 4096);
            this.mIpcServer.DataReceived += new IpcCallbackDelegate(this.OnDataReceived);
            this.mhMemory = hMemory;
        }

        public void Start()
        {
            this.mIpcServer.CreateQueue();
        }

        private void OnDataReceived(string name, byte[] messageBuffer, uint messageLength, byte[] answerBuffer, uint answerLength)
        {
            RemotingAnswer answer=new RemotingAnswer();
            answer.Initialize();
            // This defaults to synchronous, so a buffer that fails to decode still gets an
            // exception answer.
            bool bIsSynchronous = true;
            try
            {
                RemotingMessage message = (RemotingMessage)IpcClient.CopyDataToObject(typeof(RemotingMessage), messageBuffer);
                if (message.IsSynchronous == 0)
                {
                    bIsSynchronous = false;
                }
                // The handler writes its result directly into answer.FunctionResult; returning
                // false marks the id as unknown.
                if (!this.HandleMessage((int)message.MessageId, message.Data, ref answer.FunctionResult, bIsSynchronous))
                {
                    answer.RemotingResult = RemotingMessaging.REMOTING_MESSAGE_UNKNOWN;
                }
            }
            catch(Exception ex)
            {
                // Asynchronous callers get no answer, so the text is stored in shared memory only
                // for synchronous calls.
                if (bIsSynchronous)
                {
                    answer.IsException = 1;
                    using (PrivateSharedMemory lease = new PrivateSharedMemory(this.mhMemory, ex.Message))
                    {
                        lease.FreeOnDispose = false;	// Lets the client own the exception message
                        // The page value travels back as FunctionResult, and with FreeOnDispose
                        // off the page outlives this using block.
                        answer.FunctionResult = (ulong)lease.Page;
                    }
                }
                if (RemotingException != null)
                {
                    RemotingException(ex);
                }
            }
            // This step runs on both the success and the failure path, filling the buffer the
            // transport returns to the client.
            if (bIsSynchronous)
            {
                try
                {
                    // A failure to write the answer cannot reach the client; it is only raised
                    // through the event.
                    IpcClient.GetBufferForObject(answer, answerBuffer);
                }
                catch (Exception ex)
                {
                    if (RemotingException != null)
                    {
                        RemotingException(ex);
                    }
                }
            }
        }

        private IpcServer mIpcServer;

        protected readonly IntPtr mhMemory;
    }
}
