/*
 * ProxyMethodInfo stands in for a real MethodInfo so that reflection-based callers can invoke the
 * method on an IProxyObject instead of on a local instance. Invoke sends only the method name and
 * the argument array to IProxyObject.InvokeMethod. Every metadata member (name, parameters, return
 * type, attributes, handle) is read from the wrapped method, so the proxy describes itself exactly
 * like the original.
 */
using System;
using System.Reflection;
using Torrovio.Shared.Remoting.Common;

namespace Torrovio.Citrix
{
    public class ProxyMethodInfo : MethodInfo
    {
        private readonly MethodInfo mMethodInfo;

        public ProxyMethodInfo(MethodInfo methodInfo)
        {
            // A null method is rejected here, so every forwarding member below can rely on the
            // field being set.
            mMethodInfo = methodInfo ?? throw new ArgumentNullException(nameof(methodInfo));
        }

        public override object Invoke(object obj, BindingFlags invokeAttr, Binder binder, object[] parameters, System.Globalization.CultureInfo culture)
        {
            // Only proxy objects are accepted. A real instance of the declaring type is refused
            // with an ArgumentException instead of being invoked directly.
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            IProxyObject proxyObj = obj as IProxyObject;
            if (proxyObj == null)
            {
                throw new ArgumentException("'obj' must be an IProxyObject");
            }
            // invokeAttr, binder and culture are not passed on. The proxy receives only the
            // method's name and the arguments, and its result is returned unchanged.
            return proxyObj.InvokeMethod(mMethodInfo.Name, parameters);
        }

        public override object[] GetCustomAttributes(bool inherit)
        {
            return mMethodInfo.GetCustomAttributes(inherit);
        }

        public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            return mMethodInfo.GetCustomAttributes(attributeType, inherit);
        }

        public override bool IsDefined(Type attributeType, bool inherit)
        {
            return mMethodInfo.IsDefined(attributeType, inherit);
        }

        public override ParameterInfo[] GetParameters()
        {
            return mMethodInfo.GetParameters();
        }

        public override MethodImplAttributes GetMethodImplementationFlags()
        {
            return mMethodInfo.GetMethodImplementationFlags();
        }

        public override MethodInfo GetBaseDefinition()
        {
            // This returns the wrapped method's own base definition, which is not wrapped, so
            // invoking that result does not go through the proxy.
            return mMethodInfo.GetBaseDefinition();
        }

        public override string Name 
        { 
            get => mMethodInfo.Name; 
        }

        public override Type ReturnType
        {
            get => mMethodInfo.ReturnType;
        }

        public override ICustomAttributeProvider ReturnTypeCustomAttributes
        {
            get => mMethodInfo.ReturnTypeCustomAttributes;
        }

        public override Type DeclaringType
        {
            get => mMethodInfo.DeclaringType;
        }

        public override Type ReflectedType
        {
            get => mMethodInfo.ReflectedType;
        }

        public override RuntimeMethodHandle MethodHandle
        {
            // The handle belongs to the wrapped method, so anything invoked through the handle
            // bypasses the proxy.
            get => mMethodInfo.MethodHandle;
        }

        public override MethodAttributes Attributes
        {
            get => mMethodInfo.Attributes;
        }
    }
}
