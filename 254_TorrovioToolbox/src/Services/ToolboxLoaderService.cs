/*
 * Builds the toolbox model from stored settings. The first GetModel call loads the settings,
 * appends categories from the custom loader, loads item images and caches everything in
 * mToolboxSettings, so later calls reuse it without reloading. Every call then builds a new
 * ToolboxModel for the requested filter. Configured categories come first, followed by one Windows
 * Forms category built by reflection over the configured assemblies. If the settings fail to load,
 * the call returns an empty model.
 */
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Toolbox.Models;
using Torrovio.Shared;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using RaltaRix.Utils.Extensions;

namespace Torrovio.Toolbox.Services;

[Service(typeof(IToolboxLoaderService))]
public class ToolboxLoaderService : IToolboxLoaderService
{
    private readonly ILogger mLogger;
    private readonly IConfigurationService mConfigurationService;
    private readonly IImageService mImageService;
    private readonly ITypeResolutionService mTypeResolutionService;
    private readonly IToolboxItemHelperService mToolboxItemHelperService;
    private readonly IToolboxCustomLoaderService mToolboxCustomLoaderService;
    /// <summary>
    /// Null until GetModel loads it; the null check there keeps loading, custom-category merging
    /// and image loading to a single run per instance.
    /// </summary>
    private ToolboxSettings? mToolboxSettings;

    public ToolboxLoaderService(
        ILogger logger
        , IConfigurationService configurationService
        , IImageService imageService
        , ITypeResolutionService typeResolutionService
        , IToolboxItemHelperService toolboxItemHelperService
        , IToolboxCustomLoaderService toolboxCustomLoaderService)
    {
        mLogger = logger;
        mConfigurationService = configurationService;
        mImageService = imageService;
        mTypeResolutionService = typeResolutionService;
        mToolboxItemHelperService = toolboxItemHelperService;
        mToolboxCustomLoaderService = toolboxCustomLoaderService;
    }

    #region IToolboxLoaderService

    public ToolboxModel GetModel(ToolboxCategoryFilter filter)
    {
        if (mToolboxSettings is null)
        {
            // Custom categories are merged before LoadImages so their items get images in the same
            // pass.
            if (mConfigurationService.Load(out mToolboxSettings))
            {
                var customCategories = mToolboxCustomLoaderService.GetCategories();
                if (customCategories != null)
                    mToolboxSettings.Categories.AddRange(customCategories);

                LoadImages(mToolboxSettings.Categories);
            }
            else
            {
                mLogger.LogError<ToolboxLoaderService>(StudioLoggerConsts.TOOLBOX, "Failed to load toolbox configuration settings.");
                return new();
            }
        }

        // Runs on every call, so each caller gets a new model built from the cached settings.
        return CopySettingsToModel(mToolboxSettings, filter);
    }

    #endregion

    /// <summary>
    /// Recursive search that returns true when this category or any descendant at any depth matches
    /// via HasAnyFlag, and Enabled is not checked. For example, a WinForms category whose
    /// grandchild has Activity returns true for Activity.
    /// </summary>
    protected internal bool FindFilter(ToolboxSettingsCategory category, ToolboxCategoryFilter filter)
    {
        if (category.Filter.HasAnyFlag(filter))
            return true;

        foreach (var currentCategory in category.Categories)
        {
            if (FindFilter(currentCategory, filter))
                return true;
        }

        return false;
    }

    private ToolboxModel CopySettingsToModel(ToolboxSettings settings, ToolboxCategoryFilter filter)
    {
        ToolboxModel model = new();
        // Configured categories are added before the Windows Forms category, which fixes their
        // order in model.Categories.
        AddCategoryToolboxItems(settings, filter, model);
        AddWinFormsToolboxItems(settings, filter, model);
        return model;
    }

    /// <summary>
    /// Depth-first walk over the category tree; a disabled category is skipped with its whole
    /// subtree because the recursion comes after the continue.
    /// </summary>
    private void LoadImages(List<ToolboxSettingsCategory> settingsCategories)
    {
        foreach (var currentCategory in settingsCategories)
        {
            if (!currentCategory.Enabled)
                continue;

            #region Load images

            if (mToolboxItemHelperService.ShouldLoadImage(currentCategory.Filter))
            {
                currentCategory.Items.ForEach(mToolboxItemHelperService.LoadItemImage);
            }

            #endregion

            #region Load child categories

            LoadImages(currentCategory.Categories);

            #endregion
        }
    }

