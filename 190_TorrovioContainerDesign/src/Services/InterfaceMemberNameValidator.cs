/*
 * Checks whether a proposed name for a new container member would clash with a member the
 * container already has. It resolves the container's design component by ID. It then asks the
 * member service for properties, methods and events, and the automation helper for scoped
 * automations. The first clash found decides the error message.
 */
using System;
using System.Linq;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Reflection;

namespace Torrovio.Container.Design.Services
{
    [Service(typeof(IInterfaceMemberNameValidator))]
    public class InterfaceMemberNameValidator : IInterfaceMemberNameValidator
    {
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IMemberService mMemberService;
        private readonly IStudioScopedAutomationHelper mScopedAutomationHelper;

        public InterfaceMemberNameValidator(
            IComponentInfoService componentInfoService,
            IMemberService memberService,
            IStudioScopedAutomationHelper scopedAutomationHelper) 
        {
            mComponentInfoService = componentInfoService;
            mMemberService = memberService;
            mScopedAutomationHelper = scopedAutomationHelper;
        }

        /// <summary>
        /// Returns true with an empty errorMessage only when no clash exists. Comparison ignores
        /// case, so "submit" clashes with an existing "Submit". Properties are checked first, then
        /// methods and scoped automations, then events, so the reported member kind is the first
        /// one that clashes.
        /// </summary>
        public bool IsValidMemberName(string containerId, string name, out string errorMessage)
        {
            // A blank container ID is treated as a caller error and throws, while a blank name is
            // an ordinary validation failure.
            if (string.IsNullOrWhiteSpace(containerId))
            {
                throw new ArgumentNullException(nameof(containerId));
            }
            if (string.IsNullOrWhiteSpace(name))
            {
                errorMessage = "Name cannot be empty.";
                return false;
            }
            var component = mComponentInfoService.GetDesignComponent(new ComponentIdentity(containerId));

            var containerProperties = mMemberService.GetProperties(component, MemberFlags.None, PropertyFlags.None);

            if (containerProperties.Any(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                errorMessage = "A property named " + name + " already exists.";
                return false;
            }

            var containerMethods = mMemberService.GetMethods(component, MemberFlags.None);
            // Scoped automations are resolved to their component names and reported as method
            // clashes, so a new member cannot share a name with one of them.
            var automationIds = mScopedAutomationHelper.GetScopedAutomationIds(component, true);
            var scopedAutomationNames = automationIds.Select(s => mComponentInfoService.GetName(new ComponentIdentity(s)));

            if (containerMethods.Any(m => m.Name.Equals(name, StringComparison.OrdinalIgnoreCase)) ||
                scopedAutomationNames.Any(s => s.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                errorMessage = "A method named " + name + " already exists.";
                return false;
            }

            var containerEvents = mMemberService.GetEvents(component, MemberFlags.None);

            if (containerEvents.Any(e => e.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                errorMessage = "An event named " + name + " already exists.";
                return false;
            }

            errorMessage = string.Empty;
            return true;
        }
    }
}
