namespace Torrovio.ExpressTranslators.Design;

/// <summary>
/// The service key of the monitor that brings a project's express translators up to date when the project's settings
/// load; it starts with the studio (IStartupInitialization).
/// </summary>
public interface IExpressTranslatorWorkspaceMonitor
{
}
