using System;
using System.Collections.Generic;

namespace Torrovio.Remoting.ExpressTranslators
{
    /// <summary>
    /// A control of the application seen through its express translator: members of the control, and of the objects
    /// it hands out by handle, are reached by name.
    /// </summary>
    public interface IExpressVirtualControl
    {
        IpcUri Uri { get; }

        string NativeControlTypeName { get; }

        bool IsAttached { get; }

        event EventHandler<ExpressEventArgs> DynamicEventFired;

        ReturnInfo GetProperty(ulong handle, string propertyName);

        ReturnInfo SetProperty(ulong handle, string propertyName, ObjectInfo objectInfo);

        ReturnInfo InvokeMethod(ulong handle, string methodName, IEnumerable<ObjectInfo> objectInfoParams);

        ReturnInfo CreateRemoteInstance(string typeName, IEnumerable<ObjectInfo> objectInfoParams);

        ReturnInfo GetIndexValue(ulong handle, IEnumerable<ObjectInfo> objectInfoParams);

        void SubscribeToEvent(ulong handle, string eventName);

        void UnsubscribeFromEvent(ulong handle, string eventName);

        void DisposeObject(ulong handle);
    }

    /// <summary>
    /// The target of a control that has an express translator.
    /// </summary>
    public interface IExpressVirtualControlTarget : IExpressVirtualControl
    {
    }

    /// <summary>
    /// Marks a value that travels as a struct: its members by name.
    /// </summary>
    public interface IDynamicStruct
    {
    }

    /// <summary>
    /// The methods every .NET translator answers itself, before looking at the object's own members.
    /// </summary>
    public interface ISpecialMethods
    {
        bool TryIsOfType(object instance, ObjectInfo typeNameObjectInfo, out object result, out string errorJson);

        bool TryGetTypeByName(ObjectInfo typeNameObjectInfo, out object result, out string errorJson);

        bool TryGetTypeOfObject(object instance, out object result, out string errorJson);
    }

    /// <summary>
    /// An event of an object of the application, with its arguments.
    /// </summary>
    public class ExpressEventArgs : EventArgs
    {
        public ExpressEventArgs(string eventName, ulong objectHandle, ObjectInfo objectInfo)
        {
            EventName = eventName;
            ObjectHandle = objectHandle;
            ObjectInfo = objectInfo;
        }

        public string EventName { get; }

        public ulong ObjectHandle { get; }

        public ObjectInfo ObjectInfo { get; }
    }
}
