/*
 * Downloads the client configuration when needed, into a default location or a given directory,
 * and reports the outcome as a bool.
 */
namespace RaltaRix.Server
{
    public interface IClientConfigurationService
    {
        bool DownloadConfigIfNeeded();
        bool DownloadConfigIfNeeded(string directory);
    }
}
