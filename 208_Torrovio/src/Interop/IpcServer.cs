using System;

namespace Torrovio.Interop
{
    /// <summary>
    /// A message queue of this process that other processes send to (see <see cref="IpcClient"/>); each message
    /// goes to <see cref="DataReceived"/> with a buffer for its answer.
    /// </summary>
    public class IpcServer : IDisposable
    {
        private readonly string mName;
        private readonly int mThreads;
        private readonly int mBufferSize;
        private RpcPipeServer mServer;

        public IpcServer(string name, IpcTransport transport, string searchPath)
            : this(name, transport, searchPath, 1, 4096)
        {
        }

        /// <param name="threads">How many messages are handled at once.</param>
        /// <param name="bufferSize">The size of the answer buffer handed to <see cref="DataReceived"/>.</param>
        public IpcServer(string name, IpcTransport transport, string searchPath, int threads, int bufferSize)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
            mName = name;
            mThreads = threads;
            mBufferSize = bufferSize;
        }

        public event IpcCallbackDelegate DataReceived;

        /// <summary>
        /// Opens the queue: from now on messages are received.
        /// </summary>
        public void CreateQueue()
        {
            if (mServer == null)
            {
                mServer = new RpcPipeServer(mName, 0, Handle, mThreads);
                mServer.Start();
            }
        }

        public void Dispose()
        {
            mServer?.Dispose();
            mServer = null;
        }

        /// <summary>
        /// The answer buffer is as large as the caller's, at most the queue's buffer size; a post gets none.
        /// </summary>
        private Tuple<uint, byte[]> Handle(int methodId, byte[] message, int answerCapacity)
        {
            message = message ?? new byte[0];
            var answer = answerCapacity < 0 ? null : new byte[Math.Min(answerCapacity, mBufferSize)];
            DataReceived?.Invoke(mName, message, (uint)message.Length, answer, (uint)(answer?.Length ?? 0));
            return Tuple.Create(RpcInterop.RPC_SUCCESS, answer);
        }
    }

    /// <summary>
    /// Sends messages to an <see cref="IpcServer"/> queue.
    /// </summary>
    public class IpcClient : IDisposable
    {
        private const int DEFAULT_TIMEOUT = 5000;

        private readonly string mName;
        private readonly int mTimeout;
        private global::System.Threading.EventWaitHandle mIpcEvent;

        public IpcClient(string name, IpcTransport transport, string searchPath)
            : this(name, transport, DEFAULT_TIMEOUT)
        {
        }

        /// <param name="timeout">Milliseconds to wait for an answer.</param>
        public IpcClient(string name, IpcTransport transport, int timeout)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
            mName = name;
            mTimeout = timeout;
        }

        /// <summary>
        /// A client that, before each send, waits for the named event <paramref name="ipcEventName"/> to be
        /// signalled: the server's process sets it once its queue is open.
        /// </summary>
        public static IpcClient CreateWithWaitOnIpcEvent(string name, IpcTransport transport, string ipcEventName, int timeout)
        {
            var client = new IpcClient(name, transport, timeout);
            client.mIpcEvent = new global::System.Threading.EventWaitHandle(false, global::System.Threading.EventResetMode.ManualReset, ipcEventName);
            return client;
        }

        /// <summary>
        /// Sends <paramref name="message"/>; with an <paramref name="answer"/> buffer waits for the answer and copies
        /// it in, without one only posts.
        /// </summary>
        /// <exception cref="ApplicationException">The queue does not exist or the exchange failed.</exception>
        public void Send(byte[] message, byte[] answer)
        {
            if (mIpcEvent != null && !mIpcEvent.WaitOne(mTimeout))
            {
                throw new ApplicationException(String.Format("IPC Event has not received a signal in {0} milliseconds.", mTimeout));
            }

            uint status;
            if (answer != null)
            {
                uint answerLength;
                status = RpcInterop.TorrovioRpcEzCall(mName, 0, message, answer, out answerLength, (uint)mTimeout);
            }
            else
            {
                status = RpcInterop.TorrovioRpcEzPostMessage(mName, 0, message);
            }

            if (status == RpcInterop.RPC_ENDPOINT_NOT_FOUND)
            {
                throw new ApplicationException(String.Format("Queue '{0}' does not exist", mName));
            }
            if (status != RpcInterop.RPC_SUCCESS)
            {
                throw new ApplicationException(String.Format("{0} failed.  Last error was 0x{1:X}", answer != null ? "SendIpcMessage" : "PostIpcMessage", status));
            }
        }

        /// <summary>
        /// Sends the structure <paramref name="obj"/> as its marshalled bytes.
        /// </summary>
        public void SendObject(object obj, byte[] answer)
        {
            Send(obj == null ? null : GetBufferForObject(obj, true), answer);
        }

        public static byte[] GetBufferForObject(object obj, bool copy)
        {
            return RpcClient.GetBufferForObject(obj, copy);
        }

        public static void GetBufferForObject(object obj, byte[] destination)
        {
            RpcClient.GetBufferForObject(obj, destination);
        }

        public static object CopyDataToObject(Type objectType, byte[] buffer)
        {
            return RpcClient.CopyDataToObject(objectType, buffer);
        }

        public void Dispose()
        {
            mIpcEvent?.Dispose();
        }
    }
}
