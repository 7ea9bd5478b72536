using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Studio.Shared.Collections;

namespace Torrovio.Testing.Design.Models
{
    /// <summary>
    /// Represents the model for test explorer view that shows list of unit tests in a tree
    /// </summary>
    public class TestExplorerModel
    {
        /// <summary>
        /// Gets the children in this model (Project nodes).
        /// </summary>
        /// <value>
        /// The items.
        /// </value>
        public SortedObservableCollection<TestExplorerItemModel> Items { get; } = new SortedObservableCollection<TestExplorerItemModel>();
    }
}
