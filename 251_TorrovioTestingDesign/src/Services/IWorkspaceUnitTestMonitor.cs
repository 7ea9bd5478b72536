namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// Keeps the stored test cases and results in step with the automations of the workspace
    /// (the key its monitor is started by).
    /// </summary>
    public interface IWorkspaceUnitTestMonitor
    {
    }
}
