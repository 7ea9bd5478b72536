namespace Torrovio.AI.Design.Services
{
    /// <summary>
    /// The state of Buddy for the studio UI, and its window.
    /// </summary>
    public interface IBuddyUIService
    {
        bool IsEnabled { get; }

        bool IsConnected { get; }

        bool IsBuddyAIAvailable { get; }

        void ShowBuddyWindow();
    }
}
