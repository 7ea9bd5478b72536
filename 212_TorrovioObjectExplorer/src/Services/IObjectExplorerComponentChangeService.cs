/*
 * Declares the notifications through which designer changes reach an ObjectExplorerModel, which
 * Initialize receives and Model exposes. Calls cover design components added or deleted at a path,
 * and single components added, renamed, reparented, deleted or changed. ComponentChanging returns
 * a bool ahead of a change, and ComponentUniqueIdChanged passes the previous id. Further calls
 * report info, UseKeys or query settings, match and unmatch results, and palette visibility.
 */
using System.ComponentModel;
using RaltaRix.Design;
using Torrovio.ObjectExplorer.Models;

namespace Torrovio.ObjectExplorer.Services;

/// <summary>
///     Object explorer service that is loaded when compound components are open.
/// </summary>
/// <seealso cref="ObjectExplorerModel" />
public interface IObjectExplorerComponentChangeService
{
    #region Properties

    ObjectExplorerModel Model { get; }

    #endregion

    #region Methods


    void Initialize(ObjectExplorerModel model);

    void DesignComponentAdded(IDesignComponent designComponent, string path);

    void ComponentAdded(IComponent component);

    bool ComponentChanging(IComponent component, string name);

    void ComponentChanged(IComponent component, string name, object data = null);

    void ComponentRenamed(IComponent component);

    void ComponentUniqueIdChanged(IComponent component, ComponentIdentity oldId);

    void ComponentDeleted(IComponent component);

    void DesignComponentDeleted(IDesignComponent designComponent, string path);

    void ComponentReparented(IComponent component);

    void ComponentListReparented(IComponent component, string name);

    void ComponentInfoChanged(IComponent component);

    void ComponentUseKeysOrQueryChanged(IComponent component);

    void ComponentMatched(IComponent component, int number);

    void ComponentUnMatched(IComponent component);

    void ComponentPaletteVisibilityChanged(IComponent component);

    #endregion
}
