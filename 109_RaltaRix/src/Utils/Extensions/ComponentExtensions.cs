using System;
using System.ComponentModel;
using RaltaRix.Design;
using RaltaRix.Reflection;

namespace RaltaRix.Utils.Extensions
{
    /// <summary>
    /// Extension methods for components: their extended properties and their place in the hierarchy.
    /// </summary>
    public static class ComponentExtensions
    {
        public static ComponentIdentity GetUniqueId(this IComponent component)
        {
            return ExtendedProperty.GetUniqueId(component);
        }

        public static ComponentIdentity GetId(this IComponent component)
        {
            return ExtendedProperty.GetId(component);
        }

        public static ConnectableScope GetScope(this IComponent component)
        {
            return ExtendedProperty.GetScope(component);
        }

        /// <summary>
        /// The value of the component's extended property, or emptyValue when it has none.
        /// </summary>
        public static object GetValue(this IComponent component, string propName, object emptyValue)
        {
            return ExtendedProperty.GetValue(component, propName, emptyValue);
        }

        public static void SetValue(this IComponent component, string propName, object value)
        {
            ExtendedProperty.SetValue(component, propName, value);
        }

        /// <summary>
        /// The type the component stands for (see <see cref="Reflector.GetTypeFromInstance"/>).
        /// </summary>
        public static Type GetTypeFromInstance(this IComponent component, bool ignoreScripts = false)
        {
            return Reflector.GetTypeFromInstance(component, ignoreScripts);
        }

        public static IDesignComponent GetDesignComponentForInstance(this IComponent component)
        {
            return HierarchyHelper.GetDesignComponentForInstance(component);
        }

        public static ComponentIdentity GetCloneContextId(this IComponent component)
        {
            return HierarchyHelper.GetCloneContextId(component);
        }

        public static PropertyDescriptor GetControlListProp(this IComponent component)
        {
            return HierarchyHelper.GetControlListProp(component);
        }
    }
}
