/*
 * Keeps an in-memory index of the asset packages in the open workspace and of the item files each
 * package expands to, and answers path, id, version and content queries from that index. Workspace
 * events drive its lifetime. Opening scans the project and registers each package, and nested
 * project-asset packages are registered recursively under their parent. Asset index events add or
 * drop single packages, and closing disposes every reader and clears all state. Registration fills
 * mAssetInfos per package and mAssetItemInfos per item, then rebuilds the directory cache, all
 * under mLock. Update checks fetch the server package list once, on a background task, and compare
 * versions against it.
 */
using RaltaRix.Design;
using Torrovio.Core;
using Torrovio.Core.AssemblyServices;
using Torrovio.Core.Services;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Deployment.Design.AssetFileInitializers;
using Torrovio.Deployment.Design.Models;
using Torrovio.Design.Services;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Design.Models;
using Torrovio.RaltaRix.Services;
using Torrovio.Scripting;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.Shared.Models;
using RaltaRix.Server;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Torrovio.RaltaRix;
using ComponentIdentity = RaltaRix.Design.ComponentIdentity;

namespace Torrovio.Deployment.Design.Services
{
    /// <summary>
    /// Most queries return empty, false or null while no workspace is open, because IsProjectOpen
    /// depends on mProjectDirectory, which only the Opening handler sets.
    /// </summary>
    [Service(typeof(IAssetManager))]
    public class AssetManager : IAssetManager, IDisposable
    {
        #region Private Fields

        private readonly IAssetReaderFactory mAssetReaderFactory;
        private readonly IAssetFileInitializerFactory mAssetFileInitializerFactory;
        private readonly IOriginalServiceProvider mOriginalServiceProvider;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IWorkspaceAssetIndexService mWorkspaceAssetIndexService;
        private readonly IAssetSettingsService mAssetSettingsService;
        private readonly IWorkspaceFileInformationService mWorkspaceFileInformationService;
        private readonly IFileMatcher mFileMatcher;
        private readonly IFileSupportService mFileSupportService;
        private readonly IAssetDownloadFactory mAssetDownloadFactory;
        private readonly IServerConnectionService mServerConnectionService;
        private readonly ITaskRunner mTaskRunner;
        private readonly IAssetConfigurationService mAssetConfigurationService;
        private readonly IApplicationInformation mApplicationInformation;
        private readonly IFileService mFileService;
        private readonly IAssemblyLoaderService mAssemblyLoaderService;
        /// <summary>
        /// Resolved on first use by GetCoreDirectoryService and reused after that.
        /// </summary>
        private IDirectoryService mOriginalDirectoryService;

        /// <summary>
        /// Set by the Opening handler from the workspace file and cleared on close.
        /// mProjectDirectory is its folder, and mAssetDirectory is the ASSET_IMPORT_DIRECTORY
        /// folder inside it, stored without a trailing separator.
        /// </summary>
        private string mProjectPath;
        private string mProjectDirectory;
        private string mAssetDirectory;

        /// <summary>
        /// Maps item file path to its entry, ignoring case. Items of top-level and nested packages
        /// both live here. A nested project-asset package file is removed again once it is
        /// registered, so it appears only in mAssetInfos.
        /// </summary>
        private readonly Dictionary<string, AssetItemInfo> mAssetItemInfos =
            new Dictionary<string, AssetItemInfo>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Maps package file path to its AssetInfo, ignoring case. Nested packages are keys here
        /// too and point to their parent through ParentAsset.
        /// </summary>
        private readonly Dictionary<string, AssetInfo> mAssetInfos =
            new Dictionary<string, AssetInfo>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds every directory between an item and the assets folder. UpdateFolderCache fills it,
        /// and UnregisterAsset prunes a directory once no item remains beneath it.
        /// </summary>
        private readonly List<AssetDirectoryInfo> mAssetItemDirectories = new List<AssetDirectoryInfo>();
        /// <summary>
        /// Stays null until VerifyAssetsLoaded first runs. After that, an empty list means the
        /// server was not queried or returned nothing.
        /// </summary>
        private List<PackageAsset> mDownloadedAssets;
        /// <summary>
        /// Maps each package file to the script assembly loaded from it, or to null when it has
        /// none. Entries are dropped when the package is unregistered.
        /// </summary>
        private readonly Dictionary<string, IAssembly> mAssetScriptAssemblies =
            new Dictionary<string, IAssembly>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Guards the dictionaries and the directory list. Monitor locks are re-entrant, so
        /// RegisterAsset and UnregisterAsset can recurse and call other locking helpers while they
        /// already hold it.
        /// </summary>
        private readonly object mLock = new object();

        #endregion

        #region Constructors

