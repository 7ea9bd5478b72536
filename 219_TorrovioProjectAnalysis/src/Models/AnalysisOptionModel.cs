/*
 * Bindable option entry where only IsSelected raises change notification, so later edits to Text
 * or IsEnabled do not refresh a bound view.
 */
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.ProjectAnalysis.Models
{
    public class AnalysisOptionModel : BindableBase
    {
        private bool mSelected;

        public string Text { get; set; }
        public bool IsSelected
        {
            get
            {
                return mSelected;
            }
            set
            {
                // The notification is raised on every set, even when the value has not changed.
                mSelected = value;
                RaisePropertyChanged(nameof(IsSelected));
            }
        }

        public bool IsEnabled { get; set; } = true;
    }
}
