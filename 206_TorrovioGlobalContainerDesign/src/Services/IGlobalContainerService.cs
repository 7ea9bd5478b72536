using System.ComponentModel;
using RaltaRix.Design;
using Torrovio.Design;
using Torrovio.GlobalContainer.Design.Models;

namespace Torrovio.GlobalContainer.Design.Services
{
    /// <summary>
    /// Keeps the tree model of one global container designer in step with its components.
    /// </summary>
    public interface IGlobalContainerService
    {
        /// <summary>The tree model; set by <see cref="Initialize"/>.</summary>
        GlobalContainerModel Model { get; }

        /// <summary>Loads the model of the designed global container.</summary>
        void Initialize(IDesignComponent designComponent);

        /// <summary>The model of <paramref name="component"/>; null when it is not in the tree.</summary>
        GlobalContainerComponentModel GetComponentModel(IComponent component);

        /// <summary>Adds <paramref name="component"/> at the root of the tree.</summary>
        void AddComponent(IComponent component);

        /// <summary>Adds <paramref name="component"/> below <paramref name="owner"/>.</summary>
        void AddComponent(IComponent component, IGlobalContainerItemOwner owner);

        /// <summary>Removes <paramref name="component"/> and the items below it from the tree.</summary>
        void RemoveComponent(IComponent component);

        /// <summary>Whether <paramref name="component"/> is in the tree.</summary>
        bool ComponentExists(IComponent component);

        /// <summary>Whether an item of the tree is named <paramref name="name"/>.</summary>
        bool ComponentNameExists(string name);

        /// <summary>The first of <paramref name="baseName"/>1, 2, ... that no item of the tree is named.</summary>
        string GetUniqueFolderName(string baseName);

        /// <summary>Selects the item of <paramref name="component"/> and expands the folders above it.</summary>
        void SelectComponent(IComponent component);
    }
}
