namespace Torrovio.Autopilot.Design.Capabilities.Commands;

public interface ICommandsCapability : ICapability, ICancelableAction
{
}
