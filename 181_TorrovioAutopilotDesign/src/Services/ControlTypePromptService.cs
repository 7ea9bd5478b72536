/*
 * Builds prompt text that lists the properties, methods, events and wait-on events of application
 * control types. It can work from the control types named on automation steps, or from every
 * descendant component of given applications. Both public overloads gather a set of (control type
 * name, technology config) pairs and pass it to GetUniqueControlTypePrompt. The set treats pairs
 * as equal when the names match ignoring case and the configs have the same runtime type. For each
 * pair, the mapping is looked up by name, members from its BaseClass chain are merged in with
 * exclusions applied, and one text section is rendered per control type.
 */
using System;
using System.ComponentModel;
using System.Linq;
using Torrovio.Autopilot.Design.ResponseModels.StepModels;
using Torrovio.Design.Models;
using RaltaRix.Design;
using Torrovio.AI.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Models.ControlTypes;
using Torrovio.Shared;
using RaltaRix.Utils.Extensions;
using System.Text;
using IComponent = System.ComponentModel.IComponent;
using Torrovio.Studio.Shared.Extensions;
using System.Collections.Generic;
using RaltaRix.Adapters;

namespace Torrovio.Autopilot.Design.Services
{
    /// <summary>
    /// Service for building prompt text that describes the members of application control types.
    /// </summary>
    [Service(typeof(IControlTypePromptService))]
    public class ControlTypePromptService : IControlTypePromptService
    {
        private readonly IConfigurationService mConfigurationService;
        /// <summary>
        /// Supplies the separator placed between the per-control-type sections in the final prompt.
        /// </summary>
        private readonly IPromptHelper mPromptHelper;
        /// <summary>
        /// Resolves an application's design component from its identity; both public overloads
        /// start from that component.
        /// </summary>
        private readonly IComponentDictionaryService mComponentDictionaryService;
        /// <summary>
        /// Gives the runtime type whose FullName becomes the control type name when walking an
        /// application's component tree.
        /// </summary>
        private readonly IComponentInfoService mComponentInfoService;
        /// <summary>
        /// Supplies the child components that GetUniqueControlTypesFromDesignComp walks
        /// recursively.
        /// </summary>
        private readonly IHierarchyHelperService mHierarchyHelperService;
        private readonly ILogger mLogger;

        public ControlTypePromptService(
            IConfigurationService configurationService,
            IPromptHelper promptHelper,
            IComponentDictionaryService componentDictionaryService,
            IComponentInfoService componentInfoService,
            IHierarchyHelperService hierarchyHelperService,
            ILogger logger)
        {
            mConfigurationService = configurationService;
            mPromptHelper = promptHelper;
            mComponentDictionaryService = componentDictionaryService;
            mComponentInfoService = componentInfoService;
            mHierarchyHelperService = hierarchyHelperService;
            mLogger = logger;
        }

