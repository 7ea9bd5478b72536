/*
 * Declares a suggestion with display text, an integer priority and an Action to run, plus the
 * enabled flag and requirement it inherits.
 */
using System;

namespace Torrovio.Design.Services;

public interface IAutopilotSuggestion : IAutopilotRequirementProvider
{
    string SuggestionText { get; }

    int Priority { get; }

    Action Action { get; }
}
