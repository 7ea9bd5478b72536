/*
 * Finds the folder a product file should be loaded from. A test copy under the product's "_test_"
 * folder comes first, then downloaded versions in the product cache, then the product folder.
 * Cache versions are numeric subfolders; the walk starts at the newest version not above any
 * requested version that contains version.ready, and continues down to the oldest. In each folder,
 * .exe and .exe.config files are looked for in "_executables_" first. Configured subfolders are
 * searched as a fallback or, when prioritized, ahead of the root. Version lists are cached for the
 * lifetime of the instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Torrovio.Updater.TypeManagement
{
	/// <summary>
	/// Class discovers product files in the caches folder (subfolders), or
	/// in the product root folder.
	/// The cache folder hierarchy example:
	/// Downloads/CompositeStudio
	///			4.29.1
	///				_executables_
	///				logs (not interested)
	///			5.2.0.0
	///				_executables_
	///				logs (not interested)
	/// There are five primary processing files scenarios: 
	/// 
	/// I. Client request: 
	/// "Bootstrap" 
	/// When Composite Studio bootstrap called, it is most likely the _bootstrap.runtime_
	/// file request, so the processing goes to the branch II.
	/// 
	/// II. Client request: 
	/// "Specific Version"
	/// The client requested a specific version of the Composite Studio.
	/// Result: 
	/// Folder returned includes specified version folder and it is the first in the 
	/// folders list, after this the processing logic is identical to e. expect if 
	/// the specified version was not found (return error).
	/// 
	/// III. Client request: 
	/// "Latest Version Only"
	/// The client requested the most recent version of the Composite Studio
	/// Result: 
	/// Folders returned most recent to the oldest. The first most recent folder with
	/// the required file is returned to the client (1 file length)
	/// 
	/// IV. Client request: 
	/// "Latest Version and Older"
	/// Result: 
	/// Folders returned most recent to the oldest, all file instances are returned
	/// (many files length)
	/// 
	/// V. Client request: 
	/// "Latest Version and Older in Winform Subfolder (1,2,..)"
	/// Result:
	/// Folders returned most recent to the oldest, in order based on subfolder precedence
	/// listed in configuration value "subFolders".  Each version folder has folders in the
	/// order of all elements of subFolders value and also the original folder.
	/// all file instances are returned (many files length)
	/// </summary>
	internal class ProductFileDiscovery : IProductFileDiscovery
	{
		#region Variables
		private readonly IProductEnvironment mProductEnvironment;
		/// <summary>
		/// When true, a file in the product's test folder wins over every cached or installed copy,
		/// whatever version is requested.
		/// </summary>
		private readonly bool mTestFiles;
		/// <summary>
		/// Subfolder names searched under each version folder and under the product folder, in
		/// array order; null or empty means none are searched.
		/// </summary>
		private readonly string[] mSubFolders;
		/// <summary>
		/// When true, a match in a subfolder replaces a match in the root folder, instead of only
		/// serving as a fallback.
		/// </summary>
		private readonly bool mPrioritizeSubFolders;
		/// <summary>
		/// Marker file showing that a version folder finished downloading; only the newest
		/// candidate version is checked for it.
		/// </summary>
		private const string VERSION_DOWNLOADED_FILE = "version.ready";
		protected internal const string EXECUTABLES_PATH = "_executables_";
		private const string EXE_EXTENSION = ".exe";
		private const string CONFIG_EXTENSION = ".exe.config";
		/// <summary>
		/// The key is the product name, "-", then the requested version or nothing, compared
		/// case-insensitively. Only non-null results are stored, and a stored list is never
		/// refreshed, so versions downloaded later are not seen by the same instance.
		/// </summary>
		private readonly ConcurrentDictionary<string, IList<Version>> mCachedRequests =
			new ConcurrentDictionary<string, IList<Version>>(StringComparer.OrdinalIgnoreCase);
		#endregion

		#region Constructors
		/// <summary>
		/// All public constructors use a new ProductEnvironment; test files are enabled unless the
		/// bool overload turns them off.
		/// </summary>
		public ProductFileDiscovery()
			:
			this(new ProductEnvironment(), true, null, false)
		{
		}

		public ProductFileDiscovery(bool testFiles)
			:
			this(new ProductEnvironment(), testFiles, null, false)
		{
		}

		public ProductFileDiscovery(string[] subFolders, bool prioritizeSubFolders)
			:
			this(new ProductEnvironment(), true, subFolders, prioritizeSubFolders)
		{
		}

		protected internal ProductFileDiscovery(IProductEnvironment productEnvironment,
			bool testFiles, string[] subFolders, bool prioritizeSubFolders)
		{
			if (productEnvironment == null)
			{
				throw new ArgumentNullException("productEnvironment");
			}
			mProductEnvironment = productEnvironment;
			mTestFiles = testFiles;
			mSubFolders = subFolders;
			mPrioritizeSubFolders = prioritizeSubFolders;
		}
		#endregion

		#region IProductFileDiscovery Members
		/// <summary>
		/// Return the file path.
		/// </summary>
		/// <param name="productName"></param>
		/// <param name="fileName"></param>
		/// <param name="throwOnError"></param>
		/// <returns></returns>
		public string GetLatestFile(string productName, string fileName, bool throwOnError = false)
		{
			if (string.IsNullOrEmpty(productName))
			{
				throw new ArgumentNullException("productName");
			}
			if (string.IsNullOrEmpty(fileName))
			{
				throw new ArgumentNullException("fileName");
			}
			// A test file, when enabled and present, is returned without consulting the cache or
			// the product folder.
			string path = GetTestFile(productName, fileName);
			if (string.IsNullOrEmpty(path))
			{
				// GetDirectory always returns a folder, with the product folder as the last
				// resort, so the file's existence is checked here. A missing product variable
				// makes GetProductPath throw ArgumentException even when throwOnError is false.
				string directory = GetDirectory(productName, fileName, null);
				path = Path.Combine(directory, fileName);

				if (!File.Exists(path))
				{
					if (throwOnError)
					{
						throw new FileNotFoundException("Product file discovery: latest file '" + path + "' is not found");
					}
					else
					{
						// With throwOnError false, a missing file gives string.Empty, not null.
						return string.Empty;
					}
				}
			}
			Trace.WriteLine($"Product file discovery: file '{fileName}' latest version resolved to '{path}'");
			return path;
		}

		/// <summary>
		/// Return the file path.
		/// Throw if throwOnError = true and version is null.
		/// </summary>
		/// <param name="productName"></param>
		/// <param name="fileName"></param>
		/// <param name="version"></param>
		/// <param name="throwOnError"></param>
		/// <returns></returns>
		public string GetFile(string productName, string fileName, Version version, bool throwOnError = false)
		{
			if (string.IsNullOrEmpty(productName))
			{
				throw new ArgumentNullException("productName");
			}
			if (string.IsNullOrEmpty(fileName))
			{
				throw new ArgumentNullException("fileName");
			}
			if (version == null)
			{
				throw new ArgumentNullException("version");
			}
			string path = GetTestFile(productName, fileName);
			if (string.IsNullOrEmpty(path))
			{
				// The version caps the search: only cache folders at or below it are tried, newest
				// first.
				string directory = GetDirectory(productName, fileName, version);
				path = Path.Combine(directory, fileName);

				if (!File.Exists(path))
				{
					if (throwOnError)
					{
						throw new FileNotFoundException("Product file discovery: file '" + path + "' is not found");
					}
					else
					{
						return string.Empty;
					}
				}
			}
			Trace.WriteLine($"Product file discovery: file '{fileName}' version {version} resolved to '{path}'");
			return path;
		}

		/// <summary>
		/// Return the list of downloads (cache) folders sorted from the most recent to the oldest without
		/// limit. If the list is empty, return null. Returns null if the cache path is 
		/// not found.
		/// </summary>
		/// <param name="productName"></param>
		/// <param name="version"></param>
		/// <returns></returns>
		public IList<string>? GetCachePaths(string productName, Version? version = null)
		{
			if (string.IsNullOrEmpty(productName))
			{
				throw new ArgumentNullException("productName");
			}
			string cacheRoot = mProductEnvironment.GetCachePath(productName);
			if (!Directory.Exists(cacheRoot))
			{
				return null;
			}
			// Passing the version through means the list starts at the newest ready version that
			// is not above it.
			IList<Version> versions = GetCacheVersions(productName, version);
			if (versions == null || versions.Count == 0)
			{
				return null;
			}

			// build a list of paths
			List<string> paths = new List<string>(versions.Count);
			for (int index = 0; index < versions.Count; index++)
			{
				string directory = Path.Combine(cacheRoot, versions[index].ToString());
				paths.Add(directory);
			}
			return paths;
		}

		/// <summary>
		/// Return a sorted list of versions (if more than one) or null
		/// if no version found.
		/// </summary>
		/// <param name="productName"></param>
		/// <param name="version"></param>
		/// <returns></returns>
		public IList<Version> GetCacheVersions(string productName, Version version = null)
		{
			if (string.IsNullOrEmpty(productName))
			{
				throw new ArgumentNullException("productName");
			}

			// Example: "Studio" with no version gives "Studio-", and "Studio" with 5.2 gives
			// "Studio-5.2".
			string requestString = productName + "-" +
								(version == null ? string.Empty : version.ToString());

			// Entries are never removed, so the indexer finds the key that ContainsKey just
			// reported.
			if (mCachedRequests.ContainsKey(requestString))
			{
				return mCachedRequests[requestString];
			}
			IList<Version> versions = null;
			try
			{
				// let's find the cache folder
				string cacheRoot = mProductEnvironment.GetCachePath(productName);
				if (!Directory.Exists(cacheRoot))
				{
					// Returning here leaves versions null, so the finally block stores nothing and
					// the next call looks again.
					return null;
				}
				// let's select version folders
				string[] folders =
					Directory.GetDirectories(cacheRoot, "*.*", SearchOption.TopDirectoryOnly);
				if (folders == null || folders.Length == 0)
				{
					return null;
				}
				List<Version> allVersions = new List<Version>(10);
				foreach (string folder in folders)
				{
					string name = Path.GetFileName(folder);
					// Folders whose names are not versions, such as logs, are ignored.
					if (Version.TryParse(name, out Version v))
					{
						allVersions.Add(v);
					}
				}
				// let's sort the versions
				allVersions.Sort(delegate (Version x, Version y)
					{
						// Comparing y to x sorts the list newest first.
						return y.CompareTo(x);
					});
				// let's find the right index for the top version in the list that is
				// complete and ready and which is less or equal to a highest version requested
				int startIndex = -1;
				for (int index = 0; index < allVersions.Count; index++)
				{
					var current = allVersions[index];
					if (version != null && version < current)
					{
						continue;
					}
					string directory = Path.Combine(cacheRoot, current.ToString());
					string readyFile = Path.Combine(directory, VERSION_DOWNLOADED_FILE);
					// Only the first candidate needs version.ready; the older versions after it
					// are returned without this check.
					if (!File.Exists(readyFile))
					{
						Trace.WriteLine($"Product file discovery: partially downloaded product {productName} version {current} will be ignored");
						continue;
					}
					startIndex = index;
					break;
				}
				if (startIndex < 0)
				{
					return null;
				}
				// let's populate result
				versions = new List<Version>(allVersions.Count);
				for (int index = startIndex; index < allVersions.Count; index++)
				{
					versions.Add(allVersions[index]);
				}

				return versions;
			}
			finally
			{
				// Results are stored only on the success path; TryAdd quietly yields to a
				// concurrent caller that stored the key first.
				if (versions != null && !mCachedRequests.ContainsKey(requestString))
				{
					mCachedRequests.TryAdd(requestString, versions);
				}
			}
		}

		/// <summary>
		/// Builds cacheRoot\version\[subFolder\]_executables_ without checking that the folder
		/// exists; null is returned only when the cache root itself is missing.
		/// </summary>
		public string GetCacheExecutablesPath(string productName, Version version, string subFolder)
		{
			if (string.IsNullOrEmpty(productName))
			{
				throw new ArgumentNullException("productName");
			}
			if (version == null)
			{
				throw new ArgumentNullException("version");
			}

			string cacheRoot = mProductEnvironment.GetCachePath(productName);
			if (!Directory.Exists(cacheRoot))
			{
				return null;
			}
			if (subFolder == null)
			{
				return Path.Combine(cacheRoot, version.ToString(), EXECUTABLES_PATH);
			}
			return Path.Combine(cacheRoot, version.ToString(), subFolder, EXECUTABLES_PATH);
		}
		#endregion

		#region Private Methods
		/// <summary>
		/// Return the file's folder path using the current folder, 
		/// cache folders (subfolders), or subfolders (if configured).
		/// Throw if not found.
		/// </summary>
		/// <param name="productName"></param>
		/// <param name="fileName"></param>
		/// <param name="version"></param>
		/// <returns></returns>
		private string GetDirectory(string productName, string fileName, Version version)
		{
			if (string.IsNullOrEmpty(productName))
			{
				throw new ArgumentNullException("productName");
			}
			IList<string> cachePaths = GetCachePaths(productName, version);
			if (cachePaths != null)
			{
				// Only .exe and .exe.config names are looked for under "_executables_"; other
				// files are checked only in the version folder root and in the subfolders.
				bool executableOrConfig = fileName.EndsWith(EXE_EXTENSION, StringComparison.OrdinalIgnoreCase) ||
					fileName.EndsWith(CONFIG_EXTENSION, StringComparison.OrdinalIgnoreCase);
				// we are in the cache 
				foreach (string path in cachePaths)
				{
					// we extract numeric version as a string
					string name = Path.GetFileName(path);
					if (Version.TryParse(name, out Version v))
					{
						if (version == null || version >= v)
						{
							// we have all we need to find a file
							// 1. find a root file
							// 2. find a file in a root subfolders (if configured)
							string? directory = null;
							if (executableOrConfig)
							{
								string executables = Path.Combine(path, EXECUTABLES_PATH);
								if (File.Exists(Path.Combine(executables, fileName)))
								{
									directory = executables;
								}
							}
							// For executables, a copy in "_executables_" wins over one in the
							// version folder root.
							if (directory == null && File.Exists(Path.Combine(path, fileName)))
							{
								directory = path;
							}
							// Subfolders are searched when nothing has been found yet, or always
							// when they are prioritized, in which case a subfolder match replaces
							// the root match.
							if (directory == null || mPrioritizeSubFolders)
							{
								if (mSubFolders != null && mSubFolders.Length > 0)
								{
									foreach (string subFolder in mSubFolders)
									{
										if (executableOrConfig)
										{
											string executables = Path.Combine(path, subFolder, EXECUTABLES_PATH);
											if (File.Exists(Path.Combine(executables, fileName)))
											{
												directory = executables;
												// The first subfolder in array order with a match
												// wins; later subfolders are not checked.
												break;
											}
										}
										// This also tries the subfolder itself, for any file type,
										// unless an earlier step already found the file and
										// subfolders are not prioritized.
										if (directory == null || mPrioritizeSubFolders)
										{
											string cacheAndSubFolder = Path.Combine(path, subFolder);
											if (File.Exists(Path.Combine(cacheAndSubFolder, fileName)))
											{
												directory = cacheAndSubFolder;
												break;
											}
										}
									}
								}
							}
							if (directory != null)
							{
								// A version folder with no match falls through to the next older
								// version.
								return directory;
							}
						}
					}
				}
			}
			// we are outside the cache
			// we look in the root product folder first
			// we extract folder from environment variable, where the 
			// variable is defined based on the product name
			string productFolder = mProductEnvironment.GetProductPath(productName);
			// let's find a file in a root folder first
			bool found = File.Exists(Path.Combine(productFolder, fileName));
			// we prefer folders if both folder and subfolder have a file
			if (!found || mPrioritizeSubFolders )
			{
				// Product-folder subfolders are searched only when the root has no match or
				// subfolders are prioritized, again in array order.
				if (mSubFolders != null && mSubFolders.Length > 0)
				{
					foreach (string subFolder in mSubFolders)
					{
						string path = Path.Combine(productFolder, subFolder);
						if (File.Exists(Path.Combine(path, fileName)))
						{
							return path;
						}
					}
				}
			}
			// The product folder is returned even when the file is absent there; the callers check
			// whether the file exists.
			return productFolder;
		}

		/// <summary>
		/// Return the test file (if exists and allowed).
		/// </summary>
		/// <param name="productName"></param>
		/// <param name="fileName"></param>
		/// <returns></returns>
		private string GetTestFile(string productName, string fileName)
		{
			// When test files are disabled, the product test path is not even resolved.
			if (!mTestFiles)
			{
				return null;
			}
			// This is null when the product has no variable or no "_test_" folder.
			var testPath = mProductEnvironment.GetProductTestPath(productName);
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
		#endregion
	}
}
