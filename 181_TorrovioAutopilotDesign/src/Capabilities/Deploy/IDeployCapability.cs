namespace Torrovio.Autopilot.Design.Capabilities.Deploy;

public interface IDeployCapability : ICapability, ICancelableAction
{
}
