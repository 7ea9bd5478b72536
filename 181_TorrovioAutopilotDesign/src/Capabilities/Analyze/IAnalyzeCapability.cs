namespace Torrovio.Autopilot.Design.Capabilities.Analyze;

public interface IAnalyzeCapability : ICapability, ICancelableAction
{
}
