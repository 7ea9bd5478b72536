/*
 * Decides whether a member on an automation or automation set gets comparison priority. The checks
 * run from broad to specific. Non-components and other component kinds are rejected. Scoped
 * property, redirected property and scoped event infos always pass. An entry point method passes
 * only when the scoped automation helper says its target automation is scoped to this component.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Torrovio.Automation.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.ScopedMembers.MemberInfos;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Studio.Shared.Extensions;
using RaltaRix.Automation;
using RaltaRix.Design;

namespace Torrovio.Automation.Design.Services
{
    [Service(typeof(IComparisonPriorityService), ServiceType.Transient, SupportedContainers.Studio)]
    public class ComparisonPriorityService : IComparisonPriorityService
    {
        private readonly IComponentInfoService mComponentInfoService;
        /// <summary>
        /// Matched against the member's exact runtime type with Contains, so a subclass of one of
        /// these types does not pass this check.
        /// </summary>
        private readonly IEnumerable<Type> mScopedTypes = new[] { typeof(ScopedPropertyInfo), typeof(RedirectedPropertyInfo), typeof(ScopedEventInfo) };
        private readonly IStudioScopedAutomationHelper mScopedAutomationHelper;

        public ComparisonPriorityService(IComponentInfoService componentInfoService, IStudioScopedAutomationHelper scopedAutomationHelper)
        {
            mComponentInfoService = componentInfoService;
            mScopedAutomationHelper = scopedAutomationHelper;
        }

        public bool GetComparePriority(object instance, MemberInfo memberInfo)
        {
            if (memberInfo == null)
            {
                throw new ArgumentNullException(nameof(memberInfo));
            }

            if (!(instance is IDesignComponent component))
            {
                return false;
            }

            var componentKind = mComponentInfoService.GetDesignComponentKind(component);
            // Only the Automation and AutomationSet kinds continue; any other kind yields false
            // before the member is looked at.
            if (!componentKind.In(DesignComponentKind.Automation, DesignComponentKind.AutomationSet))
            {
                return false;
            }

            if (mScopedTypes.Contains(memberInfo.GetType()))
            {
                return true;
            }

            switch (memberInfo)
            {
                case EntryPointMethodInfo entryPointMethodInfo:
                    // Both ids are passed as strings: the entry point's target automation id and
                    // the component's own id.
                    return mScopedAutomationHelper.IsScopedToContainer(entryPointMethodInfo.EntryPointAutomationId.ToString(), component.Id.ToString());
                default:
                    // Any other member type, including other method infos, gets no priority.
                    return false;
            }
        }
    }
}