        /// <summary>
        /// Stores the services and subscribes to workspace, asset index and server events. Dispose
        /// removes exactly these handlers, so any handler added here needs a matching removal
        /// there.
        /// </summary>
        public AssetManager(IWorkspaceIndexService workspaceIndexService, IAssetReaderFactory assetReaderFactory, IAssetFileInitializerFactory assetFileInitializerFactory,
            IOriginalServiceProvider originalServiceProvider, IWorkspaceAssetIndexService workspaceAssetIndexService, IAssetSettingsService assetSettingsService,
            IWorkspaceFileInformationService workspaceFileInformationService, IFileMatcher fileMatcher, IFileSupportService fileSupportService, IAssetDownloadFactory assetDownloadFactory,
            IServerConnectionService serverConnectionService, ITaskRunner taskRunner, IAssetConfigurationService assetConfigurationService, IApplicationInformation applicationInformation,
            IFileService fileService, IAssemblyLoaderService assemblyLoaderService)
        {
            mWorkspaceIndexService = workspaceIndexService;
            mAssetReaderFactory = assetReaderFactory;
            mAssetFileInitializerFactory = assetFileInitializerFactory;
            mOriginalServiceProvider = originalServiceProvider;
            mWorkspaceAssetIndexService = workspaceAssetIndexService;
            mAssetSettingsService = assetSettingsService;
            mWorkspaceFileInformationService = workspaceFileInformationService;
            mFileMatcher = fileMatcher;
            mFileSupportService = fileSupportService;
            mAssetDownloadFactory = assetDownloadFactory;
            mServerConnectionService = serverConnectionService;
            mTaskRunner = taskRunner;
            mAssetConfigurationService = assetConfigurationService;
            mApplicationInformation = applicationInformation;
            mFileService = fileService;
            mAssemblyLoaderService = assemblyLoaderService;

            mWorkspaceIndexService.Opening += WorkspaceIndexService_Opening;
            mWorkspaceIndexService.Opened += WorkspaceIndexService_Opened;
            mWorkspaceIndexService.Closed += WorkspaceIndexService_Closed;
            mWorkspaceIndexService.Renamed += WorkspaceIndexService_Renamed;

            mWorkspaceAssetIndexService.AssetRegistrationReady += WorkspaceAssetIndexService_AssetRegistrationReady;
            mWorkspaceAssetIndexService.AssetRemoving += WorkspaceAssetIndexService_AssetRemoving;

            mServerConnectionService.ServerRefreshed += ServerConnectionService_ServerRefreshed;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Only detaches the event handlers; package readers are disposed by the Closed handler or
        /// by unregistering.
        /// </summary>
        public void Dispose()
        {
            mWorkspaceIndexService.Opening -= WorkspaceIndexService_Opening;
            mWorkspaceIndexService.Opened -= WorkspaceIndexService_Opened;
            mWorkspaceIndexService.Closed -= WorkspaceIndexService_Closed;
            mWorkspaceIndexService.Renamed -= WorkspaceIndexService_Renamed;

            mWorkspaceAssetIndexService.AssetRegistrationReady -= WorkspaceAssetIndexService_AssetRegistrationReady;
            mWorkspaceAssetIndexService.AssetRemoving -= WorkspaceAssetIndexService_AssetRemoving;

            mServerConnectionService.ServerRefreshed -= ServerConnectionService_ServerRefreshed;
        }

        #endregion

        #region IAssetManager Members

        /// <summary>
        /// Throws instead of returning null, so callers such as UpdateFolderCache and
        /// DeleteAssetDirectory need an open workspace. The returned path has no trailing
        /// separator.
        /// </summary>
        public string GetAssetsFolder()
        {
            if (!IsProjectOpen())
            {
                throw new ApplicationException("Project is not open");
            }

            return mAssetDirectory;
        }

        /// <summary>
        /// The comparison is exact apart from case, so a subfolder, or the same folder with a
        /// trailing separator, gives false.
        /// </summary>
        public bool IsAssetsFolder(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            if (String.IsNullOrEmpty(mAssetDirectory))
            {
                return false;
            }

            return mAssetDirectory.Equals(path, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns item file paths, not package paths, for every registered package, nested ones
        /// included.
        /// </summary>
        public IEnumerable<string> GetAllAssetFiles()
        {
            if (!IsProjectOpen())
            {
                return Array.Empty<string>();
            }

            lock (mLock)
            {
                return mAssetItemInfos.Keys;
            }
        }

        /// <summary>
        /// Here path is a package file. Only items whose owning package is exactly that file are
        /// selected, so items of its nested packages are left out.
        /// </summary>
        public IEnumerable<string> GetAllAssetFiles(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            lock (mLock)
            {
                return mAssetItemInfos.Values.Where(i => i.AssetFile.Equals(path, StringComparison.OrdinalIgnoreCase)).Select(i => i.ItemFile);
            }
        }

        /// <summary>
        /// Narrows a package's items to those in the directory of path or below it, and of one of
        /// the given types. For an item A\Pkg\sub\x.y, the owning package is looked up and only its
        /// items under A\Pkg\sub\ pass. A path that is not itself a registered asset item yields
        /// nothing.
        /// </summary>
        public IEnumerable<string> GetAllAssetFiles(string path, params KnownFileType[] fileTypes)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }

            if (fileTypes == null || fileTypes.Length == 0)
            {
                throw new ArgumentNullException("fileTypes");
            }

            if (!IsAssetItem(path))
            {
                return Enumerable.Empty<string>();
            }

            // The trailing separator stops A\Pkg\sub from also matching A\Pkg\sub2 in the
            // StartsWith test below.
            string directory = System.IO.Path.GetDirectoryName(path).AddDirectorySeparator();
            string assetFile = IsAssetPackage(path) ? path : GetAssetFile(path);

            IEnumerable<string> files = GetAllAssetFiles(assetFile).Where(p => System.IO.Path.GetDirectoryName(p).AddDirectorySeparator().StartsWith(directory,
                StringComparison.OrdinalIgnoreCase) && mFileSupportService.GetFileType(p).In(fileTypes));
            return files;
        }

        /// <summary>
        /// Resolves the id to a path through the workspace index, then to its owning package. An id
        /// unknown to the index gives null.
        /// </summary>
        public string GetAssetFile(ComponentIdentity itemId)
        {
            if (ComponentIdentity.IsNullOrEmpty(itemId))
            {
                throw new ArgumentNullException(nameof(itemId));
            }

            FileInformation fileInfo = mWorkspaceIndexService.GetFileById(itemId.ToString());
            if (fileInfo == null)
            {
                return null;
            }

            return GetAssetFile(fileInfo.Path);
        }

        public string GetAssetFile(string path)
        {
            if (String.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            lock (mLock)
            {
                if (!mAssetItemInfos.ContainsKey(path))
                {
                    return null;
                }

                return mAssetItemInfos[path].AssetFile;
            }
        }

        /// <summary>
        /// Looks the id up in the workspace index and delegates to the path overload; an unknown id
        /// gives null.
        /// </summary>
        public string GetRootAsset(ComponentIdentity itemId)
        {
            if (ComponentIdentity.IsNullOrEmpty(itemId))
            {
                throw new ArgumentNullException(nameof(itemId));
            }

            FileInformation fileInfo = mWorkspaceIndexService.GetFileById(itemId.ToString());
            if (fileInfo == null)
            {
                return null;
            }

            return GetRootAsset(fileInfo.Path);
        }

        /// <summary>
        /// Accepts a package path or an item path and climbs ParentAsset links to the outermost
        /// package. Example: for an item of package C, which is nested in top-level B, the loop
        /// moves from C to B and returns B's path. A path found in neither dictionary gives null.
        /// </summary>
        public string GetRootAsset(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            lock (mLock)
            {
                AssetInfo info;
                if (mAssetInfos.ContainsKey(path))
                {
                    info = mAssetInfos[path];
                }
                else if (mAssetItemInfos.ContainsKey(path))
                {
                    info = mAssetInfos[mAssetItemInfos[path].AssetFile];
                }
                else
                {
                    return null;
                }

                while (info.ParentAsset != null)
                {
                    info = info.ParentAsset;
                }

                return info.Path;
            }
        }

        /// <summary>
        /// Returns the expanded item directory computed in RegisterAsset, which always ends with a
        /// separator; an unregistered package gives null.
        /// </summary>
        public string GetAssetDirectory(string assetFile)
        {
            if (string.IsNullOrEmpty(assetFile))
            {
                throw new ArgumentNullException("assetFile");
            }

            lock (mLock)
            {
                if (!mAssetInfos.ContainsKey(assetFile))
                {
                    return null;
                }

                return mAssetInfos[assetFile].Directory;
            }
        }

        /// <summary>
        /// Finds the file for an item id, preferring the caller's own package. Ids that belong to
        /// no package are resolved straight from the workspace index. When the caller is an asset
        /// item, its package's files are checked first, then the files of that package's direct
        /// child packages. Otherwise every top-level package is searched, and items held only by
        /// nested packages are not found. A miss throws unless throwIfNotFound is false.
        /// </summary>
        public string GetItemPath(ComponentIdentity itemId, string callingPath, bool throwIfNotFound = true)
        {
            if (ComponentIdentity.IsNullOrEmpty(itemId))
            {
                throw new ArgumentNullException(nameof(itemId));
            }
            if (String.IsNullOrEmpty(callingPath))
            {
                throw new ArgumentNullException(nameof(callingPath));
            }

            if (!IsAssetItem(itemId))
            {
                FileInformation fileInfo = mWorkspaceIndexService.GetFileById(itemId.ToString());
                return fileInfo?.Path;
            }

            IEnumerable<string> assetFilesToSearch;

            if (IsAssetItem(callingPath))
            {
                string assetFile = GetAssetFile(callingPath);
                var assetInfo = mAssetInfos[assetFile];
                // Item paths differ from ids, so each file is matched by its workspace id; files
                // the index does not know are skipped through the null-conditional.
                var assetItem = assetInfo.Files.FirstOrDefault(f => itemId.ToString().Equals(mWorkspaceIndexService.GetFile(f.ItemFile)?.Id, StringComparison.OrdinalIgnoreCase));
                if (assetItem != null)
                {
                    return assetItem.ItemFile;
                }

                // On a package file, GetAssetInfoForPath returns that same package, so only its
                // immediate ChildAssets are searched next, not deeper levels.
                var rootAsset = GetAssetInfoForPath(assetFile);
                assetFilesToSearch = rootAsset.ChildAssets.Select(a => a.Path);
            }
            else
            {
                // Only top-level packages are searched, and GetAllAssetFiles on each lists that
                // package's own items.
                assetFilesToSearch = mAssetInfos.Where(a => !a.Value.IsNested).Select(a => a.Key);
            }

            foreach (var assetFile in assetFilesToSearch)
            {
                var allcomponentsInAsset = GetAllAssetFiles(assetFile);
                foreach (string assetItemFile in allcomponentsInAsset)
                {
                    FileInformation fileInformation = mWorkspaceIndexService.GetFile(assetItemFile);
                    if (fileInformation != null && fileInformation.Id.Equals(itemId.ToString(), StringComparison.OrdinalIgnoreCase))
                    {
                        return fileInformation.Path;
                    }
                }
            }

            if (throwIfNotFound)
            {
                throw new ApplicationException($"Could not find asset item for id: '{itemId}'");
            }

            return null;
        }

        /// <summary>
        /// Returns item files whose initializer flagged them IsRoot, across all packages.
        /// </summary>
        public IEnumerable<string> GetAllAssetRootFiles()
        {
            return GetAllAssetFiles().Where(IsAssetRoot);
        }

        /// <summary>
        /// The paths are copied into a list inside the lock, so later registrations do not change
        /// the returned sequence.
        /// </summary>
        public IEnumerable<string> GetAllAssets()
        {
            lock (mLock)
            {
                return mAssetInfos.Values.Select(info => info.Path).ToList();
            }
        }

        /// <summary>
        /// Returns the packages that have no parent package.
        /// </summary>
        public IEnumerable<string> GetAllRootAssets()
        {
            lock (mLock)
            {
                return mAssetInfos.Values.Where(info => info.ParentAsset == null).Select(info => info.Path);
            }
        }

        /// <summary>
        /// An item counts as a script assembly when it has a .dll extension and its immediate
        /// parent folder is named SCRIPTS_DEPLOYMENT_FOLDER. For ...\Pkg\&lt;that
        /// folder&gt;\lib.dll, GetDirectoryName and then the last segment give that folder name.
        /// Items of ProjectAsset packages can be dropped on request.
        /// </summary>
        public IEnumerable<string> GetAllAssetScriptAssemblyFiles(bool excludeProjectAssets = false)
        {
            IEnumerable<string> files = GetAllAssetFiles().Where(f => ".dll".Equals(System.IO.Path.GetExtension(f), StringComparison.OrdinalIgnoreCase) &&
                ScriptingConsts.SCRIPTS_DEPLOYMENT_FOLDER.Equals(System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetDirectoryName(f)), StringComparison.OrdinalIgnoreCase));

            if (excludeProjectAssets)
            {
                files = files.Where(f => !IsProjectAssetItem(f));
            }

            return files;
        }

        /// <summary>
        /// An id with no owning package passes null to the string overload, which throws
        /// ArgumentNullException.
        /// </summary>
        public IAssembly GetAssetScriptAssembly(ComponentIdentity itemId)
        {
            if (ComponentIdentity.IsNullOrEmpty(itemId))
            {
                throw new ArgumentNullException(nameof(itemId));
            }

            string assetFile = GetAssetFile(itemId);

            return GetAssetScriptAssembly(assetFile);
        }

        /// <summary>
        /// Loads the first qualifying .dll of the package from its bytes through the assembly
        /// loader and caches the result. A package with none caches null, so its files are not
        /// scanned again until the package is unregistered.
        /// </summary>
        public IAssembly GetAssetScriptAssembly(string assetFile)
        {
            if (string.IsNullOrWhiteSpace(assetFile))
            {
                throw new ArgumentNullException("assetFile");
            }

            if (mAssetScriptAssemblies.TryGetValue(assetFile, out IAssembly assembly))
            {
                return assembly;
            }

            // get list of script assemblies
            string path = GetAllAssetFiles(assetFile).FirstOrDefault(f => ".dll".Equals(System.IO.Path.GetExtension(f), StringComparison.OrdinalIgnoreCase)
                && ScriptingConsts.SCRIPTS_DEPLOYMENT_FOLDER.Equals(System.IO.Path.GetFileNameWithoutExtension(System.IO.Path.GetDirectoryName(f)), StringComparison.OrdinalIgnoreCase));

            // load assembly from stream
            if (!string.IsNullOrWhiteSpace(path))
            {
                var data = mFileService.ReadAllBytes(path);
                assembly = mAssemblyLoaderService.LoadBytes(data);
            }

            // update dictionary
            mAssetScriptAssemblies[assetFile] = assembly;

            return assembly;
        }

        /// <summary>
        /// True only for files registered as package items while a workspace is open; ordinary
        /// project files give false.
        /// </summary>
        public bool IsAssetItem(string projectItemFile)
        {
            if (string.IsNullOrEmpty(projectItemFile))
            {
                throw new ArgumentNullException("projectItemFile");
            }

            if (!IsProjectOpen())
            {
                return false;
            }

            lock (mLock)
            {
                return mAssetItemInfos.ContainsKey(projectItemFile);
            }
        }

        /// <summary>
        /// Resolves through the workspace index first, so an id the index does not know gives
        /// false.
        /// </summary>
        public bool IsAssetItem(ComponentIdentity id)
        {
            if (ComponentIdentity.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException("id");
            }

            if (!IsProjectOpen())
            {
                return false;
            }

            FileInformation fileInfo = mWorkspaceIndexService.GetFileById(id.ToString());
            if (fileInfo == null)
            {
                return false;
            }

            return IsAssetItem(fileInfo.Path);
        }

        /// <summary>
        /// Reports the IsRoot flag set when the item was initialized; a path that is not an item
        /// gives false.
        /// </summary>
        public bool IsAssetRoot(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            if (!IsProjectOpen())
            {
                return false;
            }

            var itemInfo = GetItem(path);
            if (itemInfo == null)
            {
                return false;
            }

            return itemInfo.IsRoot;
        }

        /// <summary>
        /// The text comes from the package through the item's reader and relative path, not from
        /// disk. Reading inside the lock makes all reads through these readers take turns.
        /// </summary>
        public string ReadAllText(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            if (!IsProjectOpen())
            {
                return null;
            }

            lock (mLock)
            {
                if (!mAssetItemInfos.TryGetValue(path, out var itemInfo))
                {
                    return null;
                }

                return itemInfo.Reader.GetFileContents(itemInfo.RelativeItemPath);
            }
        }

        /// <summary>
        /// Works like ReadAllText, with the same lookup and the same null results, but returns the
        /// raw bytes.
        /// </summary>
        public byte[] ReadAllBytes(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            if (!IsProjectOpen())
            {
                return null;
            }

            lock (mLock)
            {
                if (!mAssetItemInfos.TryGetValue(path, out var itemInfo))
                {
                    return null;
                }

                return itemInfo.Reader.GetFileBytes(itemInfo.RelativeItemPath);
            }
        }

        /// <summary>
        /// Keeps the files the core directory service returns for the assets folder that
        /// IsProjectAsset recognizes as registered ProjectAsset packages. A missing folder gives an
        /// empty result, and GetAssetsFolder throws when no workspace is open.
        /// </summary>
        public IEnumerable<string> GetProjectAssetPackageFiles()
        {
            IDirectoryService directoryService = GetCoreDirectoryService();
            string path = GetAssetsFolder();
            if (!directoryService.DirectoryExists(path))
            {
                return Enumerable.Empty<string>();
            }

            return directoryService.GetFiles(path).Where(f => IsProjectAsset(f));
        }

        /// <summary>
        /// Lists asset items under path from the index rather than from disk. Items of ProjectAsset
        /// packages must also pass the workspace's include and exclude patterns relative to the
        /// project directory; items of other packages always pass. Non-recursive mode keeps only
        /// items whose own directory equals path: for A\Pkg\ it keeps A\Pkg\f.x but not
        /// A\Pkg\sub\g.x. The result is sorted.
        /// </summary>
        public IEnumerable<string> GetFiles(string path, bool recursive)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            if (!IsProjectOpen())
            {
                return Array.Empty<string>();
            }

            // Adding the separator makes the prefix test match whole folder names and lets the
            // non-recursive comparison below line up with dir, which gets the same treatment.
            path = path.AddDirectorySeparator();

            lock (mLock)
            {
                WorkspaceFileInfo workspaceFileInfo = mWorkspaceFileInformationService.GetModel(mProjectPath);

                var files = new List<string>();
                var assetItemInfos = mAssetItemInfos.Where(kvp => kvp.Key.StartsWith(path, StringComparison.OrdinalIgnoreCase)).Select(kvp => kvp.Value);
                foreach (AssetItemInfo info in assetItemInfos)
                {
                    string file = info.ItemFile;
                    if (info.IsProjectAsset && !mFileMatcher.IsMatched(mProjectDirectory, file, workspaceFileInfo.ExcludePatterns, workspaceFileInfo.IncludePatterns))
                    {
                        continue;
                    }

                    if (recursive)
                    {
                        files.Add(file);
                    }
                    else
                    {
                        string dir = System.IO.Path.GetDirectoryName(file);
                        dir = dir.AddDirectorySeparator();

                        if (dir.Equals(path, StringComparison.OrdinalIgnoreCase))
                        {
                            files.Add(file);
                        }
                    }
                }

                files.Sort();

                return files;
            }
        }

