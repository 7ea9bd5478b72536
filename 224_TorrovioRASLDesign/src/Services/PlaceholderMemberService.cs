/*
 * Answers member lookups for placeholder components by reflecting over a fixed control type
 * instead of the component's own type. IsPlaceholder tells whether a component's registered type
 * implements IPlaceholder. Every Get method validates its arguments and then asks GetControlType
 * which control type stands in for the instance. That choice depends only on whether the
 * component's parent is a web adapter, so all placeholders under the same kind of parent expose
 * the same members.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;

using Torrovio.Core.ComponentServices;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using RaltaRix.Design;

namespace Torrovio.RASL.Design.Services
{
    [Service(typeof(IPlaceholderMemberService), ServiceType.Design, SupportedContainers.RaltaRix | SupportedContainers.Studio)]
    public class PlaceholderMemberService : IPlaceholderMemberService
    {
        private readonly IComponentInfoService mCompInfoService;
        private readonly ITypeResolutionService mTypeResolutionService;

        public PlaceholderMemberService(IComponentInfoService compInfoService, ITypeResolutionService typeResolutionService)
        {
            mCompInfoService = compInfoService;
            mTypeResolutionService = typeResolutionService;
        }

        /// <summary>
        /// Non-components, and components whose type the info service does not report, return false
        /// rather than throwing; only a null instance throws.
        /// </summary>
        public bool IsPlaceholder(object instance)
        {
            if (instance == null)
                throw new ArgumentNullException("instance");

            IComponent comp = instance as IComponent;
            if (comp == null)
                return false;

            Type compType = mCompInfoService.GetComponentType(comp, false);
            if (compType == null)
                return false;

            // Assignability means a type deriving from, or implementing, IPlaceholder also counts.
            return typeof(IPlaceholder).IsAssignableFrom(compType);
        }

        public PropertyInfo GetProperty(string propertyName, object instance)
        {
            if (string.IsNullOrEmpty(propertyName))
                throw new ArgumentNullException("propertyName");
            if (instance == null)
                throw new ArgumentNullException("instance");

            Type controlType = GetControlType(instance);
            // Type.GetProperty with a name alone searches public members by exact, case-sensitive
            // name.
            return controlType.GetProperty(propertyName);
        }

        public MethodInfo GetMethod(string methodName, object instance)
        {
            if (string.IsNullOrEmpty(methodName))
                throw new ArgumentNullException("methodName");
            if (instance == null)
                throw new ArgumentNullException("instance");

            Type controlType = GetControlType(instance);
            // Type.GetMethod with a name alone throws AmbiguousMatchException when the control
            // type has several public methods of that name.
            return controlType.GetMethod(methodName);
        }

        public EventInfo GetEvent(string eventName, object instance)
        {
            if (string.IsNullOrEmpty(eventName))
                throw new ArgumentNullException("eventName");
            if (instance == null)
                throw new ArgumentNullException("instance");

            Type controlType = GetControlType(instance);
            return controlType.GetEvent(eventName);
        }

        public IEnumerable<MemberInfo> GetMembers(object instance)
        {
            if (instance == null)
                throw new ArgumentNullException("instance");

            Type controlType = GetControlType(instance);
            // Only public instance members are returned, so static members of the control type are
            // never offered for a placeholder.
            return controlType.GetMembers(BindingFlags.Public | BindingFlags.Instance);
        }

        public IEnumerable<PropertyInfo> GetProperties(object instance)
        {
            if (instance == null)
                throw new ArgumentNullException("instance");

            Type controlType = GetControlType(instance);
            return controlType.GetProperties(BindingFlags.Public | BindingFlags.Instance);
        }

        public IEnumerable<MethodInfo> GetMethods(object instance)
        {
            if (instance == null)
                throw new ArgumentNullException("instance");

            Type controlType = GetControlType(instance);
            return controlType.GetMethods(BindingFlags.Public | BindingFlags.Instance);
        }

        public IEnumerable<EventInfo> GetEvents(object instance)
        {
            if (instance == null)
                throw new ArgumentNullException("instance");

            Type controlType = GetControlType(instance);
            return controlType.GetEvents(BindingFlags.Public | BindingFlags.Instance);
        }

        /// <summary>
        /// Throws ApplicationException for non-components, whereas IsPlaceholder returns false for
        /// them.
        /// </summary>
        private Type GetControlType(object instance)
        {
            IComponent comp = instance as IComponent;
            if (comp == null)
                throw new ApplicationException("Instance is not a component");

            // The decision uses the parent recorded in the component's unique identity, not the
            // component itself. A Web adapter parent selects the web control type, and any other
            // parent selects the tab strip type.
            ComponentIdentity uniqueId = mCompInfoService.GetUniqueId(comp);
            // We could generically determine if this placeholder is a BrowserAction or a Dialog
            // but we don't really need to, both implement these IPlaceholderMemberService methods
            string controlTypeName = mCompInfoService.IsDesignComponentKind(uniqueId.ParentId, DesignComponentKind.Adapter,
                                                                       DesignComponentSubKind.Web)
                ? "RaltaRix.Adapters.Web.WebBase.Controls.WebControl"
                : "RaltaRix.Adapters.Controls.TabStrip";

            // The type is resolved by its full name through the type resolution service.
            return mTypeResolutionService.GetType(controlTypeName);
        }
    }
}
