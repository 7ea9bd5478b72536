/*
 * Holds a bindable record of one file's name, file information and processing status, raising
 * change notifications when the name or status is set so bound views can follow progress.
 */
namespace Torrovio.Automation.Design.Models
{
    using System.ComponentModel;
    using Core.Shared;
    using Core.Shared.ViewModels;

    public enum CatchAllProcessingStatus
    {
        Queued,
        Analyzing,
        /// <summary>
        /// The Description attribute supplies readable text for Skipped; the other states carry
        /// none.
        /// </summary>
        [Description("No update required")]
        Skipped,
        Updated
    }

    public class CatchAllAutomationModel : ModelBindableBase
    {
        /// <summary>
        /// Unlike Name and Status, setting FileInfo raises no change notification.
        /// </summary>
        public FileInformation FileInfo { get; set; }

        public string Name
        {
            get => mName;
            set
            {
                mName = value;
                // The notification fires on every set, even when the new value equals the old one.
                RaisePropertyChanged("Name");
            }
        }

        public CatchAllProcessingStatus Status
        {
            get => mStatus;
            set
            {
                mStatus = value;
                RaisePropertyChanged("Status");
            }
        }

        private CatchAllProcessingStatus mStatus;

        private string mName;
    }
}
