namespace Torrovio.Diagnostics.Common.IPC;

/// <summary>
/// A named-pipe server that a native client (the debugger) connects to, to exchange <see cref="IpcMessage"/>s.
/// </summary>
public interface IIpcPipeServer
{
    /// <summary>
    /// Raised when a client connected.
    /// </summary>
    event EventHandler<IpcPipeServer.IpcClientConnectedArgs> IpcClientConnectedEvent;

    /// <summary>
    /// Raised when the client disconnected.
    /// </summary>
    event EventHandler<IpcPipeServer.IpcClientDisconnectedArgs> IpcClientDisconnectedEvent;

    /// <summary>
    /// Raised for each message the client sent.
    /// </summary>
    event EventHandler<IpcPipeServer.IpcClientMessageReceivedArgs> IpcMessageReceivedEvent;

    /// <summary>
    /// Id of the process that is to connect (the debugger started for it); 0: any.
    /// </summary>
    int ExpectedClientProcessId { get; set; }

    /// <summary>
    /// Starts serving the pipe of the given name; false where it cannot be made or is served already.
    /// </summary>
    bool StartPipeServer(string pipeName, int maxClients);

    /// <summary>
    /// Stops serving the pipe.
    /// </summary>
    void StopPipeServer();

    /// <summary>
    /// Sends a message to the connected client.
    /// </summary>
    void SendMessage(IpcMessage message);
}
