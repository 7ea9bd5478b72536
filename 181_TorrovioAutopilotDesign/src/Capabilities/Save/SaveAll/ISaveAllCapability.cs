namespace Torrovio.Autopilot.Design.Capabilities.Save.SaveAll;

public interface ISaveAllCapability : ICapability, ICancelableAction
{
}