        /// <summary>
        /// Collects control types from the steps, including nested steps and wait-on setup steps,
        /// and pairs each with the config of that step's application. Example: steps with control
        /// types "Button" and "button" in the same web application produce one set entry, so one
        /// section. An empty step list gives an empty set and so an empty string. Throws
        /// ArgumentNullException only when steps is null.
        /// </summary>
        public string GetControlTypePrompt(IEnumerable<BaseAutomationStep> steps, bool ignoreExclusions = false)
        {
            if (steps == null)
            {
                throw new ArgumentNullException(nameof(steps));
            }
            var applicationSteps = CollectAllApplicationSteps(steps);

            // use a tuple to hold controlType and technologyControlTypeConfig for uniqueness
            ISet<(string, ITechnologyControlTypeConfig)> uniqueTechnologyControlTypes = new HashSet<(string, ITechnologyControlTypeConfig)>(new ControlTypeConfigComparer());
            foreach (var step in applicationSteps)
            {
                // The property pattern also rejects null entries, such as a null SetupStep taken
                // from a WaitOnStep. Steps without a control type contribute nothing.
                if(step is { ControlType: not null })
                {
                    // The lookup runs once per qualifying step, so several steps from the same
                    // application repeat it.
                    var designComp = mComponentDictionaryService.GetDesignComponent(new ComponentIdentity(step.ApplicationId));
                    if (designComp == null)
                    {
                        mLogger.LogWarning<ControlTypePromptService>(StudioLoggerConsts.AUTOPILOT, "Could not find design comp for " + step.ApplicationId);
                        // Returning here discards everything already collected, so one unresolved
                        // application makes the whole prompt empty.
                        return string.Empty;
                    }

                    ITechnologyControlTypeConfig? technologyControlTypeConfig = null;

                    // Only IAutopilotAdapter components can supply a control type config; any
                    // other component kind falls to default and ends the call with an empty
                    // string.
                    switch (designComp)
                    {
                        // Web
                        case IAutopilotAdapter autopilotAdapter:
                            {
                                technologyControlTypeConfig =
                                    autopilotAdapter.AutopilotInfoProvider.GetControlTypeConfig();
                                break;
                            }

                        default:
                            mLogger.LogWarning<ControlTypePromptService>(StudioLoggerConsts.AUTOPILOT,
                                $"Unsupported adapter type for appId: {step.ApplicationId}. " +
                                $"Skipping control type prompt generation.");
                            return string.Empty;
                    }

                    // we can't look up the control type mapping if this is null
                    if (technologyControlTypeConfig == null)
                    { 
                        mLogger.LogWarning<ControlTypePromptService>(StudioLoggerConsts.AUTOPILOT, $"Could not load technology control type config for appId: {step.ApplicationId}. " +
                                                                         $"Skipping control type prompt generation.");
                        // As with the other early returns, a single application without a config
                        // empties the whole prompt.
                        return string.Empty;
                    }

                    // If an equal entry (same name ignoring case, same config type) is already
                    // present, Add keeps the first one, and this config instance is not used.
                    uniqueTechnologyControlTypes.Add((step.ControlType, technologyControlTypeConfig));
                }
            }

            return GetUniqueControlTypePrompt(uniqueTechnologyControlTypes, ignoreExclusions);
        }

        /// <summary>
        /// Collects the full type name of every descendant component of each application, not only
        /// the types used by steps. An empty sequence returns an empty string before any lookup,
        /// and a null one throws ArgumentNullException.
        /// </summary>
        public string GetControlTypePrompt(IEnumerable<ComponentIdentity> appIds, bool ignoreExclusions = false)
        {
            if (appIds == null)
            {
                throw new ArgumentNullException(nameof(appIds));
            }
            if (!appIds.Any()) return string.Empty;

            // use a tuple to hold controlType and technologyControlTypeConfig for uniqueness
            ISet<(string, ITechnologyControlTypeConfig)> uniqueTechnologyControlTypes = new HashSet<(string, ITechnologyControlTypeConfig)>(new ControlTypeConfigComparer());
            // Need to parse design comp to find all controlTypes
            foreach (var appId in appIds)
            {
                var designComp = mComponentDictionaryService.GetDesignComponent(appId);

                ITechnologyControlTypeConfig? technologyControlTypeConfig = null;

                // A null design component matches no type pattern, so it also lands in default and
                // returns an empty string for the whole call.
                switch (designComp)
                {
                    // Web
                    case IAutopilotAdapter autopilotAdapter:
                        {
                            technologyControlTypeConfig =
                                autopilotAdapter.AutopilotInfoProvider.GetControlTypeConfig();

                            break;
                        }

                    default:
                        mLogger.LogWarning<ControlTypePromptService>(StudioLoggerConsts.AUTOPILOT, $"Unsupported adapter type for appId: {appId}. " +
                                                                          $"Skipping control type prompt generation.");
                        return string.Empty;
                }

                // get tuples of controlTypes from designComp
                GetUniqueControlTypesFromDesignComp(designComp, uniqueTechnologyControlTypes, technologyControlTypeConfig);
            }

            return GetUniqueControlTypePrompt(uniqueTechnologyControlTypes, ignoreExclusions);
        }

