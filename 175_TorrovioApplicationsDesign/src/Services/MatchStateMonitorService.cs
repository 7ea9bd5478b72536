/*
 * Keeps match states consistent as the designer edits components. Initialize, run at startup,
 * subscribes to the global component change service, and no event is handled before then. When an
 * IMatchStateControl is being removed, its unique id is removed from its own match states and from
 * every ancestor that is also an IMatchStateControl. When a component's MatchStates string
 * changes, both versions are deserialized. Each state whose friendly name changed is passed to the
 * match state change service, which refreshes open designers.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Applications.Models;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;

namespace Torrovio.Applications.Design.Services
{
    [Service(typeof(IMatchStateMonitorService), ServiceType.Singleton, SupportedContainers.Studio)]
    public class MatchStateMonitorService : IMatchStateMonitorService, IStartupInitialization
    {
        private readonly IHierarchyHelperService mHierarchyHelperService;
        private readonly IGlobalComponentChangeService mGlobalComponentChangeService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly ISerializerService mSerializerService;
        private readonly IMatchStateChangeService mMatchStateChangeService;

        public MatchStateMonitorService(IHierarchyHelperService hierarchyHelperService, IGlobalComponentChangeService globalComponentChangeService, IComponentInfoService componentInfoService, ISerializerService serializerService, IMatchStateChangeService matchStateChangeService)
        {
            mHierarchyHelperService = hierarchyHelperService;
            mGlobalComponentChangeService = globalComponentChangeService;
            mComponentInfoService = componentInfoService;
            mSerializerService = serializerService;
            mMatchStateChangeService = matchStateChangeService;
        }

        /// <inheritdoc />
        public void Initialize()
        {
            mGlobalComponentChangeService.ComponentRemoving += ComponentRemoving_RemoveMatchState;
            mGlobalComponentChangeService.ComponentChanged += GlobalComponentChangeService_OnComponentChanged;
        }

        private void ComponentRemoving_RemoveMatchState(object sender, ComponentEventArgs args)
        {
            IComponent component = args.Component;
            var matchStateControl = args.Component as IMatchStateControl;
            if (matchStateControl == null)
            {
                return;
            }

            string id = mComponentInfoService.GetUniqueId(args.Component).ToString();
            matchStateControl.RemoveMatchState(id);

            //walk up the tree beyond the first parent as somesteps are connected to objects but are added to a different parent i.e LoggedIn is an adapter property but is added to the application
            IComponent parent = mHierarchyHelperService.GetParent(component);
            // Ancestors that are not IMatchStateControl are passed over, but the walk continues up
            // to the root, where GetParent returns null.
            while (parent != null)
            {
                if (parent is IMatchStateControl matchStateObject)
                {
                    matchStateObject.RemoveMatchState(id);
                }

                parent = mHierarchyHelperService.GetParent(parent);
            }
        }

        private void GlobalComponentChangeService_OnComponentChanged(object sender, ComponentChangedEventArgs e)
        {
            string memberName = e.Member?.Name;
            if (memberName != "MatchStates")
            {
                return;
            }

            //if they are not diffrent stop processing
            if (e.OldValue == e.NewValue)
            {
                return;
            }

            if (!(e.Component is IComponent))
            {
                return;
            }

            var prevMatchStates = e.OldValue as string;
            var newMatchStates = e.NewValue as string;
            // A blank old or new string leaves nothing to compare, so no rename is reported.
            if (string.IsNullOrWhiteSpace(prevMatchStates) || string.IsNullOrWhiteSpace(newMatchStates))
            {
                return;
            }

            var prevMatchStateDictionary = mSerializerService.Deserialize<MatchStateDictionary>(prevMatchStates);

            if (prevMatchStateDictionary.MatchStates.Count == 0)
            {
                return;
            }

            var newMatchStateDictionary = mSerializerService.Deserialize<MatchStateDictionary>(newMatchStates);

            if (newMatchStateDictionary.MatchStates.Count == 0)
            {
                return;
            }

            // Only states present in both versions with the same Id but a different FriendlyName
            // are reported; added or removed states are ignored. For example, old [{k1, Open},
            // {k2, Closed}] and new [{k1, Opened}] give one call for k1, using k1's CompId from
            // the old version.
            foreach (RootMatchState state in prevMatchStateDictionary.MatchStates)
            {
                string id = state.Id;
                if (string.IsNullOrWhiteSpace(id))
                {
                    continue;
                }

                RootMatchState val = newMatchStateDictionary
                    .MatchStates
                    .FirstOrDefault(kv => kv.Id == id);
                if (val == null || val.FriendlyName == state.FriendlyName)
                {
                    continue;
                }

                mMatchStateChangeService.MatchStateRenamed(new ComponentIdentity(state.CompId), state.Id);
            }
        }
    }
}
