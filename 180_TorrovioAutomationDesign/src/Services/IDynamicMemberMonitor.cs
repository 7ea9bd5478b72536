namespace Torrovio.Automation.Design.Services
{
    /// <summary>
    /// Removes the blocks of open automations that use a member once that member is removed.
    /// </summary>
    public interface IDynamicMemberMonitor
    {
    }
}
