using System;
using System.ComponentModel.Design;
using System.Reflection;
using Torrovio.Memory;

namespace Torrovio.Remoting.InvokeStructs;

/// <summary>
/// Writes the calls of the IPC proxies into shared memory and reads the answers and raised events back.
/// </summary>
public static class Marshaler
{
    private const string GetterPrefix = "get_";
    private const string SetterPrefix = "set_";
    private const string AddPrefix = "add_";
    private const string RemovePrefix = "remove_";

    /// <summary>
    /// The kind of message a call makes, and the name of the member it reaches (the property or event name for
    /// accessors, the event name for a raised event).
    /// </summary>
    public static MessageType GetMessageType(IMethodCallMessage message, out string memberName)
    {
        string methodName = message.MethodName;
        if (message.Properties.Contains("__EventName"))
        {
            memberName = RemotingHelper.GetEventName(message);
            return MessageType.RaiseEvent;
        }

        bool specialName = message.MethodBase == null || message.MethodBase.IsSpecialName;
        if (specialName && methodName.StartsWith(GetterPrefix, StringComparison.Ordinal))
        {
            memberName = methodName.Substring(GetterPrefix.Length);
            return MessageType.GetProperty;
        }
        if (specialName && methodName.StartsWith(SetterPrefix, StringComparison.Ordinal))
        {
            memberName = methodName.Substring(SetterPrefix.Length);
            return MessageType.SetProperty;
        }
        if (specialName && methodName.StartsWith(AddPrefix, StringComparison.Ordinal))
        {
            memberName = methodName.Substring(AddPrefix.Length);
            return MessageType.AddEventHandler;
        }
        if (specialName && methodName.StartsWith(RemovePrefix, StringComparison.Ordinal))
        {
            memberName = methodName.Substring(RemovePrefix.Length);
            return MessageType.RemoveEventHandler;
        }

        memberName = methodName;
        return MessageType.InvokeMethod;
    }

    /// <summary>
    /// Writes the call into shared memory and returns its handle.
    /// </summary>
    public static nint MarshalMethodCall(IMethodCallMessage message, uint sequenceNumber)
    {
        string memberName;
        MessageType type = GetMessageType(message, out memberName);
        IpcUri uri = RemotingHelper.GetUri(message);
        FastInvokeMessage header = new FastInvokeMessage(sequenceNumber, type);

        object structure;
        if (type == MessageType.AddEventHandler)
        {
            structure = new FastAddEventHandler { mFastInvokeMessage = header, Uri = uri, EventName = memberName };
        }
        else if (type == MessageType.RemoveEventHandler)
        {
            structure = new FastRemoveEventHandler { mFastInvokeMessage = header, Uri = uri, EventName = memberName };
        }
        else
        {
            object[] args = message.InArgs ?? new object[0];
            if (args.Length > FastInvokeMessage.MaxArgs)
            {
                throw new ArgumentException(string.Format("Method {0} has {1} arguments; at most {2} can be sent", message.MethodName, args.Length, FastInvokeMessage.MaxArgs));
            }

            ParameterInfo[] parameters = message.MethodBase?.GetParameters();
            FastInvokeMethod method = new FastInvokeMethod
            {
                mFastInvokeMessage = header,
                Uri = uri,
                Name = type == MessageType.InvokeMethod ? message.MethodName : memberName,
                ArgsLength = args.Length,
                Args = new IPC_VARIANT[FastInvokeMessage.MaxArgs]
            };
            for (int i = 0; i < args.Length; i++)
            {
                Type argType = parameters != null && i < parameters.Length ? parameters[i].ParameterType : args[i]?.GetType();
                if (args[i] == null || argType == null)
                    method.Args[i].SetNull();
                else
                    method.Args[i].SetValue(args[i], argType.IsByRef ? argType.GetElementType() : argType);
            }
            structure = method;
        }

        SharedMemory sharedMemory = new SharedMemory(structure);
        sharedMemory.FreeOnDispose = false;
        return sharedMemory.Handle;
    }

    /// <summary>
    /// Frees a call that was written but never answered.
    /// </summary>
    public static void FreeUnusedMethodCall(nint sharedMemHandle, IMethodCallMessage message)
    {
        using (new SharedMemory(sharedMemHandle, true))
        {
        }
    }

