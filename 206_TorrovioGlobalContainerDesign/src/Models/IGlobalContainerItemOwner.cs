using System.ComponentModel;
using Torrovio.Studio.Shared.Collections;

namespace Torrovio.GlobalContainer.Design.Models
{
    /// <summary>
    /// An item of the global container tree that holds other items: the container itself or a folder.
    /// </summary>
    public interface IGlobalContainerItemOwner
    {
        /// <summary>The component this owner stands for.</summary>
        IComponent Component { get; }

        /// <summary>The items below this owner, sorted.</summary>
        SortedObservableCollection<GlobalContainerComponentModel> Items { get; }
    }
}
