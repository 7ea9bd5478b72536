/*
 * Declares the factory for explorer models. It creates the whole model for a design component,
 * item models under a parent, category models by type, optionally tied to a design component id or
 * added to a model, and the hidden-items count row for a category. It also returns a component's
 * item models.
 */
using System.ComponentModel;
using RaltaRix.Design;
using Torrovio.Core;
using Torrovio.ObjectExplorer.Models;

namespace Torrovio.ObjectExplorer.Services;

/// <summary>
///     Creates object explorer model.
/// </summary>
public interface IObjectExplorerModelHelper
{
    #region Methods

    ObjectExplorerModel CreateModel(IDesignComponent designComponent, KnownFileType fileType);

    ObjectExplorerItemModel CreateItemModel(ObjectExplorerItemModel parent, IComponent component);

    ObjectExplorerCategoryModel CreateCategoryModel(CategoryType type, bool isDependent, bool isExpanded);

    ObjectExplorerCategoryModel CreateCategoryModel(ComponentIdentity designComponentId, CategoryType type,
        bool isDependent,
        bool isExpanded);

    ObjectExplorerCategoryModel CreateCategoryModel(ObjectExplorerModel model, CategoryType type, bool isDependent,
        bool isExpanded);

    ObjectExplorerCategoryModel AddCategoryModel(ObjectExplorerModel model, CategoryType type);

    ICollection<ObjectExplorerItemModel> GetComponentModel(IComponent component);

    /// <summary>
    /// This overload filters with a predicate over item models and also returns a second collection
    /// through secondaryModel.
    /// </summary>
    ICollection<ObjectExplorerItemModel> GetComponentModel(IComponent component,
        Func<ObjectExplorerItemModel, bool> addPredicate, out ICollection<ObjectExplorerItemModel> secondaryModel);

    ObjectExplorerHiddenItemsCountCategoryModel CreateHiddenItemsCountCategoryModel(
        ObjectExplorerCategoryModel parent);

    #endregion
}
