/*
 * Declares loading recent-item settings and a recents category model for a category filter, plus a
 * Save call that returns a bool.
 */
using System.Collections.Generic;
using Torrovio.Toolbox.Models;
using global::Torrovio.RaltaRix;

namespace Torrovio.Toolbox.Services
{
    public interface IToolboxRecentsLoaderService
    {
        List<ToolboxSettingsItem> GetSettings(ToolboxCategoryFilter filter);
        ToolboxCategoryModel GetModel(ToolboxCategoryFilter filter);

        bool Save();
    }
}
