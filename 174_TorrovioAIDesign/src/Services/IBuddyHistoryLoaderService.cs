namespace Torrovio.AI.Design.Services
{
    using Torrovio.AI.Design.Models;

    /// <summary>
    /// Loads and saves the Buddy history, and reads a history file used as demo source.
    /// </summary>
    public interface IBuddyHistoryLoaderService
    {
        BuddyHistoryModel GetHistoryModel();

        BuddyHistoryModel GetDemoModeSourceModel(string sourceFile, out string error);

        void SaveHistory(BuddyHistoryModel historyModel);
    }
}
