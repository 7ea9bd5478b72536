/*
 * Marks the open-applications capability so that it resolves as its own service.
 */
namespace Torrovio.Autopilot.Design.Capabilities.Automate
{
    public interface IAutomateOpenApplicationsCapability : ICapability
    {
    }
}
