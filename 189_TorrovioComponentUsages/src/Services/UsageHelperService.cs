/*
 * Answers whether components, or a single member of a component, are referenced by any automation,
 * using the usages reported by the navigation service. Each IsComponentUsed overload wraps its
 * component in a one-element array and defers to the matching AreComponentsUsed overload. Those
 * all route to InternalAreComponentsUsed. The overloads without a name output stop at the first
 * usage found. The overloads with a name output gather every distinct automation.
 */
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Component.Usages.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Design.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;
using Torrovio.Design.Models;
using RaltaRix.Automation;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;

namespace Torrovio.Component.Usages.Services
{
    [Service(typeof(IUsageHelperService), ServiceType.Regular, SupportedContainers.Studio)]
    public class UsageHelperService : IUsageHelperService
    {
        public UsageHelperService(IComponentNavigationService compNavigationService, 
            IHierarchyHelperService hierarchyHelperService, 
            IComponentInfoService compInfoService)            
        {
            mCompNavigationService = compNavigationService;
            mHierarchyHelperService = hierarchyHelperService;
            mCompInfoService = compInfoService;
        }

        /// <summary>
        /// Keeps only the usages whose member prototypes match memberInfo and returns their
        /// distinct automation ids. The out value is a deferred LINQ query: the returned bool
        /// enumerates it once, and each later enumeration by the caller re-runs the filter.
        /// </summary>
        public bool IsMemberUsed(IComponent comp, MemberInfo memberInfo, out IEnumerable<ComponentIdentity> automationIds)
        {
            if (comp == null)
                throw new ArgumentNullException("comp");
            if (memberInfo == null)
                throw new ArgumentNullException("memberInfo");

            ComponentIdentity componentRefID = mCompInfoService.GetUniqueId(comp);
            var usages = mCompNavigationService.GetUsages(componentRefID).Where(
                (u) => u.MemberPrototypes != null && u.MemberPrototypes.Any(p => p.Matches(memberInfo, true)));
            automationIds = usages.Select((u) => u.AutomationId).Distinct();
            return automationIds.Any();
        }

        public bool IsComponentUsed(IComponent comp)
        {
            if (comp == null)
                throw new ArgumentNullException("comp");
            return AreComponentsUsed(new IComponent[] { comp });
        }

        public bool IsComponentUsed(IComponent comp, IEnumerable<ComponentIdentity> excludeIds)
        {
            if (comp == null)
                throw new ArgumentNullException("comp");
            return AreComponentsUsed(new IComponent[] { comp }, excludeIds);
        }

        public bool IsComponentUsed(IComponent comp, out string automationNames)
        {
            if (comp == null)
                throw new ArgumentNullException("comp");
            return AreComponentsUsed(new IComponent[] { comp }, out automationNames);
        }

        public bool IsComponentUsed(IComponent comp, IEnumerable<ComponentIdentity> excludeIds, out string automationNames)
        {
            if (comp == null)
                throw new ArgumentNullException("comp");
            return AreComponentsUsed(new IComponent[] { comp }, excludeIds, out automationNames);
        }

        public bool AreComponentsUsed(IEnumerable<IComponent> comps)
        {
            string automationNames;
            return InternalAreComponentsUsed(comps, null, out automationNames, true);
        }

        public bool AreComponentsUsed(IEnumerable<IComponent> comps, IEnumerable<ComponentIdentity> excludeIds)
        {
            string automationNames;
            return InternalAreComponentsUsed(comps, excludeIds, out automationNames, true);
        }

        public bool AreComponentsUsed(IEnumerable<IComponent> comps, out string automationNames)
        {
            return InternalAreComponentsUsed(comps, null, out automationNames, false);
        }

        public bool AreComponentsUsed(IEnumerable<IComponent> comps, IEnumerable<ComponentIdentity> excludeIds, out string automationNames)
        {
            return InternalAreComponentsUsed(comps, excludeIds, out automationNames, false);
        }

        /// <summary>
        /// Walks each component and all of its descendants and checks every usage of each one,
        /// skipping usages from automations in excludeIds. When returnOnFirstMatch is set,
        /// automationNames holds just the first name found, with no line break. Otherwise it holds
        /// one line per distinct automation. Example: C is used by A1, and its child D is used by
        /// A1 and A2, giving "A1" and "A2" on separate lines and true. When nothing is found, the
        /// result is false and automationNames is empty.
        /// </summary>
        protected internal bool InternalAreComponentsUsed(IEnumerable<IComponent> comps, IEnumerable<ComponentIdentity> excludeIds, out string automationNames, bool returnOnFirstMatch)
        {
            if (comps == null)
                throw new ArgumentNullException("comps");
            // A null exclusion list means nothing is excluded.
            if (excludeIds == null)
                excludeIds = new List<ComponentIdentity>();

            List<ComponentIdentity> processedAuto = new List<ComponentIdentity>();
            List<string> foundAutoNames = new List<string>();
            foreach (IComponent comp in comps)
            {
                // The component itself is checked along with its descendants.
                List <IComponent> allChildren = new List<System.ComponentModel.IComponent>() { comp };
                allChildren.AddRange(mHierarchyHelperService.GetAllChildren(comp));

                foreach (IComponent child in allChildren)
                {
                    ComponentIdentity childId = mCompInfoService.GetUniqueId(child);
                    var usages = mCompNavigationService.GetUsages(childId);
                    foreach (ComponentUsage usage in usages)
                    {
                        if (excludeIds.Contains(usage.AutomationId))
                            continue;
                        // processedAuto is only filled on the gathering path, so each automation's
                        // name is added once, however many of its usages occur.
                        if (processedAuto.Contains(usage.AutomationId))
                            continue;

                        if (returnOnFirstMatch)
                        {
                            automationNames = usage.AutomationName;
                            return true;
                        }
                        else
                        {
                            processedAuto.Add(usage.AutomationId);
                            foundAutoNames.Add(usage.AutomationName);
                        }
                    }
                }
            }
            StringBuilder sb = new StringBuilder();
            foreach (string name in foundAutoNames)
                sb.AppendLine(name);

            automationNames = sb.ToString();
            return processedAuto.Count > 0;
        }

        #region Fields

        private readonly IComponentNavigationService mCompNavigationService;
        private readonly IHierarchyHelperService mHierarchyHelperService;
        private readonly IComponentInfoService mCompInfoService;
        #endregion
    }
}
