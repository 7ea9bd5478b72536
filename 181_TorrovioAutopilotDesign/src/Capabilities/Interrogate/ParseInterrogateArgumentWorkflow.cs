/*
 * Resolves a user's free-text application name to the identity of an adapter design component in
 * the current workspace. It takes the adapter components from the workspace index, fuzzy-matches
 * them against the input, and optionally narrows the matches through the owning capability. Then
 * it acts on the match count: it may confirm a single match, lets the user pick from several, or
 * offers to add a new application through IAddApplicationCapability when nothing matches.
 * AdapterId is assigned only on a confirmed path. UserStopped is set only when the user declines
 * to add an application.
 */
using Torrovio.Shared;
using RaltaRix.Design;
using Torrovio.Autopilot.Design.Capabilities.AddApplication;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Studio.Shared;
using System;
using System.Linq;

namespace Torrovio.Autopilot.Design.Capabilities.Interrogate
{
    /// <summary>
    /// Autopilot workflow that converts a user's natural-language description into a target
    /// application adapter identity.
    /// </summary>
    /// <remarks>
    /// Responsibilities:
    /// - Primary input: the user's free-form description passed as the single input to <see cref="Execute(object[])"/>.
    /// - Search scope: the adapter design components of the current workspace.
    /// - Matching behavior: fuzzy-match the scope-qualified adapter names against the user input; a capability implementing
    ///   IFuzzyMatchCapability may further filter the matches.
    /// - User interaction: confirm a single match depending on its confidence and the confirmation verbosity, let the user
    ///   choose among multiple matches, or offer to add the application when nothing matches.
    /// - If the user declines to add an application, <see cref="UserStopped"/> is set.
    /// </remarks>
    [Service(typeof(IParseInterrogateArgumentWorkflow))]
    public class ParseInterrogateArgumentWorkflow : BaseWorkflow, IParseInterrogateArgumentWorkflow
    {
        /// <summary>
        /// Gets the workspace index service used to enumerate files in the current workspace.
        /// </summary>
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        /// <summary>
        /// Gets the component info service used to filter design components by kind (e.g., Adapter).
        /// </summary>
        private readonly IComponentInfoService mComponentInfoService;
        /// <summary>
        /// Gets the fuzzy match service used to rank candidate components by relevance.
        /// </summary>
        private readonly IFuzzyMatchService mFuzzyMatchService;

        public ParseInterrogateArgumentWorkflow(IDIProvider diProvider,
            IWorkspaceIndexService workspaceIndexService,
            IComponentInfoService componentInfoService,
            IFuzzyMatchService fuzzyMatchService) : base(diProvider)
        {
            mWorkspaceIndexService = workspaceIndexService;
            mComponentInfoService = componentInfoService;
            mFuzzyMatchService = fuzzyMatchService;
        }

        /// <summary>
        /// Gets the identity of the application adapter component to interrogate.
        /// </summary>
        /// <remarks>
        /// This value is available after running <see cref="ParseInterrogateArgumentWorkflow"/>.
        /// If no adapter is found, the value is null.
        /// </remarks>
        public ComponentIdentity AdapterId { get; private set; }

        /// <summary>
        /// Gets whether the user stopped the workflow.
        /// </summary>
        /// <remarks>
        /// This value is available after running <see cref="ParseInterrogateArgumentWorkflow"/>
        /// so callers can determine if the user opted out (e.g., declined to add an application).
        /// </remarks>
        public bool UserStopped { get; private set; }

