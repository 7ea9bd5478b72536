namespace Torrovio.Autopilot.Design.Capabilities.OpenClose;

public interface IOpenCapability : ICapability, ICancelableAction
{
}
