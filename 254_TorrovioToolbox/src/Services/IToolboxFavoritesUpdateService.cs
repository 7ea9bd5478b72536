/*
 * Contract for adding or removing a favorite under a given category filter, raising an event for
 * each item added or removed.
 */
using Torrovio.Toolbox.Models;

using Torrovio.RaltaRix;

namespace Torrovio.Toolbox.Services;

public interface IToolboxFavoritesUpdateService
{
  void AddFavorite(ToolboxItemModel item, ToolboxCategoryFilter filter);
  void RemoveFavorite(ToolboxItemModel item, ToolboxCategoryFilter filter);

  event EventHandler<ToolboxFavoritesEventArgs>? FavoriteToolboxItemAdded;
  event EventHandler<ToolboxFavoritesEventArgs>? FavoriteToolboxItemRemoved;
}
