using System;
using System.Collections.Generic;

namespace Torrovio.Studio.Shared.Models
{
    /// <summary>
    /// The user's template settings by item type: where templates are saved, favorites and defaults.
    /// </summary>
    public interface ITemplateConfigService
    {
        event EventHandler<TemplateItemType> SaveLocationsChanged;

        void SetSaveLocations(IEnumerable<string> saveLocations, TemplateItemType templateItemType);

        bool IsDefaultSaveLocation(string path, TemplateItemType templateItemType);

        void AddFavorite(TemplateItemType templateItemType, string templateId);

        bool IsFavorite(TemplateItemType templateItemType, string templateId);

        bool IsDefaultFavorite(TemplateItemType templateItemType, string templateId);

        void SetDefault(TemplateItemType templateItemType, string templateId);
    }
}
