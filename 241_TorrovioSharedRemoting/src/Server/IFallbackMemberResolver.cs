/*
 * Looks up a property, method or event by name on an object instance rather than on a type.
 */
using System.Reflection;
using Torrovio.Shared.Remoting.Common;

namespace Torrovio.Shared.Remoting.Server
{
    public interface IFallbackMemberResolver
    {
        PropertyInfo GetProperty(object obj, string propertyName);
        MethodInfo   GetMethod(object obj, string methodName);
        EventInfo    GetEvent(object obj, string eventName);
    }
}
