using System;
using System.Collections;
using System.Reflection;

namespace Torrovio.Remoting
{
    /// <summary>
    /// A message passed through the IPC proxies: a dictionary of named properties.
    /// </summary>
    public interface IMessage
    {
        IDictionary Properties { get; }
    }

    /// <summary>
    /// A message that names a method of a type and carries its arguments.
    /// </summary>
    public interface IMethodMessage : IMessage
    {
        string MethodName { get; }

        string TypeName { get; }

        int ArgCount { get; }

        object[] Args { get; }
    }

    /// <summary>
    /// A call of a method through a proxy.
    /// </summary>
    public interface IMethodCallMessage : IMethodMessage
    {
        MethodBase MethodBase { get; }

        LogicalCallContext LogicalCallContext { get; }

        object[] InArgs { get; }
    }

    /// <summary>
    /// The answer to an <see cref="IMethodCallMessage"/>: its return value, or the exception it raised.
    /// </summary>
    public interface IMethodReturnMessage : IMethodMessage
    {
        object ReturnValue { get; }

        Exception Exception { get; }
    }
}
