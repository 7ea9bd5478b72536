namespace Torrovio.Diagnostics.Common.IPC;

/// <summary>
/// A message over the IPC pipe: its kind and its content (JSON).
/// </summary>
public class IpcMessage
{
    public MessageType MessageType { get; set; }

    public string Message { get; set; }
}
