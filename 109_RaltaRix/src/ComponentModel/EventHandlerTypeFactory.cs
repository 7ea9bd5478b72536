/*
 * Builds one helper class per event at run time. Its public OnEventRaised method has the same
 * parameter list as the event's delegate and forwards each call, packed into an object array, to a
 * GenericEventHandler exposed through its EventReceived event. EventHandlerTypeEmitter generates
 * these classes with Reflection.Emit into a lazily created dynamic assembly. It caches them in a
 * static table keyed by name, so each key is emitted only once. EventHandlerTypeFactory asks the
 * emitter for the type and constructs an instance bound to an EventInfo and a target object. The
 * emitted method and event names are repeated as readonly fields on the factory.
 */
using System;
using RaltaRix;
using System.Reflection;
using System.Reflection.Emit;
using System.Collections;

using RaltaRix.ComponentModel;
using RaltaRix.DynamicMembers;

namespace RaltaRix.ComponentModel
{
    public class EventHandlerTypeEmitter
    {
        /// <summary>
        /// The name prefixes both the cache keys and the dynamic assembly name, so emitters with
        /// different names never share cached types.
        /// </summary>
        public EventHandlerTypeEmitter(string name)
        {
            mAssemblyName = name;
        }


        #region API

        public Type GetEventHandlerType(EventInfo eventInfo)
        {
            Type type = null;

            // The lock makes lookup-then-add atomic; without it, two threads could emit the same
            // key and the second Hashtable.Add would throw on the duplicate.
            lock (mSyncObject)
            {
                // The key is name plus the declaring type's simple name plus the event name. For
                // example, "Demo", "Button" and "Click" give DemoButtonClick, and the emitted type
                // is named DemoButtonClickHelper.
                string handlerTypeName = mAssemblyName + eventInfo.DeclaringType.Name + eventInfo.Name;
                type = (Type)mHandlerTypes[handlerTypeName];
                if (type == null)
                {
                    type = EmitEventHandlerType(handlerTypeName, eventInfo);
                    mHandlerTypes.Add(handlerTypeName, type);
                }
            }

            return type;
        }

        #endregion


        #region Implementation

