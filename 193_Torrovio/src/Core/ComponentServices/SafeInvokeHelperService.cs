/*
 * Exposes the static RaltaRix SafeInvokeHelper utilities through an injectable singleton service,
 * so callers can depend on the interface instead of the static class. Every member forwards its
 * arguments unchanged and returns whatever the helper returns, with no logic of its own.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using RaltaRix;
using Torrovio.RaltaRix;

namespace Torrovio.Core.ComponentServices
{
    [ExcludeFromCodeCoverage]
    [Service(typeof (ISafeInvokeHelperService), ServiceType.Singleton,
        SupportedContainers.Designer | SupportedContainers.Json | SupportedContainers.Test | SupportedContainers.Studio)]
    public class SafeInvokeHelperService : ISafeInvokeHelperService
    {
        /// <summary>
        /// The overloads taking baseInstance pass it next to instance, exactly as received.
        /// </summary>
        public void SetPropertyValue(object instance, PropertyInfo propertyInfo, object value)
        {
            global::RaltaRix.Utils.SafeInvokeHelper.SetPropertyValue(instance, propertyInfo, value);
        }

        public void SetPropertyValue(object baseInstance, object instance, PropertyInfo propertyInfo, object value)
        {
            global::RaltaRix.Utils.SafeInvokeHelper.SetPropertyValue(baseInstance, instance, propertyInfo, value);
        }

        public object GetPropertyValue(object instance, PropertyInfo propertyInfo)
        {
           return global::RaltaRix.Utils.SafeInvokeHelper.GetPropertyValue(instance, propertyInfo);
        }

        public object GetPropertyValue(object baseInstance, object instance, PropertyInfo propertyInfo)
        {
            return global::RaltaRix.Utils.SafeInvokeHelper.GetPropertyValue(baseInstance, instance, propertyInfo);
        }

        public object Invoke(object instance, string methodName, object[] args)
        {
            return global::RaltaRix.Utils.SafeInvokeHelper.Invoke(instance, methodName, args);
        }

        public object Invoke(object instance, string methodName, Type[] paramTypes, object[] args)
        {
            return global::RaltaRix.Utils.SafeInvokeHelper.Invoke(instance, methodName, paramTypes, args);
        }

        public object Invoke(object instance, MethodInfo methodInfo, object[] args)
        {
            return global::RaltaRix.Utils.SafeInvokeHelper.Invoke(instance, methodInfo, args);
        }

        public object Invoke(object baseInstance, object instance, MethodInfo methodInfo, object[] args)
        {
            return global::RaltaRix.Utils.SafeInvokeHelper.Invoke(baseInstance, instance, methodInfo, args);
        }

        public object Invoke(object instance, Delegate delg, object[] args)
        {
            return global::RaltaRix.Utils.SafeInvokeHelper.Invoke(instance, delg, args);
        }

        /// <summary>
        /// The delegate is handed straight to the helper, which decides how it is run and what
        /// comes back.
        /// </summary>
        public object InvokeOnStaThread(Func<object> invokeAction)
        {
            return global::RaltaRix.Utils.SafeInvokeHelper.InvokeOnStaThread(invokeAction);
        }

        /// <summary>
        /// Create and destroy only forward to the helper; any ordering between them is set by the
        /// helper, not here.
        /// </summary>
        public void CreateInvokeControl(bool designTime)
        {
            global::RaltaRix.Utils.SafeInvokeHelper.CreateInvokeControl(designTime: designTime);
        }

        public void DestroyInvokeControl()
        {
            global::RaltaRix.Utils.SafeInvokeHelper.DestroyInvokeControl();
        }
    }
}
