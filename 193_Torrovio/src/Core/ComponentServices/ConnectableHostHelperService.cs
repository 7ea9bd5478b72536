/*
 * Checks whether an automation id falls within the scope of a component's parent by running an
 * ordered series of tests, returning at the first one that settles the answer. It first compares
 * the id with the parent id, then compares scope strings from the scoped automation helper, then
 * accepts any id when the parent is an unscoped global container, and finally requires the
 * automation id's design component to depend on the parent. The three injected services are only
 * read, and the two key info methods hand their arguments straight to static methods on
 * ConnectableHost.
 */
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using RaltaRix.Automation;
using RaltaRix.Design;
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Torrovio.Core.ComponentServices
{
    /// <summary>
    /// A connectable host helper service to determine if a component is in scope.
    /// </summary>
    [Service(typeof(IConnectableHostHelperService), ServiceType.Singleton, SupportedContainers.ComponentContainer | SupportedContainers.ServiceContainer)]
    public class ConnectableHostHelperService : IConnectableHostHelperService
    {
        /// <summary>
        /// Supplies the scope string for an id, both for the automation id and for the component's
        /// parent id.
        /// </summary>
        private readonly IScopedAutomationHelper mScopedAutomationHelper;
        private readonly IComponentDictionaryService mComponentDictionary;
        /// <summary>
        /// Provides the component's unique id, its design component kind and its connectable scope.
        /// </summary>
        private readonly IComponentInfoService mComponentInfoService;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectableHostHelperService"/> class.
        /// </summary>
        /// <param name="scopedAutomationHelper">The scoped automation helper.</param>
        /// <param name="componentDictionary">The component dictionary.</param>
        /// <param name="componentInfoService">The component information service.</param>
        public ConnectableHostHelperService(IScopedAutomationHelper scopedAutomationHelper, IComponentDictionaryService componentDictionary, IComponentInfoService componentInfoService)
        {
            mScopedAutomationHelper = scopedAutomationHelper;
            mComponentDictionary = componentDictionary;
            mComponentInfoService = componentInfoService;
        }

        /// <summary>
        /// Determines whether the automation id is in scope of the specified component.
        /// </summary>
        /// <param name="component">The component.</param>
        /// <param name="automationId">The automation id to be checked for scope.</param>
        /// <returns>
        /// Returns <c>true</c> if the automation id is in scope of the component; otherwise, returns <c>false</c>.
        /// </returns>
        public bool IsInScope(IComponent component, string automationId)
        {
            // The component is needed to find the parent id against which every later check is
            // made.
            if (component == null)
            {
                throw new ArgumentNullException("component");
            }
            // An empty automation id is rejected with the same ArgumentNullException as a null
            // one.
            if (string.IsNullOrEmpty(automationId))
            {
                throw new ArgumentNullException("automationId");
            }
            // Wrapped in a ComponentIdentity so it can be compared directly with the parent id and
            // used as a dictionary key.
            var automationIdById = new ComponentIdentity(automationId);

            // Every later check is made against the parent id of this unique id, not against the
            // component's own id.
            var compUniqueId = mComponentInfoService.GetUniqueId(component);
            var compParentId = compUniqueId.ParentId;

            //   Let's say that we're checking for membership within a container and the two have not yet been
            // sited because they're created in the order of guest, host.  The guest id could not therefore
            // know anything about its scopes.  But, once we're here checking for server application scoping
            // (at runtime/load-time), everything is just that:  scoped by server applications.  So, if we're
            // checking to see if the automation id is directly contained in the guest, then return true here.
            if (automationIdById == compParentId)
            {
                return true;
            }

            var parentScope = string.Empty;
            // The boolean result is not used; only the written scope string matters, and when it
            // comes back null or empty the global container check below can apply.
            mScopedAutomationHelper.IsScoped(compParentId.ToString(), out parentScope);

            string automationScope;
            // When the automation id itself has a scope, the answer is always decided inside this
            // block. For example, a scope equal to the parent id's string gives true, and a scope
            // equal to the parent's own scope also gives true; any other scope gives false, and
            // the dependency check below is never reached.
            if (mScopedAutomationHelper.IsScoped(automationId, out automationScope))
            {
                if (automationScope == compParentId.ToString())
                {
                    return true;
                }
                return automationScope == parentScope;
            }

            //The componet is part of a scoped component library that is shared across all scopes.
            if (string.IsNullOrEmpty(parentScope) && mComponentInfoService.IsDesignComponentKind(compParentId, DesignComponentKind.GlobalContainer))
            {
                return true;
            }

            // When a guest is sited to its host, its parent id will not have been set,
            // and therefore, it will not be a dependency of the parent.  "parent" = host.  Check to see if it's
            // a container member (i.e., is the automation id a dependency of the guest's parent (host)).
            var parentDVC = mComponentDictionary.GetDesignComponent(automationIdById, true);
            // Looks up the design component for the automation id and tests whether any of its
            // dependencies has the parent's id. The guest's parent id may not be set yet, so
            // membership is judged from the host's dependencies instead.
            if (!parentDVC.ComponentInfo.Dependencies.Any((global::RaltaRix.DesignComponentDependency d) => d.Id == compParentId))
            {
                // With no such dependency the id is out of scope; otherwise the result depends
                // only on the component having a scope other than ConnectableScope.None.
                return false;
            }

            //   The automation id is the guest's parent, so the parent's scope is not checked again.
            // The component is in scope unless it has no scope.
            return mComponentInfoService.GetScope(component) != ConnectableScope.None;
        }

        /// <summary>
        /// Generates the key informations to be used to critical automation e.g. deferred connections.
        /// </summary>
        /// <param name="connectableHost">The container.</param>
        /// <param name="contextId">The context component id.</param>
        /// <returns>Information about keys that are critical for automation.</returns>
        [ExcludeFromCodeCoverage]
        public KeyInfo GenerateKeyInfo(ConnectableHost connectableHost, ComponentIdentity contextId)
        {
            // Adds no logic of its own and returns whatever the static ConnectableHost method
            // produces for the host and context id.
            return ConnectableHost.GenerateKeyInfo(connectableHost, contextId);
        }

        /// <summary>
        /// Sets information about keys that are critical for automation e.g. deferred connections.
        /// </summary>
        /// <param name="connectableHost">The container.</param>
        /// <param name="keyInfos">Information about keys that are critical for automation.</param>
        [ExcludeFromCodeCoverage]
        public void SetKeyInfos(ConnectableHost connectableHost, KeyInfo[] keyInfos)
        {
            // Hands the array, unchanged, to the static ConnectableHost method.
            ConnectableHost.SetKeyInfos(connectableHost, keyInfos);
        }
    }
}
