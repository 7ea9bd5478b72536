/*
 * Declares management of environments and per-property overrides. Environments are listed, added,
 * renamed and removed by identity, and overrides are addressed by environment, component and
 * property name. HasUnsavedEnvironments together with SaveEnvironments lets callers see and write
 * pending changes. The saved, changed and edited events inform listeners.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Design;
using Torrovio.Core.Environments;
using Torrovio.Design.Models;

namespace Torrovio.Design.Services;

public interface IEnvironmentOverrideService
{
    event EventHandler EnvironmentsSaved;
    event EventHandler EnvironmentsChanged;
    event EnvironmentEditedEventHandler EnvironmentEdited;
    bool HasUnsavedEnvironments { get; }

    EnvironmentOverrideModel Model { get; }

    IEnumerable<EnvironmentInformation> GetEnvironments();
    void NotifyEnvironmentsChanged();
    void SaveEnvironments();

    void AddEnvironment(string environmentName);
    void RemoveEnvironment(ComponentIdentity environmentId);

    IEnumerable<EnvironmentOverride> GetOverrides();
    IEnumerable<EnvironmentOverride> GetOverrides(ComponentIdentity environmentId);

    /// <summary>
    /// The three-part key of environment, component and property name is shared by HasOverride,
    /// GetOverrideValue, SetOverrideValue, AddOverride and RemoveOverride.
    /// </summary>
    bool HasOverride(ComponentIdentity environmentId, ComponentIdentity componentId, string propertyName);
    /// <summary>
    /// This overload checks a whole component, not one property in one environment.
    /// </summary>
    bool HasOverride(System.ComponentModel.IComponent component);
    /// <summary>
    /// Values are read back as strings, although SetOverrideValue and AddOverride accept an object.
    /// </summary>
    string GetOverrideValue(ComponentIdentity environmentId, ComponentIdentity componentId, string propertyName);
    void SetOverrideValue(ComponentIdentity environmentId, ComponentIdentity componentId, string propertyName, object propertyValue);

    void AddOverride(ComponentIdentity environmentId, ComponentIdentity componentId, string propertyName, object propertyValue);
    void RemoveOverride(ComponentIdentity environmentId, ComponentIdentity componentId, string propertyName);

    void ReloadModel();

    void RenameEnvironment(ComponentIdentity environmentId, string newName);

    void NotifyEnvironmentEdited(EditEnvironmentOverrideResult overrideItem);

    string GetEnvironmentsId();
}
