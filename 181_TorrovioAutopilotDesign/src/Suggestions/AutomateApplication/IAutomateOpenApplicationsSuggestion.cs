/*
 * Suggestion contract that also supplies requirements, targeting several adapters through a list
 * whose reference is read-only but whose contents can change.
 */
using RaltaRix.Design;
using Torrovio.Design.Services;
using Torrovio.Shared;
using System.Collections.Generic;

namespace Torrovio.Autopilot.Design.Suggestions.AutomateApplication
{
    public interface IAutomateOpenApplicationsSuggestion : IAutopilotSuggestion, IAutopilotRequirementProvider
    {
        List<ComponentIdentity> AdapterIds { get; }
    }
}
