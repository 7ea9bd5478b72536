/*
 * Declares lookups for the global container: its identity, whether an id uses it, whether it
 * supports assets, and its components.
 */
using System.Collections.Generic;
using System.ComponentModel;
using RaltaRix.Design;

namespace Torrovio.Design.Services;

public interface IGlobalContainerHelper
{
    /// <summary>
    /// throwOnError defaults to true, so callers that want no exception must pass false.
    /// </summary>
    ComponentIdentity GetGlobalContainerId(bool throwOnError = true);
    
    ComponentIdentity GetGlobalContainerId(ComponentIdentity id);

    /// <summary>
    /// Returns true if the args container ID is the global container.
    /// <paramref name="id"/>
    /// </summary>
    bool UsesGlobalContainer(ComponentIdentity id);

    /// <summary>
    /// Returns true if the args global container ID supports Asset.
    /// <paramref name="id"/>
    /// </summary>
    bool GlobalContainerSupportsAssets(ComponentIdentity id);

    IEnumerable<IComponent> GetGlobalComponents();

    /// <summary>
    /// This overload names the globals container explicitly by identity.
    /// </summary>
    IEnumerable<IComponent> GetGlobalComponents(ComponentIdentity globalsId);
}