        /// <inheritdoc/>
        public override void Execute(params object[] inputs)
        {
            if (inputs == null)
            {
                throw new ArgumentNullException(nameof(inputs));
            }

            // Exactly one input is required: the description as a string.
            if (inputs.Length != 1)
            {
                throw new ArgumentOutOfRangeException("Unexpected number of inputs");
            }

            var itemToInterrogate = (string)inputs[0];

            // The query is lazy and is enumerated by the fuzzy matcher. It keeps only
            // design-component files whose kind is Adapter.
            var studioScopedAdapters = mWorkspaceIndexService.GetAllFiles().Where(f => f.Type == DesignerType.DesignComponent && mComponentInfoService.IsDesignComponentKind(new ComponentIdentity(f.Id), DesignComponentKind.Adapter));

            // Fuzzy match and filter
            FuzzyMatchInfo[] fuzzyMatches = mFuzzyMatchService.FuzzyMatchScopeQualifiedComponents(itemToInterrogate, studioScopedAdapters).ToArray();
            // Filtering applies only when the capability running this workflow implements
            // IFuzzyMatchCapability. Otherwise every fuzzy match is kept.
            if (Capability is IFuzzyMatchCapability fuzzyMatchCapability)
            {
                fuzzyMatches = fuzzyMatchCapability.FilterFuzzyMatches(fuzzyMatches).ToArray();
            }
            
            if (fuzzyMatches.Length == 1)
            {
                // Confidence decides whether the user is asked. Unless a Medium or High match is
                // exempted by the verbosity setting, the user is asked to confirm.
                if (ShouldConfirmFuzzyMatch(fuzzyMatches[0].Confidence))
                {
                    var match = fuzzyMatches[0];
                    // Declining returns without setting AdapterId or UserStopped.
                    if (!AutopilotController.GetConfirmation($"Do you want to interrogate '{match.DesignComponentName}'?"))
                    {
                        return;
                    }
                }

                // The cancellation check follows the confirmation, so a cancel during the prompt
                // leaves AdapterId null.
                if (IsCanceled)
                {
                    return;
                }

                AdapterId = fuzzyMatches[0].DesignComponentId;
            }
            else if (fuzzyMatches.Length > 1)
            {
                // "None of these" is always the last option. With two matches there are three
                // options, and choice 2 means none.
                var options = fuzzyMatches.Select(m => m.DesignComponentName).ToList();
                options.Add("None of these");
                int choice = AutopilotController.GetUserChoice(
                    "Do you want to interrogate one of these applications?",
                    options.ToArray());

                // A negative choice, which means dismissed, the last option, or a cancellation all
                // return without an adapter.
                if (IsCanceled || choice < 0 || (choice == options.Count - 1))
                {
                    return;
                }

                // The match names come first in the option list, so the chosen index maps directly
                // into fuzzyMatches.
                AdapterId = fuzzyMatches[choice].DesignComponentId;
            }
            else
            {
                var addApplication = AutopilotController.GetConfirmation(
                    $"There is no application named '{itemToInterrogate}' in this project. Do you want to add this application?");

                if (IsCanceled)
                {
                    return;
                }

                if (!addApplication)
                {
                    // This is the only path that sets UserStopped. Every other early return leaves
                    // it false.
                    AutopilotController.AddResponse("OK, I won't add this application.");
                    UserStopped = true;
                    return;
                }

                // The add-application capability runs with the user's text as the application
                // name. The adapter it creates becomes the result.
                var capability = this.ExecuteCapability<IAddApplicationCapability>(c => c.ApplicationName = itemToInterrogate);
                if (IsCanceled)
                {
                    return;
                }

                AdapterId = capability.CreatedAdapterId;
            }
        }

        /// <summary>
        /// Medium matches are confirmed only when the confirmation verbosity is at least Medium,
        /// and High matches only when it is at least High. Any other confidence always asks.
        /// </summary>
        private bool ShouldConfirmFuzzyMatch(FuzzyMatchConfidence confidence)
        {
            switch (confidence)
            {
                case FuzzyMatchConfidence.Medium:
                    return VerbosityAtLeast(Studio.Shared.ConfirmationVerbosity.Medium);
                case FuzzyMatchConfidence.High:
                    return VerbosityAtLeast(Studio.Shared.ConfirmationVerbosity.High);
                default:
                    return true;
            }
        }
    }
}
