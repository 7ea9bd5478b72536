/*
 * Contract for finding and ordering cache folders under a cache directory, and for reading base
 * and latest runtime versions.
 */
namespace Torrovio.Diagnostics.EnvironmentService.Interfaces;

public interface ICacheUtilitiesService
{
    string GetLatestCacheLocation(string cacheDirectory);
    string DecrementCacheFolder(string currentCacheFolder, string cacheDirectory);
    List<string> GetSortedCacheFolderNames(string cacheDirectory);
    string GetBaseRuntimeVersion();
    string GetLatestRuntimeVersion();
}
