using System;
using RaltaRix.Virtual.Interfaces;

namespace RaltaRix.Translators.DotNet.Virtual
{
    // The IVirtualBroker members on objects (members, properties, methods, events of the object the ObjectUri names)
    // and IInvokeNotification's top-level window: the broker hands each call to the translator of that object
    // (the translator map SendControlCreatedNotification fills); the concrete broker knows its top-level windows.
    public abstract partial class CVirtualBroker
    {
        public abstract IntPtr GetTopLevelHwndForObject(ulong objectId);

        /// <summary>
        /// The translator of the object the uri names.
        /// </summary>
        protected CVirtualControlTranslator GetTranslatorForUri(ref ObjectUri o)
        {
            CVirtualControlTranslator translator = GetTranslator(GetTranslatorIdForObject(o.Id));
            if (translator == null)
                throw new ArgumentException("Broker:" + this.BrokerId + ": no translator for object " + o.Id);
            return translator;
        }

        public virtual string GetMembersJson(ref ObjectUri o, bool properties, bool methods, bool events)
        {
            return GetTranslatorForUri(ref o).GetMembersJson(ref o, properties, methods, events);
        }

        public virtual string GetMembersJsonByType(ref ObjectUri o, string typeName, bool properties, bool methods, bool events)
        {
            return GetTranslatorForUri(ref o).GetMembersJsonByType(ref o, typeName, properties, methods, events);
        }

        public virtual string GetIndexValue(ref ObjectUri o, ulong handle, string indexerParamsJson)
        {
            return GetTranslatorForUri(ref o).GetIndexValue(ref o, handle, indexerParamsJson);
        }

        public virtual void SubscribeToEvent(ref ObjectUri o, ulong handle, string eventName)
        {
            GetTranslatorForUri(ref o).SubscribeToEvent(ref o, handle, eventName);
        }

        public virtual void UnsubscribeFromEvent(ref ObjectUri o, ulong handle, string eventName)
        {
            GetTranslatorForUri(ref o).UnsubscribeFromEvent(ref o, handle, eventName);
        }

        public virtual string GetProperty(ref ObjectUri o, ulong handle, string propertyName)
        {
            return GetTranslatorForUri(ref o).GetProperty(ref o, handle, propertyName);
        }

        public virtual string GetStaticProperty(ref ObjectUri o, string typeName, string propertyName)
        {
            return GetTranslatorForUri(ref o).GetStaticProperty(ref o, typeName, propertyName);
        }

        public virtual string SetProperty(ref ObjectUri o, ulong handle, string propertyName, string valueJson)
        {
            return GetTranslatorForUri(ref o).SetProperty(ref o, handle, propertyName, valueJson);
        }

        public virtual string SetStaticProperty(ref ObjectUri o, string typeName, string propertyName, string valueJson)
        {
            return GetTranslatorForUri(ref o).SetStaticProperty(ref o, typeName, propertyName, valueJson);
        }

        public virtual string InvokeMethod(ref ObjectUri o, ulong handle, string methodName, string paramsJson)
        {
            return GetTranslatorForUri(ref o).InvokeMethod(ref o, handle, methodName, paramsJson);
        }

        public virtual string InvokeStaticMethod(ref ObjectUri o, string typeName, string methodName, string paramsJson)
        {
            return GetTranslatorForUri(ref o).InvokeStaticMethod(ref o, typeName, methodName, paramsJson);
        }

        public virtual string CreateRemoteInstance(ref ObjectUri o, string methodName, string paramsJson)
        {
            return GetTranslatorForUri(ref o).CreateRemoteInstance(ref o, methodName, paramsJson);
        }

        public virtual void DereferenceObject(ref ObjectUri o, ulong handle)
        {
            GetTranslatorForUri(ref o).DereferenceObject(ref o, handle);
        }
    }
}
