/*
 * Carries the inputs of one step-detection request, including an optional identity of an existing
 * automation to update.
 */
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Capabilities.Models
{
    public class DetectStepsRequest
    {
        public DetectStepsRequestType RequestType { get; set; }

        public string RequestPrompt { get; set; }

        public string PendingStepsText { get; set; }

        public bool CandidateRejected { get; set; }

        public ComponentIdentity UpdateExistingAutomationId { get; set; }
    }
}
