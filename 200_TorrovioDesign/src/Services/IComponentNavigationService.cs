/*
 * Declares finding where a component is used, returned as ComponentUsage entries; the second
 * overload lets the caller say whether the component is an asset or a service.
 */
using System.Collections.Generic;
using RaltaRix.Design;
using Torrovio.Design.Models;

namespace Torrovio.Design.Services;

public interface IComponentNavigationService
{
    IEnumerable<ComponentUsage> GetUsages(ComponentIdentity componentId);

    IEnumerable<ComponentUsage> GetUsages(ComponentIdentity componentId, bool isAsset, bool isService);
}
