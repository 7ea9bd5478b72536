namespace Torrovio.Autopilot.Design.Capabilities.OpenClose.OpenLogs;

public interface IOpenStudioLogCapability : ICapability, ICancelableAction
{
}
