/*
 * Extends IScopedAutomationHelper with lookups that relate component IDs to the scoped containers
 * they belong to. The results come back as qualified names, container names and container IDs.
 */
using RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using System.Collections.Generic;
using System.ComponentModel;

namespace Torrovio.RaltaRix.Design;

public interface IStudioScopedAutomationHelper : IScopedAutomationHelper
{
    string GetScopeQualifiedName(string componentId);

    IEnumerable<string> GetScopedContainerNames(string componentId);

    bool IsScopedContainer(string designCompId);

    string GetScopedContainerId(string componentId);

    string GetAssetScopedContainerId(IDesignComponent designComponent);

    bool IsScopedToContainer(IComponent component,
                             string containerId);

    bool IsScopedToContainer(string componentId,
                             string containerId);

    /// <summary>
    /// Follows the Try pattern: it returns whether the automation name parsed, gives the parsed
    /// name (which may be null), and says whether it is a get.
    /// </summary>
    bool TryParseAdvancedScopedPropertyName(string automationName,
                                            out string? parsedName,
                                            out bool isGet);
}
