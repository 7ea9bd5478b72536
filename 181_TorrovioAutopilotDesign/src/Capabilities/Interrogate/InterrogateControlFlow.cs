/*
 * Turns a user's description of a control into interrogated controls in the given application
 * adapters. Execute unpacks the inputs and runs InternalExecute, which starts interrogation on
 * every adapter, gathers candidate elements from all adapters in parallel through GetCandidates,
 * and then highlights the candidates on screen. A single candidate is confirmed with Yes/No, and
 * several are offered as a multi-selection. Each accepted candidate goes through
 * InterrogateCandidateControl, which calls GetOrCreateControl and builds the chat message. The
 * outcome is stored in InterrogationResult and CreatedCompId, and both are overwritten on every
 * run.
 */
using Newtonsoft.Json;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RASL.Design.Recording.Models;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace Torrovio.Autopilot.Design.Capabilities.Interrogate
{
    /// <summary>
    /// Autopilot workflow that finds controls matching a user's description in the given application adapters
    /// and interrogates the ones the user confirms.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Inputs: the user's description of the control and the identities of the adapters to search.
    /// </para>
    /// <para>
    /// Discovery pipeline:
    ///   1. StartInterrogatingAdapters(adapterIds) — ensures each adapter is being interrogated.
    ///   2. GetCandidates(adapterIds, userInput) — queries every adapter in parallel for candidate elements.
    ///   3. The candidates are highlighted and presented to the user (confirmation for a single candidate,
    ///      multi-selection otherwise); each chosen candidate is created via
    ///      IAutopilotInterrogationHelper.GetOrCreateControl.
    /// </para>
    /// <para>
    /// If no candidates are found, the user can try again or enter a new search term.
    /// </para>
    /// </remarks>
    [Service(typeof(IInterrogateControlFlow))]
    public class InterrogateControlFlow : BaseWorkflow, IInterrogateControlFlow
    {
        private readonly IAutopilotController mAutopilotController;
        private readonly IGlobalInterrogationController mInterrogationController;
        private readonly IAutopilotInterrogationHelper mAutopilotInterrogationHelper;
        private readonly ITaskRunner mTaskRunner;
        private readonly IStepHighlighter mStepHighlighter;
        private readonly ILogger mLogger;
        private readonly Studio.Shared.IAutopilotConfigurationService mAutopilotConfigurationService;
        private readonly IApplicationUIService mApplicationUIService;
        private readonly IStepHighlightColorService mStepHighlightColorService;

        public InterrogateControlFlow(IAutopilotController autopilotController, IGlobalInterrogationController interrogationController, IAutopilotInterrogationHelper autopilotInterrogationHelper, ITaskRunner taskRunner, ILogger logger, IDIProvider diProvider, IStepHighlighter stepHighlighter, Studio.Shared.IAutopilotConfigurationService autopilotConfigurationService, IApplicationUIService applicationUIService, IStepHighlightColorService stepHighlightColorService)
            : base(diProvider)
        {
            mAutopilotController = autopilotController;
            mInterrogationController = interrogationController;
            mAutopilotInterrogationHelper = autopilotInterrogationHelper;
            mTaskRunner = taskRunner;
            mStepHighlighter = stepHighlighter;
            mLogger = logger;
            mAutopilotConfigurationService = autopilotConfigurationService;
            mApplicationUIService = applicationUIService;
            mStepHighlightColorService = stepHighlightColorService;
        }

        /// <summary>
        /// Formatted with the user's description. The two options offered with it map to choice 0,
        /// which retries the same term, and choice 1, which asks for a new term; any other choice
        /// ends the run.
        /// </summary>
        protected internal const string NO_CONTROLS_FOUND_PROMPT = "No controls were found. Make sure the application is on the expected page.\r\nDo you want to try to interrogate '{0}' again or interrogate something else?";
        protected internal const string CONTROL_INTERROGATED_FORMAT = "'{0}' interrogated.";
        protected internal const string CONTROL_ALREADY_INTERROGATED_FORMAT = "'{0}' already interrogated.";
        protected internal const string ALL_CONTROLS_INTERROGATED_FORMAT = "Interrogation complete. {0} controls interrogated successfully.";
        protected internal const string PARTIAL_CONTROLS_INTERROGATED_FORMAT = "Interrogation complete. {0} of {1} controls interrogated successfully.";
        protected internal const string CONTROLS_CHOSEN_FORMAT = "{0} {1} chosen from the list for interrogation."; // {0} - number of controls chosen; {1} - "control"/"controls" (pluralized)

        /// <summary>
        /// Gets the result of the most recent interrogation attempt.
        /// </summary>
        /// <remarks>
        /// After a successful create, the ComponentIdentity of the interrogated control is available via
        /// the <c>CreatedCompId</c> property.
        /// </remarks>
        /// <returns>The result of the most recent interrogation attempt.</returns>
        public InterrogateControlResult InterrogationResult { get; private set; }

        /// <summary>
        /// Gets the identity of the component representing the created control, if one was created.
        /// </summary>
        /// <remarks>
        /// This identity is available after running <see cref="Execute(object[])"/>.
        /// If no control was created as a result of interrogation, this property will be null.
        /// </remarks>
        /// <returns>The identity of the control component within a project.</returns>
        /// <seealso cref="InterrogationResult"/>
        public ComponentIdentity CreatedCompId { get; private set; }

        /// <inheritdoc/>
        public override void Execute(params object[] inputs)
        {
            // Exactly two inputs are required: the description as a string and the adapter
            // identities as an IEnumerable of ComponentIdentity. The casts below throw if the
            // types differ.
            if (inputs.Length != 2)
            {
                throw new ArgumentException("Unexpected number of inputs");
            }

            string userInput = (string)inputs[0];
            IEnumerable<ComponentIdentity> adapterIds = (IEnumerable<ComponentIdentity>)inputs[1];
            // CreatedCompId is copied from the out value, so a run that creates nothing resets it
            // to null even after an earlier successful run.
            InterrogationResult = InternalExecute(userInput, adapterIds, out var createdCompId);
            CreatedCompId = createdCompId;
        }

        private InterrogateControlResult InternalExecute(string userInput, IEnumerable<ComponentIdentity> adapterIds, out ComponentIdentity createdCompId)
        {
            // Set before any early return, so every path that creates nothing leaves the caller
            // with null.
            createdCompId = null;

            // With no adapters to search, the method returns before any indicator, prompt or
            // interrogation call.
            if (!adapterIds.Any())
            {
                return InterrogateControlResult.ControlNotCreated;
            }

            // The indicator is cleared in the finally block, so an exception rethrown from
            // GetCandidates still removes it before propagating.
            mAutopilotController.ShowIndicator("Processing");

            var candidates = default(IEnumerable<CandidateElementModel>);

            try
            {
                StartInterrogatingAdapters(adapterIds);

                candidates = GetCandidates(adapterIds, userInput);
            }
            finally
            {
                mAutopilotController.ClearIndicator();
            }

            // Error occurred
            if (candidates == null)
            {
                return InterrogateControlResult.ControlNotCreated;
            }

            if (!candidates.Any())
            {
                // No controls found
                string prompt = string.Format(NO_CONTROLS_FOUND_PROMPT, userInput);

                int choice = mAutopilotController.GetUserChoice(prompt, new string[] { "Try again", "Enter new term" });

                switch (choice)
                {
                    // try again
                    case 0:
                        // A retry reruns the whole pipeline recursively, including
                        // StartInterrogatingAdapters. The loop continues for as long as the user
                        // keeps choosing to retry or to enter a new term.
                        return InternalExecute(userInput, adapterIds, out createdCompId);

                    // enter new search term
                    case 1:
                        prompt = "What control do you want to interrogate?";
                        // The new term replaces userInput, so the recursive call and any later "no
                        // controls found" prompt use it.
                        userInput = mAutopilotController.GetUserInput(prompt);
                        return InternalExecute(userInput, adapterIds, out createdCompId);
                }

                // escape was pressed or user declined
                return InterrogateControlResult.ControlNotCreated;
            }

            // Stays null unless the single-candidate confirmation is answered with "Yes". The
            // multi-candidate branch returns on its own path and never reaches the check below.
            CandidateElementModel candidate = null;

            // there is exactly one candidate, confirm that's what we want and return it
            if (candidates.Count() == 1)
            {
                // A single candidate is always labelled step "1" in the overlay.
                CreateHighlightStep("1", candidates.First());
                var choice = mAutopilotController.GetUserChoice("Do you want to interrogate the highlighted control?", new[] { "Yes", "No" });

                if (choice == 0)
                {
                    candidate = candidates.First();
                }

                // The overlay is removed whatever the answer, before any control is created.
                mStepHighlighter.RemoveOverlayHighlights();
            }
            // there's more than one candidate, so ask the user which one they mean
            else
            {
                // The list is materialized so the selection entries and the numbered highlights
                // follow the same order. The Choices projection is lazy, so the highlight colours
                // are looked up only when the controller enumerates it.
                var candidateList = candidates.ToList();
                var selection = new SelectionChoices()
                {
                    Question = "Which controls do you want to interrogate?",
                    HeaderText = "Select the controls you want to interrogate",
                    Operation = MultiSelectOperation.Interrogate,
                    ColumnHeaderText = "Control Name",
                    Choices = candidateList.Select((candidate, index) =>
                    {
                        // Colours are looked up per candidate technology, so web and Windows
                        // entries in the same list can be shown differently.
                        var highlightColor = mStepHighlightColorService.GetHighlightColor(candidate.Technology);
                        var textColor = mStepHighlightColorService.GetTextColor(candidate.Technology);

                        return new SelectionChoice()
                        {
                            Text = candidate.ElementName + " " + candidate.ElementType,
                            IsSelected = true,
                            Value = candidate,
                            HighlightColor = highlightColor,
                            HighlightTextColor = textColor,
                        };
                    }),
                };

                // Numbering is 1-based and follows the list order. With three candidates the
                // overlays are "1", "2" and "3", matching the order of the selection entries.
                var stepNumber = 1;
                foreach (var cand in candidateList)
                {
                    var candIdx = stepNumber++;
                    CreateHighlightStep(candIdx.ToString(), cand);
                }

                // Every entry starts selected. A null or empty result is treated as the user
                // choosing nothing.
                var superCandidates = mAutopilotController.GetUserChoices(selection);

                mStepHighlighter.RemoveOverlayHighlights();

                if (superCandidates == null || !superCandidates.Any())
                {
                    return InterrogateControlResult.ControlNotCreated;
                }

                // Extract candidates from selected choices
                var candidatesToCreate = superCandidates.Select(c => c.Value as CandidateElementModel)
                    .Where(c => c != null)
                    .ToList();

                if (candidatesToCreate.Count == 0)
                {
                    return InterrogateControlResult.ControlNotCreated;
                }

                // Show summary of selected controls
                var selectedControlsMessage = string.Format(
                    CONTROLS_CHOSEN_FORMAT,
                    candidatesToCreate.Count,
                    candidatesToCreate.Count == 1 ? "control" : "controls");
                // Posted as the user's own message, for example "1 control chosen..." or "3
                // controls chosen...".
                mAutopilotController.AddResponse("You", selectedControlsMessage);

                // Initialize progress tracking
                var totalCount = candidatesToCreate.Count;
                var successCount = 0;
                ComponentIdentity lastCreatedCompId = null;

                // Processing multiple candidates
                AutopilotResponse detailsResponse = null;
                // Cancellation is checked before each candidate. Cancelling part way returns
                // ControlNotCreated and leaves CreatedCompId null, even if earlier candidates were
                // already created.
                for (var i = 0; i < candidatesToCreate.Count; i++)
                {
                    if (IsCanceled)
                    {
                        return InterrogateControlResult.ControlNotCreated;
                    }

                    // Update progress indicator
                    mAutopilotController.ShowIndicator(
                        $"Interrogating {i + 1} of {candidatesToCreate.Count} controls");

                    // Update UI to show progress
                    mApplicationUIService.UpdateUI(true, UIPriority.Highest);

                    var currentCandidate = candidatesToCreate[i];
                    // This overload returns the message instead of posting it, so the loop can
                    // group all messages into one response.
                    var result = InterrogateCandidateControl(currentCandidate, out var createResult, out var controlMessage);
                    // Both ControlCreated and ControlAlreadyExists count as successes here.
                    if (result != InterrogateControlResult.ControlNotCreated)
                    {
                        // Only the last successful candidate in list order is reported. With three
                        // selected candidates where the first two succeed and the third fails, the
                        // second candidate's id is kept.
                        lastCreatedCompId = createResult.Id;
                        successCount++;
                    }

                    if (!string.IsNullOrWhiteSpace(controlMessage))
                    {
                        // The first message starts a response, and later messages are appended to
                        // it, so all per-control results appear together.
                        if (detailsResponse == null)
                        {
                            detailsResponse = mAutopilotController.AddResponse(controlMessage);
                        }
                        else
                        {
                            mAutopilotController.AddResponse(detailsResponse, controlMessage);
                        }
                    }

                    // Update UI with output
                    mApplicationUIService.UpdateUI(true, UIPriority.Render);
                }

                // Clear progress indicator
                mAutopilotController.ClearIndicator();

                // Final summary message
                var progressMessage = successCount == totalCount
                    ? string.Format(ALL_CONTROLS_INTERROGATED_FORMAT, successCount)
                    : string.Format(PARTIAL_CONTROLS_INTERROGATED_FORMAT, successCount, totalCount);
                // The summary is appended to the grouped response. With 2 of 3 successes it reads
                // "Interrogation complete. 2 of 3 controls interrogated successfully.", and with 3
                // of 3 it reads "Interrogation complete. 3 controls interrogated successfully."
                mAutopilotController.AddResponse(detailsResponse, "\n" + progressMessage);

                createdCompId = lastCreatedCompId;
                // The run reports ControlCreated whenever any candidate succeeded, including when
                // every success was an already existing control.
                return createdCompId != null ? InterrogateControlResult.ControlCreated : InterrogateControlResult.ControlNotCreated;
            }

            // Reached only from the single-candidate path. Null here means the user answered "No"
            // or dismissed the prompt.
            if (candidate == null)
            {
                return InterrogateControlResult.ControlNotCreated;
            }

            // This overload posts the per-control message as its own response immediately.
            var candidateResult = InterrogateCandidateControl(candidate, out var candidateCreateResult);
            // ControlAlreadyExists is passed through unchanged, and its id is still exposed as the
            // created id.
            if (candidateResult != InterrogateControlResult.ControlNotCreated)
            {
                createdCompId = candidateCreateResult.Id;
                return candidateResult;
            }

            return InterrogateControlResult.ControlNotCreated;
        }

        /// <summary>
        /// Wraps the three-argument overload and posts its message as a standalone response. Only
        /// the single-candidate path uses it.
        /// </summary>
        private InterrogateControlResult InterrogateCandidateControl(CandidateElementModel candidate, out CreateControlResult createResult)
        {
            var result = InterrogateCandidateControl(candidate, out createResult, out var message);
            if (!string.IsNullOrWhiteSpace(message))
            {
                mAutopilotController.AddResponse(message);
            }
            return result;
        }

        /// <summary>
        /// When GetOrCreateControl returns false, the method returns ControlNotCreated with no
        /// message. Otherwise the message is built from createResult.ControlName, and
        /// AlreadyExisted decides between the "already interrogated" text and the "interrogated"
        /// text.
        /// </summary>
        private InterrogateControlResult InterrogateCandidateControl(CandidateElementModel candidate, out CreateControlResult createResult, out string controlMessage)
        {
            createResult = null;
            controlMessage = null;

            var created = mAutopilotInterrogationHelper.GetOrCreateControl(candidate.AdapterId, candidate.ControlModel, out createResult);
            if (!created)
            {
                return InterrogateControlResult.ControlNotCreated;
            }

            if (createResult.AlreadyExisted)
            {
                controlMessage = string.Format(CONTROL_ALREADY_INTERROGATED_FORMAT, createResult.ControlName);
                return InterrogateControlResult.ControlAlreadyExists;
            }

            controlMessage = string.Format(CONTROL_INTERROGATED_FORMAT, createResult.ControlName);
            return InterrogateControlResult.ControlCreated;
        }
        

        /// <summary>
        /// Chooses the step builder by technology. For any other technology the step is null, and
        /// that null is passed to the highlighter unchanged.
        /// </summary>
        private void CreateHighlightStep(string stepNumber, CandidateElementModel candidate)
        {
            var candidateStep = candidate.Technology switch
            {
                TechnologyType.Web => PrepareCandidateHighlightWeb(stepNumber, candidate),
                TechnologyType.Windows => PrepareCandidateHighlightWindows(stepNumber, candidate),
                TechnologyType.Text => PrepareCandidateHighlightText(stepNumber, candidate),
                _ => null
            };

            mStepHighlighter.HighlightStepControlWithOverlay(candidateStep);                        
        }

        /// <summary>
        /// Text candidates are located by the top-level container's window handle and the control's
        /// "Id" metadata. No bounding rectangle or control name is set.
        /// </summary>
        private Autopilot.Design.ResponseModels.StepModels.BaseApplicationStep PrepareCandidateHighlightText(string candidateNumber, CandidateElementModel candidate)
        {
            var windowHandle = candidate.TopLevelContainer.GetMetadataValue<nint>(global::Torrovio.RaltaRix.Models.Application.MetadataConsts.WINDOW_HANDLE);
            return new Autopilot.Design.ResponseModels.StepModels.BaseApplicationStep
            {
                TopLevelContainerWindowHandle = windowHandle,
                ApplicationId = candidate.AdapterId.ToString(),
                Id = candidate.ControlModel.GetMetadataValue<string>("Id"),
                StepNumber = candidateNumber,
                Technology = candidate.Technology
            };
        }

        /// <summary>
        /// Windows candidates carry the control's global bounding rectangle and two handles: the
        /// container's handle and the control's own handle, which is stored as WindowHandle despite
        /// the local's name.
        /// </summary>
        private Autopilot.Design.ResponseModels.StepModels.BaseApplicationStep PrepareCandidateHighlightWindows(string candidateNumber, CandidateElementModel candidate)
        {
            var globalBoundingRectangle = candidate.ControlModel.GetMetadataValue<global::System.Drawing.Rectangle>(global::Torrovio.RaltaRix.Models.Application.MetadataConsts.BOUNDING_RECTANGLE);
            var windowHandle = candidate.TopLevelContainer.GetMetadataValue<nint>(global::Torrovio.RaltaRix.Models.Application.MetadataConsts.WINDOW_HANDLE);
            var topLevelHandle = candidate.ControlModel.GetMetadataValue<nint>(global::Torrovio.RaltaRix.Models.Application.MetadataConsts.WINDOW_HANDLE);
            return new Autopilot.Design.ResponseModels.StepModels.BaseApplicationStep
            {
                GlobalBoundingRectangle = globalBoundingRectangle,
                TopLevelContainerWindowHandle = windowHandle, 
                WindowHandle = topLevelHandle,
                ControlName = candidate.ControlModel.ControlId,
                ApplicationId = candidate.AdapterId.ToString(),
                StepNumber = candidateNumber,
                Technology = candidate.Technology
            };
        }

        /// <summary>
        /// Web candidates are located like text candidates, by the container's window handle and
        /// "Id" metadata, with the control's ControlId added as ControlName.
        /// </summary>
        private Autopilot.Design.ResponseModels.StepModels.BaseApplicationStep PrepareCandidateHighlightWeb(string candidateNumber, CandidateElementModel candidate)
        {
            var windowHandle = candidate.TopLevelContainer.GetMetadataValue<nint>(global::Torrovio.RaltaRix.Models.Application.MetadataConsts.WINDOW_HANDLE);
            return new Autopilot.Design.ResponseModels.StepModels.BaseApplicationStep
            {
                TopLevelContainerWindowHandle = windowHandle,
                ControlName = candidate.ControlModel.ControlId,
                ApplicationId = candidate.AdapterId.ToString(),
                StepNumber = candidateNumber,
                Id = candidate.ControlModel.GetMetadataValue<string>("Id"),
                Technology = candidate.Technology
            };
        }

        /// <summary>
        /// Adapters are handled one at a time, passing true as the second argument. The out value
        /// is ignored.
        /// </summary>
        private void StartInterrogatingAdapters(IEnumerable<ComponentIdentity> adapterIds)
        {            
            foreach (var adapterId in adapterIds)
            {
                mInterrogationController.EnsureInterrogating(adapterId, true, out var _);
            }
        }

        /// <summary>
        /// One task is started per adapter and all of them are awaited before anything is returned.
        /// The candidate list is shared between the tasks and grows in completion order, so its
        /// order can vary from run to run. A null result from any adapter discards every other
        /// adapter's candidates.
        /// </summary>
        private IEnumerable<CandidateElementModel> GetCandidates(IEnumerable<ComponentIdentity> adapterIds, string userInput)
        {
            var taskList = new List<ITask>();
            var candidates = new List<CandidateElementModel>();
            var serverError = false;

            foreach (var adapterId in adapterIds)
            {
                // Each task captures its own adapterId, because C# gives the foreach variable a
                // fresh binding per iteration.
                var task = mTaskRunner.Run(() =>
                {
                    try
                    {
                        // Returns null if an error occurred
                        var candidatesResult = mAutopilotInterrogationHelper.GetCandidateElements(adapterId, userInput);

                        // Error occurred, bail now
                        if (candidatesResult == null)
                        {
                            // The flag is only ever set to true, and it is read only after every
                            // task has been waited on.
                            serverError = true;
                            return;
                        }

                        // The tasks may run concurrently, so additions to the shared list are
                        // serialized.
                        lock (candidates)
                        {
                            candidates.AddRange(candidatesResult);
                        }
                    }
                    catch (JsonSerializationException e)
                    {
                        // A deserialization failure is logged and swallowed. That adapter
                        // contributes no candidates but does not set serverError, so the others'
                        // results are still used.
                        mLogger.LogError<InterrogateControlFlow>(StudioLoggerConsts.AUTOPILOT, e, "Error deserializing candidate elements");
                    }
                    catch (Exception e)
                    {
                        mLogger.LogError<InterrogateControlFlow>(StudioLoggerConsts.AUTOPILOT, e, "Error getting candidate elements");
                        // Any other exception is rethrown after logging and surfaces at the Wait
                        // call below, skipping the indicator-clearing only if the caller has none.
                        // InternalExecute clears it in its finally block.
                        throw;
                    }
                });
                taskList.Add(task);
            }

            // Tasks are waited on in start order. A rethrown exception from any task propagates
            // out of this method.
            taskList.ForEach(t => t.Wait());

            if (serverError)
            {
                return null;
            }

            return candidates;
        }
    }
}
