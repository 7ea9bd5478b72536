using System;

namespace Torrovio.Interop
{
    /// <summary>
    /// An RPC endpoint of this process: every message sent to <see cref="Name"/> goes to <see cref="OnRpcMessage"/>.
    /// </summary>
    public class RpcServer : IDisposable
    {
        private RpcPipeServer mServer;

        public RpcServer(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>
        /// Handles a message; its return value is the status the caller gets. With no handler the caller gets
        /// <see cref="RpcInterop.RPC_NOT_HANDLED"/>.
        /// </summary>
        public event RpcInterop.OnRpcServerMessageDelegate OnRpcMessage;

        /// <returns>True once the endpoint listens.</returns>
        public bool Start()
        {
            if (mServer == null)
            {
                mServer = new RpcPipeServer(Name, 0, Handle);
                mServer.Start();
            }
            return true;
        }

        public void Stop()
        {
            mServer?.Dispose();
            mServer = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private Tuple<uint, byte[]> Handle(int methodId, byte[] request, int answerCapacity)
        {
            var handler = OnRpcMessage;
            if (handler == null)
            {
                return Tuple.Create(RpcInterop.RPC_NOT_HANDLED, (byte[])null);
            }
            byte[] response;
            var status = handler(methodId, request, out response);
            return Tuple.Create(status, response);
        }
    }
}
