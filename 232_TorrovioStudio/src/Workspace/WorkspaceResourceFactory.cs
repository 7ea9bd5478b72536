/*
 * Creates resource managers for the workspace-wide resource file and for the resource files
 * attached to individual workspace files. The workspace variant puts "project.pResources" beside
 * the workspace file, optionally creates it, and returns a manager initialized with true. The
 * per-file variant finds or adds a ".pResources" dependency of an indexed file, adding it through
 * the UI thread invoker. It then returns a cached manager from the resource manager service, or
 * resolves, initializes with false and caches a new one.
 */
using System;
using System.IO;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Workspace
{
    /// <summary>
    /// Registered as a singleton; all caching of per-file managers lives in the resource manager
    /// service, not in this class.
    /// </summary>
    [Core.Shared.Registration(Core.Shared.RegistrationType.Singleton)]
    public class WorkspaceResourceFactory : IResourceFactory
    {
        #region Data Members

        private readonly IDIProvider mDIProvider;
        private readonly IWorkspaceService mWorkspaceService;
        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IWorkspaceFileDependencyService mWorkspaceFileDependencyService;
        private readonly IFileService mFileService;
        private readonly IUIThreadInvoker mUiThreadInvoker;
        private readonly IResourceManagerService mResourceManagerService;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for use by dependency injection
        /// </summary>
        public WorkspaceResourceFactory(IDIProvider diProvider, IWorkspaceService workspaceService, IWorkspaceIndexService workspaceIndexService, IWorkspaceFileDependencyService workspaceFileDependencyService,
            IFileService fileService, IUIThreadInvoker uiThreadInvoker, IResourceManagerService resourceManagerService)
        {
            mDIProvider = diProvider;
            mWorkspaceService = workspaceService;
            mWorkspaceIndexService = workspaceIndexService;
            mWorkspaceFileDependencyService = workspaceFileDependencyService;
            mFileService = fileService;
            mUiThreadInvoker = uiThreadInvoker;
            mResourceManagerService = resourceManagerService;
        }

        #endregion

        #region IResourceFactory Members

        /// <summary>
        /// Create workspace resource manager
        /// </summary>
        public IWorkspaceResourceManager CreateWorkspaceResources(bool createIfMissing)
        {
            // The resource file always sits next to the workspace file, e.g. "C:\ws\my.ws" gives
            // "C:\ws\project.pResources".
            var resourceFileName = Path.Combine(Path.GetDirectoryName(mWorkspaceService.WorkspaceFile), "project.pResources");
            return CreateWorkspaceResources(resourceFileName, createIfMissing);
        }

        /// <summary>
        /// Create workspace resource manager
        /// </summary>
        public IWorkspaceResourceManager CreateWorkspaceResources(string resourceFileName, bool createIfMissing)
        {
            // Blank names are rejected with ArgumentNullException just like null ones.
            if (string.IsNullOrWhiteSpace(resourceFileName))
            {
                throw new ArgumentNullException("resourceFileName");
            }
            
            // When the file is missing and createIfMissing is false the method returns null
            // instead of a manager.
            if (!mFileService.FileExists(resourceFileName))
            {
                if (createIfMissing)
                {
                    mFileService.CreateFile(resourceFileName, true);
                }
                else
                {
                    return null;
                }
            }

            // A fresh manager is resolved and initialized on every call; workspace managers are
            // not cached here.
            var resourceManager = mDIProvider.GetInstance<IWorkspaceResourceManager>();
            resourceManager.Initialize(resourceFileName, true);

            return resourceManager;
        }

        /// <summary>
        /// Create resource manager for file resources
        /// </summary>
        public IResourceManager CreateResources(IDIProvider diProvider, string uri, string name, bool createIfMissing)
        {
            // Argument checks run before any lookup, so a bad call fails without touching the
            // index or dependencies.
            if (diProvider == null)
            {
                throw new ArgumentNullException("diProvider");
            }
            if (string.IsNullOrEmpty(uri))
            {
                throw new ArgumentNullException("uri");
            }
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }
            // The file must be known to the workspace index; otherwise FileNotFoundException is
            // thrown.
            if (!mWorkspaceIndexService.FileNameExists(uri))
            {
                throw new FileNotFoundException("File is not found: " + uri);
            }
            // Looks up an existing ".pResources" dependency of the file under the given name;
            // empty means none exists yet.
            string resourceFileName = mWorkspaceFileDependencyService.GetDependency(uri, name, ".pResources");
            if (string.IsNullOrEmpty(resourceFileName))
            {
                if (createIfMissing)
                {
                    // dependency manager is not thread safe, make sure the add is on the UI thread
                    mUiThreadInvoker.Invoke(new Action(delegate
                    {
                        resourceFileName = mWorkspaceFileDependencyService.AddDependency(uri, name, ".pResources");
                    }));
                }
                else
                {
                    return null;
                }
            }

            // Use an existing resource manager if one exists
            IResourceManager resourceManager = mResourceManagerService.GetResourceManager(resourceFileName);
            // Cached managers are keyed by resource file name, so repeated calls for the same
            // dependency return the same instance.
            if (resourceManager != null)
            {
                return resourceManager;
            }
            
            // Resolved from the caller's DI provider rather than this class's. A provider that
            // cannot supply one makes the method return null.
            resourceManager = diProvider.TryGetInstance<IResourceManager>();
            if (resourceManager == null)
            {
                return null;
            }
            
            // The manager is initialized before it is cached, so later lookups get a ready
            // instance.
            resourceManager.Initialize(resourceFileName, false);
            mResourceManagerService.AddResourceManager(resourceFileName, resourceManager);
            return resourceManager;
        }

        #endregion
    }
}
