/*
 * Returns the resource manager for the .pResources file that the workspace file dependency service
 * links to a given file and name, creating that dependency when asked. Managers are cached in the
 * resource manager service by resource file name, so repeated calls for the same file share one
 * instance.
 */
namespace Torrovio.Design.Services;

using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;
using System.IO;

[Service(typeof(IResourceFactory), ServiceType.Singleton, SupportedContainers.Studio)]
public class ResourceFactory : IResourceFactory
{
    private readonly IDIProvider mDIProvider;
    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    private readonly IWorkspaceFileDependencyService mWorkspaceFileDependencyService;
    private readonly IUIThreadInvoker mUIThreadInvoker;
    private readonly IResourceManagerService mResourceManagerService;

    public ResourceFactory(IDIProvider diProvider, IWorkspaceIndexService workspaceIndexService,
        IWorkspaceFileDependencyService workspaceFileDependencyService, IUIThreadInvoker uiThreadInvoker, IResourceManagerService resourceManagerService)
    {
        mDIProvider = diProvider;
        mWorkspaceIndexService = workspaceIndexService;
        mWorkspaceFileDependencyService = workspaceFileDependencyService;
        mUIThreadInvoker = uiThreadInvoker;
        mResourceManagerService = resourceManagerService;
    }

    public IResourceManager CreateResources(string uri, string name, bool createIfMissing, bool autoSave)
    {
        if (string.IsNullOrEmpty(uri))
        {
            throw new ArgumentNullException(nameof(uri));
        }

        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException(nameof(name));
        }

        // The owner file must be known to the workspace index, or this throws before any
        // dependency lookup.
        if (!mWorkspaceIndexService.FileNameExists(uri))
        {
            throw new FileNotFoundException("File is not found: " + uri);
        }

        string resourceFileName = mWorkspaceFileDependencyService.GetDependency(uri, name, ".pResources");
        if (string.IsNullOrEmpty(resourceFileName))
        {
            // Without createIfMissing a missing resource file gives null rather than an exception.
            if (!createIfMissing)
            {
                return null;
            }

            // The dependency is added through the UI thread invoker, and resourceFileName is
            // assigned inside the delegate.
            mUIThreadInvoker.Invoke(() =>
            {
                resourceFileName = mWorkspaceFileDependencyService.AddDependency(uri, name, ".pResources");
            });
        }

        IResourceManager resourceManager = mResourceManagerService.GetResourceManager(resourceFileName);
        if (resourceManager != null)
        {
            return resourceManager;
        }

        // A fresh manager is resolved, pointed at the resource file and registered;
        // AddResourceManager keeps an existing entry if one is already there.
        resourceManager = mDIProvider.GetInstance<IResourceManager>();
        resourceManager.Initialize(resourceFileName, autoSave);
        mResourceManagerService.AddResourceManager(resourceFileName, resourceManager);

        return resourceManager;
    }
}
