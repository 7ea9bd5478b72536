

namespace Torrovio.Core.Services
{
    public interface IProductInfoService
    {
        Version GetPNFVersion();
        Version GetPBEVersion();
        Version GetRPAServiceVersion();
        Version GetSyncEngineVersion();
        Version GetOCRVersion();
        Version GetChromeVersion();
        Version GetEdgeVersion();
    }
}
