using System;
using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Torrovio.Interop
{
    /// <summary>
    /// Stands in for the native RPC library ("RpcEz") the product's processes talk through: here an endpoint is a
    /// named pipe on this machine, "Torrovio.Rpc.&lt;endpoint&gt;". A call sends a method id and a message and waits for
    /// the status and answer; a post gets its status as soon as the server has the message.
    /// </summary>
    public static class RpcInterop
    {
        public const uint RPC_SUCCESS = 0;
        /// <summary>The handler took no action on the method (ERROR_INVALID_FUNCTION).</summary>
        public const uint RPC_NOT_HANDLED = 1;
        /// <summary>No server listens on the endpoint (ERROR_FILE_NOT_FOUND): RpcClient reports "Queue does not exist".</summary>
        public const uint RPC_ENDPOINT_NOT_FOUND = 2;
        /// <summary>The answer does not fit the caller's buffer (ERROR_INSUFFICIENT_BUFFER).</summary>
        public const uint RPC_ANSWER_TOO_LARGE = 122;
        /// <summary>The server's handler threw (E_FAIL).</summary>
        public const uint RPC_HANDLER_FAILED = 0x80004005;
        /// <summary>The server did not answer in time (ERROR_TIMEOUT).</summary>
        public const uint RPC_TIMEOUT = 1460;

        private const string PIPE_PREFIX = "Torrovio.Rpc.";
        private const string CONFIG_SERVER_PREFIX = "Torrovio.Endpoint.Config_";
        private const int GET_FILE_LOCATION = 3;
        private const int CONNECT_TIMEOUT = 1000;
        private const int FILE_LOCATION_TIMEOUT = 5000;
        private const int FILE_LOCATION_ANSWER_SIZE = 16384;

        private static string sSearchPath;

        /// <summary>A server's handler: the status it returns goes back to the caller with the response.</summary>
        public delegate uint OnRpcServerMessageDelegate(int methodId, byte[] request, out byte[] response);

        /// <summary>
        /// The raw form of a server's handler: the request lies at <paramref name="inputBuffer"/>; a response is
        /// handed back in memory from Marshal.AllocHGlobal holding its length (Int32) and then its bytes, and is
        /// freed by the library.
        /// </summary>
        public delegate uint OnRpcServerMessageInternalDelegate(IntPtr context, int methodId, IntPtr inputBuffer, uint inputBufferLength, IntPtr transportStack, out IntPtr ppResponseBuffer);

        /// <summary>
        /// Sets the folder that <see cref="GetFileLocation"/> looks in when no configuration server answers.
        /// </summary>
        public static void Initialize(string searchPath)
        {
            sSearchPath = searchPath;
        }

        /// <summary>
        /// Sends <paramref name="message"/> to <paramref name="endpoint"/> and waits up to <paramref name="timeout"/>
        /// milliseconds for the answer, which is copied into <paramref name="answer"/>.
        /// </summary>
        public static uint TorrovioRpcEzCall(string endpoint, uint methodId, byte[] message, byte[] answer, out uint answerLength, uint timeout)
        {
            answerLength = 0;
            byte[] response;
            var status = Send(endpoint, methodId, message, answer?.Length ?? 0, (int)timeout, out response);
            if (status == RPC_SUCCESS && response != null)
            {
                if (answer == null || response.Length > answer.Length)
                {
                    return RPC_ANSWER_TOO_LARGE;
                }
                Buffer.BlockCopy(response, 0, answer, 0, response.Length);
                answerLength = (uint)response.Length;
            }
            return status;
        }

        /// <summary>
        /// Hands <paramref name="message"/> to <paramref name="endpoint"/> without waiting for it to be handled.
        /// </summary>
        public static uint TorrovioRpcEzPostMessage(string endpoint, uint methodId, byte[] message)
        {
            byte[] response;
            return Send(endpoint, methodId, message, -1, CONNECT_TIMEOUT, out response);
        }

        /// <summary>
        /// Starts a server on <paramref name="endpoint"/> that hands each message to <paramref name="handler"/>.
        /// </summary>
        /// <param name="context">The server's handle, to give to <see cref="TorrovioRpcEzStopServer"/>.</param>
        /// <param name="maxMessageSize">Larger messages are refused.</param>
        public static uint TorrovioRpcEzSpawnServer(string endpoint, OnRpcServerMessageInternalDelegate handler, out IntPtr context, uint maxMessageSize)
        {
            if (handler == null) throw new ArgumentNullException(nameof(handler));

            var server = new RpcPipeServer(endpoint, (int)maxMessageSize, (methodId, request, answerCapacity) =>
            {
                var input = Marshal.AllocHGlobal(Math.Max(1, request?.Length ?? 0));
                try
                {
                    if (request != null)
                    {
                        Marshal.Copy(request, 0, input, request.Length);
                    }
                    IntPtr output;
                    var status = handler(IntPtr.Zero, methodId, input, (uint)(request?.Length ?? 0), IntPtr.Zero, out output);
                    byte[] response = null;
                    if (output != IntPtr.Zero)
                    {
                        response = new byte[Marshal.ReadInt32(output)];
                        Marshal.Copy(output + sizeof(int), response, 0, response.Length);
                        Marshal.FreeHGlobal(output);
                    }
                    return Tuple.Create(status, response);
                }
                finally
                {
                    Marshal.FreeHGlobal(input);
                }
            });
            server.Start();
            context = GCHandle.ToIntPtr(GCHandle.Alloc(server));
            return RPC_SUCCESS;
        }

        /// <summary>
        /// Stops a server started by <see cref="TorrovioRpcEzSpawnServer"/>.
        /// </summary>
        public static void TorrovioRpcEzStopServer(IntPtr context)
        {
            var handle = GCHandle.FromIntPtr(context);
            ((RpcPipeServer)handle.Target).Dispose();
            handle.Free();
        }

        public static string GetFileLocation(string imageName)
        {
            return GetFileLocationTFM(imageName, null);
        }

        /// <summary>
        /// Asks this process's configuration server (BaseFileResolutionService) where <paramref name="imageName"/>
        /// lies for the framework <paramref name="tfm"/>; without a server or an answer, looks for the file in the
        /// search path and then in the program's folder.
        /// </summary>
        /// <returns>The path, or null when the file is found nowhere.</returns>
        public static string GetFileLocationTFM(string imageName, string tfm)
        {
            if (string.IsNullOrEmpty(imageName)) throw new ArgumentNullException(nameof(imageName));

            var request = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { ImageName = imageName, Version = "1.0", TFM = tfm }));
            byte[] response;
            var endpoint = CONFIG_SERVER_PREFIX + System.Diagnostics.Process.GetCurrentProcess().Id;
            if (Send(endpoint, GET_FILE_LOCATION, request, FILE_LOCATION_ANSWER_SIZE, FILE_LOCATION_TIMEOUT, out response) == RPC_SUCCESS && response != null)
            {
                var path = JsonConvert.DeserializeAnonymousType(Encoding.UTF8.GetString(response), new { ImagePath = "" }).ImagePath;
                if (!string.IsNullOrEmpty(path))
                {
                    return path;
                }
            }

            foreach (var folder in new[] { sSearchPath, AppDomain.CurrentDomain.BaseDirectory })
            {
                if (!string.IsNullOrEmpty(folder) && File.Exists(Path.Combine(folder, imageName)))
                {
                    return Path.Combine(folder, imageName);
                }
            }
            return null;
        }

        internal static string PipeName(string endpoint)
        {
            if (string.IsNullOrEmpty(endpoint)) throw new ArgumentNullException(nameof(endpoint));
            return PIPE_PREFIX + endpoint;
        }

        /// <summary>
        /// One exchange: request [methodId][answer capacity, -1 for a post][length][bytes], answer [status][length][bytes]
        /// (length -1: none).
        /// </summary>
        internal static uint Send(string endpoint, uint methodId, byte[] message, int answerCapacity, int timeout, out byte[] response)
        {
            response = null;
            using (var pipe = new NamedPipeClientStream(".", PipeName(endpoint), PipeDirection.InOut))
            {
                try
                {
                    pipe.Connect(Math.Min(timeout, CONNECT_TIMEOUT));
                }
                catch (Exception ex) when (ex is TimeoutException || ex is IOException)
                {
                    return RPC_ENDPOINT_NOT_FOUND;
                }

                var writer = new BinaryWriter(pipe);
                writer.Write(methodId);
                writer.Write(answerCapacity);
                WriteBytes(writer, message);
                writer.Flush();

                var reading = Task.Run(() =>
                {
                    var reader = new BinaryReader(pipe);
                    return Tuple.Create(reader.ReadUInt32(), ReadBytes(reader));
                });
                try
                {
                    if (!reading.Wait(timeout))
                    {
                        return RPC_TIMEOUT;
                    }
                }
                catch (AggregateException)
                {
                    return RPC_ENDPOINT_NOT_FOUND;
                }
                response = reading.Result.Item2;
                return reading.Result.Item1;
            }
        }

        internal static void WriteBytes(BinaryWriter writer, byte[] bytes)
        {
            writer.Write(bytes == null ? -1 : bytes.Length);
            if (bytes != null)
            {
                writer.Write(bytes);
            }
        }

        internal static byte[] ReadBytes(BinaryReader reader)
        {
            var length = reader.ReadInt32();
            return length < 0 ? null : reader.ReadBytes(length);
        }
    }

    /// <summary>
    /// The listening side of an endpoint: each connection carries one message, handled on the thread pool.
    /// </summary>
    internal sealed class RpcPipeServer : IDisposable
    {
        private readonly string mPipeName;
        private readonly int mMaxMessageSize;
        private readonly Func<int, byte[], int, Tuple<uint, byte[]>> mHandler;
        private readonly SemaphoreSlim mHandlers;
        private volatile bool mRunning;
        private NamedPipeServerStream mListening;
        private Thread mThread;

        /// <param name="handler">Gets the method id, the message and the caller's answer capacity (-1 for a post).</param>
        public RpcPipeServer(string endpoint, int maxMessageSize, Func<int, byte[], int, Tuple<uint, byte[]>> handler, int concurrentHandlers = 4)
        {
            mPipeName = RpcInterop.PipeName(endpoint);
            mMaxMessageSize = maxMessageSize;
            mHandler = handler ?? throw new ArgumentNullException(nameof(handler));
            mHandlers = new SemaphoreSlim(Math.Max(1, concurrentHandlers));
        }

        public void Start()
        {
            if (mRunning)
            {
                return;
            }
            mRunning = true;
            mThread = new Thread(Listen) { IsBackground = true, Name = mPipeName };
            mThread.Start();
        }

        private void Listen()
        {
            while (mRunning)
            {
                NamedPipeServerStream pipe;
                try
                {
                    pipe = new NamedPipeServerStream(mPipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte);
                    mListening = pipe;
                    pipe.WaitForConnection();
                }
                catch (Exception) when (!mRunning)
                {
                    return;
                }
                catch (Exception)
                {
                    // the pipe could not be opened or the connection broke at once: listen again
                    Thread.Sleep(10);
                    continue;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(pipe));
            }
        }

        private void Serve(NamedPipeServerStream pipe)
        {
            using (pipe)
            {
                try
                {
                    var reader = new BinaryReader(pipe);
                    var writer = new BinaryWriter(pipe);
                    var methodId = reader.ReadUInt32();
                    var answerCapacity = reader.ReadInt32();
                    var post = answerCapacity < 0;
                    var length = reader.ReadInt32();
                    if (mMaxMessageSize > 0 && length > mMaxMessageSize)
                    {
                        writer.Write(RpcInterop.RPC_ANSWER_TOO_LARGE);
                        RpcInterop.WriteBytes(writer, null);
                        return;
                    }
                    var request = length < 0 ? null : reader.ReadBytes(length);

                    if (post)
                    {
                        writer.Write(RpcInterop.RPC_SUCCESS);
                        RpcInterop.WriteBytes(writer, null);
                        writer.Flush();
                    }

                    mHandlers.Wait();
                    Tuple<uint, byte[]> result;
                    try
                    {
                        result = mHandler((int)methodId, request, answerCapacity);
                    }
                    catch (Exception)
                    {
                        // a failing handler fails this message only, not the server
                        result = Tuple.Create(RpcInterop.RPC_HANDLER_FAILED, (byte[])null);
                    }
                    finally
                    {
                        mHandlers.Release();
                    }

                    if (!post)
                    {
                        writer.Write(result.Item1);
                        RpcInterop.WriteBytes(writer, result.Item2);
                        writer.Flush();
                    }
                }
                catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
                {
                    // the caller went away, or the server was stopped during the exchange
                }
            }
        }

        public void Dispose()
        {
            if (!mRunning)
            {
                return;
            }
            mRunning = false;
            mListening?.Dispose();
            mThread?.Join(1000);
        }
    }
}