        /// <summary>
        /// True for the assets folder itself or any folder recorded by UpdateFolderCache. The
        /// comparison is exact, and the cache stores folders without a trailing separator.
        /// </summary>
        public bool IsAssetDirectory(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            if (!IsProjectOpen())
            {
                return false;
            }

            if (GetAssetsFolder().Equals(path, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            lock (mLock)
            {
                return mAssetItemDirectories.Any(dir => dir.Path.Equals(path, StringComparison.OrdinalIgnoreCase));
            }
        }

        /// <summary>
        /// Also maps the folder to the package expanded into it. Only a package's own expanded
        /// directory matches, so the assets folder, or a subfolder inside an expansion, returns
        /// false with a null assetPath even though IsAssetDirectory accepted it.
        /// </summary>
        public bool IsAssetDirectory(string path, out string assetPath)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            if (!IsAssetDirectory(path))
            {
                assetPath = null;
                return false;
            }

            path = path.AddDirectorySeparator();

            assetPath = mAssetInfos.Values.FirstOrDefault(a => a.Directory.Equals(path, StringComparison.OrdinalIgnoreCase))?.Path;

            return !String.IsNullOrEmpty(assetPath);
        }

        /// <summary>
        /// A root directory sits directly inside a folder named ASSET_IMPORT_DIRECTORY. It must
        /// also be a package's expanded directory or directly hold an item of a container file
        /// type. Nested packages expand under their parent's expansion, so they fail the
        /// parent-name test.
        /// </summary>
        public bool IsAssetRootDirectory(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }

            // If this is a root directory, the parent directory will be the asset/import folder
            string pathWithoutSeparator = path.RemoveDirectorySeparator();
            string parentDir = System.IO.Path.GetDirectoryName(pathWithoutSeparator);
            // A bare drive or root has no parent folder and cannot qualify.
            if (string.IsNullOrWhiteSpace(parentDir))
            {
                return false;
            }

            if (!System.IO.Path.GetFileName(parentDir).Equals(DeploymentConsts.ASSET_IMPORT_DIRECTORY, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            string pathWithSeparator = path.AddDirectorySeparator();
            if (mAssetInfos.Values.Any(info => info.Directory.Equals(pathWithSeparator, StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }

            return mAssetItemInfos.Values.Any(itemInfo =>
            {
                if (!Path.GetDirectoryName(itemInfo.ItemFile).Equals(pathWithoutSeparator, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }

                KnownFileType fileType = mFileSupportService.GetFileType(itemInfo.ItemFile);
                return mFileSupportService.IsContainerFileType(fileType);
            });
        }

        /// <summary>
        /// A package is any file with ASSET_EXTENSION whose directory is the assets folder or lies
        /// beneath it, whether or not it is registered. With no workspace open the answer is false.
        /// </summary>
        public bool IsAssetPackage(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            if (!IsProjectOpen())
            {
                return false;
            }

            // make sure path is under our asset directory
            string pathDir = System.IO.Path.GetDirectoryName(path);
            if (!mAssetDirectory.Equals(pathDir, StringComparison.OrdinalIgnoreCase) &&
                !pathDir.StartsWith(mAssetDirectory, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            // check extension
            return System.IO.Path.GetExtension(path).Equals(DeploymentConsts.ASSET_EXTENSION, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsProjectAsset(string path)
        {
            return IsProjectAsset(path, out _);
        }

        public bool IsProjectAsset(string path, out Version assetVersion)
        {
            return IsProjectAsset(path, out assetVersion, out _);
        }

        /// <summary>
        /// Accepts a package path, its expanded directory, or the package path without its
        /// extension. It succeeds only for a registered package whose manifest type is
        /// ProjectAsset, and then reports that package's manifest version and whether it is nested.
        /// Paths that are not packages get a trailing separator so they can equal the stored
        /// Directory.
        /// </summary>
        public bool IsProjectAsset(string path, out Version assetVersion, out bool isNested)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            if (!IsAssetPackage(path))
            {
                path = path.AddDirectorySeparator();
            }

            var assetInfo = mAssetInfos
                .Where(a => path.Equals(a.Value.Directory, StringComparison.InvariantCultureIgnoreCase)
                    || path.Equals(a.Value.Path, StringComparison.OrdinalIgnoreCase)
                    || path.Equals(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(a.Value.Path), System.IO.Path.GetFileNameWithoutExtension(a.Value.Path)), StringComparison.OrdinalIgnoreCase))
                .Select(a => a.Value)
                .FirstOrDefault();
            if (assetInfo != null && assetInfo.IsProjectAsset)
            {
                assetVersion = assetInfo.Version;
                isNested = assetInfo.IsNested;
                return true;
            }
            assetVersion = null;
            isNested = false;
            return false;
        }

        public bool IsProjectAssetItem(string path)
        {
            return IsProjectAssetItem(path, out _);
        }

        /// <summary>
        /// Succeeds when path is an item of a ProjectAsset package. The name returned is the
        /// package file name without its extension, for example Pkg for ...\Pkg plus the asset
        /// extension.
        /// </summary>
        public bool IsProjectAssetItem(string path, out string projectAssetName)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            projectAssetName = null;

            AssetItemInfo itemInfo = GetItem(path);
            if (itemInfo == null)
            {
                return false;
            }

            if (!IsProjectAsset(itemInfo.AssetFile))
            {
                return false;
            }

            projectAssetName = System.IO.Path.GetFileNameWithoutExtension(itemInfo.AssetFile);
            return true;
        }

        /// <summary>
        /// Looks the id up in the workspace index and checks the resulting path; an unknown id
        /// gives false.
        /// </summary>
        public bool IsProjectAssetItem(ComponentIdentity designCompId)
        {
            if (ComponentIdentity.IsNullOrEmpty(designCompId))
            {
                throw new ArgumentNullException(nameof(designCompId));
            }

            FileInformation fileInfo = mWorkspaceIndexService.GetFileById(designCompId.ToString());
            if (fileInfo == null)
            {
                return false;
            }

            return IsProjectAssetItem(fileInfo.Path);
        }

        /// <summary>
        /// IsNested was copied from the owning package at registration, so it is true for every
        /// item of a package that has a parent.
        /// </summary>
        public bool IsNestedAssetItem(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            AssetItemInfo itemInfo = GetItem(path);
            if (itemInfo == null)
            {
                return false;
            }

            return itemInfo.IsNested;
        }

        /// <summary>
        /// Derives subfolders of path from the item index. For path A\ and item A\Pkg\sub\f.x, dir
        /// is A\Pkg\sub, the remainder splits into Pkg and sub, non-recursive mode adds A\Pkg, and
        /// recursive mode adds A\Pkg and then A\Pkg\sub. The results carry no trailing separator.
        /// </summary>
        public IEnumerable<string> GetDirectoriesInDirectory(string path, bool recursive)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new ArgumentNullException("path");
            }

            if (!IsProjectOpen())
            {
                return Array.Empty<string>();
            }

            path = path.AddDirectorySeparator();

            lock (mLock)
            {
                var directories = new List<string>();

                var assetItemInfos = mAssetItemInfos.Where(kvp => kvp.Key.StartsWith(path, StringComparison.OrdinalIgnoreCase)).Select(kvp => kvp.Value);
                foreach (AssetItemInfo info in assetItemInfos)
                {
                    string file = info.ItemFile;
                    string dir = System.IO.Path.GetDirectoryName(file);
                    // An item lying directly in path adds no subfolder, because its dir is at most
                    // as long as path with its separator.
                    if (dir.Length <= path.Length)
                    {
                        continue;
                    }

                    string remainder = dir.Substring(path.Length);
                    string[] remainderSplit = remainder.Split(System.IO.Path.DirectorySeparatorChar);

                    string currentPath = path;
                    // Non-recursive mode takes only the first segment below path.
                    int count = recursive ? remainderSplit.Length : 1;

                    for (int i = 0; i < count; i++)
                    {
                        currentPath = System.IO.Path.Combine(currentPath, remainderSplit[i]);
                        // Many items share folders, so each folder is added only once.
                        if (directories.Contains(currentPath))
                        {
                            continue;
                        }

                        directories.Add(currentPath);
                    }
                }

                return directories;
            }
        }

        /// <summary>
        /// Reads the version string for the given settings id from the asset settings service.
        /// Missing settings give null, and a string System.Version cannot parse throws.
        /// </summary>
        public Version GetAssetVersion(string id)
        {
            if (String.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException("id");
            }

            var settings = mAssetSettingsService.GetSettings(id, true);
            if (settings == null)
            {
                return null;
            }

            return new Version(settings.Version);
        }

        /// <summary>
        /// Resolves a package, item or expanded directory path to its package and returns the
        /// manifest version, or null.
        /// </summary>
        public Version GetAssetFileVersion(string path)
        {
            if (String.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }

            AssetInfo assetInfo = GetAssetInfoForPath(path);

            return assetInfo?.Manifest.Version;
        }

        /// <summary>
        /// Builds a public summary from the package manifest. Id drops the part before a single
        /// hyphen: a manifest id repo-abc gives Id abc. An id with no hyphen, or with more than
        /// one, is kept whole. ManifestId always keeps the full value.
        /// </summary>
        public AssetInformation GetAssetInfo(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }

            AssetInfo assetInfo = GetAssetInfoForPath(path);
            if (assetInfo == null)
            {
                return null;
            }

            var idWithoutRepositoryName = assetInfo.Id.Split('-');
            var id = idWithoutRepositoryName.Length == 2 ? idWithoutRepositoryName[1] : assetInfo.Id;
            return new AssetInformation
            {
                Name = assetInfo.Manifest.Name,
                Path = assetInfo.Path,
                Version = assetInfo.Manifest.Version,
                RuntimeVersion = assetInfo.Manifest.RuntimeVersion,
                Id = id,
                ManifestId = assetInfo.Id
            };
        }

        /// <summary>
        /// Matches either the full manifest id or, for two-part ids, the part after the hyphen, so
        /// both repo-abc and abc find the same package. If nothing matches, the id is tried as a
        /// workspace file id and that file's path is resolved instead.
        /// </summary>
        public AssetInformation GetAssetInfoById(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            var assetInfo = mAssetInfos.Values.FirstOrDefault(info =>
            {
                if (info.Id == id)
                {
                    return true;
                }
        
                // Check if the asset ID matches the part after the first hyphen
                var split = info.Id.Split('-');
                return split.Length == 2 && split[1] == id;
            });
            if (assetInfo != null)
            {
                return GetAssetInfo(assetInfo.Path);
            }

            FileInformation fileInfo = mWorkspaceIndexService.GetFileById(id);
            if (fileInfo != null)
            {
                return GetAssetInfo(fileInfo.Path);
            }

            return null;
        }

        /// <summary>
        /// Requires an exact, case-sensitive match of the full manifest id, unlike
        /// GetAssetInfoById, which also accepts the part after a single hyphen.
        /// </summary>
        public string GetAssetPath(ComponentIdentity assetId)
        {
            if (ComponentIdentity.IsNullOrEmpty(assetId))
            {
                throw new ArgumentNullException("assetId");
            }

            lock (mLock)
            {
                AssetInfo assetInfo = mAssetInfos.Values.FirstOrDefault(a => a.Id == assetId.ToString());

                return assetInfo?.Path;
            }
        }

        /// <summary>
        /// Finds the owning package manifest for path and returns the description of the manifest
        /// file entry whose id equals the workspace id of path. Gives null if the index does not
        /// know the file, no package owns it, or the manifest does not list it.
        /// </summary>
        public string GetFileDescription(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }

            FileInformation fileInfo = mWorkspaceIndexService.GetFile(path);
            if (fileInfo == null)
            {
                return null;
            }

            PackageManifest manifest = GetPackageManifest(path);
            if (manifest == null)
            {
                return null;
            }

            FileManifest fileManifest = manifest.Files.FirstOrDefault(f => f.Id == fileInfo.Id);

            return fileManifest?.Description;
        }

        /// <summary>
        /// Accepts the package path with or without its extension: ...\Pkg becomes ...\Pkg plus
        /// ASSET_EXTENSION. Throws if that path is not a package path or not registered. It then
        /// unregisters the package, together with its nested packages, and notifies the asset
        /// index.
        /// </summary>
        public void DeleteAsset(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }

            string packagePath = System.IO.Path.HasExtension(path) ? path : path + DeploymentConsts.ASSET_EXTENSION;

            if (!IsAssetPackage(packagePath))
            {
                throw new ApplicationException("File is not an asset file: '" + path + "'");
            }

            if (!IsAssetRegistered(packagePath))
            {
                throw new ApplicationException("Asset is not registered: '" + path + "'");
            }

            // Unregistering runs before the notification. If the notification raises
            // AssetRemoving, that handler finds the package already gone and does nothing.
            UnregisterAsset(packagePath);

            mWorkspaceAssetIndexService.NotifyAssetRemoved(packagePath);
        }

        /// <summary>
        /// Acts only when path is exactly the assets folder; any other path returns false without
        /// changes. It unregisters every registered package owning an item under that folder and
        /// notifies the asset index for each.
        /// </summary>
        public bool DeleteAssetDirectory(string path)
        {
            if (string.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            if (!GetAssetsFolder().Equals(path, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }

            lock (mLock)
            {
                // Materialized with ToList because the loop below removes entries from the
                // dictionary this query reads.
                var assetFiles = mAssetItemInfos.Values.Where(item => item.AssetFile.StartsWith(path, StringComparison.OrdinalIgnoreCase))
                    .Select(item => item.AssetFile).Distinct().ToList();
                foreach (string assetFile in assetFiles)
                {
                    // Unregistering a parent also unregisters its nested packages, so a later
                    // entry in the list may already be gone.
                    if (!IsAssetRegistered(assetFile))
                    {
                        continue;
                    }

                    UnregisterAsset(assetFile);
                    mWorkspaceAssetIndexService.NotifyAssetRemoved(assetFile);
                }
            }

            return true;
        }

        /// <summary>
        /// Expects a package file path and returns the first of its items flagged IsRoot, or null.
        /// </summary>
        public string GetAssetRootPath(string path)
        {
            if (String.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }

            lock (mLock)
            {
                return mAssetItemInfos.Where(a => a.Value.AssetFile.Equals(path, StringComparison.OrdinalIgnoreCase) && a.Value.IsRoot).Select(a => a.Value.ItemFile).FirstOrDefault();
            }
        }

        /// <summary>
        /// Looks at non-root items in the same directory as path that are of a container file type,
        /// and returns the package file owning the first one, or null.
        /// </summary>
        public string GetContainerItemPath(string path)
        {
            if (String.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException("path");
            }

            string itemPath = System.IO.Path.GetDirectoryName(path).AddDirectorySeparator();

            lock (mLock)
            {
                AssetItemInfo itemInfo = mAssetItemInfos.Where(a => System.IO.Path.GetDirectoryName(a.Value.ItemFile).AddDirectorySeparator().Equals(itemPath,
                    StringComparison.OrdinalIgnoreCase) && !a.Value.IsRoot).Select(a => a.Value).Where(a =>
                    {
                        KnownFileType fileType = mFileSupportService.GetFileType(a.ItemFile);
                        return mFileSupportService.IsContainerFileType(fileType);
                    }).FirstOrDefault();
                return itemInfo?.AssetFile;
            }
        }

        /// <summary>
        /// Compares the local package with the cached server list. The server PackageId is matched
        /// against the shortened Id from GetAssetInfo, not the full manifest id. Gives false when
        /// the list is empty, the package is unknown, or no server entry matches.
        /// </summary>
        public bool IsUpdateAvailable(string path)
        {
            if (String.IsNullOrWhiteSpace(path))
            {
                throw new ArgumentNullException(nameof(path));
            }

            // Makes sure mDownloadedAssets is non-null before it is read.
            VerifyAssetsLoaded();
            if (!mDownloadedAssets.Any())
            {
                return false;
            }

            AssetInformation localAssetInfo = GetAssetInfo(path);
            if (localAssetInfo == null)
            {
                return false;
            }

            PackageAsset serverAssetInfo = mDownloadedAssets.FirstOrDefault(i => i.PackageId == localAssetInfo.Id);
            // Only a strictly newer server version counts: 1.2.0 against local 1.1.0 gives true,
            // and equal versions give false. A PackageVersion that System.Version cannot parse
            // throws.
            return serverAssetInfo != null && new Version(serverAssetInfo.PackageVersion) > localAssetInfo.Version;
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Serves as the single test for an open workspace, used by most public queries.
        /// </summary>
        private bool IsProjectOpen()
        {
            return !String.IsNullOrEmpty(mProjectDirectory);
        }

        /// <summary>
        /// Represents one registered package: its manifest, its package file and expanded
        /// directory, its own items (nested project-asset packages excluded), and links to its
        /// parent and child packages. Id, Version and IsProjectAsset are read straight from the
        /// manifest.
        /// </summary>
        private class AssetInfo
        {
            public AssetInfo(PackageManifest manifest)
            {
                Manifest = manifest;
            }

            public AssetInfo ParentAsset { get; set; }

            public PackageManifest Manifest { get; }

            public List<AssetItemInfo> Files { get; } = new List<AssetItemInfo>();

            public List<AssetInfo> ChildAssets { get; } = new List<AssetInfo>();

            public string Id => Manifest.Id;

            public Version Version => Manifest.Version;

            public bool IsProjectAsset => Manifest.PackageType == PackageType.ProjectAsset;

            public string Path { get; set; }

            public string Directory { get; set; }

            public bool IsNested => ParentAsset != null;
        }

        /// <summary>
        /// Registers one package and, recursively, the project-asset packages found among its
        /// items. Throws if the package is already registered. Top-level packages pass
        /// mAssetDirectory as assetDir; nested ones pass their parent's expanded directory.
        /// </summary>
        private void RegisterAsset(AssetInfo parentAsset, string assetFile, string assetDir)
        {
            lock (mLock)
            {
                if (IsAssetRegistered(assetFile))
                {
                    throw new ApplicationException("Asset already registered: " + assetFile);
                }

                assetDir = assetDir.AddDirectorySeparator();
                // Computes where the items expand. With assetDir D\ and assetFile D\sub\Pkg plus
                // the extension, portableAssetDir is sub and the items expand under D\sub\Pkg\.
                // The assetFile must lie under assetDir, or the Substring call throws.
                string portableAssetDir = System.IO.Path.GetDirectoryName(assetFile.Substring(assetDir.Length));
                string assetName = System.IO.Path.GetFileNameWithoutExtension(assetFile);

                assetDir = System.IO.Path.Combine(assetDir, portableAssetDir, assetName);
                assetDir = assetDir.AddDirectorySeparator();

                // The reader is not disposed here. Readers reached through the items are disposed
                // on unregister or close.
                IAssetReader reader = mAssetReaderFactory.CreateReader(assetFile);

                var manifest = reader.GetManifest();

                var assetInfo = new AssetInfo(manifest)
                {
                    ParentAsset = parentAsset,
                    Path = assetFile,
                    Directory = assetDir
                };

                // The package enters mAssetInfos before its files are walked, so the recursive
                // call below already sees its parent registered.
                parentAsset?.ChildAssets.Add(assetInfo);

                mAssetInfos.Add(assetFile, assetInfo);

                foreach (string file in reader.GetFiles())
                {
                    IAssetFileInitializer initializer = mAssetFileInitializerFactory.CreateAssetFileInitializer(file);
                    AssetItemInfo itemInfo = initializer.InitializeFile(reader, assetFile, file, assetDir, mProjectDirectory);
                    // Package-level facts are copied onto each item, so item queries need no
                    // package lookup.
                    itemInfo.IsNested = assetInfo.IsNested;
                    itemInfo.AssetId = assetInfo.Id;
                    itemInfo.AssetVersion = assetInfo.Version;
                    itemInfo.IsProjectAsset = assetInfo.IsProjectAsset;

                    mAssetItemInfos.Add(itemInfo.ItemFile, itemInfo);

                    // An item that is itself a ProjectAsset package is registered as a child
                    // package and removed from the item index again. It then shows up only as a
                    // package, never among the parent's Files.
                    if (CheckManifestIsProjectAsset(itemInfo.ItemFile))
                    {
                        RegisterAsset(assetInfo, itemInfo.ItemFile, assetDir);
                        mAssetItemInfos.Remove(itemInfo.ItemFile);
                    }
                    else
                    {
                        assetInfo.Files.Add(itemInfo);
                    }
                }

                // Recomputes the directory cache over all items, which requires an open workspace
                // because UpdateFolderCache calls GetAssetsFolder.
                UpdateFolderCache(assetInfo.IsNested);
            }
        }

        private bool IsAssetRegistered(string assetFile)
        {
            lock (mLock)
            {
                return mAssetInfos.ContainsKey(assetFile);
            }
        }

        /// <summary>
        /// Removes a package, its nested packages first, together with its items, its cached script
        /// assembly and any directories left without items.
        /// </summary>
        private void UnregisterAsset(string assetFile)
        {
            lock (mLock)
            {
                var parentInfo = mAssetInfos[assetFile];
                // Takes a snapshot, because the recursive calls remove entries from mAssetInfos
                // while this loop runs.
                var nestedChildren = mAssetInfos.Where(a => a.Value.ParentAsset == parentInfo).ToDictionary(a => a.Key, a => a.Value);

                foreach (var child in nestedChildren)
                {
                    UnregisterAsset(child.Value.Path);
                }

                mAssetInfos.Remove(assetFile);
                if (mAssetScriptAssemblies.ContainsKey(assetFile))
                {
                    mAssetScriptAssemblies.Remove(assetFile);
                }

                var itemsToRemove = mAssetItemInfos.Values.Where(a => a.AssetFile.Equals(assetFile, StringComparison.OrdinalIgnoreCase)).ToList();

                // Items of one package can share a reader, so each distinct reader is disposed
                // only once, before the items leave the index.
                itemsToRemove.Select(item => item.Reader).Distinct().ForEach(assetInfo => assetInfo.Dispose(), false);
                itemsToRemove.ForEach(assetInfo => mAssetItemInfos.Remove(assetInfo.ItemFile), false);

                // Drops each cached directory that no remaining item path lies beneath, then
                // rebuilds the cache for the items still present.
                mAssetItemDirectories.RemoveAll(dirInfo => !mAssetItemInfos.Keys.Any(k => k.StartsWith(dirInfo.Path.AddDirectorySeparator(), StringComparison.OrdinalIgnoreCase)));

                UpdateFolderCache(false);
            }
        }

        /// <summary>
        /// Returns the item entry for file, or null when the file is not an asset item.
        /// </summary>
        private AssetItemInfo GetItem(string file)
        {
            lock (mLock)
            {
                if (mAssetItemInfos.TryGetValue(file, out var itemInfo))
                {
                    return itemInfo;
                }

                return null;
            }
        }

        #endregion

        #region WorkspaceIndexService_Events

        /// <summary>
        /// Clears the paths first, so IsProjectOpen becomes false. Then it disposes each distinct
        /// reader once and empties every cache. Resetting mDownloadedAssets to null makes the next
        /// workspace query the server again.
        /// </summary>
        void WorkspaceIndexService_Closed(object sender, EventArgs e)
        {
            mProjectPath = null;
            mProjectDirectory = null;
            mAssetDirectory = null;

            lock (mLock)
            {
                mAssetItemInfos.Values.Select(i => i.Reader).Distinct().ForEach(r => r.Dispose(), false);

                mAssetItemInfos.Clear();
                mAssetInfos.Clear();
                mAssetItemDirectories.Clear();
                mAssetScriptAssemblies.Clear();
            }
            if (mDownloadedAssets != null)
            {
                mDownloadedAssets.Clear();
                mDownloadedAssets = null;
            }
        }

        /// <summary>
        /// Runs before the workspace finishes opening, so packages are indexed before other
        /// services ask about asset items. The paths must be set first, because IsAssetPackage and
        /// RegisterAsset depend on them.
        /// </summary>
        void WorkspaceIndexService_Opening(object sender, WorkspaceOpeningEventArgs e)
        {
            mProjectPath = e.WorkspaceFile;
            mProjectDirectory = System.IO.Path.GetDirectoryName(mProjectPath);
            mAssetDirectory = System.IO.Path.Combine(mProjectDirectory, DeploymentConsts.ASSET_IMPORT_DIRECTORY);

            // Every file under the project directory is checked, but IsAssetPackage keeps only
            // those in or beneath the assets folder, and each of those is registered as a
            // top-level package.
            foreach (string file in (GetCoreDirectoryService()).GetFiles(mProjectDirectory, true))
            {
                if (IsAssetPackage(file))
                {
                    RegisterAsset(null, file, mAssetDirectory);
                }
            }
        }

        /// <summary>
        /// Checks for updates once the workspace is fully open; the check itself runs in the
        /// background.
        /// </summary>
        void WorkspaceIndexService_Opened(object sender, WorkspaceOpenedEventArgs e)
        {
            RefreshAssetUpdates();
        }

        /// <summary>
        /// Only the workspace file path changes; the project and asset directories keep the values
        /// set on opening.
        /// </summary>
        void WorkspaceIndexService_Renamed(object sender, WorkspaceRenamedEventArgs e)
        {
            mProjectPath = e.NewPath;
        }

        /// <summary>
        /// On the task runner, loads the server list if needed, then builds one entry per
        /// registered package, nested ones included. Each entry uses the package's expanded
        /// directory as Uri and carries its update flag. The workspace index is notified only when
        /// at least one package exists.
        /// </summary>
        private void RefreshAssetUpdates()
        {
            mTaskRunner.Run(() =>
            {
                VerifyAssetsLoaded();

                var fileUpdateInfos = new List<FileUpdateInfo>();

                foreach (string assetFile in GetAllAssets())
                {
                    fileUpdateInfos.Add(new FileUpdateInfo { Uri = GetAssetDirectory(assetFile), UpdateAvailable = IsUpdateAvailable(assetFile) });
                }

                if (fileUpdateInfos.Any())
                {
                    mWorkspaceIndexService.NotifyUpdateAvailable(fileUpdateInfos);
                }
            });
        }

        /// <summary>
        /// Beware of using this is a non-async situation as it makes an http request (slow).
        /// </summary>
        private void VerifyAssetsLoaded()
        {
            // Loads the server package list at most once per open workspace. Later calls,
            // including those from ServerRefreshed, reuse it until the Closed handler clears it.
            if (mDownloadedAssets != null)
            {
                return;
            }

            // The list is assigned before any request, so a failed or skipped request still leaves
            // an empty, non-null list and is not retried.
            mDownloadedAssets = new List<PackageAsset>();

            // Skips the request only when the server is neither connected nor configured; either
            // one is enough to proceed.
            if (!mServerConnectionService.IsConnected && !mAssetConfigurationService.IsConfigured())
            {
                return;
            }

            Version appVersion = mApplicationInformation.ProductVersion;
            IAssetDownloadService svc = mAssetDownloadFactory.CreateDownloadService(true);
            // Asks for assets matching the application's major and minor version: product version
            // 3.7.1 gives the single string 3.7. The error text from the call is not used; a
            // failed call leaves the list empty.
            var versionStrings = new List<string> { $"{appVersion.Major}.{appVersion.Minor}" };
            bool success = svc.GetAssets(versionStrings, out IEnumerable<PackageAsset> assets, out string error);
            if (success)
            {
                mDownloadedAssets?.AddRange(assets);
            }
        }

        /// <summary>
        /// Registers a newly ready package as top-level if it lies under the assets folder and is
        /// not yet known, then rechecks updates when connected.
        /// </summary>
        void WorkspaceAssetIndexService_AssetRegistrationReady(object sender, AssetEventArgs e)
        {
            if (IsAssetPackage(e.Path) && !IsAssetRegistered(e.Path))
            {
                RegisterAsset(null, e.Path, mAssetDirectory);
            }

            if (mServerConnectionService.IsConnected)
            {
                RefreshAssetUpdates();
            }
        }

        /// <summary>
        /// Unregisters the package before it is removed, so its readers are disposed; unknown or
        /// non-package paths are ignored.
        /// </summary>
        void WorkspaceAssetIndexService_AssetRemoving(object sender, AssetEventArgs e)
        {
            if (IsAssetPackage(e.Path) && IsAssetRegistered(e.Path))
            {
                UnregisterAsset(e.Path);
            }
        }

        /// <summary>
        /// Recomputes update flags, using whatever server list is already cached.
        /// </summary>
        void ServerConnectionService_ServerRefreshed(object sender, EventArgs e)
        {
            RefreshAssetUpdates();
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// Resolves IDirectoryService from mOriginalServiceProvider on first call and caches it.
        /// </summary>
        private IDirectoryService GetCoreDirectoryService()
        {
            if (mOriginalDirectoryService == null)
            {
                mOriginalDirectoryService = mOriginalServiceProvider.GetInstance<IDirectoryService>();
            }

            return mOriginalDirectoryService;
        }

        /// <summary>
        /// Walks each item path upward, adding every folder until it reaches the assets folder. For
        /// item A\Pkg\sub\f.x it adds A\Pkg\sub and A\Pkg, then stops at A. For a path outside the
        /// assets folder, the loop ends when GetDirectoryName runs out of parents and returns null.
        /// </summary>
        private void UpdateFolderCache(bool isNested)
        {
            lock (mLock)
            {
                foreach (string item in mAssetItemInfos.Keys)
                {
                    string curDir = item;
                    while (!String.IsNullOrWhiteSpace(curDir))
                    {
                        string dir = System.IO.Path.GetDirectoryName(curDir);
                        if (GetAssetsFolder().Equals(dir, StringComparison.OrdinalIgnoreCase))
                        {
                            break;
                        }

                        // Folders are stored without a trailing separator and added once each,
                        // compared without regard to case.
                        if (!mAssetItemDirectories.Any(dirInfo => dirInfo.Path.Equals(dir, StringComparison.OrdinalIgnoreCase)))
                        {
                            mAssetItemDirectories.Add(new AssetDirectoryInfo { Path = dir, IsNested = isNested });
                        }

                        curDir = dir;
                        isNested = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the manifest of the package that owns or is path, or null.
        /// </summary>
        private PackageManifest GetPackageManifest(string path)
        {
            return GetAssetInfoForPath(path)?.Manifest;
        }

        /// <summary>
        /// Tries three lookups in order: path as a package file, path as an item mapped to its
        /// owning package, and path as an expanded directory. For the last, A\Pkg\ is trimmed to
        /// A\Pkg and matched against each package path without its extension, so it finds A\Pkg
        /// plus the asset extension.
        /// </summary>
        private AssetInfo GetAssetInfoForPath(string path)
        {
            lock (mLock)
            {
                if (mAssetInfos.TryGetValue(path, out var info))
                {
                    return info;
                }

                if (mAssetItemInfos.TryGetValue(path, out var itemInfo)
                    && mAssetInfos.TryGetValue(itemInfo.AssetFile, out info))
                {
                    return info;
                }

                path = path.RemoveDirectorySeparator();

                return mAssetInfos.Where(i => System.IO.Path.Combine(System.IO.Path.GetDirectoryName(i.Key),
                    System.IO.Path.GetFileNameWithoutExtension(i.Key)).Equals(path, StringComparison.OrdinalIgnoreCase)).Select(i => i.Value).FirstOrDefault();
            }
        }

        /// <summary>
        /// Opens a short-lived reader just to read the manifest of a possible nested package; paths
        /// outside the assets folder or without the asset extension are rejected without opening
        /// anything.
        /// </summary>
        private bool CheckManifestIsProjectAsset(string path)
        {
            if (!IsAssetPackage(path))
            {
                return false;
            }

            IAssetReader reader = mAssetReaderFactory.CreateReader(path);
            PackageManifest manifest;
            // The finally block disposes the reader even when reading the manifest throws; the
            // exception still propagates to RegisterAsset.
            try
            {
                manifest = reader.GetManifest();
            }
            finally
            {
                reader.Dispose();
            }

            if (manifest == null)
            {
                return false;
            }

            return manifest.PackageType == PackageType.ProjectAsset;
        }

        #endregion
    }
}
