/*
 * Applies a natural-language change request to the selected blocks of one automation, and lets the
 * user review the result before keeping it. After checking its three inputs, it shows the
 * Autopilot window, echoes the request, and runs the update service on a task while blocking on
 * it. Cancel can trigger the task's cancellation source. A non-null response opens in the
 * automation's split-view review, and a keep/cancel prompt waits for a decision. Finishing the
 * review in the split view answers that prompt through ReviewFinished. On acceptance, any returned
 * summary is pushed to the summary UI service.
 */
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.RaltaRix;
using RaltaRix.Automation;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Threading;
using RaltaRix;
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Capabilities.UpdateAutomation
{
    [Service(typeof(IUpdateAutomationCapability))]
    public class UpdateAutomationCapability : BaseCapability, IUpdateAutomationCapability
    {
        private readonly IComponentDictionaryService mComponentDictionary;
        private readonly ITaskRunner mTaskRunner;
        private readonly IAutomationUpdateService mAutomationUpdateService;
        private readonly IAutopilotService mAutopilotService;
        private readonly IEventAggregator mEventAggregator;
        private readonly IUIThreadInvoker mUIThreadInvoker;

        /// <summary>
        /// Non-null only while the update task runs, so Cancel can reach it. The finally block
        /// disposes and clears it.
        /// </summary>
        private CancellationTokenSource? mCancellationTokenSource = null;
        /// <summary>
        /// These are indices into the review prompt's choices. OnReviewFinished also uses them to
        /// answer that prompt from the split view.
        /// </summary>
        private const int CANCEL_CHOICE = 0;
        private const int KEEP_CHANGES_CHOICE = 1;

        public UpdateAutomationCapability(
            IDIProvider diProvider,
            IComponentDictionaryService componentDictionary,
            ITaskRunner taskRunner,
            IAutomationUpdateService automationUpdateService,
            IAutopilotService autopilotService,
            IEventAggregator eventAggregator,
            IUIThreadInvoker uiThreadInvoker) : base(diProvider)
        {
            mComponentDictionary = componentDictionary;
            mTaskRunner = taskRunner;
            mAutomationUpdateService = automationUpdateService;
            mAutopilotService = autopilotService;
            mEventAggregator = eventAggregator;
            mUIThreadInvoker = uiThreadInvoker;
        }

        public ComponentIdentity AutomationId { get; set; } = null!;

        [CapabilityInput]
        public string UserRequest { get; set; } = null!;

        [CapabilityInput]
        public IEnumerable<int> SelectedBlockPartIds { get; set; } = null!;

        public override void Execute()
        {
            // The three input checks each end the call with their own message before any UI or
            // service work starts.
            if (ComponentIdentity.IsNullOrEmpty(AutomationId))
            {
                AutopilotController.AddResponse("This capability requires an automation context.");
                return;
            }

            if (string.IsNullOrWhiteSpace(UserRequest))
            {
                AutopilotController.AddResponse("A change request is required.");
                return;
            }

            if (SelectedBlockPartIds is null || !SelectedBlockPartIds.Any())
            {
                AutopilotController.AddResponse("Selected block context is required.");
                return;
            }

            // The window is shown through the UI-thread invoker before the request is echoed and
            // the update starts.
            mUIThreadInvoker.Invoke(() => mAutopilotService.ShowWindow(true));

            int selectedCount = SelectedBlockPartIds.Count();
            // One selected block gives "1 block selected", and three give "3 blocks selected".
            AutopilotController.AddResponse("You", $"Update automation: {selectedCount} block{(selectedCount == 1 ? "" : "s")} selected, '{UserRequest}'");

            IAutomator automator = mComponentDictionary.GetDesignComponent<IAutomator>(AutomationId, true);
            IAutomationSplitViewService splitViewService = automator.Site.GetService<IAutomationSplitViewService>(true);

            // Assigned only inside the task lambda. It stays null if the service returns null.
            global::Torrovio.Autopilot.Design.ResponseModels.UpdateAutomationResponse raslResponse = null!;
            AutopilotController.ShowIndicator("Updating automation");
            mCancellationTokenSource = new CancellationTokenSource();
            try
            {
                ITask runner = mTaskRunner.Run(() => raslResponse = mAutomationUpdateService.UpdateAutomationFromContext(
                    AutomationId,
                    SelectedBlockPartIds,
                    UserRequest,
                    mCancellationTokenSource.Token));
                // Blocks until the service call returns, so the response is set before the code
                // after the finally block reads it.
                runner.Wait();
            }
            finally
            {
                AutopilotController.ClearIndicator();
                // Cleared after disposal so a later Cancel call does not touch a disposed source.
                mCancellationTokenSource.Dispose();
                mCancellationTokenSource = null;
            }

            // Nothing is reviewed when the service gave no result or the user cancelled during the
            // wait.
            if (raslResponse is null || IsCanceled) return;

            splitViewService.StartReview(AutomationId.ToString(), raslResponse);

            bool acceptedChanges = false;
            // Subscribed only around the prompt and removed in finally, so split-view completion
            // answers just this prompt.
            splitViewService.ReviewFinished += OnReviewFinished;
            try
            {
                int response = AutopilotController.GetUserChoice(
                    "Do you want to keep these changes?",
                    new string[] { "Cancel", "Keep Changes" });

                // A cancelled prompt counts as a rejection, so the changes are discarded.
                acceptedChanges = !IsCanceled && response == KEEP_CHANGES_CHOICE;
                // Called on every path through the prompt, closing the review with the final
                // decision.
                splitViewService.FinishReview(acceptedChanges);
            }
            finally
            {
                splitViewService.ReviewFinished -= OnReviewFinished;
            }

            // The summary is updated only for accepted changes with non-blank summary text. If the
            // site has no summary UI service, this step is skipped.
            if (acceptedChanges && !string.IsNullOrWhiteSpace(raslResponse.AutomationSummary))
            {
                global::Torrovio.Design.Services.IAutomationSummaryUIService? summaryService = automator.Site.GetService<global::Torrovio.Design.Services.IAutomationSummaryUIService>(false);
                summaryService?.UpdateSummary(raslResponse.AutomationSummary);
            }

            AutopilotController.AddResponse(acceptedChanges ? "Changes applied to the automation." : "Changes discarded.");
        }

        public override void Cancel()
        {
            // Signals the in-flight update through its token before the base cancel runs. When no
            // update is running, the source is null and only the base cancel runs.
            mCancellationTokenSource?.Cancel();
            base.Cancel();
        }

        private void OnReviewFinished(object sender, SplitViewCompletedEventArgs e)
        {
            // Selects the choice index that matches the split view's outcome, so the decision made
            // in the review is also recorded on the prompt.
            if (e.Accepted)
            {
                AutopilotController.ExecuteUserChoice(KEEP_CHANGES_CHOICE);
            }
            else
            {
                AutopilotController.ExecuteUserChoice(CANCEL_CHOICE);
            }
        }
    }
}
