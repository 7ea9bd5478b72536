namespace Torrovio.AI.Design.Services
{
    using Torrovio.AI.Design.Models;

    /// <summary>
    /// Keeps the Buddy history of the session: loads it once and adds each new response.
    /// </summary>
    public interface IBuddyHistoryManagerService
    {
        BuddyHistoryModel Model { get; }

        void SaveResponse(BuddyResponseDataModel responseData);
    }
}
