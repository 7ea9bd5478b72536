/*
 * Cancelable analyze capability with settable project item and component names.
 */
namespace Torrovio.Autopilot.Design.Capabilities.Analyze;

public interface IAnalyzeProjectItemCapability : ICapability, ICancelableAction
{
    string ProjectItemName { get; set; }
    string ComponentName { get; set; }
}
