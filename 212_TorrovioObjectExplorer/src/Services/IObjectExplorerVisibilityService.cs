/*
 * Defines a single query that decides, item by item, whether the object explorer hides it.
 */
using Torrovio.ObjectExplorer.Models;

namespace Torrovio.ObjectExplorer.Services
{
    /// <summary>
    /// The whole model is passed with each item, so explorer-wide settings can feed the decision.
    /// </summary>
    public interface IObjectExplorerVisibilityService
    {
        /// <summary>
        /// Returns true if item should be hidden, false otherwise
        /// </summary>
        bool ShouldHide(ObjectExplorerModel model, ObjectExplorerItemModel itemModel);
    }
}
