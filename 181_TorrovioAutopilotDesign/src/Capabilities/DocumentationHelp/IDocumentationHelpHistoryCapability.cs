namespace Torrovio.Autopilot.Design.Capabilities.DocumentationHelp;

public interface IDocumentationHelpHistoryCapability : ICapability, ICancelableAction
{
}
