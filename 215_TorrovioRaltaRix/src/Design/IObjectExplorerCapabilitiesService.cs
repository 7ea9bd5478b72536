/*
 * Says which object explorer features a component supports, and whether it supports selection
 * changes.
 */
using System.ComponentModel;

namespace Torrovio.RaltaRix.Design;

public interface IObjectExplorerCapabilitiesService
{
    bool SupportsFeature(IComponent component,
                         ObjectExplorerFeature feature);

    bool SupportsSelectionChange(IComponent component);
}
