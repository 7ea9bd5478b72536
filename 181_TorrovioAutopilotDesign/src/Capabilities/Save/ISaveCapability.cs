namespace Torrovio.Autopilot.Design.Capabilities.Save;

public interface ISaveCapability : ICapability, ICancelableAction
{
}
