namespace Torrovio.Autopilot.Design.Capabilities.Analyze;

public interface IAnalyzeProjectCapability : ICapability, ICancelableAction
{
}
