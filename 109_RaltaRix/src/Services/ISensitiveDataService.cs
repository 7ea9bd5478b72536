/*
 * Answers whether data is sensitive, checked by component, by component identity and member, by
 * type, or by member descriptor.
 */
using System;
using System.ComponentModel;
using System.Reflection;

using RaltaRix.Design;

namespace RaltaRix.Services
{
    public interface ISensitiveDataService
    {
        bool IsSensitive(IComponent component);
        /// <summary>
        /// memberInfo defaults to null, so a call may pass the component identity alone.
        /// </summary>
        bool IsSensitive(ComponentIdentity connectableId, MemberInfo memberInfo = null);
        bool IsSensitive(Type type);
        bool IsSensitive(MemberDescriptor memberDescriptor);
    }
}