        private Type EmitEventHandlerType(string handlerTypeName, EventInfo eventInfo)
        {
            // The dynamic assembly and its module are created on the first emission and reused for
            // every later type from this emitter instance.
            if (mEmittedModule == null)
            {
                AssemblyName assemblyName = new AssemblyName(mAssemblyName + "EventHandlerTypeEmitter");
                // Run access keeps the assembly in memory only; it cannot be saved to disk.
                mAssemblyBuilder =
                    AssemblyBuilder.DefineDynamicAssembly(assemblyName, AssemblyBuilderAccess.Run);
                mEmittedModule = mAssemblyBuilder.DefineDynamicModule(assemblyName + "Module");
            }

            TypeBuilder builderType =
                mEmittedModule.DefineType(handlerTypeName + "Helper", TypeAttributes.Public);

            // The three private fields hold the constructor's two arguments and the delegate list
            // behind EventReceived.
            FieldBuilder eventType =
                builderType.DefineField("mEventType", typeof(Type), FieldAttributes.Private);

            FieldBuilder instanceObject =
                builderType.DefineField("mInstance", typeof(object), FieldAttributes.Private);

            FieldBuilder eventReceived =
                builderType.DefineField("mEvent", typeof(GenericEventHandler), FieldAttributes.Private);

            EventBuilder demoEvent =
                builderType.DefineEvent("EventReceived", EventAttributes.None, typeof(GenericEventHandler));

            Type objectType = typeof(object);
            ConstructorInfo parentConstructor = objectType.GetConstructor(new Type[] { });

            Type[] constructorParameters =
                new Type[] { typeof(EventInfo), typeof(object) };

            ConstructorBuilder constructor = builderType.DefineConstructor(
                MethodAttributes.Public,
                CallingConventions.Standard,
                constructorParameters);

            // Base constructor emit.
            ILGenerator constructorIL = constructor.GetILGenerator();

            // The constructor first calls object's parameterless constructor. It then stores
            // argument 1 (the EventInfo) and argument 2 (the instance) in the fields; argument 0
            // is this.
            constructorIL.Emit(OpCodes.Ldarg_0);
            constructorIL.Emit(OpCodes.Call, parentConstructor);

            // Store instance event object references in private fields.
            constructorIL.Emit(OpCodes.Ldarg_0);
            constructorIL.Emit(OpCodes.Ldarg_1);
            constructorIL.Emit(OpCodes.Stfld, eventType);

            constructorIL.Emit(OpCodes.Ldarg_0);
            constructorIL.Emit(OpCodes.Ldarg_2);
            constructorIL.Emit(OpCodes.Stfld, instanceObject);

            constructorIL.Emit(OpCodes.Ret);

            // Get the defined event interface from the EventInfo descriptor.
            Type eventInformationType;
            // A DynamicEventInfo is read through its own type, so its EventHandlerType member is
            // the one used.
            if (eventInfo is DynamicEventInfo)
            {
                DynamicEventInfo parentEventInfo = (DynamicEventInfo)eventInfo;
                eventInformationType = parentEventInfo.EventHandlerType;
            }
            else
            {
                eventInformationType = eventInfo.EventHandlerType;
            }

            // The delegate's Invoke method gives the exact parameter list that OnEventRaised must
            // copy to be bindable to the event.
            MethodInfo eventInformationMethod = eventInformationType.GetMethod("Invoke");
            ParameterInfo[] eventParameters = eventInformationMethod.GetParameters();

            int parameterCount = eventParameters.Length;
            Type[] parameterTypes = new Type[parameterCount];

            // Circular through the event parameters and capture the parameter type, then
            // emit the delegate type with the same parameter definition.
            for (int x = 0; x < parameterCount; x++)
            {
                parameterTypes[x] = eventParameters[x].ParameterType;
            }

            string methodName = "OnEventRaised";

            // The OR of Family and FamANDAssem is the Public access value, so this method is
            // public; the add and remove accessors below get the same access.
            MethodAttributes attributes = MethodAttributes.Family | MethodAttributes.FamANDAssem | MethodAttributes.HideBySig;
            MethodBuilder handler =
                builderType.DefineMethod(methodName, attributes, typeof(void), parameterTypes);

            ILGenerator methodBodyILStream = handler.GetILGenerator();
            Label endLabel = methodBodyILStream.DefineLabel();

            // Create the local array.
            methodBodyILStream.DeclareLocal(typeof(object[]));

            // A new object[] sized to the parameter count is stored in local 0.
            methodBodyILStream.Emit(OpCodes.Ldc_I4, parameterCount);
            methodBodyILStream.Emit(OpCodes.Newarr, typeof(object));
            methodBodyILStream.Emit(OpCodes.Stloc_0);

            // Copy the local parameters into the newly create array.
            for (int x = 0; x < parameterCount; x++)
            {
                // Arguments are numbered from 1 because argument 0 is this. ToByte throws
                // OverflowException for more than 255 parameters, which is as far as the short
                // Ldarg_S form can address.
                byte index = Convert.ToByte(x + 1);

                methodBodyILStream.Emit(OpCodes.Ldloc_0);
                methodBodyILStream.Emit(OpCodes.Ldc_I4, x);
                // Loads argument x+1; value types are then boxed so that Stelem_Ref can store them
                // in the object array.
                methodBodyILStream.Emit(OpCodes.Ldarg_S, index);

                // check for value type
                if (parameterTypes[x].IsValueType)
                    methodBodyILStream.Emit(OpCodes.Box, parameterTypes[x]);

                methodBodyILStream.Emit(OpCodes.Stelem_Ref);
            }

            methodBodyILStream.Emit(OpCodes.Ldarg_0);
            methodBodyILStream.Emit(OpCodes.Ldfld, eventReceived);
            // With no subscriber the field is null, so the method returns after building the array
            // without invoking anything.
            methodBodyILStream.Emit(OpCodes.Brfalse_S, endLabel);

            // Invokes the delegate with the stored EventInfo field, the stored instance and the
            // argument array, in that order.
            methodBodyILStream.Emit(OpCodes.Ldarg_0);
            methodBodyILStream.Emit(OpCodes.Ldfld, eventReceived);
            methodBodyILStream.Emit(OpCodes.Ldarg_0);
            methodBodyILStream.Emit(OpCodes.Ldfld, eventType);

            methodBodyILStream.Emit(OpCodes.Ldarg_0);
            methodBodyILStream.Emit(OpCodes.Ldfld, instanceObject);

            methodBodyILStream.Emit(OpCodes.Ldloc_0);

            MethodInfo invokeMethod = typeof(GenericEventHandler)
                .GetMethod("Invoke", BindingFlags.Public | BindingFlags.Instance);

            methodBodyILStream.Emit(OpCodes.Callvirt, invokeMethod);

            methodBodyILStream.MarkLabel(endLabel);
            methodBodyILStream.Emit(OpCodes.Ret);

            Type[] pars2 = new Type[] { typeof(Delegate), typeof(Delegate) };

            methodName = "add_EventReceived";
            attributes =
                MethodAttributes.Family | MethodAttributes.FamANDAssem | MethodAttributes.HideBySig
                | MethodAttributes.SpecialName;

            Type[] parameterTypes2 = new Type[] { typeof(GenericEventHandler) };
            MethodBuilder eventAddHandler =
                builderType.DefineMethod(methodName, attributes, typeof(void), parameterTypes2);

            ILGenerator addIL = eventAddHandler.GetILGenerator();
            // The add accessor computes field = (GenericEventHandler)Delegate.Combine(field,
            // value); the cast is needed because Combine returns Delegate.
            addIL.Emit(OpCodes.Ldarg_0);
            addIL.Emit(OpCodes.Ldarg_0);
            addIL.Emit(OpCodes.Ldfld, eventReceived);
            addIL.Emit(OpCodes.Ldarg_1);

            MethodInfo combineMethod = typeof(Delegate).GetMethod("Combine", pars2);

            addIL.Emit(OpCodes.Call, combineMethod);
            addIL.Emit(OpCodes.Castclass, typeof(GenericEventHandler));
            addIL.Emit(OpCodes.Stfld, eventReceived);
            addIL.Emit(OpCodes.Ret);

            demoEvent.SetAddOnMethod(eventAddHandler);

            methodName = "remove_EventReceived";
            attributes =
                MethodAttributes.Family | MethodAttributes.FamANDAssem | MethodAttributes.HideBySig
                | MethodAttributes.SpecialName;

            Type[] parameterTypes3 = new Type[] { typeof(GenericEventHandler) };
            MethodBuilder eventRemoveHandler =
                builderType.DefineMethod(methodName, attributes, typeof(void), parameterTypes3);

            ILGenerator removeIL = eventRemoveHandler.GetILGenerator();

            // Mirrors add using Delegate.Remove; removing the last handler leaves the field null,
            // which OnEventRaised checks.
            removeIL.Emit(OpCodes.Ldarg_0);
            removeIL.Emit(OpCodes.Ldarg_0);
            removeIL.Emit(OpCodes.Ldfld, eventReceived);
            removeIL.Emit(OpCodes.Ldarg_1);

            MethodInfo removeMethod = typeof(Delegate).GetMethod("Remove", pars2);

            removeIL.Emit(OpCodes.Call, removeMethod);
            removeIL.Emit(OpCodes.Castclass, typeof(GenericEventHandler));
            removeIL.Emit(OpCodes.Stfld, eventReceived);
            removeIL.Emit(OpCodes.Ret);

            demoEvent.SetRemoveOnMethod(eventRemoveHandler);

            // CreateType finalizes the type; after this the builder cannot be changed, and the
            // returned Type is what gets cached.
            Type returnedType = builderType.CreateType();
            return returnedType;
        }


