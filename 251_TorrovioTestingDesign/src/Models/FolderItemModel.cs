using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Design.Models
{
    /// <summary>
    /// Represents a folder which contains automations that are tested by unit tests.
    /// </summary>
    /// <seealso cref="Torrovio.Core.Shared.ViewModels.ModelBindableBase" />
    public class FolderItemModel : TestExplorerContainerItemModel
    {
        /// <summary>
        /// Gets a value indicating the type of the node.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public override TestExplorerItemType ItemType => TestExplorerItemType.Folder;
    }
}
