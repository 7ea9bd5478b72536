/*
 * Reads and writes the scoped-member container model of a design component as a named resource
 * stored beside the component's workspace file. The component id is looked up in the workspace
 * index to get that file's path, and the resource factory opens the resource file from that path.
 * On save, the code either writes the model or deletes the resource file. A model with no
 * redirected properties, fabricated events or redirected events is never written, and any existing
 * file for it is removed through the dependency service.
 */
using Torrovio.Automation.Design.Models;
using Torrovio.Core.ScopedMembers;
using Torrovio.Core.ScopedMembers.Models;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using System;
using System.Linq;
using IResourceManager = Torrovio.Design.Services.IResourceManager;

namespace Torrovio.Automation.Design.Services;

[Service(typeof(IScopedMemberLoaderService), ServiceType.Design, SupportedContainers.Studio)]
public class ScopedMemberLoaderService : IScopedMemberLoaderService
{
    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    private readonly IFileService mFileService;
    private readonly IDIProvider mDiProvider;
    private readonly IWorkspaceFileDependencyService mWorkspaceFileDependencyService;
    private readonly IResourceFactory mResourceFactory;

    #region Constructor

    public ScopedMemberLoaderService
            (IResourceFactory resourceFactory,
             IWorkspaceIndexService workspaceIndexService,
             IFileService fileService,
             IDIProvider diProvider,
             IWorkspaceFileDependencyService workspaceFileDependencyService)
    {
        mResourceFactory = resourceFactory;
        mWorkspaceIndexService = workspaceIndexService;
        mFileService = fileService;
        mDiProvider = diProvider;
        mWorkspaceFileDependencyService = workspaceFileDependencyService;
    }

    #endregion

    #region Public Method

    /// <summary>
    /// Gets the member container.
    /// </summary>
    /// <returns>ScopedMemberContainerModel</returns>
    public ScopedMemberContainerModel GetMemberContainer(global::RaltaRix.Design.ComponentIdentity designCompId)
    {
        // An empty id throws rather than returning null. Null is kept for the case where the
        // factory gives back no resource manager.
        if (global::RaltaRix.Design.ComponentIdentity.IsNullOrEmpty(designCompId))
            throw new ArgumentNullException(nameof(designCompId));

        IResourceManager resource = GetResourceManager(designCompId);

        if (resource is null)
            return null;

        // The model is read under the fixed resource name that SaveMemberContainer also writes to,
        // so reads and writes meet on the same entry.
        return resource.Get<ScopedMemberContainerModel>(ScopedMemberConsts.RESOURCE_NAME);
    }

    /// <summary>
    /// Saves the member container.
    /// </summary>
    public void SaveMemberContainer(ScopedMemberContainerModel memberContainerModel)
    {
        if (memberContainerModel is null)
            throw new ArgumentNullException(nameof(memberContainerModel));

        // An empty container is not stored as an empty resource. Instead any existing resource
        // file is deleted, so a component whose last scoped member was removed leaves no file
        // behind.
        if (ContainerIsEmpty(memberContainerModel))
        {
            var resourcePath = GetResourceFilePath(memberContainerModel.DesignComponentId);

            // The existence check uses the built file path, so deleting a container that was never
            // saved does nothing.
            if (mFileService.FileExists(resourcePath))
            {
                mWorkspaceFileDependencyService.DeleteDependency(resourcePath);
            }
        }
        else
        {
            // forceCreate is true so the resource file is created when the component has none yet.
            var resource = GetResourceManager(memberContainerModel.DesignComponentId, true);

            // The whole container model is stored as one object under the resource name and then
            // saved right away. Each call therefore writes the full current state.
            resource.AddObject(ScopedMemberConsts.RESOURCE_NAME, memberContainerModel);
            resource.Save();
        }
    }

    #endregion

    #region Private Method

    private IResourceManager GetResourceManager(global::RaltaRix.Design.ComponentIdentity containerId, bool forceCreate = false)
    {
        var fileInfo = mWorkspaceIndexService.GetFileById(containerId.ToString());

        // GetMemberContainer calls this without forceCreate, so reading never creates a resource
        // file. Only the save path passes true.
        return mResourceFactory.CreateResources(fileInfo.Path, ScopedMemberConsts.RESOURCE_FILE, forceCreate, false);
    }

    private bool ContainerIsEmpty(ScopedMemberContainerModel memberContainerModel)
    {
        return !memberContainerModel.RedirectedProperties.Any()
            && !memberContainerModel.FabricatedEvents.Any()
            && !memberContainerModel.RedirectedEvents.Any();
    }

    /// <summary>
    /// Builds the path that the existence check and deletion use: the component file path, a dot,
    /// the resource file name, then the .pResources extension.
    /// </summary>
    private string GetResourceFilePath(global::RaltaRix.Design.ComponentIdentity designCompId)
    {
        var fileInfo = mWorkspaceIndexService.GetFileById(designCompId.ToString());

        return $"{fileInfo.Path}.{ScopedMemberConsts.RESOURCE_FILE}.pResources";
    }

    #endregion
}
