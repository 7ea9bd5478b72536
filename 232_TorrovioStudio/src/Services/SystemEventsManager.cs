/*
 * Reacts to Windows remote session switches once Initialize has subscribed it to SystemEvents. On
 * a remote disconnect it remembers the open workspace file, backs the project up, closes the other
 * windows, saves everything and closes the workspace. On reconnect it waits, reopens the
 * remembered file and tells the user. mCurrentWorkspaceFile carries the file from the disconnect
 * handler to the connect handler.
 */
using Microsoft.Win32;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;

namespace Torrovio.Studio.Services
{
  [Registration(RegistrationType.Singleton)]
  public class SystemEventsManager : ISystemEventsManager
  {
    private readonly ILogger mLogger;
    private readonly Workspace.IWorkspaceService mWorkspaceService;
    private readonly IWindowInteropService mWindowInteropService;
    private readonly IDesignerService mDesignerService;
    private readonly IBackupService mBackupService;
    private readonly IMessageService mMessageService;
    private readonly IWindowManagementService mWindowManagementService;
    private readonly IPauseService mPauseService;
    private string mCurrentWorkspaceFile;
    /// <summary>
    /// Delay in milliseconds before the workspace is reopened after a reconnect.
    /// </summary>
    private const int REMOTE_SESSION_CONNECT_WAIT_TIME = 3000;

    public SystemEventsManager(ILogger logger, Workspace.IWorkspaceService workspaceService, IWindowInteropService windowInteropService, IDesignerService designerService, IBackupService backupService, IMessageService messageService, IWindowManagementService windowManagementService, IPauseService pauseService)
    {
      mLogger = logger;
      mWorkspaceService = workspaceService;
      mWindowInteropService = windowInteropService;
      mDesignerService = designerService;
      mBackupService = backupService;
      mMessageService = messageService;
      mWindowManagementService = windowManagementService;
      mPauseService = pauseService;
    }

    public void Initialize()
    {
      SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
    {
      // Only remote connect and disconnect are handled; other reasons, such as lock or logon, are
      // ignored.
      if (e.Reason == SessionSwitchReason.RemoteDisconnect)
      {
        RemoteSessionDisconnected();
      }
      else if (e.Reason == SessionSwitchReason.RemoteConnect)
      {
        RemoteSessionConnected();
      }
    }

    public void RemoteSessionConnected()
    {
      // Nothing was open at the last disconnect, so there is nothing to reopen.
      if (string.IsNullOrEmpty(mCurrentWorkspaceFile))
      {
        return;
      }
      // The delay goes through the pause service, not Thread.Sleep.
      mPauseService.Sleep(REMOTE_SESSION_CONNECT_WAIT_TIME);
      mWorkspaceService.Open(mCurrentWorkspaceFile);
      mMessageService.ShowMessage($"Remote connection was disconnected.{Environment.NewLine}Your current project was saved to prevent loss of work.");
    }

    public void RemoteSessionDisconnected()
    {
      // Overwritten on every disconnect, even with an empty value, so a reconnect reopens only
      // what was open at the latest disconnect.
      mCurrentWorkspaceFile = mWorkspaceService.WorkspaceFile;
      if (string.IsNullOrEmpty(mCurrentWorkspaceFile))
      {
        return;
      }
      // Backup entire project and tools.
      var workspacePath = Path.GetDirectoryName(mCurrentWorkspaceFile);
      // Backups go in a sibling "Backups" folder: "D:\Work\MyProj\MyProj.ws" gives the project
      // folder "D:\Work\MyProj" and the target "D:\Work\Backups\MyProj".
      var backupDir = Path.Combine(Path.GetDirectoryName(workspacePath), "Backups");
      var backupPath = mBackupService.Backup(workspacePath, Path.Combine(backupDir, Path.GetFileName(workspacePath)), BackupOption.IncludeTools);
      mLogger.LogInformation<SystemEventsManager>(ShellLoggerConsts.SHELL, $"Project was backed up to \"{backupPath}\"");

      // close all other windows besides the main one.
      var mainWindow = mWindowManagementService.GetMainWindow();
      // The backup is made before any window is closed, so if the process is killed below, the
      // backup exists but SaveAll and Close never run.
      mWindowManagementService.GetAllWindows().Where(w => w != mainWindow).ForEach(w =>
      {
        w.Close();
        // some windows (such as the splash window) are not actually closed when Close() is called, so just quit the application if we still see a
        // window after calling close.
        if (w.IsVisible)
        {
          mLogger.LogError<SystemEventsManager>(ShellLoggerConsts.SHELL, $"Robot Studio encountered an unknown error and was closed.");
          System.Diagnostics.Process.GetCurrentProcess().Kill();
        }
      });
      // close any other windows other than the main window
      mWindowInteropService.CloseChildWindows(Process.GetCurrentProcess().Id, mainWindow);

      // save any unsaved changes
      mDesignerService.SaveAll();

      // close the workspace   
      mWorkspaceService.Close();
    }
  }
}
