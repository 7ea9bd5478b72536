/*
 * Builds the introductory message for a set of component tasks. One task gives a single sentence
 * quoting its summary. Several tasks give the goal summary followed by a bullet line for each
 * non-blank task summary. Zero tasks give an empty string.
 */
using System;
using System.Linq;
using System.Text;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.RaltaRix;
using Torrovio.Autopilot.Design.Capabilities.Automate;

namespace Torrovio.Autopilot.Design
{
    [Service(typeof(ITaskMessageFormatter), ServiceType.Instance, SupportedContainers.VisualStudio | SupportedContainers.RaltaRixDesigner | SupportedContainers.Studio)]
    public class TaskMessageFormatter : ITaskMessageFormatter
    {
        public string FormatTasksMessage(System.Collections.Generic.IEnumerable<ComponentTask> tasks, string goalSummary)
        {
            if (tasks == null)
            {
                throw new ArgumentNullException(nameof(tasks));
            }

            // The goal summary is required even when it would go unused, with one task or none; a
            // blank value throws.
            if (string.IsNullOrWhiteSpace(goalSummary))
            {
                throw new ArgumentNullException(nameof(goalSummary));
            }

            // The sequence is enumerated here and again when listing tasks, so it should yield the
            // same items each time.
            var taskCount = tasks.Count();

            if (taskCount == 1)
            {
                return $"Your task is to '{tasks.FirstOrDefault()?.TaskSummary}'. This may take some iteration. " +
                    "Let's get started.";
            }
            else if (taskCount > 1)
            {
                var message = new StringBuilder();
                message.Append($"Your goal is to '{goalSummary}'. " +
                    $"This is going to take some iteration and will require multiple tasks to achieve your mission: ");
                message.AppendLine();

                foreach (var task in tasks)
                {
                    // Blank summaries are skipped, so the bullet list can be shorter than
                    // taskCount.
                    if (!string.IsNullOrWhiteSpace(task.TaskSummary))
                    {
                        message.AppendLine($"- {task.TaskSummary}");
                    }
                }

                // Trim drops the trailing newline left by the last AppendLine.
                return message.ToString().Trim();
            }

            return string.Empty;
        }
    }
}
