/*
 * Suggestion contract that also supplies requirements, carrying one target adapter's identity and
 * name, both settable by the caller.
 */
using RaltaRix.Design;
using Torrovio.Design.Services;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Suggestions.AutomateApplication
{
    public interface IAutomateApplicationSuggestion : IAutopilotSuggestion, IAutopilotRequirementProvider
    {
        ComponentIdentity AdapterId { get; set; }
        string AdapterName { get; set; }
    }
}
