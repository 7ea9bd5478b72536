using RaltaRix.Design;
using Torrovio.Core.Shared.ViewModels;

namespace Torrovio.Container.Design.Models
{
    /// <summary>
    /// A member (property, automation, event, form) of a container's interface, as a member control of the
    /// container designer's interface tab shows it: its name and the id of the container that owns it.
    /// </summary>
    public abstract class BaseInterfaceItemModel : BindableBase
    {
        private string mName;

        public string Name
        {
            get => mName;
            set
            {
                mName = value;
                RaisePropertyChanged(nameof(Name));
            }
        }

        public ComponentIdentity OwnerId { get; set; }
    }
}
