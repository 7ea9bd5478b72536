namespace Torrovio.Autopilot.Design.Capabilities.OpenClose.CloseAll;

public interface ICloseAllCapability : ICapability, ICancelableAction
{
}
