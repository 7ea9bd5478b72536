/*
 * Receives events through late-bound dispatch and passes them to an HtmlDocument. A call through
 * IReflect.InvokeMember naming the default member "[DISPID=0]" is routed to OnEvent, which hands
 * the nested argument array to the document's HandleGenericEvent. Every other IReflect member
 * delegates to the reflection data of GenericEventProxy itself, so the object describes itself as
 * this ordinary class. Exceptions raised while handling are published through Diagnostic instead
 * of reaching the caller.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web
{
    public class GenericEventProxy : IReflect
    {
        public GenericEventProxy(HtmlDocument document)
        {
            mDocument = document;
            // Uses typeof rather than GetType, so a subclass still reports only this class's
            // members.
            mReflect = typeof(GenericEventProxy);
        }

        /// <summary>
        /// Dispatch id 0 makes this the default member, which a late-bound caller invokes without
        /// naming a method.
        /// </summary>
        [DispId(0)]
        public void OnEvent(object[] args)
        {
            try
            {
                // The payload must arrive nested: args = { new object[]{a, b} } delivers {a, b},
                // while null, empty or a non-array first argument is silently ignored.
                if (args != null && args.Length > 0 && args[0] is object[])
                {
                    mDocument.HandleGenericEvent((object[])args[0]);
                }
            }
            catch (Exception ex)
            {
                // Swallowing here keeps a handler failure from propagating back into whatever
                // raised the event.
                Diagnostic.PublishException(ex);
            }
        }

        #region IReflect Members

        PropertyInfo IReflect.GetProperty(string name, BindingFlags bindingAttr, Binder binder, Type returnType, Type[] types, ParameterModifier[] modifiers)
        {
            return mReflect.GetProperty(name, bindingAttr, binder, returnType, types, modifiers);
        }

        PropertyInfo IReflect.GetProperty(string name, BindingFlags bindingAttr)
        {
            return mReflect.GetProperty(name, bindingAttr);
        }

        FieldInfo[] IReflect.GetFields(BindingFlags bindingAttr)
        {
            return mReflect.GetFields(bindingAttr);
        }

        FieldInfo IReflect.GetField(string name, BindingFlags bindingAttr)
        {
            return mReflect.GetField(name, bindingAttr);
        }

        MemberInfo[] IReflect.GetMembers(BindingFlags bindingAttr)
        {
            return mReflect.GetMembers(bindingAttr);
        }

        object IReflect.InvokeMember(string name, BindingFlags invokeAttr, Binder binder, object target, object[] args, ParameterModifier[] modifiers, System.Globalization.CultureInfo culture, string[] namedParameters)
        {
            // Only this exact name reaches OnEvent; the args array is passed whole, not unwrapped.
            if (name == "[DISPID=0]")
            {
                OnEvent(args);
                return null;
            }

            // Any other name is resolved by normal reflection on this class against the given
            // target.
            return mReflect.InvokeMember(name, invokeAttr, binder, target, args, modifiers, culture, namedParameters);
        }

        PropertyInfo[] IReflect.GetProperties(BindingFlags bindingAttr)
        {
            return mReflect.GetProperties(bindingAttr);
        }

        MethodInfo IReflect.GetMethod(string name, BindingFlags bindingAttr)
        {
            return mReflect.GetMethod(name, bindingAttr);
        }

        MethodInfo IReflect.GetMethod(string name, BindingFlags bindingAttr, Binder binder, Type[] types, ParameterModifier[] modifiers)
        {
            return mReflect.GetMethod(name, bindingAttr, binder, types, modifiers);
        }

        MethodInfo[] IReflect.GetMethods(BindingFlags bindingAttr)
        {
            return mReflect.GetMethods(bindingAttr);
        }

        MemberInfo[] IReflect.GetMember(string name, BindingFlags bindingAttr)
        {
            return mReflect.GetMember(name, bindingAttr);
        }

        Type IReflect.UnderlyingSystemType
        {
            get { return mReflect.UnderlyingSystemType; }
        }

        #endregion

        protected HtmlDocument mDocument;
        protected IReflect mReflect;
    }
}
