/*
 * Sends goals and user-edited task lists to the Autopilot prompt engine and links the returned
 * component tasks to existing project components. Both public methods fill a PromptData with the
 * Autopilot area, a prompt key and named placeholders, and run it. They then pass the tasks
 * through ResolveComponentIds, which copies the name, component id and designer id from the
 * matching project component.
 */
using Newtonsoft.Json;
using Torrovio.AI.Models;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Design;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Torrovio.Autopilot.Design.Capabilities.Automate
{
    [Service(typeof(IAutomateTaskGenerator), ServiceType.Automation, SupportedContainers.VisualStudio)]
    public class AutomateTaskGenerator : IAutomateTaskGenerator
    {
        readonly ILogger mLogger;
        readonly IAutopilotPromptEngine mAutopilotPromptEngine;

        public AutomateTaskGenerator(ILogger logger, IAutopilotPromptEngine autopilotPromptEngine)
        {
            mLogger = logger;
            mAutopilotPromptEngine = autopilotPromptEngine;
        }

        public ComponentTasksResponse GetComponentTasks(string goalPrompt, IReadOnlyList<ProjectComponent> projectComponents, CancellationToken cancellationToken)
        {
            // A whitespace-only goal throws ArgumentNullException just like a null one.
            if (string.IsNullOrWhiteSpace(goalPrompt))
            {
                throw new ArgumentNullException(nameof(goalPrompt));
            }

            mLogger.LogDebug<AutomateTaskGenerator>(StudioLoggerConsts.AUTOPILOT, $"GetComponentTasks breaking '{goalPrompt}' into tasks using all project components.");

            // Components "Calc" and "Notes" of type Adapter become "Calc (Adapter), Notes
            // (Adapter)"; an empty list is sent as "(none)".
            string componentList = string.Join(", ", projectComponents.Select(pc => $"{pc.Name} ({pc.ComponentType})"));

            var promptData = new PromptData
            {
                Area = "Autopilot",
                PromptKey = "TaskBreakdown",
                Placeholders = new Dictionary<string, string>
                {
                    { "components", string.IsNullOrWhiteSpace(componentList) ? "(none)" : componentList },
                    { "goalPrompt", goalPrompt }
                }
            };

            var response = mAutopilotPromptEngine.ExecutePrompt<ComponentTasksResponse>(promptData, cancellationToken);

            // The response is returned even when it holds no tasks, and it may be null, so callers
            // must check both.
            if (response != null && response.ComponentTasks != null && response.ComponentTasks.Any())
            {
                ResolveComponentIds(response.ComponentTasks, projectComponents);
            }

            return response;
        }

        public IEnumerable<ComponentTask> GetRevisedTasks(List<ComponentTask> originalTasks, string goalSummary, IEnumerable<ComponentTask> editedTasks, IReadOnlyList<ProjectComponent> projectComponents, CancellationToken cancellationToken)
        {
            if (originalTasks == null)
            {
                throw new ArgumentNullException(nameof(originalTasks));
            }
            if (editedTasks == null)
            {
                throw new ArgumentNullException(nameof(editedTasks));
            }

            // Only these five fields are sent, so ids are not part of the prompt and are restored
            // afterwards by ResolveComponentIds.
            string originalTasksJson = JsonConvert.SerializeObject(originalTasks.Select(t => new { t.ComponentName, t.ComponentType, t.IsNewComponent, t.Task, t.TaskSummary }));
            string editedTasksJson = JsonConvert.SerializeObject(editedTasks.Select(t => new { t.ComponentName, t.ComponentType, t.IsNewComponent, t.Task, t.TaskSummary }));

            var promptData = new PromptData
            {
                Area = "Autopilot",
                PromptKey = "ReviewEditedTasks",
                Placeholders = new Dictionary<string, string>
                {
                    { "goalSummary", goalSummary },
                    { "originalTasks", originalTasksJson },
                    { "editedTasks", editedTasksJson }
                }
            };

            var result = mAutopilotPromptEngine.ExecutePrompt<ComponentTasksResponse>(promptData, cancellationToken);
            // A null result means no answer at all and is passed on as null. An answer without
            // tasks instead falls back to the edited tasks below.
            if (result == null)
            {
                return null;
            }
            var revisedTasks = result.ComponentTasks != null && result.ComponentTasks.Any()
                ? result.ComponentTasks
                : editedTasks.ToList();
            // Fallback tasks are resolved too, so edited tasks get ids even when the model
            // returned none.
            ResolveComponentIds(revisedTasks, projectComponents);
            return revisedTasks;
        }

        /// <summary>
        /// Matches by name ignoring case and takes the first match, adopting the project's
        /// spelling, so "calc" becomes "Calc". Tasks marked as new and tasks with no match keep
        /// their values, and a null component list leaves every task unchanged.
        /// </summary>
        void ResolveComponentIds(List<ComponentTask> tasks, IReadOnlyList<ProjectComponent> projectComponents)
        {
            if (projectComponents == null)
            {
                return;
            }
            foreach (var task in tasks)
            {
                if (task.IsNewComponent)
                {
                    continue;
                }
                var match = projectComponents.FirstOrDefault(pc =>
                    string.Equals(pc.Name, task.ComponentName, StringComparison.OrdinalIgnoreCase));
                if (match != null)
                {
                    task.ComponentName = match.Name;
                    task.ComponentId = match.ComponentId;
                    task.DesignerId = match.DesignerId;
                }
            }
        }
    }
}
