/*
 * Finds and orders a product's versioned cache folders and reports versions of the Runtime
 * install. GetSortedCacheFolders is the core: it lists the subfolders of a cache directory, newest
 * parsed version first, with names that are not versions after them. GetLatestCacheLocation,
 * DecrementCacheFolder and GetSortedCacheFolderNames all rely on that order. GetBaseRuntimeVersion
 * instead reads the product version of the Runtime executable in the install folder.
 */
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.EnvironmentService.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using ServiceAttribute = Torrovio.RaltaRix.ServiceAttribute;

namespace Torrovio.Diagnostics.EnvironmentService.Services
{
    [Service(typeof(ICacheUtilitiesService))]
public class CacheUtilitiesService : ICacheUtilitiesService
    {
        /// <summary>
        /// GetBaseRuntimeVersion tries these two executable names in this order.
        /// </summary>
        private const string RUNTIME_EXE_NAME = "RaltaRix.Runtime.exe";
        private const string RUNTIME_EXE_NAME2 = "Torrovio.RobotRuntime.exe";
        public const string CACHE_DIR_NAME = "cache";
        public const string VERSION_MANIFEST = "version.manifest";

        private const string CLASS_NAME = "CacheUtilitiesService";

        private readonly IEnvVarService mEnvVarService;
        private readonly IFileSystemService mFileSystemService;
        private readonly IPathService mPathService;
        private readonly IFileLoggerService mFileLoggerService;


        public CacheUtilitiesService(IEnvVarService envVarService,
            IFileSystemService fileSystemService, IPathService pathService,
            IFileLoggerService fileLoggerService)
        {
            mEnvVarService = envVarService;
            mFileSystemService = fileSystemService;
            mPathService = pathService;
            mFileLoggerService = fileLoggerService;
        }


        [ExcludeFromCodeCoverage]
        public string GetLatestCacheLocation(string cacheDirectory)
        {
            List<TorrovioDirectoryInfo> cacheFolderDirectories = GetSortedCacheFolders(cacheDirectory);

            // if any found
            if (cacheFolderDirectories.Count != 0 &&
                cacheFolderDirectories[0].Version != new Version(0, 0, 0, 0))
            {
                return cacheFolderDirectories[0].DirInfo.FullName;
            }

            return Path.GetDirectoryName(cacheDirectory);
        }


        [ExcludeFromCodeCoverage]
        public string DecrementCacheFolder(string currentCacheFolder, string cacheDirectory)
        {
            //sort list of all cache folders, find the current cache folder
            List<TorrovioDirectoryInfo> cacheFolderDirectories = GetSortedCacheFolders(cacheDirectory);

            for (int i = 0; i < cacheFolderDirectories.Count; i++)
            {
                if (string.Equals(cacheFolderDirectories[i].DirInfo.FullName, currentCacheFolder,
                        StringComparison.OrdinalIgnoreCase))
                {
                    // make sure there is another cache folder to return; make sure it is not the extra folder
                    if (i >= cacheFolderDirectories.Count - 1 ||
                        cacheFolderDirectories[i + 1].Version == new Version(0, 0, 0, 0))
                    {
                        return string.Empty;
                    }

                    return cacheFolderDirectories[i + 1].DirInfo.FullName;
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Returns folder names rather than full paths, in the same order, so unparsable names come
        /// last.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public List<string> GetSortedCacheFolderNames(string cacheDirectory)
        {
            List<TorrovioDirectoryInfo> sortedDirectoryInfos = GetSortedCacheFolders(cacheDirectory);

            List<string> sortedFolderNames = new();
            foreach (TorrovioDirectoryInfo torrovioDirectoryInfo in sortedDirectoryInfos)
            {
                sortedFolderNames.Add(torrovioDirectoryInfo.DirInfo.Name);
            }

            return sortedFolderNames;
        }

        public string GetBaseRuntimeVersion()
        {
            const string method = CLASS_NAME + ":";

            string runtimeInstallFolder = mEnvVarService.GetRuntimeInstallFolder();
            string executablePath = mPathService.CombinePath(runtimeInstallFolder, RUNTIME_EXE_NAME);
            if (!mFileSystemService.FileExists(executablePath))
            {
                executablePath = mPathService.CombinePath(runtimeInstallFolder, RUNTIME_EXE_NAME2);
            }
            mFileLoggerService.Info($"{method} Found runtime path '{executablePath}'");
            string exeVersion = mFileSystemService.GetFileProductVersion(executablePath);
            return string.IsNullOrEmpty(exeVersion)
                ? "0.0.0.0"
                : exeVersion;
        }

        /// <summary>
        /// Returns the first sorted folder name, the newest version or an unparsable name when none
        /// parse, and "Cache Not Used" when the cache folder is missing or has no subfolders.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public string GetLatestRuntimeVersion()
        {
            const string method = CLASS_NAME + ":";

            string cache = mPathService.CombinePath(mEnvVarService.GetRuntimeInstallFolder(), CACHE_DIR_NAME);
            
            mFileLoggerService.Debug($"{method} cache folder is {cache}");

            List<string> sortedFolderNames = GetSortedCacheFolderNames(cache);
            return sortedFolderNames.Count == 0
                ? "Cache Not Used"
                : sortedFolderNames[0];
        }

        [ExcludeFromCodeCoverage]
        private List<TorrovioDirectoryInfo> GetSortedCacheFolders(string cacheDirectory)
        {
            // make sure the directory exists
            if (!mFileSystemService.DirectoryExists(cacheDirectory))
            {
                mFileLoggerService.Debug("Cache folder does not exits: " + cacheDirectory, LogCategories.ApplicationDataAction);
                return new List<TorrovioDirectoryInfo>();
            }

            DirectoryInfo di = new(cacheDirectory);

            // Create a list of cache folder names that can be parsed as Versions
            List<TorrovioDirectoryInfo> validVersionDirs = new();

            // keeps all of the cache folders that cannot be parsed as Versions
            List<TorrovioDirectoryInfo> unparsableDirs = new();

            try
            {
                List<DirectoryInfo> directories = di.GetDirectories().ToList();
                foreach (DirectoryInfo directoryInfo in directories)
                {
                    if (Version.TryParse(directoryInfo.Name, out Version computedVersion))
                    {
                        validVersionDirs.Add(new TorrovioDirectoryInfo() { Version = computedVersion, DirInfo = directoryInfo });
                    }
                    else
                    {
                        unparsableDirs.Add(new TorrovioDirectoryInfo() { Version = new Version(0, 0, 0, 0), DirInfo = directoryInfo });
                    }
                }
            }
            catch (Exception e)
            {
                mFileLoggerService.Error($"{e.GetType()} thrown while getting sorted cache folders. {e.Message}", e, LogCategories.ApplicationServiceAction);
            }

            // sorted by recent version
            List<TorrovioDirectoryInfo> result = validVersionDirs.OrderByDescending(d => d.Version).ToList();
            // if there are unrecognized cache folders, add these at the end
            result.AddRange(unparsableDirs);

            return result;
        }

        [ExcludeFromCodeCoverage]
        public class TorrovioDirectoryInfo
        {
            public Version Version { get; set; }

            public DirectoryInfo DirInfo { get; set; }
        }
    }
}
