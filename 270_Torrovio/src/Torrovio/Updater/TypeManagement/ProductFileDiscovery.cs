using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;

using Torrovio.Updater.Configuration;
using Torrovio.Updater.Models;
using Torrovio.Updater.Models.Package;
using System.Collections.Generic;

namespace Torrovio.Updater.TypeManagement
{
    /// <summary>
    /// Describes design-time files discovery in Torrovio products.
    /// </summary>
    internal class ProductFileDiscovery : IProductFileDiscovery
    {
        private readonly IProductEnvironment mProductEnvironment;
        private readonly bool mTestFiles;
        private readonly string[] mSubFolders;
        private readonly bool mPrioritizeSubFolders;
        private readonly ConcurrentDictionary<string/*Product-Version*/, IList<Version>/*Cache Version*/> mCachedRequests = 
            new ConcurrentDictionary<string, IList<Version>>(StringComparer.OrdinalIgnoreCase);

        private const string VERSION_DOWNLOADED_FILE = "version.ready";

        /// <summary>
        /// Represents a name of the subfolder which contains executable files.
        /// </summary>
        internal protected const string EXECUTABLES_PATH = "_executables_";

        private const string EXE_EXTENSION = ".exe";
        private const string CONFIG_EXTENSION = ".exe.config";

        /// <summary>
        /// Initializes a new instance of the product design-time file discovery.
        /// </summary>
        public ProductFileDiscovery() 
            : this(
                  new ProductEnvironment(), 
                  true,  // testFiles 
                  null,  // subFolders
                  false  // prioritizeSubFolders
                  )
        {
        }

        /// <summary>
        /// Initializes a new instance of the product design-time file discovery.
        /// </summary>
        /// <param name="testFiles">Allows looking up in the '_test_' subfolder for a specified file.</param>
        public ProductFileDiscovery(bool testFiles) 
            : this(
                  new ProductEnvironment(), 
                  testFiles, // testFiles 
                  null,      // subFolders
                  false      // prioritizeSubFolders
                  )
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the product design-time file discovery.
        /// </summary>
        /// <param name="subFolders">Specifies subfolders to be looked up after resolving product folder.</param>
        /// <param name="prioritizeSubFolders">Specifies search priority in subfolders.</param>
        public ProductFileDiscovery(string[] subFolders, bool prioritizeSubFolders)
            : this(
                  new ProductEnvironment(), 
                  true, // testFiles
                  subFolders,
                  prioritizeSubFolders
                  )
        {
        }

        /// <summary>
        /// Initializes a new instance of the product design-time file discovery.
        /// Internal constructor to facilitate unit testing.
        /// </summary>
        /// <param name="productEnvironment">Represents design-time Torrovio environment.</param>
        /// <param name="testFiles">Allows looking up in the '_test_' subfolder for a specified file.</param>
        /// <param name="subFolders">Specifies subfolders to be looked up after resolving product folder.</param>
        /// <param name="prioritizeSubFolders">Specifies search priority in subfolders.</param>
        protected internal ProductFileDiscovery(IProductEnvironment productEnvironment, bool testFiles, string[] subFolders, bool prioritizeSubFolders)
        {
            if (productEnvironment is null)
            {
                throw new ArgumentNullException(nameof(productEnvironment));
            }

            this.mProductEnvironment = productEnvironment;
            this.mTestFiles = testFiles;
            this.mSubFolders = subFolders;
            this.mPrioritizeSubFolders = prioritizeSubFolders;
        }

        #region IProductFileDiscovery Members

        /// <summary>
        /// Gets latest (highest version) product specified file in product cache.
        /// </summary>
        /// <param name="productName">Represents the product name.</param>
        /// <param name="fileName">Represents the file name to be resolved in product subfolders.</param>
        /// <param name="throwOnError">Controls behavior on the non-existing product or file.</param>
        /// <returns>Product specified file.</returns>
        public string GetLatestFile(string productName, string fileName, bool throwOnError = false)
        {
            if (string.IsNullOrEmpty(productName))
            {
                throw new ArgumentNullException(nameof(productName));
            }

            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            string file = GetTestFile(productName, fileName);

            if (string.IsNullOrEmpty(file))
            {
                string directory = GetDirectory(productName, fileName, null);

                file = Path.Combine(directory, fileName);

                if (!File.Exists(file))
                {
                    if (throwOnError)
                    {
                        throw new FileNotFoundException($"Product file discovery: latest file '{file}' is not found");
                    }    
                    return String.Empty;  
                }
            }

            Trace.WriteLine($"Product file discovery: file '{fileName}' latest version resolved to '{file}'");

            return file;
        }

