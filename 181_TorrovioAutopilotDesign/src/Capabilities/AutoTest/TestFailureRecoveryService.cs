/*
 * Handles an automation that ended unexpectedly during testing by asking the user, through the
 * autopilot controller, whether to regenerate it or keep going. TryRecover returns false when the
 * host action is canceled after any prompt, when a choice comes back negative, or when the
 * requested input is null. A true result with a null request means the caller should carry on with
 * the task. A true result with a request means the caller should send it to regenerate the steps.
 * On the regeneration path it also changes the session: it may drop the last RaslResponses entry,
 * trims the step summaries added by the last step response, and appends the new goal to
 * GoalHistory.
 */
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities.Models;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Autopilot.Design.Capabilities.Automate;

namespace Torrovio.Autopilot.Design.Capabilities.AutoTest
{
    [Service(typeof(ITestFailureRecoveryService), ServiceType.Instance, SupportedContainers.VisualStudio | SupportedContainers.RaltaRixDesigner)]
    public class TestFailureRecoveryService : ITestFailureRecoveryService
    {
        /// <summary>
        /// Choices come back as indexes into the option arrays, so the order matters: TryRecover
        /// reads index 1 as KEEP_GOING_OPTION in the first prompt and as I_HAVE_INFO_OPTION in the
        /// regeneration prompt.
        /// </summary>
        private const string REGENERATE_OPTION = "Regenerate";
        private const string KEEP_GOING_OPTION = "Keep going";
        private const string READY_FOR_REGENERATION_OPTION = "Ready for regeneration";
        private const string I_HAVE_INFO_OPTION = "I have info";
        private const string OK_OPTION = "OK";
        private const string PREPARE_FOR_REGENERATION_PROMPT =
            "Make sure the application is on the correct screen. Also, let me know if there is any additional " +
            "information to provide that will help us avoid the previous error.";
        private const string ADDITIONAL_REGENERATION_INFO_PROMPT =
            "Ok, please share the additional information. I will use the new information when I regenerate this automation.";
        private const string KEEP_GOING_PREPARATION_PROMPT = "Make sure the application is on the correct screen then click OK to proceed.";
        /// <summary>
        /// Used as both the request prompt and the GoalHistory entry when the user has no extra
        /// information to give.
        /// </summary>
        private const string RETRY_REGENERATION_FEEDBACK = "Regenerate the steps again.";

        private readonly IAutopilotController mAutopilotController;
        private readonly ILogger mLogger;

        public TestFailureRecoveryService(IAutopilotController autopilotController, ILogger logger)
        {
            mAutopilotController = autopilotController;
            mLogger = logger;
        }

        public bool TryRecover(IComputerUseSession session, ICancelableAction hostAction, ComponentIdentity automationId, string automationName,
            AutopilotResponse testingResponse, bool removeRaslResponseOnRegeneration, string lastVerifiedStepsText, out DetectStepsRequest regenerateStepsRequest)
        {
            // Stays null on every path except regeneration, which is how callers tell "continue"
            // apart from "regenerate".
            regenerateStepsRequest = null;

            var recoveryChoice = mAutopilotController.GetUserChoice(
                $"{automationName} ended unexpectedly. Do you want to regenerate the automation or keep going with the task?",
                new[] { REGENERATE_OPTION, KEEP_GOING_OPTION });

            // Cancellation is checked after every blocking prompt, and a negative choice is
            // handled the same way, so recovery is abandoned.
            if (hostAction.IsCanceled || recoveryChoice < 0)
            {
                return false;
            }

            // Index 1 is "Keep going"; index 0 falls through to the regeneration path below.
            if (recoveryChoice == 1)
            {
                var continueChoice = mAutopilotController.GetUserChoice(KEEP_GOING_PREPARATION_PROMPT, new[] { OK_OPTION });
                if (hostAction.IsCanceled || continueChoice < 0)
                {
                    return false;
                }

                if (testingResponse != null)
                {
                    mAutopilotController.UpdateResponse(testingResponse, $"Continuing with task after automation '{automationName}' ended unexpectedly.");
                }

                return true;
            }

            var regenChoice = mAutopilotController.GetUserChoice(PREPARE_FOR_REGENERATION_PROMPT,
                new[] { READY_FOR_REGENERATION_OPTION, I_HAVE_INFO_OPTION });

            if (hostAction.IsCanceled || regenChoice < 0)
            {
                return false;
            }

            string newGoal;
            if (regenChoice == 1)
            {
                newGoal = mAutopilotController.GetUserInput(ADDITIONAL_REGENERATION_INFO_PROMPT);
                if (hostAction.IsCanceled || newGoal == null)
                {
                    return false;
                }
            }
            else
            {
                newGoal = RETRY_REGENERATION_FEEDBACK;
            }

            // Removes only the most recent RASL response and only when the caller asks for it; the
            // Count check keeps an empty list untouched.
            if (removeRaslResponseOnRegeneration && session.RaslResponses.Count > 0)
            {
                session.RaslResponses.RemoveAt(session.RaslResponses.Count - 1);
            }

            RemoveLastCompletedStepSummaries(session);

            session.GoalHistory.Add(newGoal);

            // The request targets the existing automation ID, marks the previous candidate as
            // rejected, and passes the last verified steps as pending text along with the new
            // goal.
            regenerateStepsRequest = new DetectStepsRequest
            {
                RequestType = DetectStepsRequestType.WhatsWrong,
                PendingStepsText = lastVerifiedStepsText,
                RequestPrompt = newGoal,
                CandidateRejected = true,
                UpdateExistingAutomationId = automationId
            };

            mLogger.LogDebug<TestFailureRecoveryService>(StudioLoggerConsts.AUTOPILOT, $"Regenerating steps after test failure for automation: {automationId}. HasUserInfo={regenChoice == 1}.");

            return true;
        }

        /// <summary>
        /// Removes the current task's trailing summaries only when they exactly equal the last step
        /// response's summaries. For example, with session [A,B,C,D] and response [C,D], start is
        /// 2, both match, and the result is [A,B]. With response [B,D], C differs from B and
        /// nothing is removed. Null lists or an empty response list also leave the session
        /// unchanged.
        /// </summary>
        private void RemoveLastCompletedStepSummaries(IComputerUseSession session)
        {
            var lastResponseSummaries = session.LastStepResponse?.CompletedStepSummaries;
            var sessionSummaries = session.CurrentComponentTask?.CompletedStepSummaries;

            if (lastResponseSummaries == null || lastResponseSummaries.Count == 0 || sessionSummaries == null)
            {
                return;
            }

            // If the session holds fewer summaries than the response, they cannot end with the
            // response, so nothing is removed.
            if (sessionSummaries.Count < lastResponseSummaries.Count)
            {
                // The batch didn't confirm further steps so record as-is.
                return;
            }

            var start = sessionSummaries.Count - lastResponseSummaries.Count;
            for (var i = 0; i < lastResponseSummaries.Count; i++)
            {
                if (sessionSummaries[start + i] != lastResponseSummaries[i])
                {
                    // The recorded sequence doesn't match
                    // what we generated so don't modify and just record as-is.
                    return;
                }
            }

            sessionSummaries.RemoveRange(start, lastResponseSummaries.Count);
        }
    }
}
