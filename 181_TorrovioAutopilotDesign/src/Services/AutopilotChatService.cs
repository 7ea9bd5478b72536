/*
 * Turns a chat prompt from the user into a capability run. ProcessPrompt checks the text and hands
 * the work to the task runner. InternalProcessPrompt then asks the capability manager for a match.
 * On a match it records the prompt in history and runs it through the executor; with no match it
 * reopens user input. For the length of one run it listens to the controller's cancellation event,
 * which drives a cancellation token, and to the monitor's prompt and response events, which drive
 * the chat's progress indicator. The token source field is shared state that exists only from the
 * start of a run until its finally block.
 */
using System;
using System.Threading;
using Torrovio.AI;
using Torrovio.AI.Services;
using Torrovio.Autopilot.Design.Capabilities;
using Torrovio.Autopilot.Design.Suggestions;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Services
{
    [Service(typeof(IAutopilotChatService), ServiceType = ServiceType.Singleton)]
    public class AutopilotChatService : IAutopilotChatService
    {
        #region Private members

        private readonly ITaskRunner mTaskRunner;
        private readonly ICapabilityManager mCapabilityManager;
        private readonly IAutopilotController mAutopilotController;
        private readonly ILogger mLogger;
        private readonly ICapabilityExecutor mCapabilityExecutor;
        private readonly IAutopilotMonitor mAutopilotMonitor;
        private readonly IAutopilotPromptHistoryService mAutopilotPromptHistoryService;
        private readonly ISuggestionManager mSuggestionManager;
        /// <summary>
        /// Created at the start of each run and disposed and set to null in that run's finally
        /// block, so it is null whenever no prompt is being processed.
        /// </summary>
        private CancellationTokenSource mCancellationTokenSource;

        #endregion

        #region Constructor(s)

        public AutopilotChatService(IAutopilotController autopilotController, ITaskRunner taskRunner, ICapabilityManager capabilityManager, 
            ILogger logger, ICapabilityExecutor capabilityExecutor, IAutopilotMonitor autopilotMonitor, 
            IAutopilotPromptHistoryService autopilotPromptHistoryService, ISuggestionManager suggestionManager)
        {
            mTaskRunner = taskRunner;
            mCapabilityManager = capabilityManager;
            mAutopilotController = autopilotController;
            mLogger = logger;
            mCapabilityExecutor = capabilityExecutor;
            mAutopilotMonitor = autopilotMonitor;
            mAutopilotPromptHistoryService = autopilotPromptHistoryService;
            mSuggestionManager = suggestionManager;
        }

        #endregion

        #region IAutopilotChatService implementation

        public void ProcessPrompt(string prompt)
        {
            // A null or an empty prompt both throw ArgumentNullException before any work is handed
            // to the task runner.
            if (String.IsNullOrEmpty(prompt))
                throw new ArgumentNullException(nameof(prompt));

            // The capability lookup and execution happen inside the delegate given to the task
            // runner, not in the body of this method.
            mTaskRunner.Run(() => InternalProcessPrompt(prompt));
        }

        #endregion

        #region Private methods

        private void InternalProcessPrompt(string prompt)
        {
            // A fresh source for every run means a cancellation made during an earlier prompt
            // cannot cancel this one.
            mCancellationTokenSource = new CancellationTokenSource();

            // These subscriptions last only for this run and are removed in finally. Handlers
            // therefore never outlive the prompt, and a later run does not add a second copy of
            // each.
            mAutopilotController.CancellationRequested += OnCancellationRequested;
            mAutopilotMonitor.Prompted += AutopilotMonitor_Prompted;
            mAutopilotMonitor.Responded += AutopilotMonitor_Responded;

            try
            {
                mLogger.LogDebug<AutopilotChatService>(StudioLoggerConsts.AUTOPILOT, $"Getting capability from prompt: {prompt}");

                // Passing the token lets a cancellation request raised through the controller
                // interrupt the capability lookup.
                ICapability capability = mCapabilityManager.GetCapability(prompt, mCancellationTokenSource.Token);

                if (capability == null)
                {
                    // Since this is normal chat mode, we need to enable the user input so that they can continue chatting
                    mAutopilotController.EnableUserInput();
                    mSuggestionManager.RefreshSuggestions();
                    return;
                }

                // Only prompts that resolved to a capability are recorded. They are recorded
                // before execution, so a prompt stays in history even if Execute throws.
                mAutopilotPromptHistoryService.Add(prompt);

                mCapabilityExecutor.Execute(capability);

            }
            catch (Exception e)
            {
                // The user gets a generic message and their input back, then the exception is
                // rethrown so the failure still leaves this method.
                mLogger.LogError<AutopilotChatService>(StudioLoggerConsts.AI, e, $"Error processing prompt: {prompt}");
                mAutopilotController.AddResponse("I can't help with this right now. Check the log for more details.");
                mAutopilotController.EnableUserInput();

                throw;

            }
            finally
            {
                // Handlers are removed before the token source is disposed, so a cancellation
                // request that arrives afterwards no longer reaches this source.
                mAutopilotController.CancellationRequested -= OnCancellationRequested;
                mAutopilotMonitor.Prompted -= AutopilotMonitor_Prompted;
                mAutopilotMonitor.Responded -= AutopilotMonitor_Responded;

                mCancellationTokenSource.Dispose();
                // Clearing the field lets the null check in OnCancellationRequested ignore
                // requests made while no prompt is running.
                mCancellationTokenSource = null;
            }
        }

        private void AutopilotMonitor_Prompted(object sender, AutopilotPromptEventArgs e)
        {
            // Prompted and Responded bracket a model call, so the indicator is visible from the
            // request until the reply.
            mAutopilotController.ShowIndicator("Thinking");
        }

        private void AutopilotMonitor_Responded(object sender, AutopilotResponseEventArgs e)
        {
            mAutopilotController.ClearIndicator();
        }

        private void OnCancellationRequested(object sender, EventArgs e)
        {
            // The null-conditional call is needed because the field is null outside a run.
            mCancellationTokenSource?.Cancel();
        }

        #endregion
    }
}
