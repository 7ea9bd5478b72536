/*
 * Drives a dialog that lists every automation the project model flags as a legacy unit test, asks
 * for confirmation, converts each one through the update service and reports how many failed.
 * InitializeDialog fills Automations. ProceedExecute is pressed twice: first, while IsConfirmation
 * is true, to run the update, and again after completion to close with a true result. Cancel and
 * Close close the window at once when nothing is running. While IsProcessing is true they ask for
 * confirmation and signal the shared cancellation token, which the update loop checks before each
 * automation. The hosting dialog reads CloseWindow and Result.
 */
using Torrovio.Automation.Design;
using Torrovio.Automation.Design.Models;
using Torrovio.Core;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;
using Torrovio.ProjectAnalysis.Services;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Input;
using Torrovio.ProjectAnalysis.Models;

namespace Torrovio.Automation.Design.ViewModels
{
  [Service(typeof(LegacyUnitTestsUpdateViewModel), ServiceType.Transient, SupportedContainers.Design)]
  public class LegacyUnitTestsUpdateViewModel : BindableBase, IDialogResultProvider<bool>, IDialogInitializer
  {
    /// <summary>
    /// Exposed unchanged through Message. CopyExecute also puts it on the clipboard, ahead of the
    /// automation names.
    /// </summary>
    protected internal const string LEGACY_TESTS_UPDATE_MSG = "This process converts automations that are configured as unit tests into unit-testable automations by replacing the \"Test Failed\" and \"Test Succeeded\" blocks with new labels and then connecting those labels to exit points. The system derives the values for the new exit point parameters from the test failed and test succeeded blocks that it replaced.\r\n\r\nNote that the update process does not create unit tests. Instead, you can create unit tests by using the Unit Test designer or from the Test Result dialog after you test the automation.\r\n\r\nThe following is a list of the automations in your project that are configured as unit tests:";
    protected internal const string LEGACY_TESTS_FAILED_TO_UPDATE_MSG = "The following is a list of the automations in your project that are failed to update:";
    /// <summary>
    /// Opened through the process service by OpenLinkExecute.
    /// </summary>
    protected internal const string HELP_LINK = "https://docs.example/bundle/robotic-automation-r25/page/robotic-automation-r25/debugging-2/unit-test-components.html";
    protected internal const string LEGACY_UPDATE_COMPLETED = "Update completed successfully.";
    /// <summary>
    /// Shown by ProcessCloseOrCancel. Answering no leaves the update running and allows the prompt
    /// to be shown again.
    /// </summary>
    protected internal const string CLOSE_UPDATE_WINDOW_PROMPT = "The legacy unit test update is in progress. It must be stopped before you can close the window.\r\n\r\nDo you wish to stop the update?";

    private readonly IWorkspaceIndexService mWorkspaceIndexService;
    private readonly IDesignerIndexService mDesignerIndexService;
    private readonly IFileSupportService mFileSupportService;
    private readonly IClipboardService mClipboardService;
    private readonly IProjectModelService mProjectModelService;
    private readonly ILegacyUnitTestsUpdateService mLegacyUnitTestsUpdateService;
    private readonly IEnhancedMessageService mEnhancedMessageService;
    private readonly IFileService mFileService;
    private readonly IProcessService mProcessService;
    private readonly IProjectInformationService mProjectInformationService;
    private readonly IBackupService mBackupService;
    private readonly IAutomationUIBridge mAutomationUIBridge;
    private LegacyTestAutomationUpdateModel mAutomation;
    /// <summary>
    /// Created once and never replaced, so after one cancel it stays cancelled for this instance's
    /// lifetime. Only the loop in ProceedExecute reads it.
    /// </summary>
    private CancellationTokenSource mCancellationTokenSource = new CancellationTokenSource();
    /// <summary>
    /// Keeps the stop prompt from opening twice. It is cleared only when the user declines, so
    /// after a confirmed stop, later close or cancel requests do nothing.
    /// </summary>
    private bool mIsUpdateCancelInProgress;
    private bool mCloseWindow;
    private bool mIsConfirmation;
    private bool mIsProcessing;
    private bool mIsUpdateCompleted;
    private string mUpdateCompletionMessage;

    public string Message { get; } = LEGACY_TESTS_UPDATE_MSG;
    public ObservableCollection<LegacyTestAutomationUpdateModel> Automations { get; } = new ObservableCollection<LegacyTestAutomationUpdateModel>();

    [ExcludeFromCodeCoverage]
    public LegacyUnitTestsUpdateViewModel()
    {
      // Design-time constructor with one placeholder row. No services or commands are assigned, so
      // the commands stay null.
      Automations = new ObservableCollection<LegacyTestAutomationUpdateModel>()
      {
        new LegacyTestAutomationUpdateModel()
        {
          FileInfo = new FileInformation("Path","id", DesignerType.Automation)
        }
      };
    }

