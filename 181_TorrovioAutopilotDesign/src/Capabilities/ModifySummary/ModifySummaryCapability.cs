/*
 * Lets the user edit an automation's summary in the chat and then regenerate the automation from a
 * summary. Execute finds the automation, opens its designer and summary view, and places the
 * existing summary in the chat prompt. It then applies the user's edit and, after an optional
 * confirmation, runs the regeneration on a background task and waits for it. GetAutomationToModify
 * tries a preset AutomationId first. With no name given, it next tries the active automation
 * designer, and last a fuzzy match on a name that was supplied or asked for. A busy indicator
 * covers each long step and is always cleared in a finally block.
 */
using System;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using RaltaRix.Automation;
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Capabilities.ModifySummary
{
    [Service(typeof(IModifySummaryCapability), ServiceType.DesignService, ContainerFilter = SupportedContainers.Studio)]
    public class ModifySummaryCapability : BaseCapability, IModifySummaryCapability
    {
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IComponentInfoService mCompInfoService;
        private readonly IAutomationSummaryService mAutomationSummaryService;
        private readonly ITaskRunner mTaskRunner;
        private readonly IComponentDictionaryService mComponentDictionary;

        public ModifySummaryCapability(
            IDIProvider diProvider,
            IDesignerIndexService designerIndexService,
            IComponentInfoService compInfoService,
            IAutomationSummaryService automationSummaryService,
            ITaskRunner taskRunner,
            IComponentDictionaryService componentDictionary)
            : base(diProvider)
        {
            mDesignerIndexService = designerIndexService;
            mCompInfoService = compInfoService;
            mAutomationSummaryService = automationSummaryService;
            mTaskRunner = taskRunner;
            mComponentDictionary = componentDictionary;
        }

        [CapabilityInput]
        public string AutomationName { get; set; }

        /// <summary>
        /// Execute sets this to the resolved automation, and a preset value skips the lookup.
        /// </summary>
        public ComponentIdentity AutomationId { get; set; }

        public override void Execute()
        {
            this.AutomationId = this.GetAutomationToModify();
            // Cancel is checked before the empty check, so a canceled lookup ends quietly instead
            // of reporting no match.
            if (IsCanceled)
            {
                return;
            }

            if (ComponentIdentity.IsNullOrEmpty(this.AutomationId))
            {
                this.AutopilotController.AddResponse("Could not find matching automation.");
                return;
            }

            // The designer is opened before the summary services are looked up on the component's
            // site.
            this.mDesignerIndexService.OpenDesigner(this.AutomationId.ToString());

            IAutomator automationObject = mComponentDictionary.GetDesignComponent<IAutomator>(AutomationId);
            var summaryUIService = automationObject.Site.GetService<IAutomationSummaryUIService>();
            // Without the summary UI service nothing can be edited, so the failure is logged and a
            // generic error is shown to the user.
            if (summaryUIService == null)
            {
                Logger.LogWarning<ModifySummaryCapability>(StudioLoggerConsts.AUTOPILOT, 
                    $"Could not get SummaryController for Automation Id: {AutomationId}");
                this.AutopilotController.AddResponse("Error processing request.");
                return;
            }

            var designerService = automationObject.Site.GetService<IAutomationDesignerUIService>(true);
            designerService.ShowSummaryView();
            string currentSummary = mAutomationSummaryService.GetExistingSummary(this.AutomationId);
            // When no summary exists, the summary view stays open and the capability ends without
            // a chat response.
            if (string.IsNullOrWhiteSpace(currentSummary))
            {
                return;
            }

            // Placing the summary in the prompt lets the user edit the current text instead of
            // typing it again.
            this.AutopilotController.SetUserPrompt(currentSummary); // puts summary in the chat prompt so the user can edit
            string summary = this.AutopilotController.GetUserInput("Please update the summary below.");
            if (IsCanceled)
            {
                return;
            }

            // The indicator is cleared in finally, so an exception from UpdateSummary does not
            // leave it showing.
            this.AutopilotController.ShowIndicator("Processing");
            try
            {
                summaryUIService.UpdateSummary(summary);
            }
            finally
            {
                this.AutopilotController.ClearIndicator();
            }
            
            // Below medium verbosity the regeneration runs without asking the user.
            if (VerbosityAtLeast(ConfirmationVerbosity.Medium))
            {
                bool userConfirmation = AutopilotController.GetConfirmation("Update automation to match summary?");
                if (!userConfirmation)
                {
                    return;
                }
            }
            
            this.AutopilotController.ShowIndicator("Generating automation changes");
            try
            {
                var task = mTaskRunner.Run(() =>
                {
                    summaryUIService.UpdateAutomationFromSummary(currentSummary);
                });
                // Wait blocks until the task ends, so the indicator stays up for the whole
                // regeneration and the closing response comes after it.
                task.Wait();
            }
            finally
            {
                this.AutopilotController.ClearIndicator();
            }

            this.AutopilotController.AddResponse("Please review the automation changes.");
        }

        /// <summary>
        /// Resolution order: a preset AutomationId; then, when no AutomationName is set, the active
        /// designer if both its designer type and its component kind are Automation; otherwise a
        /// name typed by the user. For example, with AutomationName empty and an application
        /// designer active, the user is asked and the answer is fuzzy-matched.
        /// </summary>
        private ComponentIdentity GetAutomationToModify()
        {
            if (!ComponentIdentity.IsNullOrEmpty(AutomationId))
            {
                return AutomationId;
            }

            if (string.IsNullOrWhiteSpace(AutomationName))
            {
                // Use the active designer if it is an automation
                var activeDesigner = mDesignerIndexService.GetActiveDesigner();
                if (activeDesigner is { Type: DesignerType.Automation })
                {
                    var componentId = new ComponentIdentity(activeDesigner.Id);
                    if (mCompInfoService.IsDesignComponentKind(componentId, DesignComponentKind.Automation))
                    {
                        return componentId;
                    }
                }

                // User didn't tell us what to modify, so ask them.
                AutomationName = this.AutopilotController.GetUserInput("What automation would you like to modify?");
                // The typed name is stored in AutomationName before the cancel check, so it stays
                // on the instance.
                if (IsCanceled)
                {
                    return null;
                }
            }

            // A name with no fuzzy match yields null, which Execute reports as no matching
            // automation.
            FuzzyMatchInfo match = FuzzyMatchService.FuzzyMatchDesignComponent(this.AutomationName, DesignComponentKind.Automation);
            return match?.DesignComponentId;
        }
    }
}
