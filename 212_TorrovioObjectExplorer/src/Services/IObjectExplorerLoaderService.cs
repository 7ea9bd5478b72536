/*
 * Declares the operations that build and maintain an ObjectExplorerModel: creating it for a design
 * component and file type, and adding, deleting, renaming, reparenting and re-identifying
 * component item models. It also finds parent models, updates or refreshes dependency nodes,
 * reports whether a component is referenced and updates an item's palette visibility.
 */
using System.ComponentModel;
using RaltaRix.Design;
using Torrovio.Core;
using Torrovio.ObjectExplorer.Models;

namespace Torrovio.ObjectExplorer.Services;

/// <summary>
///     Helper service.
/// </summary>
public interface IObjectExplorerLoaderService
{
    #region Methods

    ObjectExplorerModel GetModel(IDesignComponent designComponent, KnownFileType fileType);

    ObjectExplorerItemModel GetComponentModel(IComponent component);

    ObjectExplorerItemModel AddComponentModel(ObjectExplorerModel model, IComponent component);

    bool DeleteComponentModel(ObjectExplorerModel model, IComponent component);

    /// <summary>
    /// Deletion can be keyed by the component or by its ComponentIdentity alone.
    /// </summary>
    bool DeleteComponentModel(ObjectExplorerModel model, ComponentIdentity componentId);

    void RenameComponentModel(ObjectExplorerModel model, IComponent component);

    ObjectExplorerItemModel ReparentComponentModel(ObjectExplorerModel model, IComponent component,
        IComponent parentComponent);

    ObjectExplorerItemModel FindParentModel(ObjectExplorerModel model, IComponent component, bool createCategory);

    /// <summary>
    /// This overload also takes the parent component explicitly, alongside the createCategory flag.
    /// </summary>
    ObjectExplorerItemModel FindParentModel(ObjectExplorerModel model, IComponent component,
        IComponent parentComponent, bool createCategory);

    void UpdateDependencyModel(ObjectExplorerModel model, IDesignComponent designComponent);

    void RefreshDependencyModel(ObjectExplorerModel model, IDesignComponent dependentDesignComponent);

    bool IsReferencedComponent(ObjectExplorerModel model, IComponent component);

    void UpdateComponentModelId(ObjectExplorerModel model, IComponent component, ComponentIdentity oldId);

    void UpdateComponentModelVisibility(ObjectExplorerModel model, ObjectExplorerItemModel componentModel);

    #endregion
}
