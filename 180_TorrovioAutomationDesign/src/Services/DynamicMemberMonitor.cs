/*
 * Removes designer components that depend on a member once that member is removed from an
 * instance. The constructor subscribes to the member change service's MemberRemoved event and
 * Initialize does nothing, so the subscription exists as soon as the singleton is built. For each
 * usage of the changed instance, the handler applies a chain of skip rules. It destroys the using
 * host component through its designer host only when every rule lets it through.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.DynamicMembers;

namespace Torrovio.Automation.Design.Services
{
    [Service(typeof(IDynamicMemberMonitor), ServiceType.Singleton, SupportedContainers.Studio)]
    public class DynamicMemberMonitor : IDynamicMemberMonitor, IStartupInitialization
    {
        private readonly IComponentNavigationService mCompNavigationService;
        private readonly IComponentDictionaryService mCompDictionary;
        private readonly IDesignerIndexService mDesignerIndexService;

        public DynamicMemberMonitor(IComponentNavigationService compNavigationService, IMemberChangeService memberChangeService, IComponentDictionaryService compDictionary, IDesignerIndexService designerIndexService)
        {
            mCompNavigationService = compNavigationService;
            mCompDictionary = compDictionary;
            mDesignerIndexService = designerIndexService;

            memberChangeService.MemberRemoved += MemberChangeService_MemberRemoved;
        }

        public void Initialize()
        {
        }

        private void MemberChangeService_MemberRemoved(object sender, MemberEventArgs e)
        {
            // When the lookup gives no param host, isParamHost stays false and the property rule
            // further down cannot skip on it.
            var beingChanged = mCompDictionary.Get<IConnectableHost>(e.InstanceUniqueId, false);
            var isParamHost = beingChanged is IParamHost;

            var usages = mCompNavigationService.GetUsages(e.InstanceUniqueId);

            foreach (var usage in usages)
            {
                // Only usages inside an automation whose designer is open are handled; usages in
                // closed designers are left untouched.
                if (!mDesignerIndexService.IsDesignerOpen(usage.AutomationId.ToString()))
                {
                    continue;
                }

                var usingHost = mCompDictionary.Get<IConnectableHost>(usage.ConnectableHostId, false);
                if (usingHost == null)
                {
                    continue;
                }

                // Hosts that are not bound to an instance are never destroyed here.
                if (!usingHost.BoundToInstance)
                {
                    continue;
                }

                // When the removed member belongs to the automation itself, only entry point and
                // automator hosts are considered; other hosts in that automation are kept.
                if (e.InstanceUniqueId == usage.AutomationId && usingHost.InstanceType != typeof(EntryPoint) && usingHost.InstanceType != typeof(Automator))
                {
                    continue;
                }

                if (e.InstanceUniqueId == usingHost.InstanceUniqueId && usingHost.InstanceType == typeof(Automator))
                {
                    // While an undo is running on the removed member's site, an automator host
                    // bound to that same instance is kept rather than destroyed.
                    var undoService = ((IComponent)e.MemberProvider).Site.GetService<IUndoEngineService>(false);
                    if (undoService?.UndoInProgress == true)
                    {
                        continue;
                    }
                }

                // A host whose member is of a different kind than the removed one is kept, for
                // example a method host when a property was removed.
                if (usingHost.MemberInfo != null && usingHost.MemberInfo.MemberType != e.MemberInfo.MemberType)
                {
                    continue;
                }

                if (e.MemberInfo.MemberType == MemberTypes.Property)
                {
                    // For a removed property, method hosts and param hosts are never destroyed.
                    // The host type may also opt out through MemberRemovedBehavior with
                    // AllowRemoval false, and hosts bound to more than one property are kept.
                    if(usingHost is IConnectableMethod || usingHost is IParamHost)
                    {
                        continue;
                    }

                    var attribute = usingHost.InstanceType?.GetCustomAttribute<MemberRemovedBehaviorAttribute>();
                    if (attribute?.AllowRemoval == false || usingHost is IConnectableProperties && usingHost.MemberInfos.Length > 1)
                    {
                        continue;
                    }

                    // Because && binds tighter than ||, this skips in two cases: a single-property
                    // host when the changed instance is a param host, or any host whose first
                    // member name differs from the removed property's name.
                    if (usingHost is IConnectableProperties && usingHost.MemberInfos.Length == 1 && isParamHost || e.MemberInfo.Name != usingHost.MemberInfos[0].Name)
                    {
                        continue;
                    }
                }

                if (e.MemberInfo.MemberType == MemberTypes.Event)
                {
                    // Removed events follow only the opt-out attribute; there is no name or count
                    // check for them.
                    var eventAttribute = usingHost.InstanceType?.GetCustomAttribute<MemberRemovedBehaviorAttribute>();
                    if (eventAttribute?.AllowRemoval == false)
                    {
                        continue;
                    }
                }

                // A removed dynamic method affects only a method host whose MethodInfo it matches;
                // other removals skip this check.
                if (e.MemberInfo is DynamicMethodInfo dynamicMethodInfo && usingHost.MemberInfo is MethodInfo methodInfo && !dynamicMethodInfo.Matches(methodInfo, true))
                {
                    continue;
                }

                // Reached only when no rule above skipped; the host is destroyed through the
                // designer host of its own site.
                var host = ((IComponent)usingHost).Site.GetService<IDesignerHost>(true);
                host.DestroyComponent((IComponent)usingHost);
            }
        }
    }
}
