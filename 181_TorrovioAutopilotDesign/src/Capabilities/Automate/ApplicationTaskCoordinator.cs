/*
 * Turns a goal prompt into a list of application tasks plus a message for the user.
 * GetApplicationTasks shows a thinking indicator, asks the injected generator for the tasks,
 * stores the goal summary on the session, and builds the message with FormatTasksMessage. A
 * failure from the generator is logged, reported in the chat and rethrown, and the indicator is
 * cleared on every path out of the try block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Core;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.Shared;
using System.Threading;

namespace Torrovio.Autopilot.Design.Capabilities.Automate
{
    [Service(typeof(IApplicationTaskCoordinator), ServiceType.TransientPerContainer)]
    public class ApplicationTaskCoordinator : IApplicationTaskCoordinator
    {
        private readonly IApplicationTaskGenerator mTaskGenerator;
        private readonly IAutopilotController mController;
        private readonly ILogger mLogger;

        public ApplicationTaskCoordinator(IApplicationTaskGenerator taskGenerator, IAutopilotController controller, ILogger logger)
        {
            mTaskGenerator = taskGenerator;
            mController = controller;
            mLogger = logger;
        }

        // Method to get application tasks to accomplish a goal prompt.
        public ApplicationTaskResult GetApplicationTasks(string goalPrompt, ComponentIdentity applicationId, IComputerUseSession session, CancellationToken cancellationToken)
        {
            // The argument checks run before the try block, so invalid input throws without
            // showing the indicator or posting the error reply.
            if (string.IsNullOrWhiteSpace(goalPrompt))
            {
                throw new ArgumentNullException(nameof(goalPrompt));
            }
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }

            try
            {
                mController.ShowIndicator("Thinking");
                var tasksResponse = mTaskGenerator.GetApplicationTasks(goalPrompt, applicationId, session, cancellationToken);

                // The generator may return null, a null list or an empty list; each gives a result
                // with an empty task list and no user message, and the session's goal summary is
                // left untouched.
                if (tasksResponse?.ApplicationTasks == null || !tasksResponse.ApplicationTasks.Any())
                {
                    return new ApplicationTaskResult { Tasks = new List<ApplicationTask>() };
                }

                // The session is shared with the caller, so this overwrites its goal summary; the
                // message below reads the value back from the session.
                session.GoalSummary = tasksResponse.GoalSummary;
                // ToList materializes the tasks once, so the count and the loop in
                // FormatTasksMessage see the same sequence.
                var applicationTasks = tasksResponse.ApplicationTasks.ToList();
                var userMessage = FormatTasksMessage(applicationTasks, session.GoalSummary);
                return new ApplicationTaskResult
                {
                    Tasks = applicationTasks,
                    UserMessage = userMessage
                };
            }
            catch (Exception e)
            {
                mLogger.LogError<ApplicationTaskCoordinator>(StudioLoggerConsts.AUTOPILOT, e, "Error generating application tasks.");
                mController.AddResponse("I can't help with this right now. Check the log for more details.");
                // The rethrow keeps the original stack trace, and the finally block still clears
                // the indicator.
                throw;
            }
            finally
            {
                mController.ClearIndicator();
            }
        }

        /// <summary>
        /// Picks a message by task count: one task quotes its own summary, more than one quotes the
        /// goal summary and lists the tasks, and zero gives an empty string.
        /// </summary>
        private string FormatTasksMessage(IEnumerable<ApplicationTask> tasks, string goalSummary)
        {
            int taskCount = tasks.Count();

            if (taskCount == 1)
            {
                // Single-task message: 'Your task is to 'taskSummary'. This may take some iteration. Let's get started.'
                var taskSummary = tasks.FirstOrDefault()?.TaskSummary;
                return $"Your task is to '{taskSummary}'. This may take some iteration. Let's get started.";
            }
            else if (taskCount > 1)
            {
                // Multi-task message: 'Your goal is to 'goalSummary'. This is going to take some iteration and will require multiple application tasks to achieve your mission: \r\n 1) taskSummaries'
                var message = $"Your goal is to '{goalSummary}'. This is going to take some iteration and will require multiple application tasks to achieve your mission: {Environment.NewLine}";
                // The index advances only for tasks with a summary, so the summaries 'Open file',
                // blank, 'Save' are listed as 1) Open file and 2) Save.
                int index = 1;
                foreach (var task in tasks)
                {
                    if (!string.IsNullOrWhiteSpace(task.TaskSummary))
                    {
                        message += $"{index}) {task.TaskSummary}{Environment.NewLine}";
                        index++;
                    }
                }
                message += $"Let's get started with the first application task.";
                return message.Trim();
            }

            return string.Empty;
        }
    }
}
