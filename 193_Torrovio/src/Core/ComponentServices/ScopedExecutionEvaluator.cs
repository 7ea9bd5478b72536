/*
 * Decides whether a member or type may be executed by a given automation, based on an
 * AllowedExecutionAttribute and on the scoped container the automation and the target instance
 * belong to. Decisions go through an optional cache from the DI provider when one is registered.
 * Otherwise they are computed each time from attributes, scope lookups and the container's design
 * kind.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

namespace Torrovio.Core.ComponentServices
{
    [Service(typeof(IScopedExecutionEvaluator), ServiceType.Singleton, 
        SupportedContainers.Designer | SupportedContainers.Json | SupportedContainers.Test | SupportedContainers.Studio)]
    public class ScopedExecutionEvaluator : IScopedExecutionEvaluator
    {
        private readonly IScopedAutomationHelper mScopedAutomationHelper;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IDIProvider mDIProvider;

        /// <summary>
        /// Only these member kinds are checked for their own attribute; any other MemberInfo falls
        /// back to the type's attribute.
        /// </summary>
        private readonly Type[] mAcceptedMemberTypes = new[]
        {
            typeof(MethodInfo),
            typeof(EventInfo),
            typeof(PropertyInfo)
        };

        public ScopedExecutionEvaluator(IScopedAutomationHelper scopedAutomationHelper, IComponentInfoService componentInfoService, IDIProvider diProvider)
        {
            mScopedAutomationHelper = scopedAutomationHelper;
            mComponentInfoService = componentInfoService;
            mDIProvider = diProvider;
        }

        /// <summary>
        /// A null memberInfo or instance is allowed; only automationId and instanceType are
        /// required.
        /// </summary>
        public bool CanExecute(string automationId, Type instanceType, object instance, MemberInfo memberInfo)
        {
            if (string.IsNullOrWhiteSpace(automationId))
                throw new ArgumentNullException("automationId");
            if (instanceType == null)
                throw new ArgumentNullException("instanceType");

            // Without a registered cache every call is evaluated fresh; with one, a computed
            // result is stored for later calls with the same arguments.
            var perf = mDIProvider.TryGetInstance<IScopedExecutionEvaluatorCache>();
            if (perf == null)
                return InternalCanExecute(automationId, instanceType, instance, memberInfo);

            bool val;
            if (perf.TryGetCanExecute(automationId, instanceType, instance, memberInfo, out val))
                return val;
            
            val = InternalCanExecute(automationId, instanceType, instance, memberInfo);
            perf.SetCanExecute(automationId, instanceType, instance, memberInfo, val);
            return val;
        }

        private bool InternalCanExecute(string automationId, Type instanceType, object instance, MemberInfo memberInfo)
        {
            // Check member attribute first e.g. each member is decorated
            AllowedExecutionAttribute restrictions = null;
            // A member's own attribute overrides the type's; the type's attribute is used only
            // when the member has none.
            if (memberInfo != null && mAcceptedMemberTypes.Any(t => t.IsInstanceOfType(memberInfo)))
                restrictions = memberInfo.GetCustomAttribute<AllowedExecutionAttribute>();
            
            if (restrictions == null)
                restrictions = instanceType.GetCustomAttribute<AllowedExecutionAttribute>();

            // Members and types with no attribute at all are unrestricted.
            if (restrictions == null)
                return true;

            // Short circuit without calling services
            if (restrictions.AllowedExecutionType == AllowedExecutionType.All)
                return true;

            // Not [SCOPED], running as expected
            string containerId;
            // The automation's scope decides the rest; an unscoped automation needs the Unscoped
            // flag.
            var isScoped = mScopedAutomationHelper.IsScoped(automationId, out containerId);
            if (!isScoped)
                return restrictions.AllowedExecutionType.HasFlag(AllowedExecutionType.Unscoped);

            // Scoped it must be Private or Internal to get past here
            if (!restrictions.AllowedExecutionType.HasAnyFlag(AllowedExecutionType.Application | AllowedExecutionType.AutomationSet))
                return false;

            // Check if the expected execution context is correct
            var containerKind = mComponentInfoService.GetDesignComponentKind(new ComponentIdentity(containerId));
            // The container kind must match a flag, e.g. an attribute with only AutomationSet
            // rejects an automation scoped inside an Adapter container.
            if (containerKind == DesignComponentKind.Adapter && !restrictions.AllowedExecutionType.HasFlag(AllowedExecutionType.Application))
                return false;

            if (containerKind == DesignComponentKind.AutomationSet && !restrictions.AllowedExecutionType.HasFlag(AllowedExecutionType.AutomationSet))
                return false;

            // Component may not be an IComponent e.g. if it's a service being executed
            var component = instance as IComponent;
            // Non-component targets pass once the container checks are met, because they have no
            // id to place in a container.
            if (component == null)
                return true;

            // A target that is the container itself is always reachable from its own automations.
            var instanceId = mComponentInfoService.GetUniqueId(component);
            // Bail on exact match
            if (instanceId.ToString() == containerId)
                return true;
            
            // A scoped target is allowed only when it sits in the same container as the
            // automation, e.g. both in X passes but X and Y fails.
            var isInstanceInContainer = mScopedAutomationHelper.IsScoped(instanceId.ToString(), out var instanceContainerId);
            // The instance is external but, we're trying to access something scoped
            if (!isInstanceInContainer)
                return false;

            // When the instance is inside of the container use internal else private
            return containerId == instanceContainerId;
        }
    }
}
