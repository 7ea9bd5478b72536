/*
 * Asks the user for a new name for a workspace item through a dialog and passes it to the
 * workspace service to rename the item.
 */
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Studio.Shared;
using Torrovio.Studio.UI.Windows;
using Torrovio.Studio.Workspace;
using System;

namespace Torrovio.Studio.Services
{
  /// <summary>
  /// Implements <see cref="IRenameFileDialogService"/>
  /// </summary>
  [Registration(RegistrationType.Singleton)]
  public class RenameFileDialogService : IRenameFileDialogService
  {
    #region Fields

    private readonly IWorkspaceService mWorkspaceService;
    private readonly IDialogService mDialogService;
    #endregion

    #region Constructors

    public RenameFileDialogService(IWorkspaceService workspaceService, IDialogService dialogService)
    {
      mWorkspaceService = workspaceService;
      mDialogService = dialogService;
    }

    #endregion
    #region Methods

    /// <summary>
    /// Method that takes workspace file path and assign it to new file name and then call rename rule.
    /// </summary>
    /// <param name="path">workspace file path</param>
    public void Rename(string path)
    {
      if (string.IsNullOrWhiteSpace(path))
        throw new ArgumentNullException(nameof(path));

      // A path with no matching item in the workspace model is ignored without error.
      var item = mWorkspaceService.Model.GetItem(path);

      if (item == null)
        return;

      // The dialog gets the item's immutable path, its item type and its info id (null when there
      // is no info) as positional arguments.
      var name = mDialogService.ShowDialog<RenameFileWindow, string>(new object[]
      {
          item.ImmutablePath,
          item.ImmutableItemType,
          item.Info?.Id
      });

      // Nothing is renamed when the dialog is cancelled or gives a blank name, or when the answer
      // equals the current path ignoring case.
      if (string.IsNullOrWhiteSpace(name) || path.Equals(name, StringComparison.OrdinalIgnoreCase))
        return;
      mWorkspaceService.RenameItem(item, name);
    }
    #endregion
  }
}
