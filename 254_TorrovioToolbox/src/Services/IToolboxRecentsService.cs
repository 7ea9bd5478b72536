/*
 * Declares a recents category model, initialization from a design component, and a call that
 * records an item as recent.
 */
using Torrovio.Toolbox.Models;
using global::RaltaRix.Design;

namespace Torrovio.Toolbox.Services
{
    public interface IToolboxRecentsService
    {
        ToolboxCategoryModel Model { get; }
        void Initialize(IDesignComponent designComponent);

        void UpdateRecentItem(ToolboxItemModel item);
    }
}
