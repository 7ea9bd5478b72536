/*
 * Forwards a run-analysis request straight to the analyze capability. It adds no prompts or checks
 * of its own.
 */
using Torrovio.Shared;
using Torrovio.RaltaRix;
using Torrovio.Autopilot.Design.Capabilities.Analyze;

namespace Torrovio.Autopilot.Design.Capabilities.Run.RunAnalysis;

[Service(typeof(IRunAnalysisCapability))]
public class RunAnalysisCapability : BaseCapability, IRunAnalysisCapability
{
    public RunAnalysisCapability(IDIProvider diProvider) : base(diProvider)
    { 
    }

    public override void Execute()
    {
        ExecuteCapability<IAnalyzeCapability>();
    }
}
