/*
 * Client side of a request and answer protocol over an LPC IpcClient queue. Each call packs a
 * message id and a 64-bit value into a RemotingMessage and sends it. For synchronous calls it
 * unmarshals the fixed-size RemotingAnswer reply and hands it to CheckRemotingResult, which throws
 * when the handler raised an exception or did not know the id. A handler's exception text is read
 * from a shared memory page identified by mhMemory, and the client then frees that page.
 * RemotingExceptionHelper chooses the exception type that is thrown and lets callers test for it.
 */
using System;
using System.Diagnostics;
using Torrovio.Interop;
using System.Runtime.InteropServices;

namespace Torrovio.Ipc
{
    /// <summary>
    /// This class is used by the API Customer to communicate with scout_central
    /// </summary>
    public class RemotingClient
    {
        /// <summary>
        /// Constructor to connect to the given queue
        /// </summary>
        /// <param name="queueName"></param>
        /// <param name="hMemory"></param>
        public RemotingClient(string queueName, IntPtr hMemory)
        {
            // This constructor connects directly, with no ready event, and uses a fixed 5000 ms
            // timeout.
            int timeout = 5000;
            mIpcClient = new IpcClient(queueName, IpcTransport.Lpc, timeout);
            this.mhMemory = hMemory;
        }

		public RemotingClient(string queueBaseName, Process process, IntPtr hMemory)
			: this (queueBaseName, process, 5000, hMemory)
		{
		}

        /// <summary>
        /// Constructor to wait for scout_central to notify on our IPC event
        /// </summary>
        /// <param name="queueBaseName"></param>
        /// <param name="process"></param>
        /// <param name="timeout"></param>
        /// <param name="hMemory"></param>
        public RemotingClient(string queueBaseName, Process process, int timeout, IntPtr hMemory)
        {
            this.mPid = process.Id;
            // The queue name is the base name plus the target pid, so base "q" and pid 1234 give
            // "q_1234". This matches the token-based server constructor when the token is that
            // pid.
            string queueName = string.Format("{0}_{1}", queueBaseName, mPid);
            this.mhMemory = hMemory;
            // The connection is made through the global ready event whose name carries the same
            // pid, within the given timeout.
            mIpcClient = IpcClient.CreateWithWaitOnIpcEvent(queueName, IpcTransport.Lpc, "Global\\IPC_ReadyEvent_" + mPid, timeout);
        }
        /// <summary>
        /// Attemps to call the specified method
        /// </summary>
        /// <param name="messageId">The message id</param>
        /// <param name="data">The data to send to the global process</param>
        /// <returns></returns>
        protected ulong CallMethod(int messageId, ulong data)
        {
            RemotingMessage message = new RemotingMessage();
            message.MessageId = (ulong)messageId;
            message.Data = data;
            // IsSynchronous 1 makes the server fill in an answer and write it back.
            message.IsSynchronous = 1;
            // The reply buffer is sized to the marshalled RemotingAnswer, three ulongs.
            byte[] answerBuffer = new byte[Marshal.SizeOf(typeof(RemotingAnswer))];
            this.mIpcClient.SendObject(message, answerBuffer);
            RemotingAnswer answer = (RemotingAnswer)IpcClient.CopyDataToObject(typeof(RemotingAnswer), answerBuffer);
            // This throws before FunctionResult is returned if the handler failed or did not
            // recognise the id.
            this.CheckRemotingResult(messageId, answer);
            return answer.FunctionResult;
        }

        protected void CallMethodAsync(int messageId, ulong data)
        {
            RemotingMessage message = new RemotingMessage();
            message.MessageId = (ulong)messageId;
            message.Data = data;
            message.IsSynchronous = 0;
            // No answer buffer is passed and the server writes no answer for asynchronous
            // messages, so handler failures never reach this caller.
            this.mIpcClient.SendObject(message, null);
        }

        /// <summary>
        /// Unlike CallMethod, this leaves Data unset; only the id selects what the server returns.
        /// </summary>
        protected ulong GetValue(int messageId)
        {
            RemotingMessage message = new RemotingMessage();
            message.MessageId = (ulong)messageId;
            message.IsSynchronous = 1;
            byte[] answerBuffer = new byte[Marshal.SizeOf(typeof(RemotingAnswer))];
            this.mIpcClient.SendObject(message, answerBuffer);
            RemotingAnswer answer = (RemotingAnswer)IpcClient.CopyDataToObject(typeof(RemotingAnswer), answerBuffer);
            this.CheckRemotingResult(messageId, answer);
            return answer.FunctionResult;
        }

