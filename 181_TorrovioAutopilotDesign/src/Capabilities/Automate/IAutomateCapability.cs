using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Capabilities.Automate;

public interface IAutomateCapability : ICapability, ICancelableAction
{
    ComponentIdentity AdapterId { get; set; }
    bool UseOpenApplications { get; set; }
}
