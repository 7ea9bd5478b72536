/*
 * Bindable row pairing a file and a name with an update status; only Status raises
 * PropertyChanged, so only status changes refresh bound views.
 */
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Automation.Design.Models
{
    public class LegacyTestAutomationUpdateModel : ModelBindableBase
    {
        private LegacyTestUpdateStatus mStatus;

        public FileInformation FileInfo { get; set; }
        public string Name { get; set; }
        public LegacyTestUpdateStatus Status
        {
            get { return mStatus; }
            set { mStatus = value; RaisePropertyChanged(nameof(Status)); }
        }
    }
}
