/*
 * Contract for changing the custom toolbox from selection entries under a category filter,
 * removing one item from a named category, testing whether an item is custom, and raising events
 * when custom items are added or removed.
 */
using Torrovio.RaltaRix;
using Torrovio.Toolbox.Models;

namespace Torrovio.Toolbox.Services;

public interface IToolboxCustomUpdateService
{
  bool ToolboxCustomDisabled { get; }

  void AddItems(IEnumerable<ToolboxCustomBaseItemModel> items, ToolboxCategoryFilter filter);
  void RemoveItems(IEnumerable<ToolboxCustomBaseItemModel> items, ToolboxCategoryFilter filter);

  void RemoveToolboxItem(ToolboxItemModel item, string categoryName);

  bool IsCustomToolboxItem(ToolboxItemModel item);

  event EventHandler<ToolboxCustomEventArgs>? CustomToolboxItemsAdded;
  event EventHandler<ToolboxCustomEventArgs>? CustomToolboxItemsRemoved;
}
