/*
 * File cache for web downloads. It downloads only when needed, validates a file's hash, deletes
 * cached files, reads a cached value, and asks the server for a new ETag based on that value.
 */
using Torrovio.RaltaRix.Configuration;

namespace RaltaRix.Server
{
    public interface IWebCacheService
    {
        /// <summary>
        /// isNewFile reports back to the caller whether a new file came from this call; package
        /// security info is passed along for the download.
        /// </summary>
        bool DownloadFileIfNeeded(ServerType server, string fileLocation, string url, string contentType, IPackageSecurityInfo packageSecurityInfo, out bool isNewFile);
        void DeleteCachedFile(string fileLocation);
        bool ValidateHash(string fileLocation);
        bool ReadCacheFile(string fileLocation, out string cacheValue);
        IHttpWebResponse GetNewEtag(ServerType server, string url, string cacheValue);
    }
}
