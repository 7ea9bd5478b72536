namespace Torrovio.Automation.Design.Services
{
    /// <summary>
    /// Passes the changes of scoped automations (renamed, no longer external, changed, removed) on as member changes of their container.
    /// </summary>
    public interface IScopedMethodChangeMonitor
    {
    }
}
