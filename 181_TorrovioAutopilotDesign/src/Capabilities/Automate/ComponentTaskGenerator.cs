/*
 * Breaks a goal into component-scoped tasks with one prompt call. It first picks the candidate
 * components: either the single given component, or the open application designers that are
 * adapter components. It records those candidates on the session and sends their scope-qualified
 * names with the goal to the TaskBreakdown prompt. It then binds each returned task to a candidate
 * by name. The session's InvolvedComponents is written before the prompt with every candidate, and
 * is narrowed to the components the tasks reference only when every task resolves.
 */
using RaltaRix.Automation.Constants;
using RaltaRix.Design;
using Torrovio.AI.Models;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Torrovio.Autopilot.Design.Capabilities.Automate
{
    /// <summary>
    /// Default implementation of <see cref="IComponentTaskGenerator"/>.
    /// Breaks a customer's goal into an ordered sequence of component-scoped tasks
    /// via a single AI prompt call, with no execution side effects.
    /// </summary>
    [Service(typeof(IComponentTaskGenerator), ServiceType.Singleton, SupportedContainers.AutopilotContainer)]
    public class ComponentTaskGenerator : IComponentTaskGenerator
    {
        // Private field denoting the AutopilotHost logger
        private readonly ILogger mLogger;
        private readonly IAutopilotPromptEngine mAutopilotPromptEngine;
        /// <summary>
        /// Supplies the open designers that act as candidates when no component identity is passed.
        /// </summary>
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IComponentDictionaryService mComponentDictionary;
        private readonly IComponentInfoService mComponentInfoService;
        /// <summary>
        /// Produces the scope-qualified names that serve both as the prompt's component list and as
        /// the lookup keys for matching tasks.
        /// </summary>
        private readonly IStudioScopedAutomationHelper mStudioScopedAutomationHelper;

        /// <summary> Initializes a new instance.</summary>
        public ComponentTaskGenerator(ILogger logger, IAutopilotPromptEngine autopilotPromptEngine,
            IDesignerIndexService designerIndexService, IComponentDictionaryService componentDictionary, IComponentInfoService componentInfoService, IStudioScopedAutomationHelper studioScopedAutomationHelper)
        {
            this.mLogger = logger;
            mAutopilotPromptEngine = autopilotPromptEngine;
            mDesignerIndexService = designerIndexService;
            mComponentDictionary = componentDictionary;
            mComponentInfoService = componentInfoService;
            mStudioScopedAutomationHelper = studioScopedAutomationHelper;
        }

        /// <summary>
        /// Breaks down the user's goal into multiple tasks, each scoped to a design component.
        /// When no component is given, all open portal designers are considered.
        /// </summary>
        /// <param name="goalPrompt">The user's stated goal for what the automation component should do.</param>
        /// <param name="componentId">The design component identity, or an empty identity to use the open portals.</param>
        /// <param name="session">The ComputerUseSession (provides InvolvedComponents).</param>
        /// <param name="cancellationToken">Cancellation token for the operation.</param>
        /// <returns>ComponentTasksResponse with the component tasks, or null when a task names an unknown component.</returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown when goalPrompt is null or whitespace, or when session is null.
        /// </exception>
        public ComponentTasksResponse GetComponentTasks(string goalPrompt, ComponentIdentity componentId,
            IComputerUseSession session, CancellationToken cancellationToken)
        {
            // Propagate any issues
            if (string.IsNullOrWhiteSpace(goalPrompt))
            {
                // A whitespace-only goal is also rejected with ArgumentNullException rather than
                // ArgumentException.
                throw new ArgumentNullException(nameof(goalPrompt));
            }

            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            // Entry log point for the operation
            mLogger.LogDebug<ComponentTaskGenerator>(StudioLoggerConsts.AUTOPILOT,
                $"{nameof(GetComponentTasks)} breaking {goalPrompt} into sub tasks based on component.");

            // Get Component Info
            string componentNames;
            IDesignComponent? singleComponent = null;
            Dictionary<string, IDesignComponent> componentMap;

            // A null or empty identity selects the multi-component path over open application
            // designers.
            if (ComponentIdentity.IsNullOrEmpty(componentId))
            {
                // Get portals from designer index service (open portal designers)
                var portalIds = mDesignerIndexService.GetOpenDesigners()
                    .Where(f => f.Type == DesignerType.Application)
                    .Select(f => f.Id);

                // This query is lazy, so a designer id without a design component throws only when
                // ToArray below runs, because throwIfNotFound is true.
                var components = portalIds.Select(id =>
                    mComponentDictionary.GetDesignComponent(new ComponentIdentity(id), throwIfNotFound: true));

                // Filter to only portal components
                var availableApplications = components.Where(dc =>
                    mComponentInfoService.IsDesignComponentKind(dc, DesignComponentKind.Adapter)
                );

                // Set component availability
                session.InvolvedComponents = availableApplications.ToArray();

                // Keys are scope-qualified names, so two candidates that yield the same name make
                // ToDictionary throw. With no open application designers the map is empty.
                componentMap = session.InvolvedComponents.Cast<IDesignComponent>().ToDictionary(
                    dc => mStudioScopedAutomationHelper.GetScopeQualifiedName(dc.Id.ToString()),
                    dc => dc);
                // For keys "Orders" and "Billing", the placeholder receives "Orders, Billing". An
                // empty result becomes "(none)" in the prompt.
                componentNames = string.Join(", ", componentMap.Keys);
            }
            else
            {
                // With throwIfNotFound set, an unknown identity throws here before the session is
                // touched.
                singleComponent = mComponentDictionary.GetDesignComponent(componentId, throwIfNotFound: true);

                // Set component availability
                session.InvolvedComponents = new IDesignComponent[] { singleComponent };

                // Uses the same naming as the multi-component path, so the prompt text and the map
                // key agree.
                var scopedName = mStudioScopedAutomationHelper.GetScopeQualifiedName(componentId.ToString());
                componentMap = new Dictionary<string, IDesignComponent> { { scopedName, singleComponent } };
                componentNames = scopedName;
            }

            // Build the task breakdown prompt
            PromptData promptDataTemplate = new()
            {
                Area = "Autopilot",
                PromptKey = "TaskBreakdown",
                Placeholders = new Dictionary<string, string>
                {
                    {"components", string.IsNullOrWhiteSpace(componentNames) ? "(none)" : componentNames},
                    {"goalPrompt", goalPrompt},
                },
            };

            // Execute the prompt
            ComponentTasksResponse response = mAutopilotPromptEngine.ExecutePrompt<ComponentTasksResponse>(promptDataTemplate, cancellationToken);

            // Set Component Id
            if (response != null && response.ComponentTasks != null && response.ComponentTasks.Any())
            {
                // Tasks are updated in place on the response object that is later returned.
                foreach (var appTask in response.ComponentTasks)
                {
                    // In single-component mode every task is bound to that one component, whatever
                    // name the model returned, so this path never returns null.
                    if (singleComponent is not null)
                    {
                        // Override AI-returned name/id so they match the auth-resolved component exactly.
                        // The prompt instructs the AI to echo the component name, but if it resolves
                        // to a different component the validation below would discard the response.
                        appTask.ComponentName = componentMap.Keys.First();
                        appTask.ComponentId = singleComponent.Id;
                    }
                    else
                    {
                        // Matching ignores case, and the task is rewritten to the key's casing.
                        // For example, a returned "orders" matches the key "Orders" and becomes
                        // "Orders" with that component's Id.
                        string matchedName = componentMap.Keys.FirstOrDefault(name =>
                            string.Equals(name, appTask.ComponentName, StringComparison.OrdinalIgnoreCase));

                        if (matchedName is not null)
                        {
                            appTask.ComponentName = matchedName;
                            appTask.ComponentId = componentMap[matchedName].Id;
                        }
                        else
                        {
                            // Force failure and ensure that we don't process the response any further.
                            mLogger.LogError<ComponentTaskGenerator>(StudioLoggerConsts.AUTOPILOT,
                                $"{nameof(GetComponentTasks)}: AI failed to name component tasks, discarding response.");
                            // An unmatched name discards the whole response. Because the method
                            // returns here, InvolvedComponents keeps the full candidate list set
                            // before the prompt.
                            return null;
                        }
                    }
                }

                // Store the component list in the session.
                session.InvolvedComponents = session.InvolvedComponents
                .OfType<IDesignComponent>()
                .Where(a => response.ComponentTasks.Any(t => t.ComponentId == a.Id))
                .ToArray();
            }

            // When the response is null or has no tasks, InvolvedComponents still holds every
            // candidate. Otherwise it has been narrowed to the components that at least one task's
            // ComponentId references.
            return response;
        }
    }
}
