/*
 * Hands a design component its named resources. It finds the component's file in the workspace
 * index by component id, asks the resource factory for a resource manager at that file's path, and
 * wraps the manager in a DesignComponentResourcesBridge that shares this service's logger.
 */
using RaltaRix.Design;
using Torrovio.Design.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.Services;

[Service(typeof(IResourceFactoryBridgeService), ServiceType.Runtime, SupportedContainers.Designer)]
public class ResourceFactoryBridgeService : IResourceFactoryBridgeService
{
    private readonly IResourceFactory mResourceFactory;
    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    private readonly ILogger mLogger;

    public ResourceFactoryBridgeService(IResourceFactory resourceFactory, IWorkspaceIndexService workspaceIndexService, ILogger logger)
    {
        mResourceFactory = resourceFactory;
        mWorkspaceIndexService = workspaceIndexService;
        mLogger = logger;
    }

    public IDesignComponentResources? GetResources(IDesignComponent designComponent, string name, bool createIfMissing)
    {
        var resourceManager = GetResourceManager(designComponent, name, createIfMissing);
        // When the factory returns no manager, for example when createIfMissing is false and none
        // exists, the caller gets null instead of an empty bridge.
        if (resourceManager == null)
        {
            return null;
        }

        var designComponentResourcesBridge = new DesignComponentResourcesBridge(resourceManager, mLogger);
        return designComponentResourcesBridge;
    }

    private Torrovio.Design.Services.IResourceManager GetResourceManager(IDesignComponent designComponent, string name, bool createIfMissing)
    {
        // The component id, as a string, is the key into the workspace index, and the resulting
        // file path decides where the factory looks for resources.
        var fileInformation = mWorkspaceIndexService.GetFileById(designComponent.Id.ToString());
        return mResourceFactory.CreateResources(fileInformation.Path, name, createIfMissing, false);
    }
}
