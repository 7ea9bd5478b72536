/*
 * Classifies workspace files by delegating to IFileSupportService, using the workspace index to
 * turn design components and index entries into paths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Torrovio.Core;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Plugin.Services
{
  [Service(typeof(IStudioFileSupportService), ServiceType.Transient, SupportedContainers.Studio)]
  public class StudioFileSupportService : IStudioFileSupportService
  {
    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    private readonly IFileSupportService mFileSupportService;

    public StudioFileSupportService(IWorkspaceIndexService workspaceIndexService, IFileSupportService fileSupportService)
    {
      mWorkspaceIndexService = workspaceIndexService;
      mFileSupportService = fileSupportService;
    }

    public KnownFileType GetFileType(IDesignComponent designComponent)
    {
      if (designComponent == null)
      {
        throw new ArgumentNullException(nameof(designComponent));
      }

      // The index is looked up by the component Id in string form; a component with no index entry
      // raises an error instead of returning Unknown.
      var fileInfo = mWorkspaceIndexService.GetFileById(designComponent.Id.ToString());
      if (fileInfo == null)
      {
        throw new ApplicationException($"Failed to retrieve design component {designComponent.Id} file information.");
      }

      return mFileSupportService.GetFileType(fileInfo.Path);
    }

    public IEnumerable<string> GetAllFiles(KnownFileType fileType)
    {
      // Deferred: the index is queried and each path classified by extension only when the result
      // is enumerated, so enumerating again repeats the work.
      return mWorkspaceIndexService.GetAllFiles().Select(f => f.Path).Where(f => mFileSupportService.GetFileType(f) == fileType);
    }

    public IEnumerable<string> GetAllFiles(IEnumerable<KnownFileType> fileTypes)
    {
      // fileTypes is searched once per path, so a lazily built sequence is enumerated again for
      // every file.
      return mWorkspaceIndexService.GetAllFiles().Select(f => f.Path).Where(f => fileTypes.Contains(mFileSupportService.GetFileType(f)));
    }
  }
}