    public LegacyUnitTestsUpdateViewModel(ICommandFactory commandFactory, IWorkspaceIndexService workspaceIndexService, IDesignerIndexService designerIndexService, IFileSupportService fileSupportService, IFileService fileService, IProjectInformationService projectInformationService, IBackupService backupService, IAutomationUIBridge automationUiBridge, IProcessService processService, IClipboardService clipboardService, IProjectModelService projectModelService, ILegacyUnitTestsUpdateService legacyUnitTestsUpdateService, IEnhancedMessageService enhancedMessageService)
    {
      mWorkspaceIndexService = workspaceIndexService;
      mDesignerIndexService = designerIndexService;
      mFileSupportService = fileSupportService;
      mFileService = fileService;
      mProjectInformationService = projectInformationService;
      mBackupService = backupService;
      mAutomationUIBridge = automationUiBridge;
      mProcessService = processService;
      mClipboardService = clipboardService;
      mProjectModelService = projectModelService;
      mLegacyUnitTestsUpdateService = legacyUnitTestsUpdateService;
      mEnhancedMessageService = enhancedMessageService;
      // Proceed can run only when ProceedCanExecute allows it, which is never while an update is
      // processing. The other commands are always enabled.
      ProceedCommand = commandFactory.CreateCommand(new Action<object>(ProceedExecute), new Func<object, bool>(ProceedCanExecute));
      CancelCommand = commandFactory.CreateCommand(new Action<object>(CancelExecute));
      OpenLinkCommand = commandFactory.CreateCommand(new Action<object>(OpenLinkExecute));
      CopyCommand = commandFactory.CreateCommand(new Action<object>(CopyExecute));
      CloseCommand = commandFactory.CreateCommand(new Action<object>(CloseExecute));
    }

    #region IDialogInitializer Members

    /// <summary>
    /// Starts the dialog in the confirmation stage. It takes the ids of automations marked
    /// IsLegacyUnitTest from the project model, looks up each file by the id's string form and
    /// shows it under its file name without extension. Rows are appended to Automations, which is
    /// never cleared here.
    /// </summary>
    public void InitializeDialog(object arguments = null)
    {
      IsConfirmation = true;
      var legacyTests = mProjectModelService.GetProjectModel().Automations.Values.Where(auto => auto.IsLegacyUnitTest).Select(auto => auto.Id).ToList();
      legacyTests.ForEach(autoId =>
      {
        var fileInfo = mWorkspaceIndexService.GetFileById(autoId.ToString());
        // Initialize Automation Models    
        Automations.Add(new LegacyTestAutomationUpdateModel() {
          FileInfo = fileInfo,
          Name = mFileService.GetFileNameWithoutExtension(fileInfo.Path)
        });
      });
    }

    #endregion

    #region IDialogResultProvider Members

    /// <summary>
    /// True only when the dialog is closed after the update has finished. It is false for a cancel,
    /// for a close during the confirmation stage, and after a confirmed stop.
    /// </summary>
    public bool Result { get; private set; }

    #endregion

    public ICommand ProceedCommand { get; }
    public ICommand CancelCommand { get; }
    public ICommand CopyCommand { get; }
    public ICommand CloseCommand { get; }
    public ICommand OpenLinkCommand { get; }

    /// <summary>
    /// True from InitializeDialog until the update starts. ProceedExecute and CloseExecute use it
    /// to tell the confirmation stage from the finished stage.
    /// </summary>
    public bool IsConfirmation
    {
      get => mIsConfirmation;
      set
      {
        mIsConfirmation = value;
        RaisePropertyChanged(nameof(IsConfirmation));
      }
    }

    /// <summary>
    /// Every path that ends the dialog sets this to true. Nothing in this class sets it back to
    /// false.
    /// </summary>
    public bool CloseWindow
    {
      get => mCloseWindow;
      set
      {
        mCloseWindow = value;
        RaisePropertyChanged(nameof(CloseWindow));
      }
    }

    public bool IsProcessing
    {
      get => mIsProcessing;
      set
      {
        mIsProcessing = value;
        RaisePropertyChanged(nameof(IsProcessing));
      }
    }

    public bool IsUpdateCompleted
    {
      get => mIsUpdateCompleted;
      set
      {
        mIsUpdateCompleted = value;
        RaisePropertyChanged(nameof(IsUpdateCompleted));
      }
    }

    /// <summary>
    /// The row the loop is working on. After the loop ends it keeps the last row processed.
    /// </summary>
    public LegacyTestAutomationUpdateModel Automation
    {
      get => mAutomation;
      set
      {
        mAutomation = value;
        RaisePropertyChanged(nameof(Automation));
      }
    }
    
    public string UpdateCompletionMessage
    {
      get => mUpdateCompletionMessage;
      set
      {
        mUpdateCompletionMessage = value;
        RaisePropertyChanged(nameof(UpdateCompletionMessage));
      }
    }

