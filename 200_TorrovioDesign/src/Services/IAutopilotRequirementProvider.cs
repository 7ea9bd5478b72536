/*
 * Declares an enabled flag and the AutopilotRequirement a provider needs, a pair that
 * IAutopilotSuggestion inherits.
 */
using Torrovio.Design.Models;

namespace Torrovio.Design.Services;

public interface IAutopilotRequirementProvider
{
    bool IsEnabled { get; }

    AutopilotRequirement Requires { get; }
}
