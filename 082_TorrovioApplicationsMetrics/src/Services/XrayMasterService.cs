/*
 * Forwards XrayMaster.Open unchanged behind the IXrayMasterService interface, so code that opens
 * an Xray master can depend on an injectable service.
 */
using System.Diagnostics.CodeAnalysis;
using RaltaRix.Services;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Xray;

namespace Torrovio.Applications.Metrics.Services
{
    /* This is an exact wrap of our Xray Util interface that can be ignored by our code coverage */
    [Service(typeof(IXrayMasterService), Type = ServiceType.OnDemand, Containers = SupportedContainers.RaltaRix)]
    [ExcludeFromCodeCoverage]
    public class XrayMasterService : IXrayMasterService
    {
        public XrayMaster Open(IProjectXrayContentBridgeService projectXrayContentBridgeService, string path, bool verifyOrCreateFiles)
        {
            // Arguments, the return value and any exception from XrayMaster.Open all pass straight
            // through.
            return XrayMaster.Open(projectXrayContentBridgeService, path, verifyOrCreateFiles);
        }
    }
}
