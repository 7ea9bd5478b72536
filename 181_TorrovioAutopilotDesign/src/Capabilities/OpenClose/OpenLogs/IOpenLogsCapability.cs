namespace Torrovio.Autopilot.Design.Capabilities.OpenClose.OpenLogs;

public interface IOpenLogsCapability : ICapability, ICancelableAction
{
}
