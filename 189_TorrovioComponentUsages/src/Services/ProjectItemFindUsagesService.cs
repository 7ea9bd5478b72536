/*
 * Connects project items to the find usages feature. CanFindUsages decides whether a path
 * qualifies, and FindUsages opens the usages window for it through the usages controller. A path
 * qualifies only when it is non-blank, its file type has a designer view attribute that supports
 * find usages, and the workspace index has an entry for it with a non-empty id.
 */
using System;
using RaltaRix.Design;
using Torrovio.Core.Shared;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;

namespace Torrovio.Component.Usages.Services
{
  [ServiceAttribute(typeof(Torrovio.Studio.Exports.IProjectItemFindUsagesService), ServiceType.Global, SupportedContainers.Studio)]
  public class ProjectItemFindUsagesService : Torrovio.Studio.Exports.IProjectItemFindUsagesService
  {
    private readonly IComponentUsagesController mComponentUsagesController;
    private readonly IFileSupportService mFileSupportService;
    private readonly IWorkspaceIndexService mWorkspaceIndexService;

    public ProjectItemFindUsagesService(IComponentUsagesController componentUsagesController, IFileSupportService fileSupportService, IWorkspaceIndexService workspaceIndexService)
    {
      mComponentUsagesController = componentUsagesController;
      mFileSupportService = fileSupportService;
      mWorkspaceIndexService = workspaceIndexService;
    }

    public bool CanFindUsages(string path)
    {
      if (string.IsNullOrWhiteSpace(path))
      {
        return false;
      }

      var designerType = mFileSupportService.GetFileType(path);
      // A file type without a designer view attribute cannot be searched.
      if (!mFileSupportService.TryGetDesignerViewAttribute(designerType, out var designerViewInformation))
      {
        return false;
      }

      if (!designerViewInformation.SupportsFindUsages)
      {
        return false;
      }

      var pulseFileInfo = mWorkspaceIndexService.GetFile(path);
      // A path with no workspace index entry gives the default value, which disqualifies it.
      if (pulseFileInfo == default)
      {
        return false;
      }

      var activeSearchId = new ComponentIdentity(pulseFileInfo.Id);
      if (ComponentIdentity.IsNullOrEmpty(activeSearchId))
      {
        return false;
      }

      return true;
    }

    public void FindUsages(string path)
    {
      if (string.IsNullOrWhiteSpace(path))
      {
        throw new ArgumentNullException(nameof(path));
      }

      // Precondition: the path has a workspace index entry, which CanFindUsages checks. Here the
      // entry is used without that check.
      var fileInformation = mWorkspaceIndexService.GetFile(path);
      var activeSearchId = new ComponentIdentity(fileInformation.Id);

      // Passing false means the search is never a service or static search, so the controller
      // picks Component or Asset mode from the asset path.
      mComponentUsagesController.FindUsages(activeSearchId, false);
    }
  }
}
