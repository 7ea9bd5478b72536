/*
 * Turns the user's argument to the legacy automate command into an adapter ID, a goal, or
 * open-application mode, and reports the result through its public properties. Execute expects
 * exactly two inputs: the raw text and the project's adapters. Single-token text is fuzzy-matched
 * against adapter names, while text with whitespace, or text with no match, goes to
 * CantFuzzyMatchFlow. Several matches go through a choice workflow. A single match is taken on
 * high confidence or after confirmation, and a declined match offers to add a new application.
 * Success stays false when the user cancels or chooses nothing.
 */
using Torrovio.Shared;
using RaltaRix;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.Services;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Torrovio.Autopilot.Design.Capabilities.AddApplication;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix;

namespace Torrovio.Autopilot.Design.Capabilities.Automate
{
    [Service(typeof(IParseLegacyAutomateArgumentWorkflow), ServiceType.Instance, SupportedContainers.VisualStudio | SupportedContainers.RaltaRixDesigner)]
    public class ParseLegacyAutomateArgumentWorkflow : BaseWorkflow, IParseLegacyAutomateArgumentWorkflow
    {
        private readonly IDesignerShell mDesignerShell;
        private readonly IFuzzyMatchService mFuzzyMatchService;

        private const string DO_YOU_WANT_TO_AUTOMATE_PROMPT = "Do you want to automate {0}?";
        private const string DO_YOU_WANT_TO_AUTOMATE_ONE_OF_THESE_PROMPT = "Do you want to automate one of these applications?";
        private const string WHAT_DO_YOU_WANT_TO_AUTOMATE_PROMPT = "What application do you want to automate?";
                
        public ParseLegacyAutomateArgumentWorkflow(IDIProvider diProvider, IDesignerShell designerShell, IFuzzyMatchService fuzzyMatchService)
            : base(diProvider)
        {
            mDesignerShell = designerShell;
            mFuzzyMatchService = fuzzyMatchService;
            // Defaults to true and is cleared only when the text is kept as a goal for two or more
            // open adapters.
            StartAdapters = true;
        }

        public ComponentIdentity AdapterId { get; private set; }

        public string Goal { get; private set; }

        public bool UseOpenAdapters { get; private set; }

        public bool StartAdapters { get; private set; }

        public bool Success { get; private set; }

        public override void Execute(params object[] inputs)
        {
            if (inputs == null)
            {
                throw new ArgumentNullException(nameof(inputs));
            }

            // Inputs are positional: index 0 must be the string and index 1 the FileInformation
            // array; the casts below throw on other types.
            if (inputs.Length != 2)
            {
                throw new ArgumentOutOfRangeException("Unexpected number of inputs");
            }

            var userInput = (string)inputs[0];
            var allAdapters = (FileInformation[])inputs[1];

            var trimmedInput = userInput.Trim();
            FuzzyMatchInfo[] fuzzyMatches = null;
            // Only text without whitespace is fuzzy-matched. For example, "Billing" is matched,
            // while "open billing app" goes straight to CantFuzzyMatchFlow with the untrimmed
            // text.
            if (!Regex.IsMatch(trimmedInput, @"\s"))
            {
                fuzzyMatches = mFuzzyMatchService.FuzzyMatchScopeQualifiedComponents(trimmedInput, allAdapters).ToArray();
            }

            if (fuzzyMatches == null || fuzzyMatches.Length == 0)
            {
                Success = CantFuzzyMatchFlow(userInput, allAdapters);
                return;
            }

            // The choice list offers only the matches, with no open or add entries; canceling or
            // choosing nothing returns with Success still false.
            if (fuzzyMatches.Length > 1)
            {
                var chooseApplicationWorkflow = ExecuteWorkflow<IChooseApplicationWorkflow>(new ChooseApplicationWorkflowArgs
                {
                    Prompt = DO_YOU_WANT_TO_AUTOMATE_ONE_OF_THESE_PROMPT,
                    AppChoices = fuzzyMatches.Select(r => r.FileInfo).ToArray(),
                    AllowOpenChoice = false,
                    AllowAddChoice = false,
                    OpenAppChoicesFirst = false
                });

                if (IsCanceled || !chooseApplicationWorkflow.AnyAppChosen)
                {
                    return;
                }

                AdapterId = chooseApplicationWorkflow.ChosenApplicationId;
                Success = true;
                return;
            }

            // Short-circuit evaluation means confirmation is asked only when the single match is
            // not high confidence.
            if (fuzzyMatches[0].Confidence == FuzzyMatchConfidence.High ||
                AutopilotController.GetConfirmation(string.Format(DO_YOU_WANT_TO_AUTOMATE_PROMPT, fuzzyMatches[0].DesignComponentName)))
            {
                AdapterId = fuzzyMatches[0].DesignComponentId;
                Success = true;
                return;
            }

            // This is reached when the confirmation was declined or canceled; a cancel stops here
            // without the add-application offer.
            if (IsCanceled)
            {
                return;
            }

            if (AutopilotController.GetConfirmation("I can't find an application named '" + trimmedInput + "' in the project. Do you want to add this application?"))
            {
                // The offer succeeds only if the add capability reports a created adapter ID;
                // otherwise control falls through to Success = false.
                var addCapability = ExecuteCapability<IAddApplicationCapability>(c => c.ApplicationName = trimmedInput);
                if (!ComponentIdentity.IsNullOrEmpty(addCapability.CreatedAdapterId))
                {
                    AdapterId = addCapability.CreatedAdapterId;
                    Success = true;
                    return;
                }
            }
            else if (!IsCanceled)
            {
                // The apology appears only for a plain "no", not after a cancel.
                AutopilotController.AddResponse("I don't know how to help. Please try again.");
            }

            Success = false;
        }

        /// <summary>
        /// Returns the value Execute stores in Success. If two or more of the project's adapters
        /// have open designers, it keeps the full text as the goal, turns on open-adapter mode, and
        /// does not start adapters. Otherwise it shows every adapter with the open and add choices
        /// enabled and open apps listed first.
        /// </summary>
        private bool CantFuzzyMatchFlow(string userInput, FileInformation[] allAdapters)
        {
            var openAdapterCount = allAdapters.Count(a => mDesignerShell.IsDesignerOpen(new ComponentIdentity(a.Id)));

            UseOpenAdapters = openAdapterCount >= 2;

            if (UseOpenAdapters)
            {
                StartAdapters = false;
                Goal = userInput;
                return true;
            }

            var chooseApplicationWorkflow = ExecuteWorkflow<IChooseApplicationWorkflow>(new ChooseApplicationWorkflowArgs
            {
                Prompt = WHAT_DO_YOU_WANT_TO_AUTOMATE_PROMPT,
                AppChoices = allAdapters,
                AllowOpenChoice = true,
                AllowAddChoice = true,
                OpenAppChoicesFirst = true,
            });

            if (IsCanceled || !chooseApplicationWorkflow.AnyAppChosen)
            {
                return false;
            }

            // The user may pick the open-applications entry instead of one app, and both results
            // are copied from the workflow.
            UseOpenAdapters = chooseApplicationWorkflow.OpenApplicationsChosen;
            AdapterId = chooseApplicationWorkflow.ChosenApplicationId;

            return true;
        }
    }
}
