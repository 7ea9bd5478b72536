/*
 * Asks the prompt engine to break a goal into tasks per application and ties each task back to a
 * design component. The candidate applications come either from the given id or, when it is empty,
 * from the open application designers whose component is an adapter; they are stored on the
 * session and keyed by scope-qualified name. The names go into the TaskBreakdown prompt, and the
 * tasks that come back are matched to those keys to set ApplicationId. Finally the session's
 * component list is narrowed to the applications that the tasks use.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using RaltaRix.Design;
using Torrovio.AI.Models;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System.Threading;

namespace Torrovio.Autopilot.Design.Capabilities.Automate
{
    [Service(typeof(IApplicationTaskGenerator), ServiceType.TransientPerContainer)]
    public class ApplicationTaskGenerator : IApplicationTaskGenerator
    {
        private readonly ILogger mLogger;
        private readonly IAutopilotPromptEngine mAutopilotPromptEngine;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IComponentDictionaryService mComponentDictionary;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IStudioScopedAutomationHelper mStudioScopedAutomationHelper;

        public ApplicationTaskGenerator(ILogger logger, IAutopilotPromptEngine autopilotPromptEngine, 
                                        IDesignerIndexService designerIndexService,
                                        IComponentDictionaryService componentDictionary,
                                        IComponentInfoService componentInfoService,
                                        IStudioScopedAutomationHelper studioScopedAutomationHelper)
        {
            mLogger = logger;
            mAutopilotPromptEngine = autopilotPromptEngine;
            mDesignerIndexService = designerIndexService;
            mComponentDictionary = componentDictionary;
            mComponentInfoService = componentInfoService;
            mStudioScopedAutomationHelper = studioScopedAutomationHelper;
        }

        // Method to generate application-specific tasks based on a goal prompt and application component ID.
        public ApplicationTasksResponse GetApplicationTasks(string goalPrompt, ComponentIdentity applicationId, IComputerUseSession session, CancellationToken cancellationToken)
        {
            // The session must be non-null, because both branches below write to it.
            if (string.IsNullOrWhiteSpace(goalPrompt))
            {
                throw new ArgumentNullException(nameof(goalPrompt));
            }

            mLogger.LogDebug<ApplicationTaskGenerator>(StudioLoggerConsts.AUTOPILOT, $"GetApplicationTasks breaking {goalPrompt} into sub tasks based on application.");

            string apps;
            IDesignComponent specificApp = null;
            Dictionary<string, IDesignComponent> involvedApps;

            if (ComponentIdentity.IsNullOrEmpty(applicationId))
            {
                // Only designers of type Application are taken, and of their components only those
                // whose kind is Adapter are kept.
                var ids = mDesignerIndexService.GetOpenDesigners().Where(f => f.Type == DesignerType.Application).Select(f => f.Id);
                var dcs = ids.Select(id => mComponentDictionary.GetDesignComponent(new ComponentIdentity(id), true));
                session.InvolvedComponents = dcs.Where(dc => mComponentInfoService.IsDesignComponentKind(dc, DesignComponentKind.Adapter)).ToArray();
                // ToDictionary throws on a duplicate key, so two components with the same
                // scope-qualified name make this call fail.
                involvedApps = session.InvolvedComponents.Cast<IDesignComponent>().ToDictionary(dc => mStudioScopedAutomationHelper.GetScopeQualifiedName(dc.Id.ToString()), dc => dc);
                // For the keys 'A' and 'B', the prompt receives 'A, B'.
                apps = string.Join(", ", involvedApps.Keys);
            }
            else
            {
                // A given id pins the run to that one component, whatever its kind.
                specificApp = mComponentDictionary.GetDesignComponent(applicationId, true);
                session.InvolvedComponents = new[] { specificApp };
                var scopedName = mStudioScopedAutomationHelper.GetScopeQualifiedName(applicationId.ToString());
                involvedApps = new Dictionary<string, IDesignComponent> { { scopedName, specificApp } };
                apps = scopedName;
            }

            // The apps and goalPrompt entries fill the placeholders of the TaskBreakdown prompt in
            // the Autopilot area.
            PromptData promptData = new PromptData
            {
                Area = nameof(Torrovio.Autopilot),
                PromptKey = "TaskBreakdown",
                Placeholders = new Dictionary<string, string>
                {
                    { "apps", apps },
                    { "goalPrompt", goalPrompt }
                }
            };

            ApplicationTasksResponse response = mAutopilotPromptEngine.ExecutePrompt<ApplicationTasksResponse>(promptData, cancellationToken);

            // A null response or one with no tasks is returned unchanged, and the session's
            // component list stays unfiltered.
            if (response == null || !response.ApplicationTasks.Any())
            {
                return response;
            }

            foreach (var appTask in response.ApplicationTasks)
            {
                // In single-app mode every task is assigned to that app, whatever name the model
                // gave it.
                if (specificApp != null)
                {
                    appTask.ApplicationName = involvedApps.Keys.First();
                    appTask.ApplicationId = specificApp.Id;
                    continue;
                }

                // We are using IDs to get ApplicationNames earlier. If they don't match we don't know the ApplicationId
                var applicationName = involvedApps.Keys.FirstOrDefault(name => string.Equals(name, appTask.ApplicationName, StringComparison.OrdinalIgnoreCase));

                if (applicationName != null)
                {
                    appTask.ApplicationName = applicationName;
                    appTask.ApplicationId = involvedApps[applicationName].Id;
                    continue;
                }

                // One unmatched name discards the whole response; the tasks already processed keep
                // their changed fields, and the session keeps its unfiltered component list.
                mLogger.LogError<ApplicationTaskGenerator>(StudioLoggerConsts.AUTOPILOT, "GetApplicationTasks: AI failed to name application tasks, discarding response.");
                return null;
            }

            // Keeps only the components that at least one task refers to, so an open adapter that
            // the model did not use is dropped from the session.
            session.InvolvedComponents = session.InvolvedComponents.Cast<IDesignComponent>().Where(a => response.ApplicationTasks.Any(t => t.ApplicationId == a.Id)).ToArray();
            return response;
        }
    }
}
