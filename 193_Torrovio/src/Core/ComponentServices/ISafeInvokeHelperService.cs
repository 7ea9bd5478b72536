using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using RaltaRix;
using Torrovio.RaltaRix;

namespace Torrovio.Core.ComponentServices
{
    public interface ISafeInvokeHelperService
    {
        void SetPropertyValue(object instance, PropertyInfo propertyInfo, object value);
        void SetPropertyValue(object baseInstance, object instance, PropertyInfo propertyInfo, object value);
        object GetPropertyValue(object instance, PropertyInfo propertyInfo);
        object GetPropertyValue(object baseInstance, object instance, PropertyInfo propertyInfo);
        object Invoke(object instance, string methodName, object[] args);
        object Invoke(object instance, string methodName, Type[] paramTypes, object[] args);
        object Invoke(object instance, MethodInfo methodInfo, object[] args);
        object Invoke(object baseInstance, object instance, MethodInfo methodInfo, object[] args);
        object Invoke(object instance, Delegate delg, object[] args);
        object InvokeOnStaThread(Func<object> invokeAction);
        void CreateInvokeControl(bool designTime);
        void DestroyInvokeControl();
    }
}
