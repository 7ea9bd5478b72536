namespace Torrovio.Autopilot.Design.Capabilities.OpenClose.OpenLogs;

public interface IOpenRuntimeLogCapability : ICapability, ICancelableAction
{
}
