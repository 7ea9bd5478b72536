using RaltaRix.Design;
using Torrovio.Autopilot.Design.Services;
using Torrovio.Core.Shared;

namespace Torrovio.Autopilot.Design.Models;

/// <summary>
/// One design component that the fuzzy match service matched to a name: how well, and which file it is.
/// </summary>
public class FuzzyMatchInfo
{
    public FuzzyMatchConfidence Confidence { get; set; }

    public int MatchRatio { get; set; }

    public ComponentIdentity DesignComponentId { get; set; }

    public string DesignComponentName { get; set; }

    public FileInformation FileInfo { get; set; }
}
