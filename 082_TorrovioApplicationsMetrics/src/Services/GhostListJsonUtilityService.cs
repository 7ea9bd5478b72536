/*
 * Exposes GhostListJsonUtility.InitializeGhostList through an injectable service. It loads a ghost
 * list from a source using a file data loader built on the given Xray content bridge.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using RaltaRix.Services;
using Torrovio.RaltaRix;
using Torrovio.Xray;
using Torrovio.Xray.DataLoaders;

namespace Torrovio.Applications.Metrics.Services
{
    /* This is an exact wrap of our Xray Util interface that can be ignored by our code coverage */
    [Service(typeof(IGhostListJsonUtilityService), Type = ServiceType.OnDemand, Containers = SupportedContainers.RaltaRix)]
    [ExcludeFromCodeCoverage]
    public class GhostListJsonUtilityService : IGhostListJsonUtilityService
    {
        public List<Ghost> InitializeGhostList<T>(IProjectXrayContentBridgeService service, T source)
        {
            if (service == null)
            {
                throw new ArgumentNullException("Service argument cannot be null.");
            }
            // The cast goes through object because the loader's type is fixed while T is generic.
            // It is checked at run time, so a T that the file loader does not implement throws
            // InvalidCastException.
            IDataLoader<GhostListWithChecksum, T> dataLoader = (IDataLoader<GhostListWithChecksum, T>)(object)new FileDataLoader<GhostListWithChecksum>(service);
            return GhostListJsonUtility.InitializeGhostList(null, dataLoader, source);
        }
    }
}
