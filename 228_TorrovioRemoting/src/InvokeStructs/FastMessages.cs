using System;
using System.Runtime.InteropServices;

namespace Torrovio.Remoting.InvokeStructs;

/// <summary>
/// The head of every message in shared memory.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct BaseMessage
{
    public uint Id;
    public MessageType Type;
    [MarshalAs(UnmanagedType.U1)]
    public bool Fast;
}

public enum OperationResult
{
    Success,
    Exception,
    NonExceptionError
}

/// <summary>
/// A message and the answer written back into it: return value, out arguments or the error raised.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct FastInvokeMessage
{
    public const int MaxArgs = 16;

    public BaseMessage Message;
    public OperationResult OperationResult;
    public IPC_VARIANT ReturnValue;
    public int OutArgsLength;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = MaxArgs)]
    public IPC_VARIANT[] OutArgs;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 1024)]
    public string ErrorMessage;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4096)]
    public string StackTrace;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string ExceptionClassName;
    /// <summary>The object the call is made on (for the answers' error texts and object references).</summary>
    public IpcUri Uri;

    public uint Id => Message.Id;

    public IPC_VARIANT Result => ReturnValue;

    public FastInvokeMessage(uint id, MessageType type)
    {
        Message = new BaseMessage { Id = id, Type = type, Fast = true };
        OperationResult = OperationResult.Success;
        ReturnValue = new IPC_VARIANT();
        ReturnValue.SetVoid();
        OutArgsLength = 0;
        OutArgs = new IPC_VARIANT[MaxArgs];
        ErrorMessage = null;
        StackTrace = null;
        ExceptionClassName = null;
        Uri = default;
    }

    public void SetReturnMessage()
    {
        OperationResult = OperationResult.Success;
        ReturnValue.SetVoid();
        OutArgsLength = 0;
    }

    public void SetReturnMessage(IPC_VARIANT returnValue)
    {
        OperationResult = OperationResult.Success;
        ReturnValue = returnValue;
        OutArgsLength = 0;
    }

    public void SetNullReturnMessage()
    {
        OperationResult = OperationResult.Success;
        ReturnValue.SetNull();
        OutArgsLength = 0;
    }

    public void SetReturnMessage(object returnValue, Type returnType)
    {
        SetReturnMessage(returnValue, returnType, null);
    }

    public void SetReturnMessage(object returnValue, Type returnType, object[] outArgs)
    {
        OperationResult = OperationResult.Success;
        if (returnType == null || returnType == typeof(void))
        {
            ReturnValue.SetVoid();
        }
        else
        {
            ReturnValue.SetValue(returnValue, returnType);
        }

        OutArgsLength = outArgs == null ? 0 : Math.Min(outArgs.Length, MaxArgs);
        OutArgs ??= new IPC_VARIANT[MaxArgs];
        for (int i = 0; i < OutArgsLength; i++)
        {
            if (outArgs[i] == null)
                OutArgs[i].SetNull();
            else
                OutArgs[i].SetValue(outArgs[i], outArgs[i].GetType());
        }
    }

    public void SetReturnMessage(Exception e)
    {
        OperationResult = OperationResult.Exception;
        ReturnValue.SetVoid();
        OutArgsLength = 0;
        ErrorMessage = e.Message;
        StackTrace = e.StackTrace;
        ExceptionClassName = e.GetType().FullName;
    }

    public void SetReturnMessage(string errorMessage, string stackTrace)
    {
        OperationResult = OperationResult.NonExceptionError;
        ReturnValue.SetVoid();
        OutArgsLength = 0;
        ErrorMessage = errorMessage;
        StackTrace = stackTrace;
        ExceptionClassName = null;
    }
}

/// <summary>
/// A method call, property get or set, or a raised event: the target object, the member name and the arguments.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct FastInvokeMethod
{
    public FastInvokeMessage mFastInvokeMessage;
    public IpcUri Uri;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string Name;
    public int ArgsLength;
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = FastInvokeMessage.MaxArgs)]
    public IPC_VARIANT[] Args;
}

/// <summary>
/// The subscription of an event of an object.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct FastAddEventHandler
{
    public FastInvokeMessage mFastInvokeMessage;
    public IpcUri Uri;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string EventName;
}

/// <summary>
/// The end of the subscription of an event of an object.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct FastRemoveEventHandler
{
    public FastInvokeMessage mFastInvokeMessage;
    public IpcUri Uri;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string EventName;
}

/// <summary>
/// Tells the other side the name of the queue its answers go to.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct ReturnAddressMessage
{
    public BaseMessage Message;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
    public string EndpointName;
}
