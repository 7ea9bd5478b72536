namespace Torrovio.Autopilot.Design.Capabilities.Run.RunAnalysis;

public interface IRunAnalysisCapability : ICapability, ICancelableAction
{
}