        /// <summary>
        /// Renders one section per set entry, in set enumeration order, and joins the sections with
        /// the prompt helper's separator. The mapping dictionary is rebuilt from the config for
        /// every entry. An entry with no matching mapping is logged and skipped. Any exception
        /// while resolving or rendering an entry is also logged and skipped, so the other entries
        /// still appear. Returns an empty string when no entry produced a section.
        /// </summary>
        private string GetUniqueControlTypePrompt(
            ISet<(string, ITechnologyControlTypeConfig)> uniqueTechnologyControlTypes,
            bool ignoreExclusions
        )
        {
            IList<string> combinedPrompts = new List<string>();
            foreach (var technologyControlType in uniqueTechnologyControlTypes)
            {
                try
                {
                    var controlTypeMappings = GetControlTypeMappingsForTechnology(technologyControlType.Item2);
                    // The dictionary uses the default case-sensitive comparer, so "button" does
                    // not find a mapping named "Button", even though the set treated those names
                    // as equal.
                    if (!controlTypeMappings.TryGetValue(technologyControlType.Item1, out var controlTypeMapping))
                    {
                        mLogger.LogWarning<ControlTypePromptService>(StudioLoggerConsts.AUTOPILOT, "No mapping found for controlType: " + technologyControlType.Item1 +
                                                                        $" in technology: {technologyControlType.Item2.Technology}");
                        continue;
                    }
                    
                    // we need to combine any base mapping for the found controlType if it exists
                    var controlTypeMap =
                        GetCombinedControlTypeMapping(controlTypeMapping, controlTypeMappings, ignoreExclusions);
                    var combinedPrompt = BuildPromptString(controlTypeMap);
                    combinedPrompts.Add(combinedPrompt);
                }
                catch (Exception ex)
                {
                    mLogger.LogError<ControlTypePromptService>(StudioLoggerConsts.AUTOPILOT, ex, $"Unable to find prompt for controlType: {technologyControlType}");
                    continue;
                }
            }

            if (!combinedPrompts.Any())
            {
                return string.Empty;
            }
            return string.Join(mPromptHelper.GetNewSection(), combinedPrompts);
        }
        
        /// <summary>
        /// Recursively collect all ApplicationSteps from the step tree, including nested steps within
        /// control flow steps, WaitOnSteps, and ActionSteps.
        /// </summary>
        private List<BaseApplicationStep> CollectAllApplicationSteps(IEnumerable<BaseAutomationStep> steps)
        {
            // The output is depth-first in input order: each step itself, then its wait-on setup
            // step, then its nested steps. A step that is both an application step and nested
            // contributes itself and its children. Duplicates are kept here and collapse later in
            // the caller's set.
            var allSteps = new List<BaseApplicationStep>();
            foreach (var step in steps)
            {
                // Direct ApplicationStep
                if (step is BaseApplicationStep applicationStep)
                {
                    allSteps.Add(applicationStep);
                }

                // WaitOnSteps have an inline SetupStep that may range to multiple control types when dragging off a field.
                if (step is WaitOnStep waitOnStep)
                {
                    // SetupStep is added as is; the caller's property pattern drops it if it is
                    // null.
                    allSteps.Add(waitOnStep.SetupStep);
                }

                // Recurse into nested steps (control flows, nested steps, action step implicit step)
                if (step is INestedStep nestedStep)
                {
                    // Recursion ends where nested steps are no longer INestedStep.
                    allSteps.AddRange(CollectAllApplicationSteps(nestedStep.GetAllNestedSteps()));
                }
            }
            return allSteps;
        }

        /// <summary>
        /// Walks depth-first below designComp. Each child's type FullName is paired with the shared
        /// config and added to the caller's set, then that child's own children are visited. The
        /// set is changed in place, and pairs the comparer treats as equal are not added twice.
        /// </summary>
        private void GetUniqueControlTypesFromDesignComp(IComponent designComp, ISet<(string, ITechnologyControlTypeConfig)> uniqueTechnologyControlTypes, ITechnologyControlTypeConfig technologyControlTypeConfig)
        {
            var childComps = mHierarchyHelperService.GetChildren(designComp);
            // ToList takes a snapshot of the children before they are iterated.
            childComps.ToList().ForEach(childComp => 
            {
                var componentType = mComponentInfoService.GetComponentType(childComp);
                var controlType = componentType.FullName;
                uniqueTechnologyControlTypes.Add((controlType, technologyControlTypeConfig));
                GetUniqueControlTypesFromDesignComp(childComp, uniqueTechnologyControlTypes, technologyControlTypeConfig);
            });
            
        }