        protected void SetValue(int messageId, ulong value)
        {
            RemotingMessage message = new RemotingMessage();
            message.MessageId = (ulong)messageId;
            message.Data = value;
            message.IsSynchronous = 1;
            byte[] answerBuffer = new byte[Marshal.SizeOf(typeof(RemotingAnswer))];
            this.mIpcClient.SendObject(message, answerBuffer);
            RemotingAnswer answer = (RemotingAnswer)IpcClient.CopyDataToObject(typeof(RemotingAnswer), answerBuffer);
            // The answer is checked for errors but its FunctionResult is discarded.
            this.CheckRemotingResult(messageId, answer);
        }

        protected void CheckRemotingResult(int messageId, RemotingAnswer answer)
        {
            // A processed message can still carry a handler exception, so IsException is tested
            // inside this branch.
            if (answer.RemotingResult == RemotingMessaging.REMOTING_MESSAGE_PROCESSED)
            {
                if (answer.IsException != 0)
                {
                    string errorString = "Not Implemented";
                    // With a zero memory handle the text cannot be fetched, and the message keeps
                    // its placeholder.
                    if (this.mhMemory != IntPtr.Zero)
                    {
                        // When IsException is set, FunctionResult holds the page of the text the
                        // server wrote, not a function result.
                        PrivateSharedMemory lease = new PrivateSharedMemory(this.mhMemory, (int)answer.FunctionResult);
                        errorString = lease.ReadStringUnicode();
                        // The server kept this page alive for the client, so Dispose here is told
                        // to free it.
                        lease.FreeAllOnDispose = true;
                        lease.Dispose();
                    }
                    RemotingExceptionHelper.ThrowRemotingException("Exception in handler while processing invoke: " + errorString);
                }
            }
            else if (answer.RemotingResult == RemotingMessaging.REMOTING_MESSAGE_UNKNOWN)
            {
                // The id is formatted in hex so it matches the constants in RemotingMessaging; for
                // example, 256 appears as 0x100.
                RemotingExceptionHelper.ThrowRemotingException(string.Format("Handler did not know how to process message ID 0x{0:X}", messageId));
            }
            else
            {
                RemotingExceptionHelper.ThrowRemotingException(string.Format("Unknown RemotingResult {0} received from handler", answer.RemotingResult));
            }
        }

        /// <summary>
        /// Handle to the shared memory used to read exception text; IntPtr.Zero turns that lookup
        /// off.
        /// </summary>
        protected readonly IntPtr mhMemory;

        /// <summary>
        /// Only the process-based constructor sets this; otherwise it stays 0.
        /// </summary>
        protected int mPid;

        private IpcClient mIpcClient;
    }
    //These calls are intentionally declared with static methods because they need to
    //be called from the exception constructor
    public static class RemotingExceptionHelper
    {
        public static void ThrowRemotingException(string message)
        {
            // The chosen type needs a public constructor that takes a single string, because
            // Activator picks the constructor at run time from the arguments.
            Exception e=(Exception)Activator.CreateInstance(ExceptionType, new object[]{message});
            throw e;
        }

        public static bool IsRemotingException(Exception ex)
        {
            if (ex != null)
            {
                // This is an exact type comparison, so subclasses of the chosen type are not
                // recognised.
                return ex.GetType() == ExceptionType;
            }
            else
            {
                return false;
            }
        }

        private static System.Type ExceptionType
        {
            get
            {
                // The type is resolved on first use and cached for later calls.
                if (mExceptionToThrow == null)
                {
                    SetExceptionType();
                }
                return mExceptionToThrow;
            }
        }
        
        private static void SetExceptionType()
        {
            try
            {
                mExceptionToThrow = GetFrameworkRemotingExceptionType();
            }
            catch (TypeLoadException)
            {
                // If the framework type cannot be loaded, the library's own RemotingException
                // below is used instead.
                mExceptionToThrow = typeof(RemotingException);
            }
        }

        private static System.Type GetFrameworkRemotingExceptionType()
        {
            // Keeping this reference in its own method means a load failure surfaces when the
            // method is called, as a TypeLoadException that SetExceptionType can catch.
            return typeof(System.Runtime.Remoting.RemotingException);
        }

        private static System.Type mExceptionToThrow;
    }
        /// <summary>
        /// Exception thrown when something remoting related goes wrong
        /// </summary>
        public class RemotingException : ApplicationException
        {
            public RemotingException(string message)
                : base(message)
            {
            }
        }
}