        #region Fields

        private string mAssemblyName;
        private AssemblyBuilder mAssemblyBuilder;
        private ModuleBuilder mEmittedModule = null;

        /// <summary>
        /// Static, so the cache spans all emitter instances; entries are never removed, so emitted
        /// types live as long as the process.
        /// </summary>
        private static Hashtable mHandlerTypes = Hashtable.Synchronized(new Hashtable());
        private static object mSyncObject = new object();

        #endregion

        #endregion
    }

    public class EventHandlerTypeFactory
    {
        public EventHandlerTypeFactory(string name)
        {
            // Each factory owns its own emitter and so its own dynamic assembly, while emitted
            // types are shared through the emitter's static table.
            mEmitter = new EventHandlerTypeEmitter(name);
        }


        #region API

        public object GetEventHandler(EventInfo eventInfo, object instance)
        {
            object handler = null;

            {
                Type handlerType = mEmitter.GetEventHandlerType(eventInfo);

                // Retrieve the constructor and create an instance with the custom
                //	delegate helper type.
                ConstructorInfo c = handlerType.GetConstructor(new Type[] { typeof(EventInfo), typeof(object) });
                // Arguments match the emitted (EventInfo, object) constructor; a new helper object
                // is created on every call, even when the type comes from the cache.
                object[] parms = new object[] { eventInfo, instance };
                handler = c.Invoke(parms);
            }

            return handler;
        }

        #endregion


        #region Implementation

        #region Fields

        /// <summary>
        /// These strings must equal the method and event names hard-coded in EmitEventHandlerType,
        /// or they will not name the emitted members.
        /// </summary>
        public readonly string EventHandlerMethodName = "OnEventRaised";
        public readonly string EventReceivedEventName = "EventReceived";

        private EventHandlerTypeEmitter mEmitter;
        #endregion

        #endregion
    }
}
