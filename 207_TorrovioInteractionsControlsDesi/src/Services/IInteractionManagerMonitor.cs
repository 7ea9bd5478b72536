namespace Torrovio.Interactions.Controls.Design.Services
{
    /// <summary>
    /// Keeps the interaction manager in step with the workspace (components removed, designers saved).
    /// </summary>
    public interface IInteractionManagerMonitor
    {
    }
}
