/*
 * Declares the object explorer service for an open compound component. It exposes the model, the
 * design component and an Initialized flag, and it handles category expansion, selection, palette
 * visibility of items and designer tab changes.
 */
using Torrovio.ObjectExplorer.Models;
using Torrovio.Design.Services;
using RaltaRix.Design;

namespace Torrovio.ObjectExplorer.Services;

/// <summary>
///     Object explorer service that is loaded when compound components are open.
/// </summary>
public interface IObjectExplorer : IObjectExplorerUIService
{
    #region Read-only properties

    ObjectExplorerModel Model { get; }

    IDesignComponent DesignComponent { get; }

    bool Initialized { get; }

    #endregion

    #region Methods

    void Initialize(IDesignComponent designComponent);

    void ExpandCategory(CategoryType type);

    void NotifyItemSelected(ObjectExplorerItemModel item);

    void SetItemHiddenState(ObjectExplorerItemModel item, RaltaRix.PaletteVisibility visibilitySetting);

    void ContainerDesignerTabChanged(int tabIndex, string tabName, Type tabType);

    #endregion
}
