/*
 * Describes a target that is driven by name rather than through compiled members. Its members are
 * listed as a TypePrototypeSlim, and properties, methods and event subscriptions are all addressed
 * by string. It also carries the native control's type name and version, both settable, and the
 * express and target containers it belongs to.
 */
using RaltaRix.CrossPlatform.Prototypes;
using System;

namespace RaltaRix.Adapters.ExpressTranslators
{
    public interface IExpressTarget : ITarget
    {
        IExpressContainer ExpressContainer { get; }
        bool ReflectionSupported { get; }
        string ExpressTargetBaseType { get; }
        Type ExpressTargetBaseInterfaceType { get; }
        string ExpressTargetTypesAssembly { get; }
        ITargetContainer TargetContainer { get; }
        bool IsBaseControl { get; }
        string NativeControlTypeName { get; set; }
        Version NativeControlVersion { get; set; }
        void Initialize(IExpressTarget target);
        /// <summary>
        /// The three flags choose which member kinds go into the returned prototype; the next
        /// overload names the type explicitly instead of using the target's own.
        /// </summary>
        TypePrototypeSlim GetMembers(bool properties, bool methods, bool events);
        TypePrototypeSlim GetMembers(string typeName, bool properties, bool methods, bool events);
        /// <summary>
        /// Values pass as object, so callers cast results and the implementation must convert the
        /// values it is given.
        /// </summary>
        object SimpleGetProperty(string propertyName);
        void SimpleSetProperty(string propertyName, object propertyValue);
        object SimpleInvokeMethod(string methodName, object[] parameters);
        void SubscribeToEvent(string eventName);
        void UnsubscribeFromEvent(string eventName);
    }
}
