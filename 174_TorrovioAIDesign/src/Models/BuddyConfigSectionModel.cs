namespace Torrovio.AI.Design.Models
{
    /// <summary>
    /// The "DocumentationHelp" configuration section of Buddy.
    /// </summary>
    public class BuddyConfigSectionModel
    {
        public int MaxHistoryRecords { get; set; } = 100;

        public int MaxDaysToRetainHistory { get; set; } = 30;

        public BuddyDemoModeConfigModel DemoModeConfigModel { get; set; } = new BuddyDemoModeConfigModel();
    }

    /// <summary>
    /// The demo mode settings: answers come from a saved history (the user's own or a source file) instead of the server.
    /// </summary>
    public class BuddyDemoModeConfigModel
    {
        public bool Enabled { get; set; }

        public bool ShowToggleOnUI { get; set; }

        public bool UseHistoryAsSource { get; set; }

        /// <summary>
        /// Path of the history file answers are taken from when UseHistoryAsSource is false.
        /// </summary>
        public string Source { get; set; }
    }
}