        /// <summary>
        /// Renders a mapping as markdown-style text: a level-3 heading with the class name, then
        /// four level-4 sections in fixed order, with one member string per line. Each heading
        /// carries an extra newline, which leaves a blank line after it, and an empty section still
        /// prints its heading. Example: ClassName "Button" with Properties ["Text"] gives "###
        /// Button", a blank line, "#### Available Properties", a blank line, "Text", a blank line,
        /// then the methods heading.
        /// </summary>
        private string BuildPromptString(ControlTypeMapping combinedControlTypeMapping)
        {
            StringBuilder prompt = new StringBuilder();
            prompt.AppendLine($"### {combinedControlTypeMapping.ClassName}{Environment.NewLine}");

            prompt.AppendLine($"#### Available Properties{Environment.NewLine}");
            foreach (var property in combinedControlTypeMapping.Properties)
            {
                prompt.AppendLine($"{property}");
            }

            prompt.AppendLine();
            prompt.AppendLine($"#### Available Methods{Environment.NewLine}");
            foreach (var method in combinedControlTypeMapping.Methods)
            {
                prompt.AppendLine($"{method}");
            }

            prompt.AppendLine();
            prompt.AppendLine($"#### Available Events{Environment.NewLine}");
            foreach (var evt in combinedControlTypeMapping.Events)
            {
                prompt.AppendLine($"{evt}");
            }

            prompt.AppendLine();
            prompt.AppendLine($"#### Available WaitOnEvents{Environment.NewLine}");
            foreach (var waitOnEvent in combinedControlTypeMapping.WaitOnEvents)
            {
                prompt.AppendLine($"{waitOnEvent}");
            }
            return prompt.ToString();
        }

        /// <summary>
        /// Builds a new mapping for the requested control type in three steps. First come its own
        /// members minus its own exclusions, unless ignoreExclusions is set. Then the members
        /// inherited through BaseClass are added, and finally duplicates are removed. The exclusion
        /// lists are copied with ToList because the base merge appends to them; the copies keep the
        /// configured mapping's lists unchanged.
        /// </summary>
        private ControlTypeMapping GetCombinedControlTypeMapping(
            ControlTypeMapping controlTypeMapping,
            Dictionary<string, ControlTypeMapping> controlTypeMappings,
            bool ignoreExclusions
        )
        {
            // we need to remove any members that are excluded in this mapping
            var combinedProperties = controlTypeMapping.Properties
                .Where(p => ignoreExclusions || !controlTypeMapping.ExcludedProperties.Contains(p)).ToList();
            var combinedMethods = controlTypeMapping.Methods
                .Where(m => ignoreExclusions || !controlTypeMapping.ExcludedMethods.Contains(m)).ToList();
            var combinedEvents = controlTypeMapping.Events
                .Where(e => ignoreExclusions || !controlTypeMapping.ExcludedEvents.Contains(e)).ToList();
            var combinedWaitOnEvents = controlTypeMapping.WaitOnEvents
                .Where(e => ignoreExclusions || !controlTypeMapping.ExcludedWaitOnEvents.Contains(e)).ToList();
            var combinedMapping = new ControlTypeMapping()
            {
                ClassName = controlTypeMapping.ClassName,
                Properties = combinedProperties,
                ExcludedProperties = controlTypeMapping.ExcludedProperties.ToList(),
                Methods = combinedMethods,
                ExcludedMethods = controlTypeMapping.ExcludedMethods.ToList(),
                Events = combinedEvents,
                ExcludedEvents = controlTypeMapping.ExcludedEvents.ToList(),
                WaitOnEvents = combinedWaitOnEvents,
                ExcludedWaitOnEvents = controlTypeMapping.ExcludedWaitOnEvents.ToList()
            };
            // if there's a base class add members from that
            if (controlTypeMapping.BaseClass != null && 
                controlTypeMappings.TryGetValue(controlTypeMapping.BaseClass, out var baseMapping) &&
                baseMapping.ClassName != combinedMapping.ClassName 
               )
            {
                // The ClassName check stops a mapping that names itself as its base. Longer loops
                // are caught by IsInBaseChain inside the merge.
                GetCombinedControlTypeMapping(combinedMapping, baseMapping, controlTypeMappings, ignoreExclusions);
            }
            
            // dedupe in case exclusions or inclusions had overlap
            combinedMapping.Properties = combinedMapping.Properties.Distinct().ToList();
            combinedMapping.ExcludedProperties = combinedMapping.ExcludedProperties.Distinct().ToList();
            combinedMapping.Methods = combinedMapping.Methods.Distinct().ToList();
            combinedMapping.ExcludedMethods = combinedMapping.ExcludedMethods.Distinct().ToList();
            combinedMapping.Events = combinedMapping.Events.Distinct().ToList();
            combinedMapping.ExcludedEvents = combinedMapping.ExcludedEvents.Distinct().ToList();
            combinedMapping.WaitOnEvents = combinedMapping.WaitOnEvents.Distinct().ToList();
            combinedMapping.ExcludedWaitOnEvents = combinedMapping.ExcludedWaitOnEvents.Distinct().ToList();
            return combinedMapping;
        }

