/*
 * Answers which automation components belong to a scoped container, and which container a
 * component lives in. On first use it scans every project file id, keeps those whose design type
 * carries ScopedContainerAttribute, and treats every design component in the same directory as
 * belonging to that container. Automations in the container are split into public (external) and
 * private lists. Results are cached for the life of the instance, which is transient, so each
 * resolved helper scans once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using RaltaRix.Design;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Core.ComponentServices
{
    [Service(typeof(IScopedAutomationHelper), ServiceType.Transient,
        SupportedContainers.Designer | SupportedContainers.Runtime)]
    public class ScopedAutomationHelper : IScopedAutomationHelper
    {
        /// <summary>
        /// Set only after every container has been processed, so the scan is not repeated by later
        /// calls.
        /// </summary>
        private bool mContainersProcessed;
        /// <summary>
        /// Maps each design component id found in a container's directory, automation or not, to
        /// that container's id.
        /// </summary>
        private readonly Dictionary<string, string> mContainerIdFromDesignCompId = new Dictionary<string, string>();
        /// <summary>
        /// Container id to the automation ids marked external; the private map below holds the
        /// non-external ones.
        /// </summary>
        private readonly Dictionary<string, IEnumerable<string>> mPublicAutomationIdsFromContainerId = new Dictionary<string, IEnumerable<string>>();
        private readonly Dictionary<string, IEnumerable<string>> mPrivateAutomationIdsFromContainerId = new Dictionary<string, IEnumerable<string>>();
        private readonly IProjectContentService mProjectContentService;
        private readonly IDesignComponentHelperService mDesignComponentHelper;
        private readonly IComponentInfoReader mComponentInfoReader;

        public ScopedAutomationHelper(IProjectContentService projectContentService,
            IDesignComponentHelperService designComponentHelper, IComponentInfoReader componentInfoReader)
        {
            mProjectContentService = projectContentService;
            mDesignComponentHelper = designComponentHelper;
            mComponentInfoReader = componentInfoReader;
        }

        public IEnumerable<string> GetScopedAutomationIds(IComponent designComponent, bool includePrivate)
        {
            if (designComponent == null) throw new ArgumentNullException("designComponent");
            // The component must implement IDesignComponent, since its UniqueId string is the
            // lookup key.
            return GetScopedAutomationIds(((IDesignComponent) designComponent).UniqueId.ToString(), includePrivate);
        }

        public IEnumerable<string> GetScopedAutomationIds(string designComponentId, bool includePrivate)
        {
            if (string.IsNullOrEmpty(designComponentId)) throw new ArgumentNullException("designComponentId");
            EnsureInitialized();
            // A new list is built on each call, public ids first, then private ones; an unknown
            // container id yields an empty list.
            var allMatches = new List<string>();
            IEnumerable<string> publicMatches;
            if (mPublicAutomationIdsFromContainerId.TryGetValue(designComponentId, out publicMatches))
                allMatches.AddRange(publicMatches);

            if (!includePrivate)
            {
                return allMatches;
            }
            IEnumerable<string> privateMatches;
            if (mPrivateAutomationIdsFromContainerId.TryGetValue(designComponentId, out privateMatches))
                allMatches.AddRange(privateMatches);

            return allMatches;
        }

        public bool IsScoped(string componentId)
        {
            string containerId;
            return IsScoped(componentId, out containerId);
        }

        public bool IsScoped(string componentId, out string containerId)
        {
            if (string.IsNullOrEmpty(componentId)) throw new ArgumentNullException("componentId");
            EnsureInitialized();
            
            // componentId may be the parent id
            var lookupId = new ComponentIdentity(componentId).ParentId.ToString();
            // The lookup uses the ParentId form of the given id, so a child id resolves through
            // its parent's entry.
            string localContainerId;
            if (mContainerIdFromDesignCompId.TryGetValue(lookupId, out localContainerId))
            {
                containerId = localContainerId;
                return true;
            }
            containerId = null;
            return false;
        }

        /// <summary>
        /// Reads the design component type through the helper and checks for
        /// ScopedContainerAttribute, including inherited attributes.
        /// </summary>
        private bool IsScopedContainer(ComponentIdentity designCompId)
        {
            // load type through application domain
            var type = mDesignComponentHelper.GetDesignComponentType(designCompId, true);
            // they asked for a design component, they'll get a design component type
            return type.GetCustomAttributes(typeof(ScopedContainerAttribute), true).Any();
        }

        /// <summary>
        /// Only components whose design type is exactly Automator count; subclasses do not match.
        /// </summary>
        private bool IsAutomation(ComponentIdentity designCompId)
        {
            // load type through application domain
            var type = mDesignComponentHelper.GetDesignComponentType(designCompId, true);
            // they asked for a design component, they'll get a design component type
            return typeof(global::RaltaRix.Automation.Automator) == type;
        }

        private void EnsureInitialized()
        {
            // The lock serializes the first scan so concurrent callers do not fill the
            // dictionaries twice.
            lock (mContainerIdFromDesignCompId)
            {
                if (mContainersProcessed) return;

                // Container candidates come from all file ids, and each one is type-checked, which
                // loads its design type.
                var allIds = mProjectContentService.GetFileIds(true);
                var filteredIds = allIds.Where(id => IsScopedContainer(new ComponentIdentity(id)));
                var containerIds = filteredIds.Distinct();

                foreach (var containerId in containerIds)
                {
                    var autoIds = new List<string>();
                    mPublicAutomationIdsFromContainerId.Add(containerId, autoIds);
                    var privAutoIds = new List<string>();
                    mPrivateAutomationIdsFromContainerId.Add(containerId, privAutoIds);

                    string path;
                    // A container without a resolvable path aborts the whole scan with an
                    // ApplicationException.
                    if (!mProjectContentService.TryGetPathById(containerId, out path))
                        throw new ApplicationException("Could not find path for file id: '" + containerId + "'");
                    var containerDir = Path.GetDirectoryName(path);
                    // Every id under the container file's directory counts as inside the
                    // container; the true flag is passed to the directory lookup as given.
                    var idsInContainerDir = mProjectContentService.GetIdsInDirectory(containerDir, true);
                    var containerCompIds = idsInContainerDir.Select(id => new ComponentIdentity(id));

                    foreach (var designCompId in containerCompIds)
                    {
                        // skip design component that is the container
                        if (designCompId == new ComponentIdentity(containerId)) continue;
                        // skip non-design components
                        if (!mProjectContentService.IsDesignComponent(designCompId.ToString())) continue;
                        
                        // Non-automation design components are still mapped to the container
                        // below, so IsScoped reports them too.
                        if (IsAutomation(designCompId))
                        {
                            // get IsExternal from ComponentDescriptionAttribute since we don't want to
                            // load the assembly data here otherwise
                            var isExternal = mComponentInfoReader.GetIsExternal(designCompId);
                            if (isExternal) autoIds.Add(designCompId.ToString());
                            else privAutoIds.Add(designCompId.ToString());
                        }

                        // add mapping from automation id to container id
                        mContainerIdFromDesignCompId[designCompId.ToString()] = containerId;
                    }
                }
                mContainersProcessed = true;
            }
        }
    }
}