        /// <summary>
        /// Gets product specified file with specified version in product cache.
        /// </summary>
        /// <param name="productName">Represents the product name.</param>
        /// <param name="fileName">Represents the file name to be resolved in product subfolders.</param>
        /// <param name="version">Represents the expected product version.</param>
        /// <param name="throwOnError">Controls behavior on the non-existing product or file.</param>
        /// <returns>Product specified file.</returns>
        public string GetFile(string productName, string fileName, Version version, bool throwOnError = false)
        {
            if (string.IsNullOrEmpty(productName))
            {
                throw new ArgumentNullException(nameof(productName));
            }

            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException(nameof(fileName));
            }

            if (version == null)
            {
                throw new ArgumentNullException(nameof(version));
            }

            string file = GetTestFile(productName, fileName);

            if (string.IsNullOrEmpty(file))
            {
                string directory = GetDirectory(productName, fileName, version);

                file = Path.Combine(directory, fileName);

                if (!File.Exists(file))
                {
                    if (throwOnError)
                    {
                        throw new FileNotFoundException($"Product file discovery: file '{file}' is not found");
                    }
                    return string.Empty;
                }
            }

            Trace.WriteLine($"Product file discovery: file '{fileName}' version {version} resolved to '{file}'");

            return file;
        }

        /// <summary>
        /// Returns list of product directories in the product cache folder sorted descending, starting from the latest directory.
        /// Each directory contains individual version of the product package contents accompanied by manifest files.
        /// </summary>
        /// <param name="productName">Represents the product name.</param>
        /// <param name="version">Represents specific maximum version to trim the sequence. ex: version="2.4" to return from 2,4</param>
        /// <returns>Sorted list of directories in product cache.</returns>
        public IList<string> GetCachePaths(string productName, Version version = null)
        {
            if (string.IsNullOrEmpty(productName))
            {
                throw new ArgumentNullException(nameof(productName));
            }

            var cachePath = this.mProductEnvironment.GetCachePath(productName);

            if (!Directory.Exists(cachePath))
            {
                return null;
            }

            IList<Version> versions = GetCacheVersions(productName, version);

            if (versions == null || versions.Count == 0)
            {
                return null;
            }

            var products = new List<string>(versions.Count);

            for (var i = 0; i < versions.Count; i++)
            {
                var product = Path.Combine(cachePath, versions[i].ToString());
                products.Add(product);
            }

            return products;
        }

        /// <summary>
        /// Returns list of versions in the product cache folder sorted descending, starting from the latest directory.
        /// Each directory contains individual version of the product package contents accompanied by manifest files.
        /// </summary>
        /// <param name="productName">Represents the product name.</param>
        /// <param name="version">Represents specific maximum version to trim the sequence. ex: version="2.4" to return from 2,4</param>
        /// <returns>Sorted list of versions in product cache.</returns>
        public IList<Version> GetCacheVersions(string productName, Version version = null)
        {
            if (string.IsNullOrEmpty(productName))
            {
                throw new ArgumentNullException(nameof(productName));
            }

            string key = productName + "-" + (version == null? string.Empty : version.ToString());
            if (this.mCachedRequests.ContainsKey(key))
            {
                return this.mCachedRequests[key];
            }

            IList<Version> products = null;

            try
            {
                var path = this.mProductEnvironment.GetCachePath(productName);

                if (!Directory.Exists(path))
                {
                    return null;
                }

                string[] states = Directory.GetDirectories(path, "*.*", SearchOption.TopDirectoryOnly);

                if (states == null || states.Length == 0)
                {
                    return null;
                }

                var stateVersions = new List<Version>(10);

                foreach (var state in states)
                {
                    var dir = Path.GetFileName(state);

                    if (System.Version.TryParse(dir, out Version stateVersion))
                    {
                        stateVersions.Add(stateVersion);
                    }
                }

                stateVersions.Sort((x, y) => y.CompareTo(x));

                int startIndex = -1;
                for (int i = 0; i < stateVersions.Count; i++)
                {
                    Version ver = stateVersions[i];

                    if (version != null && version < ver)
                    {
                        // skip to the expected version
                        continue;
                    }

                    // verify version.ready 
                    var dir = Path.Combine(path, ver.ToString());

                    var verReadyFilePath = Path.Combine(dir, VERSION_DOWNLOADED_FILE);

                    if (!File.Exists(verReadyFilePath))
                    {
                        // product directory partially downloaded so ignoring
                        Trace.WriteLine($"Product file discovery: partially downloaded product {productName} version {ver} will be ignored");
                    }
                    else
                    {
                        startIndex = i;
                        break;
                    }                        
                }

                if (startIndex < 0)
                {
                    // version not found.
                    return null;
                }

                products = new List<Version>(stateVersions.Count);
                for (var i = startIndex; i < stateVersions.Count; i++)
                {
                    products.Add(stateVersions[i]);
                }

                return products;
            }
            finally
            {
                if (products != null && !this.mCachedRequests.ContainsKey(key))
                {
                    this.mCachedRequests.TryAdd(key, products);
                }
            }
        }