        /// <summary>
        /// Merges one base mapping into combinedMapping, then recurses up that base's BaseClass. A
        /// base exclusion is adopted only if the derived side has not already listed the member, so
        /// a derived class can re-enable a member its base excludes. Example: derived Properties
        /// [A] with Excluded [B], and base Properties [A,B,C] with Excluded [A,C]. The newly
        /// excluded set is [C], because A is already listed, so exclusions become [B,C]. The base
        /// then adds only A, and after Distinct Properties is [A]. With ignoreExclusions, the base
        /// adds A, B and C.
        /// </summary>
        private void GetCombinedControlTypeMapping(
            ControlTypeMapping combinedMapping,
            ControlTypeMapping controlTypeMapping,
            Dictionary<string, ControlTypeMapping> controlTypeMappings,
            bool ignoreExclusions
        )
        {
            // find the newly excluded definitions in this base mapping
            var newlyExcludedProperties = controlTypeMapping.ExcludedProperties.Where(p => !combinedMapping.Properties.Contains(p));
            var newlyExcludedMethods = controlTypeMapping.ExcludedMethods.Where(m => !combinedMapping.Methods.Contains(m));
            var newlyExcludedEvents = controlTypeMapping.ExcludedEvents.Where(e => !combinedMapping.Events.Contains(e));
            var newlyExcludedWaitOnEvents = controlTypeMapping.ExcludedWaitOnEvents.Where(e => !combinedMapping.WaitOnEvents.Contains(e));
            // Exclusions are appended before the member filter below runs, so this base's own
            // exclusions already apply to its own members.
            combinedMapping.ExcludedProperties.AddRange(newlyExcludedProperties);
            combinedMapping.ExcludedMethods.AddRange(newlyExcludedMethods);
            combinedMapping.ExcludedEvents.AddRange(newlyExcludedEvents);
            combinedMapping.ExcludedWaitOnEvents.AddRange(newlyExcludedWaitOnEvents);

            // we need to remove any members that are excluded in this base mapping
            var newProperties = controlTypeMapping.Properties.Where(p => ignoreExclusions || !combinedMapping.ExcludedProperties.Contains(p));
            var newMethods = controlTypeMapping.Methods.Where(m => ignoreExclusions || !combinedMapping.ExcludedMethods.Contains(m));
            var newEvents = controlTypeMapping.Events.Where(e => ignoreExclusions || !combinedMapping.ExcludedEvents.Contains(e));
            var newWaitOnEvents = controlTypeMapping.WaitOnEvents.Where(w => ignoreExclusions || !combinedMapping.ExcludedWaitOnEvents.Contains(w));
            combinedMapping.Properties.AddRange(newProperties);
            combinedMapping.Methods.AddRange(newMethods);
            combinedMapping.Events.AddRange(newEvents);
            combinedMapping.WaitOnEvents.AddRange(newWaitOnEvents);
            
            if (controlTypeMapping.BaseClass != null && 
                controlTypeMappings.TryGetValue(controlTypeMapping.BaseClass, out var baseMapping) &&
                !IsInBaseChain(baseMapping.ClassName, combinedMapping.ClassName, controlTypeMapping.ClassName, controlTypeMappings)
               )
            {
                // Continues upward only if the next base is not already on the chain from the root
                // up to this mapping. Example: with Button → Control → Button, while merging
                // Control the next base is Button, which is the root. IsInBaseChain returns true,
                // so the merge stops.
                GetCombinedControlTypeMapping(combinedMapping, baseMapping, controlTypeMappings, ignoreExclusions);
            }
        }