    /// <summary>
    /// Reads the answer written into a call: its return value, or the exception it raised.
    /// </summary>
    public static IMethodReturnMessage UnmarshalMethodReturn(IMethodCallMessage originalMessage, SharedMemory sharedMem, IInvokeManagementService invokeManagementService, ITypeResolutionService typeResolutionService)
    {
        FastInvokeMessage answer = (FastInvokeMessage)sharedMem.ReadStructure(typeof(FastInvokeMessage));
        switch (answer.OperationResult)
        {
            case OperationResult.Exception:
                return new ReturnMessage(new ManagedInvokeException(answer.ErrorMessage, answer.StackTrace, answer.ExceptionClassName), originalMessage);

            case OperationResult.NonExceptionError:
                return new ReturnMessage(new ApplicationException(answer.ErrorMessage), originalMessage);
        }

        Type returnType = (originalMessage.MethodBase as MethodInfo)?.ReturnType ?? typeof(object);
        object returnValue = GetValue(answer.ReturnValue, returnType, invokeManagementService, typeResolutionService);

        object[] outArgs = new object[answer.OutArgsLength];
        for (int i = 0; i < answer.OutArgsLength; i++)
        {
            outArgs[i] = GetValue(answer.OutArgs[i], typeof(object), invokeManagementService, typeResolutionService);
        }

        return new ReturnMessage(returnValue, outArgs, outArgs.Length, originalMessage.LogicalCallContext, originalMessage);
    }

    /// <summary>
    /// Reads a raised event: the object, the event name and its arguments.
    /// </summary>
    public static IRaiseEvent UnmarshalRaiseEvent(BaseMessage message, SharedMemory sharedMem)
    {
        FastInvokeMethod method = (FastInvokeMethod)sharedMem.ReadStructure(typeof(FastInvokeMethod));
        RaiseEvent raiseEvent = new RaiseEvent(message.Id, method.Uri, method.Name);
        raiseEvent.SetInArgCount(method.ArgsLength);
        for (int i = 0; i < method.ArgsLength; i++)
        {
            raiseEvent.AddInArg(method.Args[i].GetValue(true), i);
        }
        return raiseEvent;
    }

    public static nint MarshalEventRaiseReturn(FastInvokeMessage message)
    {
        message.SetReturnMessage();
        return WriteReturn(message);
    }

    public static nint MarshalEventRaiseReturn(FastInvokeMessage message, Exception e)
    {
        message.SetReturnMessage(e);
        return WriteReturn(message);
    }

    public static nint MarshalEventRaiseReturn(FastInvokeMessage message, object returnValue, Type returnType)
    {
        message.SetReturnMessage(returnValue, returnType);
        return WriteReturn(message);
    }

    public static nint MarshalEventRaiseReturn(FastInvokeMessage message, string errorMessage, string stackTrace)
    {
        message.SetReturnMessage(errorMessage, stackTrace);
        return WriteReturn(message);
    }

    /// <summary>
    /// Writes the name of the queue that answers are to be sent to.
    /// </summary>
    public static nint MarshalReturnAddress(string endpointName, uint sequenceNumber)
    {
        ReturnAddressMessage message = new ReturnAddressMessage
        {
            Message = new BaseMessage { Id = sequenceNumber, Type = MessageType.ReturnAddress, Fast = true },
            EndpointName = endpointName
        };
        SharedMemory sharedMemory = new SharedMemory(message);
        sharedMemory.FreeOnDispose = false;
        return sharedMemory.Handle;
    }

    private static nint WriteReturn(FastInvokeMessage message)
    {
        message.Message.Type = MessageType.Return;
        SharedMemory sharedMemory = new SharedMemory(message);
        sharedMemory.FreeOnDispose = false;
        return sharedMemory.Handle;
    }

    private static object GetValue(IPC_VARIANT variant, Type type, IInvokeManagementService invokeManagementService, ITypeResolutionService typeResolutionService)
    {
        if (variant.IsRecord)
        {
            return variant.GetRecord(type);
        }
        if (variant.IsArray)
        {
            return variant.GetArray(type, invokeManagementService, typeResolutionService);
        }
        if (variant.IsObjectRef)
        {
            object parentUri;
            string virtualInterfaceTypeName;
            string virtualTargetTypeName;
            string nativeTypeName;
            string nativeVersion;
            IpcUri uri = (IpcUri)variant.GetObjectData(out parentUri, out virtualInterfaceTypeName, out virtualTargetTypeName, out nativeTypeName, out nativeVersion);
            return RaltaRixIPCProxy.CreateProxyByType(invokeManagementService, typeResolutionService, virtualInterfaceTypeName, virtualTargetTypeName, nativeTypeName, nativeVersion, uri, parentUri);
        }
        return variant.GetValue(true);
    }
}
