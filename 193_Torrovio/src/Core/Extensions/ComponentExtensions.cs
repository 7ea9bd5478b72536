/*
 * Reads a component's identities through ExtendedProperty and reaches the root component of its
 * designer host, so the owning design component can be found from any hosted component.
 */
namespace Torrovio.Core.Extensions
{
    using global::RaltaRix.Design;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Diagnostics.CodeAnalysis;

    public static class ComponentExtensions
    {
        [ExcludeFromCodeCoverage]
        public static ComponentIdentity GetId(this IComponent component)
        {
            return ExtendedProperty.GetId(component);
        }

        [ExcludeFromCodeCoverage]
        public static ComponentIdentity GetUniqueId(this IComponent component)
        {
            return ExtendedProperty.GetUniqueId(component);
        }

        /// <summary>
        /// Returns null when the component has no site or its site offers no IDesignerHost.
        /// </summary>
        public static IComponent GetRootComponent(this IComponent component)
        {
            var designerHost = (IDesignerHost) component.Site?.GetService(typeof (IDesignerHost));

            return designerHost == null ? null : designerHost.RootComponent;
        }

        public static IDesignComponent GetDesignComponent(this IComponent component)
        {
            return GetDesignComponent<IDesignComponent>(component);
        }

        /// <summary>
        /// Returns the component itself if it already is T. Otherwise its root component is cast to
        /// T, so a root of another type throws InvalidCastException.
        /// </summary>
        public static T GetDesignComponent<T>(this IComponent component) where T: IDesignComponent
        {
            return component is T ? ((T)component) : (T)component.GetRootComponent();
        }
    }
}
