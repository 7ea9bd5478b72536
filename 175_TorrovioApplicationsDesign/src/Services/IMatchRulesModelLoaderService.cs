using RaltaRix.Adapters;
using Torrovio.Applications.Design.Models;

namespace Torrovio.Applications.Design.Services;

/// <summary>
/// Both the control and the target are passed because the rule models are read for that pair.
/// </summary>
public interface IMatchRulesModelLoaderService
{
    /// <summary>
    /// Gets the match rules for the target and the control.
    /// </summary>
    /// <param name="matchControl">The match control to get the match rules from</param>
    /// <param name="target">The target to get the match rules from</param>
    /// <returns></returns>
    IEnumerable<MatchRuleModel> GetMatchRuleModels(IMatchControl matchControl, ITarget target);
}
