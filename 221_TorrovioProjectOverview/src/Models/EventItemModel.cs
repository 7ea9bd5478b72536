/*
 * Represents an event leaf in the event explorer. It records the automation the event belongs to
 * and, when known, its container's identity, name and type name. The name setters raise change
 * notifications for bindings, and the item kind is fixed to Event on construction.
 */
using RaltaRix.Design;

namespace Torrovio.ProjectOverview.Models
{
    public class EventItemModel : EventExplorerItemModel
    {
        private string mContainerName;
        private string mAutomationName;
        private string mContainerTypeName;

        public EventItemModel() => this.ItemType = EventExplorerItemType.Event;

        public ComponentIdentity AutomationId { get; set; }

        public string AutomationName
        {
            get => this.mAutomationName;
            set
            {
                this.mAutomationName = value;
                this.RaisePropertyChanged(nameof (AutomationName));
            }
        }

        /// <summary>
        /// True only when ContainerName holds non-whitespace text. This value is computed on read,
        /// and setting ContainerName raises no notification for it.
        /// </summary>
        public bool IsContainerAvailable => !string.IsNullOrWhiteSpace(this.mContainerName);

        public ComponentIdentity ContainerId { get; set; }

        public string ContainerName
        {
            get => this.mContainerName;
            set
            {
                this.mContainerName = value;
                this.RaisePropertyChanged(nameof (ContainerName));
            }
        }

        public string ContainerTypeName
        {
            get => this.mContainerTypeName;
            set
            {
                this.mContainerTypeName = value;
                this.RaisePropertyChanged(nameof (ContainerTypeName));
            }
        }
    }
}
