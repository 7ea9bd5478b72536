/*
 * Keeps short text descriptions for project files in a "project.info" file next to the project,
 * loading it once through the persistence service and caching it until the shell returns to
 * NotLoaded. Entries store paths relative to the info file's folder and are matched
 * case-insensitively against full paths. Asset items, and every lookup made while no model is
 * loaded, go to the asset capabilities service instead. Rename and remove events from the
 * workspace index move or clear entries, so descriptions follow files.
 */
using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Models;
using Torrovio.Studio.Shared;
using System;
using System.IO;
using System.Linq;

namespace Torrovio.Studio.Services
{
  [Registration(RegistrationType.Singleton)]
  public class FileInformationService : IFileInformationService
  {
    #region Events

    public event FileDescriptionChangedEventHandler FileDescriptionChanged;

    #endregion

    #region Fields

    private readonly IPersistenceService mPersistenceService;
    private readonly IProjectInformationService mProjectInformationService;
    private readonly IStateChangeService mStateChangeService;
    private readonly IWorkspaceAssetCapabilitiesService mWorkspaceAssetCapabilitiesService;

    #endregion

    #region Fields

    private FileInfoModel mModel;

    private string mModelFileName;

    #endregion
    #region Constructors

    /// <summary>
    /// The index service is used only to subscribe to its events and is not kept.
    /// </summary>
    public FileInformationService(IPersistenceService persistenceService, IProjectInformationService projectInformationService, IStateChangeService stateChangeService, IWorkspaceIndexService workspaceIndexService, IWorkspaceAssetCapabilitiesService workspaceAssetCapabilitiesService)
    {
      mPersistenceService = persistenceService;
      mProjectInformationService = projectInformationService;
      mStateChangeService = stateChangeService;
      mWorkspaceAssetCapabilitiesService = workspaceAssetCapabilitiesService;
      mStateChangeService.StateChanged += StateChangeService_StateChanged;
      workspaceIndexService.FileRenamed += WorkspaceIndexService_FileRenamed;
      workspaceIndexService.FileRemoved += WorkspaceIndexService_FileRemoved;
    }
    private void StateChangeService_StateChanged(object sender, StateChangeEventArgs e)
    {
      // Dropping the cache here makes the next GetModel read the info file of whichever project is
      // loaded next.
      if (e.CurrentState == ShellState.NotLoaded)
      {
        mModel = null;
        mModelFileName = null;
      }
    }
    #endregion
    #region Properties
    private const string INFO_FILE = "project.info";

    #endregion

    #region Methods

    public string GetFileDescription(string path)
    {
      if (string.IsNullOrEmpty(path))
        throw new ArgumentNullException(nameof(path));

      if (!ValidState())
        return null;

      FileInfoModel model = GetModel(out string infoFileName);
      // A missing model or an asset path falls back to the capabilities service, so the info file
      // is consulted only for ordinary files.
      if (model == null || mWorkspaceAssetCapabilitiesService.IsAssetItem(path))
      {
        return mWorkspaceAssetCapabilitiesService.GetFileDescription(path);
      }

      string basePath = Path.GetDirectoryName(infoFileName);
      // Stored paths are relative, so each one is joined to the info file's folder before the
      // case-insensitive comparison with the full path.
      FileInfoItemModel item = model.Files.FirstOrDefault(f => Path.Combine(basePath, f.Path).Equals(path, StringComparison.OrdinalIgnoreCase));
      return item?.Description;
    }


    public void SetFileDescription(string path, string description)
    {
      if (string.IsNullOrEmpty(path))
        throw new ArgumentNullException(nameof(path));

      if (!ValidState())
        return;

      // Asset descriptions are not stored here, so setting one has no effect.
      if (mWorkspaceAssetCapabilitiesService.IsAssetItem(path))
      {
        return;
      }

      // With no stored model a fresh one is used; it is not put in mModel, so the next GetModel
      // call loads again.
      FileInfoModel model = GetModel(out string infoFileName) ?? new FileInfoModel();

      string basePath = Path.GetDirectoryName(infoFileName);
      FileInfoItemModel item = model.Files.FirstOrDefault(f => Path.Combine(basePath, f.Path).Equals(path, StringComparison.OrdinalIgnoreCase));
      if (item == null)
      {
        if (!string.IsNullOrWhiteSpace(description))
        {
          // Stores the path relative to the info file's folder: basePath "C:\Proj" (7 characters)
          // and path "C:\Proj\src\a.txt" give Substring(8), which is "src\a.txt". This assumes the
          // path lies under that folder.
          item = new FileInfoItemModel
          {
            Path = path.Substring(basePath.Length + 1),
            Description = description
          };
          model.Files.Add(item);
        }
        else
        {
          return;
        }
      }
      else
      {
        // An unchanged description returns before saving or raising the event.
        if (item.Description == description) return;

        if (!string.IsNullOrWhiteSpace(description))
        {
          item.Description = description;
        }
        else
        {
          // A blank description deletes the entry, which is how the rename and remove handlers
          // clear one.
          model.Files.Remove(item);
        }
      }

      mPersistenceService.Save(infoFileName, model);
      FileDescriptionChanged?.Invoke(this, new FileDescriptionChangedEventHandlerArgs(path, description));
    }


    private bool ValidState()
    {
      return mStateChangeService.State != ShellState.NotLoaded;
    }

    /// <summary>
    /// The file name is worked out even when loading gives null, so callers always get a path to
    /// save to.
    /// </summary>
    private FileInfoModel GetModel(out string infoFileName)
    {
      if (mModel == null)
      {
        string basePath = Path.GetDirectoryName(mProjectInformationService.ProjectPath);
        mModelFileName = Path.Combine(basePath, INFO_FILE);
        mModel = mPersistenceService.Load<FileInfoModel>(mModelFileName);
      }

      infoFileName = mModelFileName;
      return mModel;
    }

    #endregion
    #region Private Methods
    private void WorkspaceIndexService_FileRenamed(object sender, FileRenamedEventArgs e)
    {
      // Only files that have a description are moved. The old entry is cleared before the new one
      // is written, so FileDescriptionChanged fires twice.
      string description = GetFileDescription(e.OldPath);
      if (string.IsNullOrEmpty(description)) return;

      SetFileDescription(e.OldPath, string.Empty);
      SetFileDescription(e.NewPath, description);
    }


    private void WorkspaceIndexService_FileRemoved(object sender, FileInformationEventArgs e)
    {
      if (e.FileInfo == null) return;

      SetFileDescription(e.FileInfo.Path, string.Empty);
    }


    #endregion
  }
}