    private void AddCategoryToolboxItems(ToolboxSettings settings, ToolboxCategoryFilter filter, ToolboxModel model)
    {
        #region Copy children

        // Child categories are copied before this level's items, and each child is copied only if
        // it is enabled and its own filter matches. A child that fails this check is dropped with
        // all its descendants. This level's items are added only when its own filter matches, so a
        // top-level category kept for a descendant's sake contributes children but none of its own
        // items.
        void CopyChildren(ToolboxSettingsCategory settingsCategory, ToolboxCategoryModel modelCategory)
        {
            #region child categories

            foreach (var currentChild in settingsCategory.Categories)
            {
                #region Check current filter

                if (!currentChild.Enabled || !currentChild.Filter.HasAnyFlag(filter))
                    continue;

                #endregion

                var categoryModel = new ToolboxCategoryModel() { Name = currentChild.Name, Filter = currentChild.Filter };
                modelCategory.Items.Add(categoryModel);

                #region Copy children

                CopyChildren(currentChild, categoryModel);

                #endregion
            }

            #endregion

            #region Check current filter

            if (!settingsCategory.Filter.HasAnyFlag(filter))
                return;

            #endregion

            #region Copy this level items

            foreach (var currentItem in settingsCategory.Items)
            {
                #region Check enabled state

                if (!currentItem.Enabled)
                    continue;

                #endregion

                var itemModel = mToolboxItemHelperService.CreateToolboxItemModel(currentItem);
                itemModel.Parent = modelCategory;
                modelCategory.Items.Add(itemModel);
            }

            #endregion
        }

        #endregion

        #region Copy top level categories

        foreach (ToolboxSettingsCategory category in settings.Categories)
        {
            #region Check enabled state
            // Unlike the child check in CopyChildren, FindFilter searches the whole subtree, so a
            // top-level category whose own flags do not match is still kept when any descendant
            // matches.
            if (!category.Enabled || !FindFilter(category, filter))
                continue;
            #endregion

            ToolboxCategoryModel categoryModel = new() { Name = category.Name, Filter = category.Filter, IsTopLevel = true };
            model.Categories.Add(categoryModel);

            #region Copy children
            CopyChildren(category, categoryModel);
            #endregion
        }
        #endregion
    }

    private void AddWinFormsToolboxItems(ToolboxSettings settings, ToolboxCategoryFilter filter, ToolboxModel model)
    {
        #region Check filter

        // HasFlag requires every WinForms bit to be set in filter. A null or empty assembly list
        // adds no Windows Forms category at all.
        if (!filter.HasFlag(ToolboxCategoryFilter.WinForms) || settings.WinFormsAssemblies is null || settings.WinFormsAssemblies.Count == 0)
            return;

        #endregion

        #region Create category and add to model

        ToolboxCategoryModel category = new() { Name = "Windows Forms", Filter = ToolboxCategoryFilter.WinForms };
        model.Categories.Add(category);

        #endregion

        #region Copy all items to the model

        foreach (var assemblyName in settings.WinFormsAssemblies)
        {
            #region Load assembly

            // With throwOnError false, an assembly that cannot be resolved returns null and is
            // skipped.
            var assembly = mTypeResolutionService.GetAssembly(new(assemblyName), false);
            if (assembly == null)
                continue;
            #endregion

            #region Find types which implement Component
            // Candidates are public, concrete Component subclasses. The query is deferred, so Any
            // and the loop below each enumerate it again.
            var types = assembly.GetTypes().Where(t => t.IsClass && t.IsPublic && !t.IsAbstract && typeof(System.ComponentModel.Component).IsAssignableFrom(t));

            if (!types.Any())
                continue;
            #endregion

            // The category is named after the last dot-separated segment, so
            // "System.Windows.Forms" gives "Forms". Assemblies with no candidates get no category.
            var moduleCategory = new ToolboxCategoryModel() { Name = assemblyName.Split('.').Last() ?? "", Filter = ToolboxCategoryFilter.WinForms };
            category.Items.Add(moduleCategory);

            #region Create item for each type

            foreach (var type in types)
            {
                #region Skip components excluded from the toolbox
                var toolboxItemAttribute = type.GetCustomAttribute<ToolboxItemAttribute>();
                // An attribute with neither a type name nor a type, as [ToolboxItem(false)]
                // produces, excludes the component; types without the attribute are kept.
                if (toolboxItemAttribute != null && string.IsNullOrEmpty(toolboxItemAttribute.ToolboxItemTypeName) && toolboxItemAttribute.ToolboxItemType == null)
                    continue;
                #endregion

                #region Create item and add to category

                // DisplayName is the short type name and Type is the full name; the image is
                // looked up by assembly name plus full type name.
                ToolboxItemModel settingsItem = new() { DisplayName = type.Name, Assembly = assemblyName, Type = type.FullName!, Image = mImageService.GetImage(assemblyName, type.FullName) };
                moduleCategory.Items.Add(settingsItem);

                #endregion
            }

            #endregion
        }

        #endregion
    }
}
