namespace Torrovio.AI.Design.Models
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// The Buddy history: the responses, newest first. Saved in the configuration and read as a demo source file.
    /// </summary>
    public class BuddyHistoryModel
    {
        public ObservableCollection<BuddyResponseDataModel> Responses { get; set; } = new ObservableCollection<BuddyResponseDataModel>();
    }
}
