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

        IEnumerable<string> GetSaveLocations(TemplateItemType templateItemType);

        void SetSaveLocations(IEnumerable<string> saveLocations, TemplateItemType templateItemType);

        bool IsSaveLocation(string path, TemplateItemType templateItemType);

        bool IsDefaultSaveLocation(string path, TemplateItemType templateItemType);

        IEnumerable<string> GetFavorites(TemplateItemType templateItemType);

        void AddFavorite(TemplateItemType templateItemType, string templateId);

        void RemoveFavorite(TemplateItemType templateItemType, string templateId);

        bool IsFavorite(TemplateItemType templateItemType, string templateId);

        bool IsDefaultFavorite(TemplateItemType templateItemType, string templateId);

        string GetDefault(TemplateItemType templateItemType);

        void SetDefault(TemplateItemType templateItemType, string templateId);
    }
}
