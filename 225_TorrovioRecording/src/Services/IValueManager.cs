/*
 * Contract for reading and writing properties and invoking methods on a given instance through
 * reflection metadata.
 */
using System.Reflection;

namespace Torrovio.Recording.Services
{
    public interface IValueManager
    {
        object GetPropertyValue(PropertyInfo propInfo, object instance);
        void SetPropertyValue(PropertyInfo propInfo, object instance, object value);
        object InvokeMethod(MethodInfo methodInfo, object instance, object[] paramValues);
    }
}