    /// <summary>
    /// In the finished stage this only closes with a true result. Otherwise it closes any open
    /// automation designers, backs up the project folder, suppresses component error display, then
    /// updates each row in order. For example, with three rows where the second fails, the message
    /// becomes "Update completed with 1 failure(s)...".
    /// </summary>
    protected internal void ProceedExecute(object parameter)
    {
      if (!IsConfirmation)
      {
        Result = true;
        CloseWindow = true;
        return;
      }
      IsConfirmation = false;
      IsProcessing = true;
      // Only designers whose file type is Automation are closed. Other designers stay open.
      mDesignerIndexService.GetOpenDesigners()
        .Where(d => mFileSupportService.GetFileType(d.Path) == KnownFileType.Automation)
        .ForEach(d => mDesignerIndexService.CloseDesigner(d.Id));
      // The backup is taken of the folder that contains the project file, before any automation is
      // changed.
      mBackupService.Backup(mFileService.GetDirectoryName(mProjectInformationService.ProjectPath), BackupOption.Auto);
      // The finally block re-enables error display even if the update service throws.
      mAutomationUIBridge.SuppressShowComponentErrors();

      try
      {
        foreach (var automation in Automations)
        {
          // The token is checked before each automation, so an automation already being converted
          // always finishes. On this return the completion summary is skipped, but the finally
          // block still runs.
          if (mCancellationTokenSource.IsCancellationRequested)
          {
            CloseWindow = true;
            return;
          }
          this.Automation = automation;
          // InProgress is set before the call so bound views can show the current row. The
          // service's boolean then decides between Updated and Failed.
          automation.Status = LegacyTestUpdateStatus.InProgress;
          automation.Status = mLegacyUnitTestsUpdateService.UpdateLegacyUnitTest(automation.FileInfo.Id)
            ? LegacyTestUpdateStatus.Updated
            : LegacyTestUpdateStatus.Failed;
        }
      }
      finally
      {
        mAutomationUIBridge.EnableShowComponentErrors();
      }
      // Counts failures after the loop, so rows that were never reached keep their earlier status
      // and are not counted as failed.
      var failedCount = Automations.Count(a => a.Status == LegacyTestUpdateStatus.Failed);
      UpdateCompletionMessage = failedCount > 0
        ? $"Update completed with {failedCount} failure(s). Please check the logs."
        : LEGACY_UPDATE_COMPLETED;
      IsProcessing = false;
      IsUpdateCompleted = true;
    }

    protected internal bool ProceedCanExecute(object parameter)
    {
      return !IsProcessing;
    }

    /// <summary>
    /// When idle this closes with a false result. While processing it goes through the same stop
    /// prompt as CloseExecute.
    /// </summary>
    protected internal void CancelExecute(object parameter)
    {
      if (!IsProcessing)
      {
        Result = false;
        CloseWindow = true;
        return;
      }
      ProcessCloseOrCancel();
    }

    protected internal void OpenLinkExecute(object parameter)
    {
      mProcessService.StartProcess(HELP_LINK);
    }

    protected internal void CloseExecute(object parameter)
    {
      if (!IsProcessing)
      {
        // At the confirmation stage this gives false. After completion IsConfirmation is false, so
        // it gives true.
        Result = !IsConfirmation;
        CloseWindow = true;
        return;
      }
      ProcessCloseOrCancel();
    }

    /// <summary>
    /// Builds clipboard text in this order: a header, the update message, every automation name one
    /// per line, and a failed section only if any row has status Failed. For example, two rows
    /// where "B" failed produce the names A and B, then the failure heading, then B again.
    /// </summary>
    protected internal void CopyExecute(object parameter)
    {
      var clipboardContent = new StringBuilder("Impact statement:");
      // Prefixing the newline puts the message on its own line below the header.
      clipboardContent.AppendLine(Environment.NewLine + Message);
      Automations.ForEach(automation => clipboardContent.AppendLine(automation.Name));

      var failedAutomations = Automations.Where(a => a.Status == LegacyTestUpdateStatus.Failed);

      if (failedAutomations.Any())
      {
        clipboardContent.AppendLine(Environment.NewLine + LEGACY_TESTS_FAILED_TO_UPDATE_MSG);
        failedAutomations.ForEach(a => clipboardContent.AppendLine(a.Name));
      }

      mClipboardService.Copy(clipboardContent.ToString());
    }

    /// <summary>
    /// Asks the user to stop a running update. Confirming only cancels the token and sets Result;
    /// it does not close the window here, because the update loop sets CloseWindow when it next
    /// checks the token.
    /// </summary>
    private void ProcessCloseOrCancel()
    {
      if (mIsUpdateCancelInProgress)
      {
        return;
      }
      mIsUpdateCancelInProgress = true;
      if (!mEnhancedMessageService.ShowMessageConfirmation(CLOSE_UPDATE_WINDOW_PROMPT))
      {
        mIsUpdateCancelInProgress = false;
        return;
      }
      mCancellationTokenSource.Cancel();
      Result = false;
    }
  }
}
