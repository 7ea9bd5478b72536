using System;
using System.ComponentModel;
using RaltaRix.Automation;
using RaltaRix.Design;
using Torrovio.Controls.Variables;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Studio.Shared.Collections;

namespace Torrovio.GlobalContainer.Design.Models
{
    /// <summary>
    /// One component of the global container tree (a folder, a variable or another component).
    /// Folders sort before the other items, then items sort by name.
    /// </summary>
    public class GlobalContainerComponentModel : BindableBase, IGlobalContainerItemOwner, IComparable<GlobalContainerComponentModel>
    {
        public GlobalContainerComponentModel(ComponentIdentity id, string name, string type, IComponent component, IGlobalContainerItemOwner parent)
        {
            Id = id;
            mName = name;
            Type = type;
            Component = component;
            Parent = parent;
            ComponentType = component is GlobalContainerFolder ? ComponentType.Folder
                          : component is IBaseVariable ? ComponentType.Variable
                          : ComponentType.Component;
        }

        public ComponentIdentity Id { get; }

        public string Name
        {
            get => mName;
            private set => SetProperty(ref mName, value);
        }

        public string Type { get; }

        /// <inheritdoc />
        public IComponent Component { get; }

        /// <summary>The folder or container that holds this item.</summary>
        public IGlobalContainerItemOwner Parent { get; set; }

        public ComponentType ComponentType { get; set; }

        /// <inheritdoc />
        public SortedObservableCollection<GlobalContainerComponentModel> Items { get; } = new SortedObservableCollection<GlobalContainerComponentModel>();

        public bool IsExpanded
        {
            get => mIsExpanded;
            set => SetProperty(ref mIsExpanded, value);
        }

        public bool IsSelected
        {
            get => mIsSelected;
            set => SetProperty(ref mIsSelected, value);
        }

        /// <summary>False while the tree's filter hides the item.</summary>
        public bool IsVisible
        {
            get => mIsVisible;
            set => SetProperty(ref mIsVisible, value);
        }

        /// <summary>
        /// Shows the component's new name and moves the item to its sorted place.
        /// </summary>
        public void UpdateName(string name)
        {
            Name = name;
            Parent?.Items.Update(this);
        }

        /// <inheritdoc />
        public int CompareTo(GlobalContainerComponentModel other)
        {
            if (other == null)
            {
                return 1;
            }

            bool isFolder = ComponentType == ComponentType.Folder;
            if (isFolder != (other.ComponentType == ComponentType.Folder))
            {
                return isFolder ? -1 : 1;
            }

            return string.Compare(Name, other.Name, StringComparison.OrdinalIgnoreCase);
        }

        private string mName;
        private bool mIsExpanded;
        private bool mIsSelected;
        private bool mIsVisible = true;
    }
}
