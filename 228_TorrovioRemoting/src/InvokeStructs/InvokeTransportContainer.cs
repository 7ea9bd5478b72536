using System;
using System.Runtime.InteropServices;
using Torrovio.Interop;

namespace Torrovio.Remoting.InvokeStructs;

/// <summary>
/// The mark at the head of every transport container; a container without it was not written by an invoke management service.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct TransportSignature
{
    /// <summary>"TIPC"</summary>
    public const uint Expected = 0x54495043;

    public uint Value;

    public static TransportSignature Create()
    {
        return new TransportSignature { Value = Expected };
    }

    public void Validate()
    {
        if (Value != Expected)
        {
            throw new InvalidOperationException(string.Format("Invalid transport container signature 0x{0:X8}", Value));
        }
    }
}

/// <summary>
/// What travels in a window message or an IPC queue: the shared memory handle of a message and what kind of message it is.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct InvokeTransportContainer
{
    public TransportSignature Signature;
    public IPCTranslatorMessageId MessageId;
    public IpcHandle PayloadHandle;

    public InvokeTransportContainer(nint payloadHandle) : this(payloadHandle, IPCTranslatorMessageId.None)
    {
    }

    public InvokeTransportContainer(nint payloadHandle, IPCTranslatorMessageId messageId)
    {
        Signature = TransportSignature.Create();
        MessageId = messageId;
        PayloadHandle = new IpcHandle(payloadHandle);
    }
}
