/*
 * Answers template questions for each TemplateItemType by combining a default layer with an
 * editable custom layer, both taken from the loader service's cached configurations. Save
 * locations and favorites are returned as the default entries followed by the custom ones, while
 * the default template prefers a non-blank custom value. Every setter edits only the custom item
 * and then asks the loader to save the custom configuration, and a save-location change also
 * raises SaveLocationsChanged. Paths are compared only after environment variables are expanded on
 * both sides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared.Models;

namespace Torrovio.Design.Services;

[Service(typeof(ITemplateConfigService))]
public class TemplateConfigService : ITemplateConfigService
{
    private readonly ITemplateConfigLoaderService mTemplateConfigLoaderService;
    private readonly IEnvironmentVariableService mEnvironmentVariableService;

    public TemplateConfigService(ITemplateConfigLoaderService loaderService, IEnvironmentVariableService environmentVariableService)
    {
        mTemplateConfigLoaderService = loaderService;
        mEnvironmentVariableService = environmentVariableService;
    }
    
    /// <summary>
    /// Raised with the item type after SetSaveLocations has stored and saved a non-empty list; no
    /// other method in this class raises it.
    /// </summary>
    public event EventHandler<TemplateItemType> SaveLocationsChanged;

    #region ISaveLocationTemplateConfigService

    
    public IEnumerable<string> GetSaveLocations(TemplateItemType templateItemType)
    {
        var defaultItems = GetDefaultConfigItem(templateItemType);
        var customItems = GetCustomConfigItem(templateItemType);
        // Concat is lazy, so the lists are read only when the result is enumerated, and a later
        // change to the custom list shows up in it. Duplicates across the two layers are not
        // removed.
        return defaultItems.SaveLocations.Concat(customItems.SaveLocations);
    }
    
    public void SetSaveLocations(IEnumerable<string> saveLocations, TemplateItemType templateItemType)
    {
        if (saveLocations is null)
        {
            throw new ArgumentNullException(nameof(saveLocations));
        }
        
        // An empty sequence returns early and leaves the stored custom locations, the saved file
        // and the event untouched. A null sequence throws above.
        if (!saveLocations.Any())
        {
            return;
        }

        var customItemConfig = GetCustomConfigItem(templateItemType);
        
        // Locations that match a default after expansion are dropped, so only user additions are
        // stored; passing two defaults plus one new path stores just the new path. If the argument
        // is the lazy sequence from GetSaveLocations, it reads this same custom list, so ToList
        // must run before Clear or the entries would be lost.
        var newCustomLocations = saveLocations.Where(location => !IsDefaultSaveLocation(location, templateItemType)).ToList();
        customItemConfig.SaveLocations.Clear();
        customItemConfig.SaveLocations.AddRange(newCustomLocations);
        mTemplateConfigLoaderService.SaveCustomConfig();
        SaveLocationsChanged?.Invoke(this, templateItemType);
    }

    public bool IsSaveLocation(string path, TemplateItemType templateItemType)
    {
        if(string.IsNullOrWhiteSpace(path))
        {
            return false;
        }
        // The argument and each stored location are expanded, then compared with ordinal,
        // case-sensitive string equality, so a stored location holding a variable matches the
        // literal path it expands to; no other path normalisation is done.
        var expandedLocation = mEnvironmentVariableService.ExpandEnvironmentVariables(path);
        return GetSaveLocations(templateItemType)
            .Any(location => mEnvironmentVariableService.ExpandEnvironmentVariables(location) == expandedLocation);
    }

    public bool IsDefaultSaveLocation(string path, TemplateItemType templateItemType)
    {
        if(string.IsNullOrWhiteSpace(path))
        {
            return false;
        }
        // Uses the same comparison as IsSaveLocation but checks only the default layer;
        // SetSaveLocations relies on it to filter its input.
        var expandedLocation =  mEnvironmentVariableService.ExpandEnvironmentVariables(path);
        return GetDefaultConfigItem(templateItemType).SaveLocations.Any(defaultLocation =>
            mEnvironmentVariableService.ExpandEnvironmentVariables(defaultLocation) == expandedLocation);
    }

    #endregion
    
    #region IFavoritesTemplateConfigService
    public IEnumerable<string> GetFavorites(TemplateItemType templateItemType)
    {
        var defaultItems = GetDefaultConfigItem(templateItemType);
        var customItems = GetCustomConfigItem(templateItemType);
        return defaultItems.Favorites.Concat(customItems.Favorites);
    }
    
    public void AddFavorite(TemplateItemType templateItemType, string templateId)
    {
        if (string.IsNullOrWhiteSpace(templateId))
        {
            throw new ArgumentNullException(nameof(templateId));
        }

        // A default favorite is already reported by GetFavorites, so it is not copied into the
        // custom list and nothing is saved.
        if(IsDefaultFavorite(templateItemType, templateId))
        {
            return;
        }

        var customItemConfig = GetCustomConfigItem(templateItemType);
        
        // Adding an id that is already stored does nothing and does not save.
        if(customItemConfig.Favorites.Contains(templateId))
        {
            return;
        }
        customItemConfig.Favorites.Add(templateId);
        mTemplateConfigLoaderService.SaveCustomConfig();
    }

    public void RemoveFavorite(TemplateItemType templateItemType, string templateId)
    {
        if (string.IsNullOrWhiteSpace(templateId))
        {
            throw new ArgumentNullException(nameof(templateId));
        }
        
        var customItemConfig = GetCustomConfigItem(templateItemType);
        // Only custom favorites can be removed: an id that exists only among the defaults returns
        // with no change. The list is copied, edited and written back in place.
        var customFavorites = customItemConfig.Favorites.ToList();
        
        if(!customFavorites.Contains(templateId))
        {
            return;
        }
        // List.Remove deletes only the first occurrence if the id is stored more than once.
        customFavorites.Remove(templateId);
        customItemConfig.Favorites.Clear();
        customItemConfig.Favorites.AddRange(customFavorites);
        mTemplateConfigLoaderService.SaveCustomConfig();
    }

    public bool IsFavorite(TemplateItemType templateItemType, string templateId)
    {
        if(string.IsNullOrWhiteSpace(templateId))
        {
            return false;
        }
        
        // Checks both layers with ordinal string equality.
        return GetFavorites(templateItemType)
            .Contains(templateId);
    }

    public bool IsDefaultFavorite(TemplateItemType templateItemType, string templateId)
    {
        if(string.IsNullOrWhiteSpace(templateId))
        {
            return false;
        }
        
        return GetDefaultConfigItem(templateItemType).Favorites.Contains(templateId);
    }
    #endregion
    
    #region IDefaultTemplateConfigService

    public string GetDefault(TemplateItemType templateItemType)
    {
        //if there is a custom setting for default template, return it
        var customItemConfig = GetCustomConfigItem(templateItemType);
        // A null, empty or whitespace custom value falls through, and the default layer's value is
        // returned as it is.
        if(!string.IsNullOrWhiteSpace(customItemConfig.Default))
        {
            return customItemConfig.Default;
        }
        return GetDefaultConfigItem(templateItemType).Default;
    }
    
    public void SetDefault(TemplateItemType templateItemType, string templateId)
    {
        var customItemConfig = GetCustomConfigItem(templateItemType);
        // The value is not checked, so storing a blank value makes GetDefault fall back to the
        // default layer again.
        customItemConfig.Default = templateId;
        mTemplateConfigLoaderService.SaveCustomConfig();
    }
    #endregion IDefaultTemplateConfigService

    #region Privates

    /// <summary>
    /// For a type with no entry, an empty item is created and stored in the cached custom config.
    /// Because it is stored there, edits made to it are written by SaveCustomConfig.
    /// </summary>
    private TemplateConfigItem GetCustomConfigItem(TemplateItemType templateItemType)
    {
        var config = mTemplateConfigLoaderService.GetCustomConfig();
        if (!config.Items.ContainsKey(templateItemType))
        {
            config.Items[templateItemType] = new TemplateConfigItem();
        }
        return config.Items[templateItemType];
    }
    
    /// <summary>
    /// The default config gets the same insertion, but only in memory, because this class never
    /// saves the default config.
    /// </summary>
    private TemplateConfigItem GetDefaultConfigItem(TemplateItemType templateItemType)
    {
        var config = mTemplateConfigLoaderService.GetDefaultConfig();
        if (!config.Items.ContainsKey(templateItemType))
        {
            config.Items[templateItemType] = new TemplateConfigItem();
        }
        return config.Items[templateItemType];
    }

    #endregion Privates
}
