/*
 * Bindable row for choosing an application: identity and name are plain properties, while Selected
 * raises a change notification so bound views see selection changes.
 */
using RaltaRix.Design;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Recording.Models
{
    public class SelectApplicationModel : ModelBindableBase
    {
        private bool mSelected;

        public ComponentIdentity ComponentIdentity { get; set; }

        public string Name { get; set; }
        public bool Selected
        {
            get => mSelected;
            set
            {
                // Raised on every set, even when the value is unchanged.
                mSelected = value;
                RaisePropertyChanged(nameof(Selected));
            }
        }
    }
}
