/*
 * Declares the helper operations on toolbox items: converting saved settings items to models and
 * back, cloning a model, matching a settings item or a model against a model, loading item images,
 * and deciding from a category filter whether images are loaded.
 */
using Torrovio.Toolbox.Models;
using global::Torrovio.RaltaRix;

namespace Torrovio.Toolbox.Services
{
    public interface IToolboxItemHelperService
    {
        ToolboxItemModel CreateToolboxItemModel(ToolboxSettingsItem item);
        ToolboxSettingsItem CreateToolboxSettingsItem(ToolboxItemModel item);
        ToolboxItemModel CloneToolboxItemModel(ToolboxItemModel model);

        bool IsMatch(ToolboxSettingsItem settingsItem, ToolboxItemModel modelItem);
        bool IsMatch(ToolboxItemModel item, ToolboxItemModel targetItem);

        void LoadItemImage(ToolboxSettingsItem item);
        void LoadItemImage(ToolboxItemModel item);

        bool ShouldLoadImage(ToolboxCategoryFilter filter);
    }
}
