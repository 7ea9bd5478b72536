/*
 * Finds where a product file lives by checking the product's _test_ folder when test files are
 * enabled, then cache version folders newest first, then the installation folder. The search
 * starts at the newest cache version at or below the requested one that holds a version.ready
 * marker, and older versions follow it. Inside each folder, .exe and .exe.config files are looked
 * for in _executables_ first. Optional subfolders are a fallback, or override the folder's own
 * match when prioritized. Version lists are memoized per product and version for the instance's
 * lifetime.
 */
using System.Collections.Concurrent;
using System.Diagnostics;

namespace Torrovio.Updater.TypeManagement;

/// <summary>
/// This class provides paths for the most appropriate files
/// for a particular product. There are 2 ways to get the path:
///
///     <list type="bullet">
///         <item> Cache location first by looking at paths from
///         {Product BasePath}\Cache\{Version}\{subFolder}\</item>
///         <item> Product installation location second by looking at paths from
///         {Product BasePath}\{subFolder}\</item>
///     </list>
/// </summary>
internal class ProductFileDiscovery : IProductFileDiscovery
{
    private readonly IProductEnvironment mProductEnvironment;
    /// <summary>
    /// When true, a file in the product's _test_ folder wins over every cache and installation
    /// location, whatever version is asked for.
    /// </summary>
    private readonly bool mTestFiles;
    /// <summary>
    /// Searched in array order; null or empty disables subfolder lookups.
    /// </summary>
    private readonly string[]? mSubFolders;
    /// <summary>
    /// When true, a match inside a subfolder replaces a match in the folder itself instead of
    /// serving only as a fallback.
    /// </summary>
    private readonly bool mPrioritizeSubFolders;

    /// <summary>
    /// A cache version folder without this marker is treated as partially downloaded and cannot
    /// start a search.
    /// </summary>
    private const string VERSION_DOWNLOADED_FILE = "version.ready";
    protected internal const string EXECUTABLES_PATH = "_executables_";

    /// <summary>
    /// Both suffixes are checked because a name like App.exe.config does not end with .exe.
    /// </summary>
    private const string EXE_EXTENSION = ".exe";
    private const string CONFIG_EXTENSION = ".exe.config";

    #region Constructors

    /// <summary>
    /// Default Constructor
    /// </summary>
    public ProductFileDiscovery()
        : this(new ProductEnvironment(), true, null, false)
    { }

    /// <summary>
    /// Constructor that supports whether test file paths
    /// will be selected
    /// </summary>
    /// <param name="testFiles">Whether test files are supported</param>
    public ProductFileDiscovery(bool testFiles)
        : this(new ProductEnvironment(), testFiles, null, false)
    { }

    /// <summary>
    /// Constructor that supports sub folder option to look in first
    /// </summary>
    /// <param name="subFolders">Sub Folders</param>
    /// <param name="prioritizeSubFolders">Whether sub folder should look for files before the patch folder</param>
    public ProductFileDiscovery(string[]? subFolders, bool prioritizeSubFolders)
        : this(new ProductEnvironment(), true, subFolders, prioritizeSubFolders)
    { }

    /// <summary>
    /// Every public constructor chains here with a new ProductEnvironment; only this one accepts
    /// another environment.
    /// </summary>
    protected internal ProductFileDiscovery(IProductEnvironment productEnvironment, bool testFiles, string[]? subFolders, bool prioritizeSubFolders)
    {
        if (productEnvironment == null)
        {
            throw new ArgumentNullException(nameof(productEnvironment));
        }

        mProductEnvironment = productEnvironment;
        mTestFiles = testFiles;
        mSubFolders = subFolders;
        mPrioritizeSubFolders = prioritizeSubFolders;
    }

    #endregion Constructors

    #region IProductFileDiscovery Members

