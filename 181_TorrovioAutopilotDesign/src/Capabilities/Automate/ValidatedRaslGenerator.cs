/*
 * Generates RASL for the current computer-use step, validates it and allows one retry.
 * GenerateValidatedRasl calls GenerateRaslAndGetMatchingParams, which asks the RASL coordinator
 * for a response. That method matches parameter names against automations already created in the
 * session and appends the response to the session. The RASL validator then checks the result. A
 * failed or invalid first attempt is removed, and the confirmation verbosity setting or the user
 * decides whether to retry; a retry reclassifies the files first. Durable memory writes are
 * harvested only from a response that passed validation.
 */
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Torrovio.Autopilot.Design.Capabilities.Automate
{
    [Service(typeof(IValidatedRaslGenerator), ServiceType.Singleton, SupportedContainers.All)]
    public class ValidatedRaslGenerator : IValidatedRaslGenerator
    {
        /// <summary>
        /// Result of GetRaslRegenerationDecision: retry, continue past this step as the user
        /// agreed, or stop.
        /// </summary>
        private enum RaslRegenerationDecision
        {
            Regenerate,
            Declined,
            Canceled
        }

        private readonly IRaslCoordinator mRaslCoordinator;
        private readonly IRaslAutomationValidator mRaslAutomationValidator;
        private readonly IDurableMemoryService mDurableMemoryService;
        private readonly ITestDataManager mTestDataManager;
        private readonly IAutopilotController mAutopilotController;
        private readonly IAutopilotConfigurationService mAutopilotConfigurationService;
        private readonly ILogger mLogger;

        /// <summary>
        /// Token source of the generation in progress, or null when none runs; Cancel uses it to
        /// stop that request.
        /// </summary>
        private CancellationTokenSource mCancelGenRaslTokenSource;

        public ValidatedRaslGenerator(IRaslCoordinator raslCoordinator, IRaslAutomationValidator raslAutomationValidator,
            IDurableMemoryService durableMemoryService, ITestDataManager testDataManager, IAutopilotController autopilotController,
            IAutopilotConfigurationService autopilotConfigurationService, ILogger logger)
        {
            mRaslCoordinator = raslCoordinator;
            mRaslAutomationValidator = raslAutomationValidator;
            mDurableMemoryService = durableMemoryService;
            mTestDataManager = testDataManager;
            mAutopilotController = autopilotController;
            mAutopilotConfigurationService = autopilotConfigurationService;
            mLogger = logger;
        }

        public RaslGenerationOutcome GenerateValidatedRasl(IComputerUseSession session, ICancelableAction hostAction,
            IEnumerable<string> classifierFiles, Func<IEnumerable<string>> reclassify, out ParameterMatchesResponse matchingParams)
        {
            if (session == null)
            {
                throw new ArgumentNullException(nameof(session));
            }
            if (hostAction == null)
            {
                throw new ArgumentNullException(nameof(hostAction));
            }
            if (classifierFiles == null)
            {
                throw new ArgumentNullException(nameof(classifierFiles));
            }
            if (reclassify == null)
            {
                throw new ArgumentNullException(nameof(reclassify));
            }

            // Copied to a list, so a lazy input sequence is enumerated only once.
            List<string> files = classifierFiles.ToList();
            RaslGenerationOutcome firstOutcome = GenerateRaslAndGetMatchingParams(session, hostAction, files, out matchingParams);

            // A cancellation during the first call takes priority over whatever outcome it
            // returned.
            if (hostAction.IsCanceled)
            {
                return RaslGenerationOutcome.Canceled;
            }

            // Only a non-failed attempt whose latest response validates is accepted; its durable
            // memory writes are then passed to HarvestWrites with the session's memory.
            if (firstOutcome != RaslGenerationOutcome.Failed && ValidateGeneratedRasl(session.LastRaslResponse?.Rasl))
            {
                mDurableMemoryService.HarvestWrites(session.DurableMemory, session.LastRaslResponse?.DurableMemoryWrites);
                return RaslGenerationOutcome.Proceed;
            }

            mLogger.LogDebug<ValidatedRaslGenerator>(StudioLoggerConsts.AUTOPILOT, "Generated RASL failed validation.");
            // A Failed attempt never appended a response, so only an attempt that produced one has
            // it removed again.
            if (firstOutcome != RaslGenerationOutcome.Failed)
            {
                RemoveLastRaslResponse(session);
            }

            // Trace: with Regenerate, the files are reclassified and a second attempt follows;
            // Declined returns at once and leaves matchingParams as the first call set it.
            RaslRegenerationDecision decision = GetRaslRegenerationDecision(hostAction);
            if (hostAction.IsCanceled || decision == RaslRegenerationDecision.Canceled)
            {
                return RaslGenerationOutcome.Canceled;
            }

            if (decision == RaslRegenerationDecision.Declined)
            {
                return RaslGenerationOutcome.Declined;
            }

            IEnumerable<string> reclassifiedFiles = reclassify();
            // A null result from reclassify stays null and is passed on as the classifier files.
            List<string> reclassifiedFilesList = reclassifiedFiles?.ToList();

            if (hostAction.IsCanceled)
            {
                return RaslGenerationOutcome.Canceled;
            }

            // The second call overwrites matchingParams; if it fails, the user is told and nothing
            // more is tried.
            if (GenerateRaslAndGetMatchingParams(session, hostAction, reclassifiedFilesList, out matchingParams) == RaslGenerationOutcome.Failed)
            {
                mAutopilotController.AddResponse("Unrecognized response from AI, unable to continue.");
                return RaslGenerationOutcome.Failed;
            }

            if (hostAction.IsCanceled)
            {
                return RaslGenerationOutcome.Canceled;
            }

            if (ValidateGeneratedRasl(session.LastRaslResponse?.Rasl))
            {
                mDurableMemoryService.HarvestWrites(session.DurableMemory, session.LastRaslResponse?.DurableMemoryWrites);
                return RaslGenerationOutcome.Proceed;
            }

            mLogger.LogDebug<ValidatedRaslGenerator>(StudioLoggerConsts.AUTOPILOT, "Regenerated RASL failed validation.");
            // There is no third attempt: an invalid second response is removed and the outcome is
            // Failed.
            RemoveLastRaslResponse(session);
            return RaslGenerationOutcome.Failed;
        }

        /// <summary>
        /// Affects only a generation in flight; once a call completes, its finally block has
        /// already cleared the field, so this does nothing.
        /// </summary>
        public void Cancel()
        {
            mCancelGenRaslTokenSource?.Cancel();
            mCancelGenRaslTokenSource = null;
        }

        private RaslGenerationOutcome GenerateRaslAndGetMatchingParams(IComputerUseSession session, ICancelableAction hostAction,
            IEnumerable<string> classifierFiles, out ParameterMatchesResponse matchingParams)
        {
            // Cleared first so every early return, including Failed and Canceled, reports null.
            matchingParams = null;

            mAutopilotController.ShowIndicator("Creating automation");
            try
            {
                // A new token source for each call, so Cancel reaches only this request.
                mCancelGenRaslTokenSource = new CancellationTokenSource();
                // The session's durable memory is serialized and sent as a snapshot together with
                // the steps, reasoning, classifier files, filtered includes and current component
                // task.
                string durableMemorySnapshot = mDurableMemoryService.Serialize(session.DurableMemory);
                IEnumerable<string> requiredIncludes = GetApplicationIncludes(session.LastStepResponse);
                ComputerUseResponse raslResponse = mRaslCoordinator.GenerateRasl(
                    session.LastStepResponse.Steps,
                    session.LastStepResponse.Reasoning,
                    classifierFiles,
                    durableMemorySnapshot,
                    mCancelGenRaslTokenSource.Token,
                    requiredIncludes,
                    session.CurrentComponentTask);

                // A canceled host action discards the response without storing it.
                if (hostAction.IsCanceled)
                {
                    return RaslGenerationOutcome.Canceled;
                }

                if (raslResponse == null)
                {
                    return RaslGenerationOutcome.Failed;
                }

                string rasl = raslResponse.Rasl;
                // Ids of automations already created in this session, used by the test data
                // manager to match parameter names in the new RASL.
                IEnumerable<ComponentIdentity> existingAutomationIds = session.CreatedAutomationFiles.Select(file => new ComponentIdentity(file.Id));
                matchingParams = mTestDataManager.GetMatchingParamNames(rasl, existingAutomationIds);
                // Appended only on success; RemoveLastRaslResponse relies on this to undo an
                // invalid attempt.
                session.RaslResponses.Add(raslResponse);
                return RaslGenerationOutcome.Proceed;
            }
            catch (Exception e)
            {
                mLogger.LogError<ValidatedRaslGenerator>(StudioLoggerConsts.AUTOPILOT, e, "Error generating RASL.");
                mAutopilotController.AddResponse("I can't help with this right now. Check the log for more details.");
                throw;
            }
            finally
            {
                mCancelGenRaslTokenSource = null;
                mAutopilotController.ClearIndicator();
            }
        }

        /// <summary>
        /// Example: Includes ['A', 'B', ''] with GlobalComponents keyed by 'A' yields ['B']. With
        /// no global components the list comes back unchanged, empty names included, and null
        /// Includes gives null.
        /// </summary>
        private IEnumerable<string> GetApplicationIncludes(CreateStepsResponse stepResponse)
        {
            if (stepResponse?.Includes == null)
            {
                return null;
            }

            if (stepResponse.GlobalComponents == null || stepResponse.GlobalComponents.Count == 0)
            {
                return stepResponse.Includes;
            }

            return stepResponse.Includes
                .Where(name => !string.IsNullOrEmpty(name) && !stepResponse.GlobalComponents.ContainsKey(name))
                .ToList();
        }

        private bool ValidateGeneratedRasl(string rasl)
        {
            // Any detail from the validator is discarded; only pass or fail is used.
            return mRaslAutomationValidator.TryValidateRasl(rasl, out _);
        }

        private RaslRegenerationDecision GetRaslRegenerationDecision(ICancelableAction hostAction)
        {
            // Relies on enum order: Medium and every lower level retry automatically without
            // asking.
            if (mAutopilotConfigurationService.ConfirmationVerbosity <= ConfirmationVerbosity.Medium)
            {
                mAutopilotController.ShowResponse("Error generating automation, trying again...");
                return RaslRegenerationDecision.Regenerate;
            }

            // A cancellation during the question overrides the answer.
            bool rasl = mAutopilotController.GetConfirmation("There was an unexpected failure when generating the automation. Do you want me to try again?");
            if (hostAction.IsCanceled)
            {
                return RaslRegenerationDecision.Canceled;
            }

            if (rasl)
            {
                return RaslRegenerationDecision.Regenerate;
            }

            // After a refusal the user must acknowledge the single 'OK' choice, which returns
            // Declined; any other result counts as cancellation.
            int choice = mAutopilotController.GetUserChoice("Please advance the application to the next screen to continue.", new[] { "OK" });
            if (hostAction.IsCanceled || choice != 0)
            {
                return RaslRegenerationDecision.Canceled;
            }

            mAutopilotController.AddResponse("Okay, continuing to the next step/task");
            return RaslRegenerationDecision.Declined;
        }

        private void RemoveLastRaslResponse(IComputerUseSession session)
        {
            // Guarded so an empty list is left as it is.
            if (session.RaslResponses.Count > 0)
            {
                session.RaslResponses.RemoveAt(session.RaslResponses.Count - 1);
            }
        }
    }
}
