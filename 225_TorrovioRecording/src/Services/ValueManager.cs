/*
 * Thin reflection wrappers that read or write a property and invoke a method. Only the member info
 * is checked for null; a null instance is passed straight to reflection, as it is for static
 * members.
 */
using System;
using System.Reflection;
using System.Windows.Forms;

using RaltaRix = Torrovio.RaltaRix;

namespace Torrovio.Recording.Services
{
    [RaltaRix.Service(typeof(IValueManager), RaltaRix.ServiceType.RequestedType)]
    public class ValueManager : IValueManager
    {
        public object GetPropertyValue(PropertyInfo propInfo, object instance)
        {
            if (propInfo == null)
            {
                throw new ArgumentNullException("propInfo");
            }

            // Exceptions thrown by the getter or by a type mismatch come straight from reflection.
            return propInfo.GetValue(instance);
        }

        public void SetPropertyValue(PropertyInfo propInfo, object instance, object value)
        {
            if(propInfo == null)
            {
                throw new ArgumentNullException("propInfo");
            }

            propInfo.SetValue(instance, value);
        }

        public object InvokeMethod(MethodInfo methodInfo, object instance, object[] paramValues)
        {
            if(methodInfo == null)
            {
                throw new ArgumentNullException("methodInfo");
            }

            // The parameter values must match the method's signature in count and type, and the
            // return value is passed back unchanged.
            return methodInfo.Invoke(instance, paramValues);
        }
    }
}
