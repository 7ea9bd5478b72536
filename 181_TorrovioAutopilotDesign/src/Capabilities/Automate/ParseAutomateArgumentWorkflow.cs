using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities.AddApplication;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Design.Services;
using Torrovio.Shared;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace Torrovio.Autopilot.Design.Capabilities.Automate
{
    /// <summary>
    /// Resolves which application the user means from their typed text and the project's
    /// applications; callers read the outcome from the public properties after Execute.
    /// </summary>
    [Service(typeof(IParseAutomateArgumentWorkflow))]
    public class ParseAutomateArgumentWorkflow : BaseWorkflow, IParseAutomateArgumentWorkflow
    {
        //===========================================================================================================
        // FIELDS
        //===========================================================================================================

        private readonly global::RaltaRix.Design.IDesignerShell mDesignerShell;
        private readonly IFuzzyMatchService mFuzzyMatchService;

        private const string DO_YOU_WANT_TO_AUTOMATE_PROMPT = "Do you want to automate {0}?";
        private const string DO_YOU_WANT_TO_AUTOMATE_ONE_OF_THESE_PROMPT = "Do you want to automate one of these applications?";
        private const string WHAT_DO_YOU_WANT_TO_AUTOMATE_PROMPT = "What application do you want to automate?";

        public ParseAutomateArgumentWorkflow(IDIProvider diProvider, global::RaltaRix.Design.IDesignerShell designerShell, IFuzzyMatchService fuzzyMatchService) : base(diProvider)
        {
            mDesignerShell = designerShell;
            mFuzzyMatchService = fuzzyMatchService;
            // Defaults to true; only cleared when two or more designers are already open and those
            // will be used instead.
            StartAdapters = true;
        }

        public ComponentIdentity AdapterId { get; private set; }
        public string Goal { get; private set; }
        public bool UseOpenAdapters { get; private set; }
        public bool StartAdapters { get; private set; }
        public bool Success { get; private set; }

        //===========================================================================================================
        // PUBLIC METHODS
        //===========================================================================================================

        public override void Execute(params object[] inputs)
        {
            if (inputs == null)
                throw new ArgumentNullException(nameof(inputs));
            // Expects exactly two inputs: the raw user text and the array of project applications,
            // in that order.
            if (inputs.Length != 2)
                throw new ArgumentException("Unexpected number of inputs");

            string userInput = (string)inputs[0];
            FileInformation[] allAdapters = (FileInformation[])inputs[1];

            // Matching uses the trimmed text, but the no-match flow keeps the untrimmed text as
            // the goal.
            string trimmedInput = userInput.Trim();

            FuzzyMatchInfo[] fuzzyMatches = null;
            // Multi-word input skips fuzzy matching entirely and goes straight to the no-match
            // flow.
            if (!Regex.IsMatch(trimmedInput, @"\s"))
            {
                //Try to Fuzzy find an app name within the users input.
                //Ignore Fuzzy find if there are whitespaces in the input
                //to reduce false positives for easy cases.
                fuzzyMatches = mFuzzyMatchService.FuzzyMatchScopeQualifiedComponents(trimmedInput, allAdapters).ToArray();
            }

            //Case: We cant fuzzy find an app name in the user's input
            if (fuzzyMatches == null || fuzzyMatches.Length == 0)
            {
                //Do the flow for when no matching app is provided in users input
                Success = CantFuzzyMatchFlow(userInput, allAdapters);
                // Success here comes from the no-match flow, which may set UseOpenAdapters instead
                // of AdapterId.
                return;
            }
            
            //Case: Many apps are found with Fuzzy Find
            if (fuzzyMatches.Length > 1)
            {
                //Many apps found -> we need to ask user to confirm which app they refer to in their prompt
                var chooseApplicationWorkflow = ExecuteWorkflow<IChooseApplicationWorkflow>(DO_YOU_WANT_TO_AUTOMATE_ONE_OF_THESE_PROMPT, fuzzyMatches.Select(r => r.FileInfo).ToArray(), false, false, false);
                //If cancelled or none chosen, stop early
                if (IsCanceled || !chooseApplicationWorkflow.AnyAppChosen)
                    return;

                //At this point we can continue as if a single best match was found
                AdapterId = chooseApplicationWorkflow.ChosenApplicationId;
                // Only the user's explicit choice among several matches sets this; no confidence
                // check applies.
                Success = true;
                return;
            }

            //Case: Only best match found with Fuzzy Find
            if (fuzzyMatches[0].Confidence == FuzzyMatchConfidence.High || AutopilotController.GetConfirmation(string.Format(DO_YOU_WANT_TO_AUTOMATE_PROMPT, fuzzyMatches[0].DesignComponentName)))
            {
                // A single match is taken without asking when confidence is high; otherwise the
                // user must confirm it.
                AdapterId = fuzzyMatches[0].DesignComponentId;
                Success = true;
                return;
            }

            //If cancelled, stop early
            if (IsCanceled)
                return;

            //Case: Natural name for an app was found in user's prompt, but not "high confidece."
            if (AutopilotController.GetConfirmation($"I can't find an application named '{trimmedInput}' in the project. Do you want to add this application?"))
            {
                // The typed name becomes the new application's name; if no adapter id comes back,
                // the flow falls through to failure.
                var addAppCap = ExecuteCapability<IAddApplicationCapability>(cap => cap.ApplicationName = trimmedInput);
                //If application successfully added, complete the operation
                if (!ComponentIdentity.IsNullOrEmpty(addAppCap.CreatedAdapterId))
                {
                    AdapterId = addAppCap.CreatedAdapterId;
                    Success = true;
                    return;
                }
            }
            //Case: Natural name for an app was found in user's prompt, but does not resolve to an app we can add
            else if(!IsCanceled)
            {
                //Failed to get a confirmation the app should be added.
                AutopilotController.AddResponse("I don't know how to help. Please try again.");
            }

            
            //Case: Failed here
            Success = false;
        }

        /// <summary>
        /// Returns true when either open designers will be used or the user picked something; false
        /// on cancel or no choice.
        /// </summary>
        private bool CantFuzzyMatchFlow(string userInput, FileInformation[] allAdapters)
        {
            // Counts project applications whose designer is currently open.
            int runningCount = allAdapters.Count(a => mDesignerShell.IsDesignerOpen(new ComponentIdentity(a.Id)));

            // if 2 or more applications already opened, we need to ask user which one to use
            UseOpenAdapters = runningCount >= 2;
            if (UseOpenAdapters)
            {
                // Open designers are used as they are, so callers should not try to start
                // adapters.
                StartAdapters = false; // won't need to check if adapters are running as we will ask them directly later

                // Goal is only set on this path; other paths leave it null.
                Goal = userInput;

                return true;
            }

            //Ask the user a question - offer the apps for them to choose
            //But also provide options to choose open apps, none, or add a new app
            var chooseApplicationWorkflow = ExecuteWorkflow<IChooseApplicationWorkflow>(
                WHAT_DO_YOU_WANT_TO_AUTOMATE_PROMPT, 
                allAdapters,
                true,
                true,
                true);

            //If cancelled or none chosen, stop early
            if (IsCanceled || !chooseApplicationWorkflow.AnyAppChosen)
                return false;

            //Continue main flow based on user's choice
            UseOpenAdapters = chooseApplicationWorkflow.OpenApplicationsChosen;

            // May be empty when the user chose the open applications rather than one application.
            AdapterId = chooseApplicationWorkflow.ChosenApplicationId;
            return true;
        }
    }
}