    /// <summary>
    /// Passes a null version to GetDirectory, so every ready cache version is eligible, newest
    /// first. A missing file returns an empty string, or throws FileNotFoundException naming the
    /// last path tried.
    /// </summary>
    public string GetLatestFile(string productName, string fileName, bool throwOnError = false)
    {
        if (string.IsNullOrEmpty(productName)) { throw new ArgumentNullException(nameof(productName)); }
        if (string.IsNullOrEmpty(fileName)) { throw new ArgumentNullException(nameof(fileName)); }

        string filePath = GetTestFile(productName, fileName);

        if (string.IsNullOrEmpty(filePath))
        {
            string directory = GetDirectory(productName, fileName, null);

            filePath = Path.Combine(directory, fileName);
            if (!File.Exists(filePath))
            {
                if (throwOnError)
                {
                    throw new FileNotFoundException("Product file discovery: latest file '" + filePath + "' is not found");
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        Trace.WriteLine($"Product file discovery: file '{fileName}' latest version resolved to '{filePath}'");

        return filePath;
    }


    /// <summary>
    /// Same search as GetLatestFile but limited to cache versions at or below version. A hit in the
    /// test folder ignores version entirely.
    /// </summary>
    public string GetFile(string productName, string fileName, Version version, bool throwOnError = false)
    {
        if (string.IsNullOrEmpty(productName)) { throw new ArgumentNullException(nameof(productName)); }
        if (string.IsNullOrEmpty(fileName)) { throw new ArgumentNullException(nameof(fileName)); }
        if (version == null) { throw new ArgumentNullException(nameof(version)); }

        string filePath = GetTestFile(productName, fileName);

        if (string.IsNullOrEmpty(filePath))
        {
            string directory = GetDirectory(productName, fileName, version);

            filePath = Path.Combine(directory, fileName);
            if (!File.Exists(filePath))
            {
                if (throwOnError)
                {
                    throw new FileNotFoundException("Product file discovery: file '" + filePath + "' is not found");
                }
                else
                {
                    return string.Empty;
                }
            }
        }

        Trace.WriteLine($"Product file discovery: file '{fileName}' version {version} resolved to '{filePath}'");

        return filePath;
    }


    /// <summary>
    /// Turns the version list from GetCacheVersions into folder paths. For example, cache
    /// C:\Apps\Studio\Cache with versions 2.5 and 2.0 gives C:\Apps\Studio\Cache\2.5 and
    /// C:\Apps\Studio\Cache\2.0. Null means there is no cache folder or no usable version.
    /// </summary>
    public IList<string>? GetCachePaths(string productName, Version? version = null)
    {
        if (string.IsNullOrEmpty(productName)) { throw new ArgumentNullException(nameof(productName)); }

        // GetCachePath throws when the product variable is unset, so such a product fails here
        // instead of returning null.
        string cachePath = mProductEnvironment.GetCachePath(productName);

        if (!Directory.Exists(cachePath))
        {
            return null;
        }

        var cacheVersions = GetCacheVersions(productName, version);

        if (cacheVersions == null || cacheVersions.Count == 0)
        {
            return null;
        }

        List<string> result = new(cacheVersions.Count);

        for (int i = 0; i < cacheVersions.Count; i++)
        {
            string path = Path.Combine(cachePath, cacheVersions[i].ToString());
            result.Add(path);
        }
        return result;
    }

    public IList<Version>? GetCacheVersions(string productName, Version? version = null)
    {
        if (string.IsNullOrEmpty(productName)) { throw new ArgumentNullException(nameof(productName)); }

        // The memo key joins the product name and requested version, such as Studio-2.6, or
        // Studio- when no version is given; lookups ignore case.
        string requestName = productName + "-" + (version == null ? string.Empty : version.ToString());
        // check in case this is a second question for the request.
        if (mCachedRequests.ContainsKey(requestName))
        {
            // A memoized list is never refreshed, so versions downloaded after the first answer
            // are not seen by this instance.
            return mCachedRequests[requestName];
        }
        // we will process the entire request and save it to the cache with the version that was the minimum for this request.

        IList<Version>? versions = null;

        // The finally block memoizes only a non-null list. The early null returns leave versions
        // unset, so those requests are recomputed on each call.
        try
        {
            string cachePath = mProductEnvironment.GetCachePath(productName);
            if (!Directory.Exists(cachePath))
            {
                return null;
            }

            // Only direct children count. Names that do not parse as a Version, such as temp, are
            // dropped below.
            string[] paths = Directory.GetDirectories(cachePath, "*.*", SearchOption.TopDirectoryOnly);

            if (paths == null || paths.Length == 0)
            {
                return null;
            }

            List<Version> cachedVersionList = new(10);

            foreach (string v in paths)
            {
                // we should have all full paths no need to reconstruct them.
                string subFolder = Path.GetFileName(v);

                Version subVersion;
                if (Version.TryParse(subFolder, out subVersion))
                {
                    cachedVersionList.Add(subVersion);
                }
            }
            // sort from highest to lowest
            cachedVersionList.Sort((Version x, Version y) => y.CompareTo(x));

            // Walks versions from highest to lowest to find the starting index. Example: with
            // folders 3.0, 2.5 and 2.0 and version 2.6, 3.0 is skipped as too high. If 2.5 holds
            // version.ready the result is [2.5, 2.0]; otherwise 2.0 is tried next.
            int index = -1;
            for (int i = 0; i < cachedVersionList.Count; i++)
            {
                Version cacheVersion = cachedVersionList[i];
                if (version is not null && version < cacheVersion) { continue; }
                string versionPath = Path.Combine(cachePath, cacheVersion.ToString());
                string readyName = Path.Combine(versionPath, VERSION_DOWNLOADED_FILE);
                // must have a version.ready file resolved for the download path
                if (!File.Exists(readyName))
                {
                    Trace.WriteLine($"Product file discovery: partially downloaded product {productName} version {cacheVersion} will be ignored");
                    continue;
                }
                index = i;
                break;
            }

            // no ready cache version was found for this request or valid version.
            if (index < 0)
            {
                return null;
            }

            // copy the rest of the request for processing.
            versions = new List<Version>(cachedVersionList.Count);
            // Only the starting version was checked for version.ready; the older versions after it
            // are copied as they are.
            for (int i = index; i < cachedVersionList.Count; i++)
            {
                versions.Add(cachedVersionList[i]);
            }

            return versions;
        }
        finally
        {
            // allow only one process to add it, this is a like a minor cache
            if (versions != null && !mCachedRequests.ContainsKey(requestName))
            {
                // TryAdd keeps whichever list was stored first if another thread added one between
                // the check and this call.
                _ = mCachedRequests.TryAdd(requestName, versions!);
            }
        }
    }

    /// <summary>
    /// Builds Cache\&lt;version&gt;\[subFolder\]_executables_ under the product cache path, e.g.
    /// version 2.5 with subfolder x gives ...\Cache\2.5\x\_executables_. Only the cache folder
    /// itself must exist; the returned path is not checked.
    /// </summary>
    public string? GetCacheExecutablesPath(string productName, Version version, string? subFolder)
    {
        if (string.IsNullOrEmpty(productName)) { throw new ArgumentNullException(nameof(productName)); }
        if (version == null) { throw new ArgumentNullException(nameof(version)); }

        string basePath = mProductEnvironment.GetCachePath(productName);
        if (!Directory.Exists(basePath)) { return null; }

        string result;
        if (subFolder == null)
        {
            result = Path.Combine(basePath, version.ToString(), EXECUTABLES_PATH);
        }
        else
        {
            result = Path.Combine(basePath, version.ToString(), subFolder, EXECUTABLES_PATH);
        }
        return result;
    }

    #endregion IProductFileDiscovery Members

    #region Private Methods

    /// <summary>
    /// Find the most appropriate directory for a given file name.
    /// Looks in the ready cache versions not higher than the given
    /// version first, then falls back to the product paths.
    /// </summary>
    /// <param name="productName">Product Name</param>
    /// <param name="fileName">File name of file to resolve</param>
    /// <param name="version">File version</param>
    /// <returns>First matching directory</returns>
    private string GetDirectory(string productName, string fileName, Version? version)
    {
        if (string.IsNullOrEmpty(productName)) { throw new ArgumentNullException(nameof(productName)); }

        // Already limited to versions at or below version, newest first, so the first folder
        // holding the file wins.
        var directories = GetCachePaths(productName, version);

        if (directories != null)
        {
            bool hasExt = fileName.EndsWith(EXE_EXTENSION, StringComparison.OrdinalIgnoreCase) || fileName.EndsWith(CONFIG_EXTENSION, StringComparison.OrdinalIgnoreCase);

            foreach (string dir in directories)
            {
                string subFolder = Path.GetFileName(dir);

                Version subVersion;
                if (Version.TryParse(subFolder, out subVersion))
                {
                    // if version is specified, skip folders of higher version
                    if (version != null && version < subVersion)
                    {
                        continue;
                    }
                    string? result = null;
                    // try form _executables_ folder
                    if (hasExt)
                    {
                        // For executables and their config files, _executables_ is checked before
                        // the version folder itself.
                        string dirWithExe = Path.Combine(dir, EXECUTABLES_PATH);
                        if (File.Exists(Path.Combine(dirWithExe, fileName)))
                        {
                            result = dirWithExe;
                        }
                    }
                    // try in folder itself
                    if (result == null)
                    {
                        if (File.Exists(Path.Combine(dir, fileName)))
                        {
                            result = dir;
                        }
                    }
                    // try in sub folders
                    if (result == null || mPrioritizeSubFolders)
                    {
                        // Reached when nothing has been found yet, or always when subfolders are
                        // prioritized. A subfolder hit then replaces the earlier result, and the
                        // first hit ends the loop.
                        if (mSubFolders != null && mSubFolders.Length > 0)
                        {
                            foreach (string subName in mSubFolders)
                            {
                                if (hasExt)
                                {
                                    // Within each subfolder, its _executables_ folder comes before
                                    // the subfolder itself when the file has an executable suffix.
                                    string dirSub = Path.Combine(dir, subName, EXECUTABLES_PATH);
                                    if (File.Exists(Path.Combine(dirSub, fileName)))
                                    {
                                        result = dirSub;
                                        break;
                                    }
                                }

                                if (result == null || mPrioritizeSubFolders)
                                {
                                    string dirSub = Path.Combine(dir, subName);
                                    if (File.Exists(Path.Combine(dirSub, fileName)))
                                    {
                                        result = dirSub;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    // A version folder with no match falls through to the next older version.
                    if (result is not null) { return result; }
                }
            }
        }

        // Installation fallback. With throwOnError true, a missing product variable raises
        // ArgumentException here.
        string directory = mProductEnvironment.GetProductPath(productName, true)!;
        bool hasFile = File.Exists(Path.Combine(directory, fileName));

        // Subfolders of the installation folder are tried when the file is not at its root, or
        // ahead of the root when prioritized.
        if (!hasFile || mPrioritizeSubFolders)
        {
            if (mSubFolders != null && mSubFolders.Length > 0)
            {
                foreach (string subName in mSubFolders)
                {
                    string dirSub = Path.Combine(directory, subName);
                    if (File.Exists(Path.Combine(dirSub, fileName)))
                    {
                        return dirSub;
                    }
                }
            }
        }

        // Returned even when the file is absent; GetFile and GetLatestFile then check existence
        // and report the failure.
        return directory;
    }

    private string? GetTestFile(string productName, string fileName)
    {
        if (!mTestFiles)
        {
            return null;
        }

        // Null when the product variable is unset or no _test_ folder exists, which the next check
        // turns into a null result.
        string path = mProductEnvironment.GetProductTestPath(productName)!;

        if (string.IsNullOrEmpty(path))
        {
            return null;
        }


        string filePath = Path.Combine(path, fileName);

        if (!File.Exists(filePath))
        {
            return null;
        }

        return filePath;
    }

    /// <summary>
    /// Caches the requests to enhance performance
    /// </summary>
    private readonly ConcurrentDictionary<string, IList<Version>> mCachedRequests = new(StringComparer.OrdinalIgnoreCase);

    #endregion Private Methods
}
