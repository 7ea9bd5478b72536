/*
 * Builds a list of Ghost objects from a source of any type through the given content bridge
 * service.
 */
using System.Collections.Generic;
using RaltaRix.Services;
using Torrovio.Xray;

namespace Torrovio.Applications.Metrics.Services;

public interface IGhostListJsonUtilityService
{
    List<Ghost> InitializeGhostList<T>(IProjectXrayContentBridgeService service, T source);
}
