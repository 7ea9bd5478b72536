/*
 * Opens an XrayMaster at a path through the content bridge service; the bool is passed as
 * verifyOrCreateFiles.
 */
using RaltaRix.Services;
using Torrovio.Xray;

namespace Torrovio.Applications.Metrics.Services
{
    public interface IXrayMasterService
    {
        XrayMaster Open(IProjectXrayContentBridgeService projectXrayContentBridgeService, string path, bool verifyOrCreateFiles);
    }
}
