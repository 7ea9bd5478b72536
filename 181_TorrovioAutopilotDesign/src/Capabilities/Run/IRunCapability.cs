namespace Torrovio.Autopilot.Design.Capabilities.Run;

public interface IRunCapability : ICapability, ICancelableAction
{
}
