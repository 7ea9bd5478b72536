namespace Torrovio.Autopilot.Design.Capabilities.OpenClose.CloseAll;

public interface ICloseAllButThisCapability : ICapability, ICancelableAction
{
}
