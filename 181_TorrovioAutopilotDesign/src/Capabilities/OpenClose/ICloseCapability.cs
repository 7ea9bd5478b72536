namespace Torrovio.Autopilot.Design.Capabilities.OpenClose;

public interface ICloseCapability : ICapability, ICancelableAction
{
}
