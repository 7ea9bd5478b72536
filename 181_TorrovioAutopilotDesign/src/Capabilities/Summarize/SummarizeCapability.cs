/*
 * Reports the stored summary of one automation. The target is resolved in order: a preset
 * AutomationId, then the active automation designer when no name was given, then a name typed by
 * the user. The name is then fuzzy-matched against automations. An unmatched name, an empty
 * summary, and a found summary each produce a different response.
 */
using Torrovio.Shared;
using Torrovio.Design.Services;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Autopilot.Design.Models;
using Torrovio.RaltaRix;
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Capabilities.Summarize
{
    [Service(typeof(ISummarizeCapability))]
    public class SummarizeCapability : BaseCapability, ISummarizeCapability
    {
        private readonly IAutomationSummaryService mAutomationSummaryService;

        public SummarizeCapability(IDIProvider diProvider,
            IAutomationSummaryService automationSummaryService) : base(diProvider)
        {
            mAutomationSummaryService = automationSummaryService;
        }

        [CapabilityInput]
        public string AutomationName { get; set; } = null!;

        public ComponentIdentity AutomationId { get; set; } = null!;

        public override void Execute()
        {
            AutomationId = GetAutomationToSummarize();
            // Checked before the null test so that a cancelled prompt ends silently instead of
            // reporting no match.
            if (IsCanceled) return;

            if (ComponentIdentity.IsNullOrEmpty(AutomationId))
            {
                AutopilotController.AddResponse("Could not find matching automation.");
                return;
            }

            string summary = mAutomationSummaryService.GetExistingSummary(AutomationId);
            if (string.IsNullOrEmpty(summary))
            {
                AutopilotController.AddResponse($"{AutomationName} automation has no summary.");
            }
            else
            {
                AutopilotController.AddResponse($"{AutomationName} Summary:\r\n{summary}");
            }
        }

        private ComponentIdentity? GetAutomationToSummarize()
        {
            // A caller-supplied id wins, and name lookup is skipped entirely.
            if (!ComponentIdentity.IsNullOrEmpty(AutomationId))
            {
                return AutomationId;
            }

            if (string.IsNullOrWhiteSpace(AutomationName))
            {
                ComponentIdentity activeDesignerId = GetActiveDesignComponentId(DesignComponentKind.Automation);
                if (!ComponentIdentity.IsNullOrEmpty(activeDesignerId)) return activeDesignerId;

                // Reached only when no name was given and no automation designer is active. The
                // typed text then goes to the fuzzy match below.
                AutomationName = AutopilotController.GetUserInput("What automation would you like to modify?");
                if (IsCanceled) return null;
            }

            FuzzyMatchInfo? fuzzyMatchInfo = FuzzyMatchService.FuzzyMatchDesignComponent(AutomationName, DesignComponentKind.Automation);
            // Null when nothing matched, which Execute reports as "Could not find matching
            // automation."
            return fuzzyMatchInfo?.DesignComponentId;
        }
    }
}
