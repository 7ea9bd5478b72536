namespace Torrovio.Autopilot.Design.Capabilities.Automate;

public interface ILegacyAutomateOpenApplicationsCapability : ICapability, ICancelableAction
{
}
