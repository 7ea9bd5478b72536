using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Design.Models
{
    /// <summary>
    /// Represents a Project which contains files that are tested by unit tests. 
    /// </summary>
    /// <seealso cref="Torrovio.Core.Shared.ViewModels.ModelBindableBase" />
    public class ProjectItemModel : TestExplorerContainerItemModel
    {
        /// <summary>
        /// Gets a value indicating the type of the node.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public override TestExplorerItemType ItemType => TestExplorerItemType.Project;
    }
}
