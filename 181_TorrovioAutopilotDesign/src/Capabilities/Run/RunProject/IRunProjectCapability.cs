namespace Torrovio.Autopilot.Design.Capabilities.Run.RunProject;

public interface IRunProjectCapability : ICapability, ICancelableAction
{
}
