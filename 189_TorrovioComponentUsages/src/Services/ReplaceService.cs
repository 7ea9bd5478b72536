/*
 * Replaces the usages of an old component instance with a new one across automations, and checks
 * beforehand whether such a swap is possible. ReplaceUsages first groups the usages by the
 * automation that holds them (GetReplaceHosts). For each automation whose designer is open, it
 * edits the live automation through its designer with undo turned off. For a closed automation, it
 * hands the file path to the replace helper, which rewrites it on disk. For each automation where
 * at least one host succeeded, it adds a dependency on the new instance's designer. Finally it
 * raises Replaced with the per-host results.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;
using RaltaRix.Reflection;
using RaltaRix.Utils.Extensions;
using Torrovio.Component.Usages.Models;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Component.Usages.Services
{
    [Service(typeof(IReplaceService), ServiceType.Regular, SupportedContainers.Studio)]
    internal class ReplaceService : IReplaceService
    {
        public event EventHandler<ReplaceEventArgs> Replaced;

        public ReplaceService(
            IComponentDictionaryService componentDictionaryService,
            IDesignerIndexService designerIndexService,
            ILogger logger,
            IReplaceUsageHelperService replaceUsageHelperService,
            IWorkspaceIndexService workspaceIndexService,
            IHierarchyHelperService hierarchyHelperService,
            IDesignComponentDependenciesService designComponentDependenciesService,
            IMemberService memberService)
        {
            mComponentDictionaryService = componentDictionaryService;
            mDesignerIndexService = designerIndexService;
            mLogger = logger;
            mReplaceUsageHelperService = replaceUsageHelperService;
            mWorkspaceIndexService = workspaceIndexService;
            mHierarchyHelperService = hierarchyHelperService;
            mDesignComponentDependenciesService = designComponentDependenciesService;
            mMemberService = memberService;
        }

        #region IReplaceService implementation

        /// <summary>
        /// Throws ArgumentNullException for an empty usage set as well as a null one; returns one
        /// result per host that was attempted.
        /// </summary>
        public IEnumerable<ReplaceResult> ReplaceUsages(IEnumerable<ComponentUsage> usages, ComponentIdentity oldInstanceId, ComponentIdentity newInstanceId)
        {
            if (usages == null || !usages.Any())
                throw new ArgumentNullException("usages");
            if (ComponentIdentity.IsNullOrEmpty(oldInstanceId))
                throw new ArgumentNullException("oldInstanceId");
            if (ComponentIdentity.IsNullOrEmpty(newInstanceId))
                throw new ArgumentNullException("newInstanceId");

            var results = new List<ReplaceResult>();
            ComponentIdentity destinationDesignerId;
            // destinationDesignerId is the unique id of the design component that owns the new
            // instance; later steps add it as a dependency of each automation that changed.
            var replaceHosts = this.GetReplaceHosts(usages, newInstanceId, out destinationDesignerId);
            // The dictionary is empty when every usage lacked member prototypes; the method then
            // returns an empty list, and Replaced is not raised.
            if (replaceHosts.Count == 0) return results;

            foreach (var sample1 in replaceHosts)
            {
                var usedInDesignerId = sample1.Key;
                // Set once any host in this automation is replaced, so that AddDependencies runs
                // at most once per automation.
                bool dependenciesAdded = false;

                var list = sample1.Value;

                // An open designer holds the automation in memory, so that copy is edited;
                // otherwise the file on disk is edited.
                if (this.mDesignerIndexService.IsDesignerOpen(usedInDesignerId.ToString()))
                {
                    var ab = this.mComponentDictionaryService.Get(usedInDesignerId, true) as Automator;
                    if (ab != null)
                    {
                        var abAutomationDesigner = ab.Site.GetService<IAutomationDesigner>(true);
                        var abUndoEngineService = ab.Site.GetService<IUndoEngineService>(true);
                        var enabled = true;
                        try
                        {
                            // The previous Enabled value is saved before undo is turned off; the
                            // finally block puts it back even if an exception escapes the loop.
                            enabled = abUndoEngineService.Enabled;
                            abUndoEngineService.Enabled = false;
                            foreach (var samples in list)
                            {
                                var replaced = false;
                                // Each host is tried on its own; an exception is caught and
                                // recorded as a failed result, so the remaining hosts are still
                                // processed.
                                try
                                {
                                    abAutomationDesigner.Replace(samples, newInstanceId, false);
                                    replaced = true;
                                    dependenciesAdded = true;
                                }
                                catch
                                {
                                    replaced = false;
                                }
                                results.Add(new ReplaceResult() { IsSuccessful = replaced, ConnectableHostId = samples });
                            }
                        }
                        finally
                        {
                            abUndoEngineService.Enabled = enabled;
                        }
                    }
                    else
                    {
                        // No results are added for this automation's hosts, so they are absent
                        // from the returned list rather than reported as failed.
                        mLogger.LogError<ReplaceService>(StudioLoggerConsts.COMPONENT_USAGES, $"Failed to replace usages in {usedInDesignerId}. Component is not an automation.");
                    }
                }
                else
                {
                    var path = this.mWorkspaceIndexService.GetFileById(usedInDesignerId.ToString()).Path;
                    // The helper returns a map from host id to success, and every entry becomes a
                    // result. Example: h1 → false and h2 → true gives two results, and
                    // dependenciesAdded becomes true.
                    var dictionary = this.mReplaceUsageHelperService.Replace(path, oldInstanceId, newInstanceId, list);
                    dictionary.ForEach<KeyValuePair<ComponentIdentity, bool>>(r => results.Add(new ReplaceResult() { IsSuccessful = r.Value, ConnectableHostId = r.Key }), false);
                    dependenciesAdded = dictionary.Any(p => p.Value);
                }

                if (dependenciesAdded)
                {
                    // The automation's component is fetched again from the dictionary service. The
                    // new instance's designer id is added as one dependency, whether one host or
                    // many succeeded.
                    mDesignComponentDependenciesService.AddDependencies((mComponentDictionaryService.Get(usedInDesignerId, true) as IDesignComponent), new string[] { destinationDesignerId.ToString() });
                }
            }
            // Raised when any result exists, even if every result is unsuccessful.
            if (results.Count > 0)
            {
                this.Replaced?.Invoke(this, new ReplaceEventArgs(oldInstanceId, newInstanceId, results));
            }
            return results;
        }

        /// <summary>
        /// Checks that the new instance matches the old one's clone context count and exposes a
        /// member matching every prototype each usage refers to.
        /// </summary>
        public bool CanReplace(IEnumerable<ComponentUsage> usages, ComponentIdentity oldInstanceId, ComponentIdentity newInstanceId)
        {
            if (usages == null)
                throw new ArgumentNullException("usages");
            if (ComponentIdentity.IsNullOrEmpty(oldInstanceId))
                throw new ArgumentNullException("oldInstanceId");
            if (ComponentIdentity.IsNullOrEmpty(newInstanceId))
                throw new ArgumentNullException("newInstanceId");
            // Empty usages return false here, after the identity checks, while ReplaceUsages
            // throws on them.
            if (!usages.Any())
                return false;

            IComponent component1 = mComponentDictionaryService.Get(oldInstanceId, true);
            IComponent component2 = mComponentDictionaryService.Get(newInstanceId, true);

            var cloneCtx1 = mHierarchyHelperService.GetCloneContextIds(component1);
            var cloneCtx2 = mHierarchyHelperService.GetCloneContextIds(component2);

            // A different number of clone context ids rejects every usage, whatever the members.
            if (cloneCtx1.Count() != cloneCtx2.Count())
            {
                mLogger.LogDebug<ReplaceService>(StudioLoggerConsts.COMPONENT_USAGES, $"Can't replace any usages of {oldInstanceId}. Key infos don't match.");
                return false;
            }
            // The new instance's members are fetched once. Every prototype of every usage must
            // match at least one of them, and the first miss returns false.
            IEnumerable<MemberInfo> members = this.mMemberService.GetMembers(component2);
            foreach (ComponentUsage usage in usages)
            {
                // A usage without prototypes is only logged and skipped, not rejected, so a set
                // made only of such usages returns true.
                if (usage.MemberPrototypes == null || !usage.MemberPrototypes.Any())
                {
                    mLogger.LogDebug<ReplaceService>(StudioLoggerConsts.COMPONENT_USAGES, $"Can't replace usage, host ID: {usage.ConnectableHostId}. No member prototypes.");
                    continue;
                }
                foreach (var prototype in usage.MemberPrototypes)
                {
                    if (!members.Any(m => prototype.Matches(m, true, true)))
                        return false;
                }
            }
            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Groups the host ids by the automation id of each usage, keeping the order in which they
        /// arrive. Duplicate host ids within one automation are kept. Usages without member
        /// prototypes are logged as errors and left out.
        /// </summary>
        private Dictionary<ComponentIdentity, List<ComponentIdentity>> GetReplaceHosts(IEnumerable<ComponentUsage> usages, ComponentIdentity newId, out ComponentIdentity destinationDesignerId)
        {
            var dictionary = new Dictionary<ComponentIdentity, List<ComponentIdentity>>();
            IComponent component = this.mComponentDictionaryService.Get(newId, true);
            // The destination is read from the site of the new instance, which must therefore be
            // in the component dictionary.
            destinationDesignerId = component.Site.GetService<IDesignComponent>(true).UniqueId;
            foreach (ComponentUsage usage in usages)
            {
                if (usage.MemberPrototypes == null || !usage.MemberPrototypes.Any())
                {
                    mLogger.LogError<ReplaceService>(StudioLoggerConsts.COMPONENT_USAGES, $"Failed to replace usage, host ID: {usage.ConnectableHostId}. No member prototypes.");
                    continue;
                }

                List<ComponentIdentity> list;
                if (dictionary.TryGetValue(usage.AutomationId, out list))
                {
                    list.Add(usage.ConnectableHostId);
                }
                else
                {
                    dictionary[usage.AutomationId] = new List<ComponentIdentity> { usage.ConnectableHostId };
                }
            }
            return dictionary;
        }



        #endregion

        #region Fields

        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly ILogger mLogger;
        private readonly IReplaceUsageHelperService mReplaceUsageHelperService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IHierarchyHelperService mHierarchyHelperService;
        private readonly IDesignComponentDependenciesService mDesignComponentDependenciesService;
        private readonly IMemberService mMemberService;
        #endregion
    }
}
