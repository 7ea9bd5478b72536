namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// Shows the window that lists the AI calls made.
    /// </summary>
    public interface IAICallTrackerService
    {
        void ShowWindow();
    }
}
