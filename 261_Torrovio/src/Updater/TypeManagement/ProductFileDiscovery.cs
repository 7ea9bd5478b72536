/*
 * Finds where a product file lives on disk, choosing among the product's test folder, the
 * versioned folders in its download cache, and the product folder itself. When enabled, the test
 * folder is tried first. Next come the cached version folders from newest to oldest, never above a
 * requested version. Last is the product folder taken from the product environment. Cached version
 * lists come from the cache folder's subfolders, are filtered by a ready-marker file, and are
 * memoized per product and version for the life of the instance. Optional subfolder names widen
 * each search to those subfolders and their executables folders.
 */
#region Using Directives

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

using Torrovio.Updater.Configuration;

#endregion

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// A component that is responsible for finding product files on the machine.
    /// </summary>
    public class ProductFileDiscovery : IProductFileDiscovery
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductFileDiscovery"/> class.
        /// </summary>
        public ProductFileDiscovery() : this(new ProductEnvironment(), true, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductFileDiscovery"/> class.
        /// </summary>
        /// <param name="testFiles">A value indicating whether to look for product files in the <c>Test</c> folder.</param>
        public ProductFileDiscovery(bool testFiles) : this(new ProductEnvironment(), testFiles, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProductFileDiscovery"/> class with product sub-folders.
        /// </summary>
        /// <param name="subFolders">An array of product sub-folder names.</param>
        /// <remarks>
        /// This constructor is used to specify which sub-folders inside the product folder should be searched for files.
        /// Product sub-folders are specified as directory names without path.
        /// </remarks>
        public ProductFileDiscovery(string[] subFolders) : this(new ProductEnvironment(), true, subFolders)
        {
        }

        #endregion
        #region IProductFileDiscovery Members

        // Cache dictionary to save time resolving product folders
        private readonly System.Collections.Concurrent.ConcurrentDictionary<string, IList<System.Version>> mCachedRequests = new ConcurrentDictionary<string, IList<System.Version>>(System.StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Returns the latest product file.
        /// </summary>
        /// <param name="productName">A product name.</param>
        /// <param name="fileName">A file name.</param>
        /// <param name="throwOnError">Whether to throw an exception if the file was not found</param>
        /// <returns>
        /// If the file was found, returns the full path to it; otherwise an empty string.
        /// </returns>
        /// <remarks>
        /// Throws <see cref="ArgumentException"/> / <see cref="FileNotFoundException"/> on error.
        /// </remarks>
        public string GetLatestFile(string productName, string fileName, bool throwOnError = false)
        {
            // Null or empty names throw ArgumentNullException before any disk access.
            if (string.IsNullOrEmpty(productName))
            {
                throw new ArgumentNullException("productName");
            }

            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            // The test folder wins over everything else. When test lookup is on and the file
            // exists under the product's _test_ folder, that path is returned without consulting
            // the cache.
            string file = this.GetTestFile(productName, fileName);
            if (string.IsNullOrEmpty(file))
            {
                // A null version lets GetDirectory take the newest usable cached version.
                // GetDirectory can still throw ArgumentException for an undefined product
                // variable, whatever throwOnError says.
                string directory = this.GetDirectory(productName, fileName, null);
                file = Path.Combine(directory, fileName);
                // GetDirectory can fall back to the product folder without checking for the file,
                // so existence is tested here. A miss returns an empty string, not null, unless
                // throwOnError asks for FileNotFoundException.
                if (!File.Exists(file))
                {
                    if (throwOnError)
                        throw new FileNotFoundException("Product file discovery: latest file '" + file + "' is not found");

                    return string.Empty;
                }
            }

            // Logged with the resolved path, whether it came from the test folder, a cached
            // version folder or the product folder.
            Trace.WriteLine("Product file discovery: file '" + fileName + "' latest version resolved to '" + file + "'");

            return file;
        }

        /// <summary>
        /// Returns a product file with a given version.
        /// </summary>
        /// <param name="productName">A product name.</param>
        /// <param name="fileName">A file name.</param>
        /// <param name="version">The version of the product to use in order to find the correct file.</param>
        /// <param name="throwOnError">Whether to throw if the file cannot be found</param>
        /// <returns>
        /// If the file was found, returns the full path to it; otherwise an empty string.
        /// </returns>
        /// <remarks>
        /// Throws <see cref="ArgumentException"/> / <see cref="FileNotFoundException"/> on error.
        /// </remarks>
        public string GetFile(string productName, string fileName, Version version, bool throwOnError = false)
        {
            // Unlike GetLatestFile, a null version is rejected here, since passing null to
            // GetDirectory would select the newest version.
            if (string.IsNullOrEmpty(productName))
            {
                throw new ArgumentNullException("productName");
            }

            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            if (null == version)
            {
                throw new ArgumentNullException("version");
            }

            // Same lookup order as GetLatestFile, but cached versions newer than version are
            // skipped. For version 2.0 with cache folders 3.0 and 1.5, only 1.5 (if marked ready)
            // is searched, then the product folder.
            string file = this.GetTestFile(productName, fileName);
            if (string.IsNullOrEmpty(file))
            {
                string directory = this.GetDirectory(productName, fileName, version);
                file = Path.Combine(directory, fileName);
                if (!File.Exists(file))
                {
                    if (throwOnError)
                        throw new FileNotFoundException("Product file discovery: file '" + file + "' is not found");

                    return string.Empty;
                }
            }

            Trace.WriteLine(string.Format("Product file discovery: file '{0}' version {1} resolved to '{2}'", fileName, version, file));

            return file;
        }

        /// <summary>
        /// Returns a list of product cache paths for a given product name and optional version.
        /// </summary>
        /// <param name="productName">A product name.</param>
        /// <param name="version">The version of the product to find.</param>
        /// <returns>
        /// If cache paths were found, returns a sequence of the product paths,
        /// sorted in descending order starting with a largest version;
        /// otherwise <c>null</c>.
        /// </returns>
        public IList<string> GetCachePaths(string productName, Version version = null)
        {
            if (string.IsNullOrEmpty(productName)) throw new ArgumentNullException("productName");

            // Check whether the product cache folder exists.
            string productCachePath = mProductEnvironment.GetCachePath(productName);
            // GetCachePath throws ArgumentException for an undefined product variable; a defined
            // product without a cache folder gives null.
            if (!Directory.Exists(productCachePath))
            {
                Debug.WriteLine("Product file discovery: cache not found for product " + productName);
                return null;
            }
            // Versions arrive newest first and already filtered, so the paths keep that order. An
            // empty or null list is reported as null.
            IList<Version> availableVersions = GetCacheVersions(productName, version);
            if (availableVersions == null || availableVersions.Count == 0)
                return null;

            // Return remaining set of folders
            var result = new List<string>(availableVersions.Count);
            for (int i = 0; i < availableVersions.Count; i++)
            {
                // Folder paths are rebuilt from Version.ToString. For example, cache
                // C:\Products\Foo\Cache and version 2.1.0 give C:\Products\Foo\Cache\2.1.0.
                string productPath = Path.Combine(productCachePath, availableVersions[i].ToString());
                result.Add(productPath);
            }
            return result;
        }

        /// <summary>
        /// Returns a list of product versions available for a given product name and optional reference version.
        /// </summary>
        /// <param name="productName">A product name.</param>
        /// <param name="version">Use to skip completely downloaded versions greater than the given value when looking for the first one.</param>
        /// <returns>
        /// If cache folder exists, returns a sequence of the product versions,
        /// sorted in descending order starting with a largest version;
        /// otherwise <c>null</c>.
        /// </returns>
        public IList<Version> GetCacheVersions(string productName, Version version = null)
        {
            if (string.IsNullOrEmpty(productName)) throw new ArgumentNullException("productName");

            // The memo key joins product and version, for example Foo- with no version or Foo-1.2
            // with one. The dictionary ignores case, so foo-1.2 hits the same entry.
            string queryKey = productName + "-" + ((version == null) ? string.Empty : version.ToString());
            // A memoized list is returned as the same instance every time. Entries are never
            // removed, so version folders that become ready later are not seen by this instance
            // for a key it has already answered.
            if (mCachedRequests.ContainsKey(queryKey))
            {
                return mCachedRequests[queryKey];
            }

            List<Version> contentArray = null;
            try
            {
                // Check whether the product cache folder exists.
                string productCachePath = mProductEnvironment.GetCachePath(productName);
                if (!Directory.Exists(productCachePath))
                {
                    Debug.WriteLine("Product file discovery: cache not found for product " + productName);
                    return null;
                }

                // Find the subfolders in the cache folder.
                string[] subfolders = Directory.GetDirectories(productCachePath, "*.*", SearchOption.TopDirectoryOnly);
                // Only the top level of the cache folder is listed. Having no subfolders at all is
                // reported as null and is not memoized.
                if (subfolders == null || subfolders.Length == 0)
                {
                    Debug.WriteLine("Product file discovery: cache product version folders not found for product " + productName);
                    return null;
                }

                // Keep only those which match a version number
                var foundVersions = new List<Version>(10);
                foreach (string folder in subfolders)
                {
                    string leafName = Path.GetFileName(folder);
                    if (Version.TryParse(leafName, out Version subfolderVersion))
                        foundVersions.Add(subfolderVersion);
                }

                // Sort the subfolders in descending order by the version number.
                foundVersions.Sort((x, y) => y.CompareTo(x));

                // Reject versions which are not completely downloaded
                int firstValidIndex = -1;
                // Walks newest first and picks the first version that is not above the reference
                // and has version.ready. For example, folders 3.0 (ready), 2.5 (no marker) and 2.0
                // (ready) with reference 2.7 skip 3.0 as too new and 2.5 as unfinished, and stop
                // at 2.0.
                for(int i=0; i < foundVersions.Count; i++)
                {
                    Version foundVersion = foundVersions[i];
                    // Reject folders that are higher than the reference version (if specified)
                    if (version != null && version < foundVersion)
                        continue;

                    // Reject folders that don't have the version.ready file.
                    string candidateFolder = Path.Combine(productCachePath, foundVersion.ToString());
                    // The marker file sits directly in the version folder, for example
                    // Cache\2.0\version.ready; its presence is the only sign used here that a
                    // download finished.
                    string readyFile = Path.Combine(candidateFolder, VERSION_DOWNLOADED_FILE);
                    if (!File.Exists(readyFile))
                    {
                        Trace.WriteLine(string.Format("Product file discovery: partially downloaded product {0} version {1} will be ignored", productName, foundVersion));
                        continue;
                    }
                    firstValidIndex = i;
                    break;
                }

                // No folder passed both tests, so null is returned, and because contentArray stays
                // null nothing is memoized.
                if (firstValidIndex < 0)
                    return null;

                // Make a container to store sorted names in descending order.
                contentArray = new List<Version>(foundVersions.Count);
                // Everything from the chosen index down is returned. Only the first entry was
                // checked for the marker; older entries follow without that check.
                for (int i = firstValidIndex; i < foundVersions.Count; i++)
                {
                    Version foundVersion = foundVersions[i];
                    contentArray.Add(foundVersion);
                }
                return contentArray;
            }
            finally
            {
                // Runs on every exit path, but only a built list is stored. TryAdd keeps the first
                // list if two threads answer the same key at the same time.
                if(contentArray != null && !mCachedRequests.ContainsKey(queryKey))
                    mCachedRequests.TryAdd(queryKey, contentArray);
            }
        }

        /// <summary>
        /// Returns the path to the <c>_executables_</c> folder of a product.
        /// </summary>
        /// <param name="productName">A product name.</param>
        /// <param name="version">The version of the product.</param>
        /// <param name="subFolder">The name of the subfolder in product to query.</param>
        /// <returns>
        /// Product executables folder path, or <c>null</c> if the product cache folder doesn't exist.
        /// </returns>
        /// <remarks>
        /// This method doesn't check whether the executables path exists or not.
        /// Throws <see cref="ArgumentException"/> / on error.
        /// </remarks>
        public string GetCacheExecutablesPath(string productName, Version version, string subFolder)
        {
            if (string.IsNullOrEmpty(productName))
                throw new ArgumentNullException("productName");

            if (null == version)
                throw new ArgumentNullException("version");

            // GetCachePath throws for an undefined product variable. A missing cache folder gives
            // null, while the version and subfolder folders are never checked.
            string productCachePath = mProductEnvironment.GetCachePath(productName);
            if (!Directory.Exists(productCachePath))
            {
                return null;
            }

            string result;
            if (subFolder == null)
            {
                // For example, cache C:\Products\Foo\Cache, version 1.2 and subfolder Bin give
                // C:\Products\Foo\Cache\1.2\Bin\_executables_; a null subfolder leaves out Bin.
                result = Path.Combine(productCachePath, version.ToString(), EXECUTABLES_PATH);
            }
            else
            {
                result = Path.Combine(productCachePath, version.ToString(), subFolder, EXECUTABLES_PATH);
            }
            return result;
        }
        #endregion
        #region Private

        // Name of a file which is used to determine when a file download completes
        private const string VERSION_DOWNLOADED_FILE = "version.ready";

        // Name of the executables folder in each version folder.
        protected internal const string EXECUTABLES_PATH = "_executables_";

        /// <summary>
        /// File names ending in either suffix, compared without case, are also looked up in
        /// _executables_ folders by GetDirectory.
        /// </summary>
        private const string EXE_EXTENSION = ".exe";
        private const string CONFIG_EXTENSION = ".exe.config";

        private readonly IProductEnvironment mProductEnvironment;
        private readonly bool mTestFiles;
        /// <summary>
        /// Optional subfolder names, searched in array order before the folder itself; null or
        /// empty skips that step.
        /// </summary>
        private readonly string[] mSubFolders;

        /// <summary>
        /// Takes the product environment that supplies product and cache paths. The other two
        /// arguments control test file lookup and subfolder search, and the public constructors
        /// fill them with true and null by default.
        /// </summary>
        protected internal ProductFileDiscovery(IProductEnvironment productEnvironment, bool testFiles, string[] subFolders)
        {
            if (productEnvironment == null)
                throw new ArgumentNullException("productEnvironment");

            mProductEnvironment = productEnvironment;
            mTestFiles = testFiles;
            mSubFolders = subFolders;
        }

        /// <summary>
        /// Returns the full path to a directory where the file is located.
        /// </summary>
        /// <returns>
        /// Full path to a directory where the file is located.
        /// </returns>
        /// <remarks>
        /// <para>
        /// By default, directory is the location to a product, determined by the product environment
        /// and, if exists, the directory with a largest suitable version from the cache.
        /// </para>
        /// <para>
        /// If sub-folders were specified in the constructor,
        /// files are searched in those directories first, then the main directory is searched.
        /// </para>
        /// </remarks>
        private string GetDirectory(string productName, string fileName, Version version)
        {
            if (string.IsNullOrEmpty(productName)) throw new ArgumentNullException("productName");

            // First check whether there's a cached version that is not greater than the given version
            // If such cached version exists, use the newest one
            var cachePaths = GetCachePaths(productName, version); 
            // Cache paths arrive newest first. A version folder without the file is passed over
            // for the next older one, so the newest version that actually contains the file wins.
            if (cachePaths != null)
            {
                // Decided once per call. For example, app.exe or app.exe.config also tries
                // _executables_ folders, while app.dll looks only in the plain folders.
                bool isExecutable = fileName.EndsWith(EXE_EXTENSION, StringComparison.OrdinalIgnoreCase) || fileName.EndsWith(CONFIG_EXTENSION, StringComparison.OrdinalIgnoreCase);

                foreach(var cachePath in cachePaths)
                {
                    string folderName = Path.GetFileName(cachePath);
                    if (Version.TryParse(folderName, out Version folderVersion))
                    {
                        if (version != null && version < folderVersion)
                            continue;
                        {
                            // Check whether there is a subfolder specified
                            if (mSubFolders != null && mSubFolders.Length > 0)
                            {
                                // Within one version, each named subfolder is tried in order
                                // before the version folder itself. With subfolder Bin and
                                // app.exe, the order is 2.0\Bin\_executables_, 2.0\Bin,
                                // 2.0\_executables_, then 2.0.
                                foreach (string subFolder in mSubFolders)
                                {
                                    // Look for file first in _executable_ folder
                                    if (isExecutable)
                                    {
                                        string executablesPath = Path.Combine(cachePath, subFolder, EXECUTABLES_PATH);
                                        if (File.Exists(Path.Combine(executablesPath, fileName)))
                                        {
                                            return executablesPath;
                                        }
                                    }

                                    // Check whether the file exists in the product SubFolder folder.
                                    string folder = Path.Combine(cachePath, subFolder);
                                    if (File.Exists(Path.Combine(folder, fileName)))
                                    {
                                        return folder;
                                    }
                                }
                            }

                            // Look for file first in _executable_ folder
                            if (isExecutable)
                            {
                                string executablesPath = Path.Combine(cachePath, EXECUTABLES_PATH);
                                if (File.Exists(Path.Combine(executablesPath, fileName)))
                                {
                                    return executablesPath;
                                }
                            }

                            // Check whether the file exists in the product cache folder.
                            if (File.Exists(Path.Combine(cachePath, fileName)))
                            {
                                // This is the last place tried inside one version folder; if it
                                // misses, the loop moves on to the next older cached version.
                                return cachePath;
                            }
                        }
                    }
                }
            }

            // No suitable cached version found, return product folder
            string productPath = mProductEnvironment.GetProductPath(productName, true);

            // Check whether the file in the SubFolder folder exists
            if (mSubFolders != null && mSubFolders.Length > 0)
            {
                // Fallback after the cache. GetProductPath above throws ArgumentException for an
                // undefined product variable, and here only the named subfolders are tried, not
                // their _executables_ folders.
                foreach (string subFolder in mSubFolders)
                {
                    string folder = Path.Combine(productPath, subFolder);
                    if (File.Exists(Path.Combine(folder, fileName)))
                    {
                        return folder;
                    }
                }
            }

            // Returned even when the file is not there, so callers must check the combined path
            // themselves.
            return productPath;
        }

        /// <summary>
        /// Returns the path to a Test file of a product.
        /// </summary>
        /// <param name="productName">Product name.</param>
        /// <param name="fileName">File name.</param>
        /// <returns>
        /// The full test file path, or <c>null</c> if the file doesn't exist.
        /// </returns>
        private string GetTestFile(string productName, string fileName)
        {
            // Test lookup is off when the instance was built with testFiles false.
            if (!mTestFiles)
            {
                return null;
            }

            // Check whether there's a test folder and the file exists there
            string productPath = mProductEnvironment.GetProductTestPath(productName);
            // GetProductTestPath gives null both for an undefined product variable and for a
            // missing _test_ folder, so neither case throws here.
            if (string.IsNullOrEmpty(productPath))
            {
                return null;
            }

            string file = Path.Combine(productPath, fileName);
            if (!File.Exists(file))
            {
                return null;
            }

            return file;
        }

        #endregion
    }
}