        public string GetCacheExecutablesPath(string productName, Version version, string subFolder)
        {
            if (string.IsNullOrEmpty(productName))
            {
                throw new ArgumentNullException(nameof(productName));
            }

            if (version == null)
            {
                throw new ArgumentNullException(nameof(version));
            }

            var path = this.mProductEnvironment.GetCachePath(productName);

            if (!Directory.Exists(path))
            {
                return null;
            }            

            string result;

            if (subFolder == null)
            {
                result = Path.Combine(path, version.ToString(), EXECUTABLES_PATH);
            }
            else
            {
                result = Path.Combine(path, version.ToString(), subFolder, EXECUTABLES_PATH);
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Selects directory where the specified file resides; always return some value.
        /// </summary>
        /// <param name="productName">Represents the product name.</param>
        /// <param name="fileName">Represents the file name to be resolved in product subfolders.</param>
        /// <param name="version">Represents specific version, or null for the latest.</param>
        /// <returns>Directory name from which file should be returned.</returns>
        private string GetDirectory(string productName, string fileName, Version version)
        {
            if (string.IsNullOrEmpty(productName))
            {
                throw new ArgumentNullException(nameof(productName));
            }

            IList<string> cachePaths = GetCachePaths(productName, version);

            if (cachePaths != null)
            {
                bool isExecutablesLookup = fileName.EndsWith(EXE_EXTENSION, StringComparison.OrdinalIgnoreCase)
                    || fileName.EndsWith(CONFIG_EXTENSION, StringComparison.OrdinalIgnoreCase);

                foreach (var product in cachePaths)
                {
                    var dir = Path.GetFileName(product);

                    if (!Version.TryParse(dir, out Version ver))
                    {
                        continue;
                    }

                    if (version != null && version < ver)
                    {
                        // skip to the expected version
                        continue;
                    }

                    string result = null;

                    if (isExecutablesLookup)
                    {
                        // case executables file
                        string searchDir = Path.Combine(product, EXECUTABLES_PATH);
                        if (File.Exists(Path.Combine(searchDir, fileName)))
                        {
                            result = searchDir;
                        }
                    }    

                    if (result == null && File.Exists(Path.Combine(product, fileName)))
                    {
                        result = product;
                    }                    

                    if (result == null || this.mPrioritizeSubFolders)
                    {
                        // check for requested file in subfolders of specified product folder
                        if (this.mSubFolders?.Length > 0)
                        {
                            foreach (var subFolder in this.mSubFolders)
                            {
                                if (isExecutablesLookup)
                                {
                                    // case executables file
                                    string searchDir = Path.Combine(product, subFolder, EXECUTABLES_PATH);

                                    if (File.Exists(Path.Combine(searchDir, fileName)))
                                    {
                                        result = searchDir;
                                        break;
                                    }                    
                                }

                                if (result == null || this.mPrioritizeSubFolders)
                                {
                                    string searchDir = Path.Combine(product, subFolder);

                                    if (File.Exists(Path.Combine(searchDir, fileName)))
                                    {
                                        result = searchDir;
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            // Temporarily check product folder also.
            string path = this.mProductEnvironment.GetProductPath(productName);
            var checkProduct = File.Exists(Path.Combine(path, fileName));

            if (!checkProduct || this.mPrioritizeSubFolders)
            {
                // check for requested file in subfolders of specified product folder
                if (this.mSubFolders?.Length > 0)
                {
                    foreach (var subFolder in this.mSubFolders)
                    {
                        string subFolderPath = Path.Combine(path, subFolder);
                        if (File.Exists(Path.Combine(subFolderPath, fileName)))
                        {
                            return subFolderPath;
                        }
                    }
                }
            }

            // return "latest version" directory (compatibility with legacy code)
            return path;
        }

        /// <summary>
        /// Gets test files required for testing.
        /// </summary>
        /// <param name="productName">The product name.</param>
        /// <param name="fileName">The file being locating.</param>
        /// <returns>Full path to the file.</returns>
        private string GetTestFile(string productName, string fileName)
        {
            if (!this.mTestFiles)
            {
                return null;
            }

            string testPath = this.mProductEnvironment.GetProductTestPath(productName);

            if (string.IsNullOrEmpty(testPath))
            {
                return null;
            }

            string testFile = Path.Combine(testPath, fileName);

            if (!File.Exists(testFile))
            {
                return null;
            }

            return testFile;
        }
    }
}