        // true if className is on the base chain from rootClassName up to and including lastClassName
        private static bool IsInBaseChain(string className, string rootClassName, string lastClassName, Dictionary<string, ControlTypeMapping> controlTypeMappings)
        {
            // visited ends the walk if the mappings loop before lastClassName is reached.
            var visited = new HashSet<string>();
            string? current = rootClassName;
            while (current != null && visited.Add(current))
            {
                if (current == className) return true;
                // The walk also stops at lastClassName or at a class with no mapping, returning
                // false unless className was already seen.
                if (current == lastClassName || !controlTypeMappings.TryGetValue(current, out var mapping)) break;
                current = mapping.BaseClass;
            }
            return false;
        }

        /// <summary>
        /// Indexes mappings by ClassName; if two mappings share a name, the later one overwrites
        /// the earlier one.
        /// </summary>
        private Dictionary<string, ControlTypeMapping> GetControlTypeMappingsForTechnology(ITechnologyControlTypeConfig technologyControlTypeConfig)
        {
            var controlTypeMappings = new Dictionary<string, ControlTypeMapping>();
            foreach (var controlTypeMapping in technologyControlTypeConfig.ControlTypeMappings)
            {
                controlTypeMappings[controlTypeMapping.ClassName] = controlTypeMapping;
            }
            return controlTypeMappings;
        }

        // Comparer for (string, ITechnologyControlTypeConfig) tuple
        private class ControlTypeConfigComparer : IEqualityComparer<(string, ITechnologyControlTypeConfig)>
        {
            /// <summary>
            /// Only the default is used here, so control type names match ignoring case under
            /// ordinal rules.
            /// </summary>
            private readonly StringComparer mStringComparer;

            public ControlTypeConfigComparer(StringComparer? stringComparer = null)
            {
                mStringComparer = stringComparer ?? StringComparer.OrdinalIgnoreCase;
            }
            
            /// <summary>
            /// Configs count as equal when their runtime types match, not by reference. Two
            /// instances of one config type for different applications therefore collapse, and the
            /// first one added wins. Two null configs are equal; a null and a non-null config are
            /// not.
            /// </summary>
            public bool Equals((string, ITechnologyControlTypeConfig) x, (string, ITechnologyControlTypeConfig) y)
            {
                // Compare strings case-insensitively
                if (!mStringComparer.Equals(x.Item1, y.Item1)) return false;
                // Compare config types
                if (x.Item2 == null || y.Item2 == null) return x.Item2 == y.Item2;
                return x.Item2.GetType() == y.Item2.GetType();
            }

            /// <summary>
            /// The hash mixes the same parts that Equals compares, so equal pairs hash alike. A
            /// null name hashes as an empty string, and a null config adds nothing.
            /// </summary>
            public int GetHashCode((string, ITechnologyControlTypeConfig) obj)
            {
                int hash = mStringComparer.GetHashCode(obj.Item1 ?? string.Empty);
                if (obj.Item2 != null)
                {
                    int configTypeHash = obj.Item2.GetType().GetHashCode();
                    hash = (hash * 397) ^ configTypeHash;
                }
                return hash;
            }
        }
    }
}
