using System.Collections.Generic;
using System.Reflection;

namespace Torrovio.Core.ComponentServices
{
    /// <summary>
    /// Gives the members of a placeholder component (one whose type stands in for a type not loaded).
    /// </summary>
    public interface IPlaceholderMemberService
    {
        bool IsPlaceholder(object instance);

        PropertyInfo GetProperty(string propertyName, object instance);

        MethodInfo GetMethod(string methodName, object instance);

        EventInfo GetEvent(string eventName, object instance);

        IEnumerable<MemberInfo> GetMembers(object instance);

        IEnumerable<PropertyInfo> GetProperties(object instance);

        IEnumerable<MethodInfo> GetMethods(object instance);

        IEnumerable<EventInfo> GetEvents(object instance);
    }
}
