/*
 * Wraps the component task generator for a goal prompt, updating the session and producing a
 * user-facing summary of the tasks. A busy indicator is shown for the whole call and cleared in
 * every outcome. When tasks come back, the goal summary is stored on the session and durable
 * memory writes are merged into the session's memory. The formatter then builds the message from
 * the task list and that summary. Any exception is logged, reported to the user and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Capabilities.Automate
{
    [Service(typeof(IComponentTaskCoordinator))]
    public class ComponentTaskCoordinator : IComponentTaskCoordinator
    {
        private readonly IComponentTaskGenerator mTaskGenerator;
        private readonly IAutopilotController mController;
        private readonly ITaskMessageFormatter mMessageFormatter;
        private readonly IDurableMemoryService mDurableMemoryService;
        private readonly ILogger mLogger;

        public ComponentTaskCoordinator(
            IComponentTaskGenerator taskGenerator,
            IAutopilotController controller,
            ITaskMessageFormatter messageFormatter,
            IDurableMemoryService durableMemoryService,
            ILogger logger)
        {
            mTaskGenerator = taskGenerator;
            mController = controller;
            mMessageFormatter = messageFormatter;
            mDurableMemoryService = durableMemoryService;
            mLogger = logger;
        }

        public ComponentTaskResult GetComponentTasks(
            string goalPrompt,
            global::RaltaRix.Design.ComponentIdentity componentId,
            IComputerUseSession session,
            CancellationToken cancellationToken)
        {
            // A whitespace-only goal is rejected like a null one. componentId is passed through
            // without a check.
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

                var response = mTaskGenerator.GetComponentTasks(goalPrompt, componentId, session, cancellationToken);

                // A null response or an empty task list gives an empty result with no user
                // message, and leaves the session's goal summary and durable memory untouched.
                if (response?.ComponentTasks == null || !response.ComponentTasks.Any())
                {
                    return new ComponentTaskResult { Tasks = new List<ComponentTask>() };
                }

                // The summary is stored on the session first, and the formatter is then given that
                // stored value.
                session.GoalSummary = response.GoalSummary;
                mDurableMemoryService.HarvestWrites(session.DurableMemory, response.DurableMemoryWrites);

                var tasks = response.ComponentTasks.ToList();
                var userMessage = mMessageFormatter.FormatTasksMessage(tasks, session.GoalSummary);

                return new ComponentTaskResult { Tasks = tasks, UserMessage = userMessage };
            }
            catch (Exception ex)
            {
                mLogger.LogError<ComponentTaskCoordinator>(StudioLoggerConsts.AUTOPILOT, ex, "Error generating component tasks.");
                mController.AddResponse("I can't help with this right now. Check the log for more details.");
                throw;
            }
            finally
            {
                // Runs after success, after the empty-result return and after the rethrow, so the
                // indicator is always cleared.
                mController.ClearIndicator();
            }
        }
    }
}
