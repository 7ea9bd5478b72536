/*
 * ProxyPropertyInfo stands in for a real PropertyInfo so that property reads and writes made
 * through reflection are sent to an IProxyObject. GetValue and SetValue pass only the property
 * name, plus the value for writes, to IProxyObject.GetProperty and SetProperty. Name, types,
 * accessors and custom attributes come from the wrapped property, so callers that inspect metadata
 * see the original. Attributes are the exception and always report none.
 */
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Torrovio.Shared.Remoting.Common;

namespace Torrovio.Citrix
{
    public class ProxyPropertyInfo : PropertyInfo
    {
        private readonly PropertyInfo mPropertyInfo;

        public ProxyPropertyInfo(PropertyInfo propertyInfo)
        {
            // A null property is refused at construction, so the forwarding members never meet a
            // null field.
            mPropertyInfo = propertyInfo ?? throw new ArgumentNullException(nameof(propertyInfo));
        }

        public override object GetValue(object obj, BindingFlags invokeAttr, Binder binder, object[] index, System.Globalization.CultureInfo culture)
        {
            // The target must be non-null and an IProxyObject. A plain instance of the declaring
            // type is refused rather than read directly.
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            IProxyObject proxyObj = obj as IProxyObject;
            if (proxyObj == null)
            {
                throw new ArgumentException("'obj' must be an IProxyObject");
            }
            // invokeAttr, binder, index and culture are ignored; the read is addressed by name
            // alone, and its result is returned as is.
            return proxyObj.GetProperty(mPropertyInfo.Name);
        }

        public override void SetValue(object obj, object value, BindingFlags invokeAttr, Binder binder, object[] index, System.Globalization.CultureInfo culture)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            IProxyObject proxyObj = obj as IProxyObject;
            if (proxyObj == null)
            {
                throw new ArgumentException("'obj' must be an IProxyObject");
            }
            // As with reads, only the name and the value reach the proxy. Index arguments are
            // dropped, so an indexer cannot be addressed through this path.
            proxyObj.SetProperty(mPropertyInfo.Name, value);
        }

        public override object[] GetCustomAttributes(bool inherit)
        {
            return mPropertyInfo.GetCustomAttributes(inherit);
        }

        public override object[] GetCustomAttributes(Type attributeType, bool inherit)
        {
            return mPropertyInfo.GetCustomAttributes(attributeType, inherit);
        }

        public override bool IsDefined(Type attributeType, bool inherit)
        {
            return mPropertyInfo.IsDefined(attributeType, inherit);
        }

        public override MethodInfo[] GetAccessors(bool nonPublic)
        {
            // The accessors returned belong to the wrapped property and are not proxies, so
            // invoking them directly bypasses IProxyObject.
            return mPropertyInfo.GetAccessors(nonPublic);
        }

        public override MethodInfo GetGetMethod(bool nonPublic)
        {
            // This returns the real getter, so calling it directly bypasses the proxy; the same
            // holds for GetSetMethod.
            return mPropertyInfo.GetGetMethod(nonPublic);
        }

        public override MethodInfo GetSetMethod(bool nonPublic)
        {
            return mPropertyInfo.GetSetMethod(nonPublic);
        }

        public override ParameterInfo[] GetIndexParameters()
        {
            return mPropertyInfo.GetIndexParameters();
        }

        public override string Name 
        { 
            get => mPropertyInfo.Name; 
        }

        public override Type DeclaringType
        {
            get => mPropertyInfo.DeclaringType;
        }

        public override Type ReflectedType
        {
            get => mPropertyInfo.ReflectedType;
        }

        public override Type PropertyType
        {
            get => mPropertyInfo.PropertyType;
        }

        public override PropertyAttributes Attributes
        {
            // This is fixed to PropertyAttributes.None and not read from the wrapped property,
            // unlike every other member here.
            get => PropertyAttributes.None;
        }

        public override bool CanRead
        {
            // Readability and writability are taken from the wrapped property, even though reads
            // and writes actually go through the proxy.
            get => mPropertyInfo.CanRead;
        }

        public override bool CanWrite
        {
            get => mPropertyInfo.CanWrite;
        }
    }
}
