using System.IO;
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Text;
using Newtonsoft.Json;
using Torrovio.Core.Shared;
using Torrovio.Diagnostics.Common.Startup.Services;

namespace Torrovio.Diagnostics.Common.IPC;

/// <summary>
/// A named-pipe server for one native client (the debugger): messages go both ways as JSON, one
/// <see cref="IpcMessage"/> a line (UTF-8). The client is handed the pipe's path,
/// <see cref="NATIVE_CLIENT_PIPE_APPENDER"/> followed by the pipe's name.
/// </summary>
[Registration(RegistrationType.Transient, typeof(IIpcPipeServer))]
public class IpcPipeServer : IIpcPipeServer
{
    private const string CLASS_NAME = nameof(IpcPipeServer);

    /// <summary>
    /// The start of the names of the pipes; the debugged process's id follows.
    /// </summary>
    public const string BASE_PIPE_NAME = "TorrovioDiagnosticsIpc";

    /// <summary>
    /// What comes before a pipe's name in the path a native client opens it by.
    /// </summary>
    public const string NATIVE_CLIENT_PIPE_APPENDER = @"\\.\pipe\";

    /// <summary>
    /// How many clients a pipe serves at once.
    /// </summary>
    public const int MAX_PIPE_CLIENTS = 1;

    private static int sServerCount;

    private readonly IFileLoggerService mFileLoggerService;
    private readonly object mLock = new object();
    private NamedPipeServerStream mPipe;
    private StreamWriter mWriter;
    private CancellationTokenSource mStop;

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GetNamedPipeClientProcessId(IntPtr pipe, out uint clientProcessId);

    public IpcPipeServer(IFileLoggerService fileLoggerService)
    {
        mFileLoggerService = fileLoggerService;
        ServerId = Interlocked.Increment(ref sServerCount);
    }

    public event EventHandler<IpcClientConnectedArgs> IpcClientConnectedEvent;

    public event EventHandler<IpcClientDisconnectedArgs> IpcClientDisconnectedEvent;

    public event EventHandler<IpcClientMessageReceivedArgs> IpcMessageReceivedEvent;

    /// <summary>
    /// Identifies this server in the events.
    /// </summary>
    public int ServerId { get; }

    /// <summary>
    /// Id of the process that is to connect; a client of another process is disconnected. The client's process is
    /// known through Windows; elsewhere any client is taken.
    /// </summary>
    public int ExpectedClientProcessId { get; set; }

    public bool StartPipeServer(string pipeName, int maxClients)
    {
        NamedPipeServerStream pipe;
        CancellationTokenSource stop;
        lock (mLock)
        {
            if (mPipe != null)
            {
                mFileLoggerService.Error($"{CLASS_NAME}.{nameof(StartPipeServer)}: Server {ServerId} already serves a pipe", null, LogCategories.IPC);
                return false;
            }

            try
            {
                pipe = new NamedPipeServerStream(pipeName, PipeDirection.InOut, maxClients, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            }
            catch (Exception ex)
            {
                mFileLoggerService.Error($"{CLASS_NAME}.{nameof(StartPipeServer)}: Cannot make pipe '{pipeName}'", ex, LogCategories.IPC);
                return false;
            }

            stop = new CancellationTokenSource();
            mPipe = pipe;
            mStop = stop;
        }

        Task.Run(() => Serve(pipe, stop.Token));
        return true;
    }

    public void StopPipeServer()
    {
        lock (mLock)
        {
            mStop?.Cancel();
            mPipe?.Dispose();
            mPipe = null;
            mWriter = null;
            mStop = null;
        }
    }

    public void SendMessage(IpcMessage message)
    {
        lock (mLock)
        {
            if (mWriter == null)
            {
                mFileLoggerService.Warn($"{CLASS_NAME}.{nameof(SendMessage)}: No client is connected to server {ServerId}; {message.MessageType} not sent", LogCategories.IPC);
                return;
            }

            try
            {
                mWriter.WriteLine(IpcSerialize.ToJson(message));
            }
            catch (IOException ex)
            {
                mFileLoggerService.Error($"{CLASS_NAME}.{nameof(SendMessage)}: Failed to send {message.MessageType}", ex, LogCategories.IPC);
            }
        }
    }

    private async Task Serve(NamedPipeServerStream pipe, CancellationToken stop)
    {
        try
        {
            await pipe.WaitForConnectionAsync(stop);
            if (!IsExpectedClient(pipe))
            {
                pipe.Disconnect();
                IpcClientDisconnectedEvent?.Invoke(this, new IpcClientDisconnectedArgs(ServerId));
                return;
            }

            lock (mLock)
            {
                if (mPipe == pipe)
                {
                    mWriter = new StreamWriter(pipe, new UTF8Encoding(false)) { AutoFlush = true };
                }
            }

            IpcClientConnectedEvent?.Invoke(this, new IpcClientConnectedArgs(ServerId));

            var reader = new StreamReader(pipe, new UTF8Encoding(false));
            string line;
            while ((line = await reader.ReadLineAsync()) != null)
            {
                if (line.Trim().Length == 0)
                {
                    continue;
                }

                IpcMessage message;
                try
                {
                    message = IpcSerialize.FromJson<IpcMessage>(line);
                }
                catch (JsonException ex)
                {
                    mFileLoggerService.Warn($"{CLASS_NAME}: Server {ServerId} received a message that is not one: {ex.Message}", LogCategories.IPC);
                    continue;
                }

                IpcMessageReceivedEvent?.Invoke(this, new IpcClientMessageReceivedArgs(ServerId, message));
            }

            IpcClientDisconnectedEvent?.Invoke(this, new IpcClientDisconnectedArgs(ServerId));
        }
        catch (Exception ex) when (ex is OperationCanceledException || ex is ObjectDisposedException)
        {
            // Stopped
        }
        catch (IOException ex)
        {
            mFileLoggerService.Error($"{CLASS_NAME}: Server {ServerId} lost its pipe", ex, LogCategories.IPC);
            IpcClientDisconnectedEvent?.Invoke(this, new IpcClientDisconnectedArgs(ServerId));
        }
    }

    private bool IsExpectedClient(NamedPipeServerStream pipe)
    {
        if (ExpectedClientProcessId == 0 || Environment.OSVersion.Platform != PlatformID.Win32NT)
        {
            return true;
        }

        if (GetNamedPipeClientProcessId(pipe.SafePipeHandle.DangerousGetHandle(), out uint clientProcessId) && clientProcessId == ExpectedClientProcessId)
        {
            return true;
        }

        mFileLoggerService.Error($"{CLASS_NAME}: Server {ServerId} expected process {ExpectedClientProcessId} to connect, not {clientProcessId}", null, LogCategories.IPC);
        return false;
    }

    /// <summary>
    /// A client connected to the server.
    /// </summary>
    public class IpcClientConnectedArgs : EventArgs
    {
        public IpcClientConnectedArgs(int serverId)
        {
            ServerId = serverId;
        }

        public int ServerId { get; }
    }

    /// <summary>
    /// The client disconnected from the server.
    /// </summary>
    public class IpcClientDisconnectedArgs : EventArgs
    {
        public IpcClientDisconnectedArgs(int serverId)
        {
            ServerId = serverId;
        }

        public int ServerId { get; }
    }

    /// <summary>
    /// The client sent a message.
    /// </summary>
    public class IpcClientMessageReceivedArgs : EventArgs
    {
        public IpcClientMessageReceivedArgs(int serverId, IpcMessage message)
        {
            ServerId = serverId;
            Message = message;
        }

        public int ServerId { get; }

        public IpcMessage Message { get; }
    }
}
