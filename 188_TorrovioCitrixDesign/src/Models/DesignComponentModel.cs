/*
 * Holds a design component's identity and display name for binding. Only Name raises change
 * notification, and Id is a plain property.
 */
using RaltaRix.Design;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Citrix.Design.Models
{
    public class DesignComponentModel : BindableBase
    {
        private string mName;

        public string Name
        {
            get => mName;
            set
            {
                // Ordinal string equality, so setting the same text again raises no notification.
                if (value == mName) return;
                mName = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public ComponentIdentity Id { get; set; }
    }
}
