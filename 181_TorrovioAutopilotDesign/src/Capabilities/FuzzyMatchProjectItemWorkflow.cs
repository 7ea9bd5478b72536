/*
 * Resolves a user-typed name to one project item and runs a caller-supplied action on it. It
 * fuzzy-matches the name against the given files, lets the owning capability filter the matches,
 * and re-prompts while nothing matches. A single match may need a yes/no confirmation at high
 * verbosity; several matches make the user pick one. The chosen file id and component name go to
 * the action while a progress indicator shows, and the indicator is cleared even if the action
 * throws.
 */
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Torrovio.Autopilot.Design.Capabilities
{
    /// <summary>
    /// Workflow for prompting user and launching a single selection dialog.
    /// </summary>
    [Service(typeof(IFuzzyMatchProjectItemWorkflow), ServiceType.Autonomous)]
    public class FuzzyMatchProjectItemWorkflow : BaseWorkflow, IFuzzyMatchProjectItemWorkflow
    {
        #region Constants

        private const string NO_MATCH_FOUND = "No matches found for '{0}'. Please try again.";
        private const string RETRY_PROMPT = "Please enter a different project item";

        #endregion

        #region Fields

        private readonly IFuzzyMatchService mFuzzyMatchService;

        #endregion

        #region Constructors

        public FuzzyMatchProjectItemWorkflow(IDIProvider dIProvider, IFuzzyMatchService fuzzyMatchService)
            : base(dIProvider)
        {
            mFuzzyMatchService = fuzzyMatchService;
        }
        #endregion

        #region Methods

        /// <summary>
        /// The inputs are the name, the candidate files, and an Action receiving the file id and
        /// component name. The owning capability must supply the verbs used in prompts, and this is
        /// checked before the inputs are read.
        /// </summary>
        public override void Execute(params object[] inputs)
        {
            if (Capability is not ICapabilityVerbProvider verbProvider)
            {
                throw new ApplicationException("Capability does not implement ICapabilityVerbProvider");
            }

            if (inputs.Length != 3)
            {
                throw new ArgumentOutOfRangeException("Unexpected number of inputs");
            }

            string nameToMatch = (string)inputs[0];
            IEnumerable<FileInformation> componentsToConsider = (IEnumerable<FileInformation>)inputs[1];
            Action<string, string> primaryAction = (Action<string, string>)inputs[2];

            nameToMatch = TryGetValidProjectItem(nameToMatch, componentsToConsider, out var fuzzyMatches);
            // Null means no candidates, a cancellation, or a blank retry name; each of these ends
            // the workflow without running the action.
            if (fuzzyMatches == null)
            {
                return;
            }

            string componentName;
            FileInformation? fileInfo;
            if (fuzzyMatches.Length == 1)
            {
                if (!ConfirmSingleMatch(fuzzyMatches[0], verbProvider))
                {
                    return;
                }
                componentName = fuzzyMatches[0].DesignComponentName;
                fileInfo = fuzzyMatches[0].FileInfo;
            }
            else
            {
                string prompt = $"Multiple project items found matching '{nameToMatch}'. Please select the desired project item to {verbProvider.PresentTenseVerb}.";

                // A null choice ends the workflow without running the action.
                FuzzyMatchInfo? chosenItem = AutopilotController.GetUserChoice(prompt, fuzzyMatches, m => m.DesignComponentName);
                if (chosenItem is null)
                {
                    return;
                }

                componentName = chosenItem.DesignComponentName;
                fileInfo = chosenItem.FileInfo;
            }

            AutopilotController.ShowIndicator($"{verbProvider.PresentProgressiveVerb.ToCapitalize()} project item: '{componentName}'");
            try
            {
                primaryAction(fileInfo.Id, componentName);
            }
            finally
            {
                AutopilotController.ClearIndicator();
            }
        }

        private string TryGetValidProjectItem(string nameToMatch, IEnumerable<FileInformation> filesToConsider, out FuzzyMatchInfo[]? fuzzyMatches)
        {
            // An empty or null candidate set reports "no match" once, without prompting for
            // another name.
            if (filesToConsider is null || !filesToConsider.Any())
            {
                AutopilotController.AddResponse(string.Format(NO_MATCH_FOUND, nameToMatch));
                fuzzyMatches = null;
                return null;
            }

            do
            {
                // Recomputed on each pass because nameToMatch changes after a failed attempt.
                fuzzyMatches = [.. mFuzzyMatchService.FuzzyMatchScopeQualifiedComponents(nameToMatch, filesToConsider)];
                if (Capability is IFuzzyMatchCapability fuzzyMatchCapability)
                {
                    // For capabilities derived from BaseCapability, this keeps only exact matches
                    // when the top match is exact and confident, which can turn several matches
                    // into one.
                    fuzzyMatches = [.. fuzzyMatchCapability.FilterFuzzyMatches(fuzzyMatches)];
                }

                if (fuzzyMatches.Length > 0)
                {
                    return nameToMatch;
                }

                AutopilotController.AddResponse(string.Format(NO_MATCH_FOUND, nameToMatch));
                // The loop continues only while not canceled and while the new name is not blank.
                nameToMatch = AutopilotController.GetUserInput(RETRY_PROMPT);
            } while (!IsCanceled && !string.IsNullOrWhiteSpace(nameToMatch));

            fuzzyMatches = null;
            return null;
        }

        private bool ConfirmSingleMatch(FuzzyMatchInfo matchInfo, ICapabilityVerbProvider verbProvider)
        {
            // Below High verbosity, a single match is accepted without asking.
            if (!VerbosityAtLeast(ConfirmationVerbosity.High))
            {
                return true;
            }

            string name = matchInfo.DesignComponentName;

            string prompt = $"Do you want to {verbProvider.PresentTenseVerb} {name}?";

            var selectedOption = AutopilotController.GetUserChoice(prompt, ["Yes", "No"]);

            // Yes is index 0; a cancellation seen after the prompt rejects even a Yes answer.
            return selectedOption == 0 && !IsCanceled;
        }
        #endregion
    }
}
