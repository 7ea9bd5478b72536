namespace Torrovio.Autopilot.Design.Capabilities.DocumentationHelp;

public interface IDocumentationHelpCapability : ICapability, ICancelableAction
{
}
