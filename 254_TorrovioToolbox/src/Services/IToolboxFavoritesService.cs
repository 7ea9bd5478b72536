/*
 * Contract for the favorites category of one design component: call Initialize first, then add,
 * remove and query favorite items, with the category exposed through Model.
 */
using RaltaRix.Design;

using Torrovio.Toolbox.Models;

namespace Torrovio.Toolbox.Services;

public interface IToolboxFavoritesService
{
  ToolboxCategoryModel? Model { get; }

  void Initialize(IDesignComponent designComponent);

  void AddFavorite(ToolboxItemModel item);
  void RemoveFavorite(ToolboxItemModel item);

  bool IsFavorite(ToolboxItemModel item);
}
