/*
 * Contract that returns favorite item settings or a built category model for a filter, and saves
 * them, reporting whether the save succeeded.
 */
using Torrovio.RaltaRix;
using Torrovio.Toolbox.Models;

namespace Torrovio.Toolbox.Services;

public interface IToolboxFavoritesLoaderService
{
  List<ToolboxSettingsItem> GetSettings(ToolboxCategoryFilter filter);
  ToolboxCategoryModel GetModel(ToolboxCategoryFilter filter);
  bool Save();
}
