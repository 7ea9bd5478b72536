/*
 * Listens for component and member changes once Initialize has subscribed it, and re-announces
 * changes to automation components as member notifications against the scoped container that holds
 * them. Each handler checks that the change concerns an automation design component, resolves the
 * container id through the scoped-automation helper and stops when there is none, then wraps the
 * automation's first dynamic method in an EntryPointMethodInfo. The resulting rename, removal or
 * change is reported back through the same member change service, with the container identity as
 * the target.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;

namespace Torrovio.Automation.Design.Services
{
    [Service(typeof(IScopedMethodChangeMonitor), ServiceType.Singleton, SupportedContainers.Studio)]
    public class ScopedMethodChangeMonitor : IScopedMethodChangeMonitor, IStartupInitialization
    {
        private readonly IMemberChangeService mMemberChangeService;
        private readonly IStudioScopedAutomationHelper mScopedAutomationHelper;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IReflectorService mReflectorService;
        private readonly IDIProvider mDiProvider;
        private readonly IGlobalComponentChangeService mComponentChangeService;

        public ScopedMethodChangeMonitor(
            IMemberChangeService memberChangeService,
            IStudioScopedAutomationHelper scopedAutomationHelper,
            IComponentInfoService componentInfoService,
            IReflectorService reflectorService,
            IDIProvider diProvider,
            IGlobalComponentChangeService componentChangeService)
        {
            mMemberChangeService = memberChangeService;
            mScopedAutomationHelper = scopedAutomationHelper;
            mComponentInfoService = componentInfoService;
            mReflectorService = reflectorService;
            mDiProvider = diProvider;
            mComponentChangeService = componentChangeService;
        }

        /// <summary>
        /// Must run before any events are observed; nothing is subscribed in the constructor, and
        /// nothing in this class unsubscribes.
        /// </summary>
        public void Initialize()
        {
            mMemberChangeService.MemberChanged += MemberChangeService_MemberChanged;
            mMemberChangeService.MemberRemoved += MemberChangeService_MemberRemoved;

            mComponentChangeService.ComponentChanged += ComponentChangeService_ComponentChanged;
        }

        #region Events

        /// <summary>
        /// Reacts only to edits of the Name or IsExternal property on an automation component that
        /// lives in a scoped container and exposes at least one dynamic method.
        /// </summary>
        private void ComponentChangeService_ComponentChanged(object sender, ComponentChangedEventArgs e)
        {
            if (e.Member == null) return;

            var designComponent = e.Component as IComponent;
            if (designComponent is null) return;

            if (e.Member.Name != "Name"
                && e.Member.Name != "IsExternal") return;

            var designComponentUniqueId = mComponentInfoService.GetUniqueId(designComponent);

            if (!mComponentInfoService.IsDesignComponentKind(designComponentUniqueId, DesignComponentKind.Automation)) return;

            var scope = mComponentInfoService.GetDesignComponent(designComponentUniqueId);
            var containerId = mScopedAutomationHelper.GetScopedContainerId(designComponentUniqueId.ToString());
            if (string.IsNullOrEmpty(containerId)) return;

            var automationMethod = mReflectorService.GetDynamicMethods(scope).FirstOrDefault();
            if (automationMethod == null) return;

            var automationName = mComponentInfoService.GetName(scope);
            // This entry point carries the current name and stands for the automation after the
            // change.
            var ownerEntryMethodInfo = new EntryPointMethodInfo(automationMethod, automationName, designComponentUniqueId, mDiProvider);

            // A rename is reported only for external automations, and the old entry point is
            // rebuilt with the previous name. For example, Name changing from "Login" to "SignIn"
            // reports both names and both entry points.
            if (e.Member.Name == "Name" && scope.ComponentInfo.IsExternal)
            {
                var oldMethodEntryPointMethodInfo =
                    new EntryPointMethodInfo(automationMethod, (string)e.OldValue, designComponentUniqueId, mDiProvider);

                mMemberChangeService.OnMemberRenamed(
                    (string)e.OldValue, (string)e.NewValue, ownerEntryMethodInfo, oldMethodEntryPointMethodInfo, new ComponentIdentity(containerId));
            }
            else if (e.Member.Name == "IsExternal" && !((bool)e.NewValue))
            {
                // Turning IsExternal off reports the automation's entry point as removed from its
                // container; turning it on raises nothing from this handler.
                mMemberChangeService.OnMemberRemoved(ownerEntryMethodInfo, new ComponentIdentity(containerId), null);
            }
        }

        /// <summary>
        /// Forwards the removal of a method on an automation design component as the removal of
        /// that entry point from its container, whether or not the automation is external.
        /// </summary>
        private void MemberChangeService_MemberRemoved(object sender, MemberEventArgs e)
        {
            if (!mComponentInfoService.IsDesignComponent(e.InstanceUniqueId))
            {
                return;
            }

            if (!mComponentInfoService.IsDesignComponentKind(e.InstanceUniqueId, DesignComponentKind.Automation))
            {
                return;
            }

            // Only method removals matter; properties and other members are ignored.
            var memberInfo = e.MemberInfo as MethodInfo;
            if (memberInfo == null) return;

            var containerId = mScopedAutomationHelper.GetScopedContainerId(e.InstanceUniqueId.ToString());
            if (string.IsNullOrEmpty(containerId)) return;

            var ownerName = mComponentInfoService.GetName(e.InstanceUniqueId);
            var ownerMemberInfo = new EntryPointMethodInfo(memberInfo, ownerName, e.InstanceUniqueId, mDiProvider);
            mMemberChangeService.OnMemberRemoved(ownerMemberInfo, new ComponentIdentity(containerId), null);
        }

        /// <summary>
        /// Re-raises a member change on an external automation as a change of its entry point in
        /// the container, passing the same object as both the old and the new info.
        /// </summary>
        private void MemberChangeService_MemberChanged(object sender, MemberChangedEventArgs e)
        {
            if (!mComponentInfoService.IsDesignComponent(e.InstanceUniqueId))
            {
                return;
            }

            if (!mComponentInfoService.IsDesignComponentKind(e.InstanceUniqueId, DesignComponentKind.Automation))
            {
                return;
            }

            var scope = mComponentInfoService.GetDesignComponent(e.InstanceUniqueId);
            if (!scope.ComponentInfo.IsExternal)
            {
                return;
            }

            var containerId = mScopedAutomationHelper.GetScopedContainerId(e.InstanceUniqueId.ToString());
            if (string.IsNullOrEmpty(containerId)) return;

            // Only the first dynamic method is used; an automation with none produces no
            // notification.
            var automationMethod = mReflectorService.GetDynamicMethods(scope).FirstOrDefault();
            if (automationMethod != null)
            {
                var automationName = mComponentInfoService.GetName(e.InstanceUniqueId);
                var automationEntryMethodInfo = new EntryPointMethodInfo(automationMethod, automationName, e.InstanceUniqueId, mDiProvider);

                mMemberChangeService.OnMemberChanged(automationEntryMethodInfo, automationEntryMethodInfo, new ComponentIdentity(containerId));
            }
        }

        #endregion Events
    }
}
