/*
 * Backs the dialog that upgrades a legacy solution into a Torrovio project and shows its progress.
 * InitializeDialog must run first with the solution path and main project, and it also proposes an
 * output folder. The upgrade command validates that folder, sets the status to InProgress and runs
 * the upgrade launcher on a background task. Logger events raised during that work are marshalled
 * to the UI thread into LogLines and CurrentStepText. When the launcher returns, the success flag,
 * project path and Complete status are stored and command availability is re-queried. Dispose
 * detaches the logger handlers and disposes the cancellation service.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;

using RaltaRix;
using RaltaRix.Utils.Extensions;

using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Tools.Services;

namespace Torrovio.LegacyUpgrade.Shared.ViewModels;

[Service(typeof(UpgradeViewModel), ServiceType.ManagedSelfCreated, SupportedContainers.All)]
public class UpgradeViewModel : InputValidationProviderBindableBase, IDisposable, IDialogResultProvider<UpgradeDialogResult>, IDialogInitializer
{
    #region Fields

    private readonly IUpgradeLauncher mUpgradeLauncher;

    private readonly ILogFileLauncher mLogFileLauncher;

    private readonly ISelectionDialogService mSelectionDialogService;
    
    private readonly ITaskRunner mTaskRunner;

    private readonly IUIThreadInvoker mUIThreadInvoker;

    private readonly IApplicationInformation mApplicationInformation;

    private readonly IFileService mFileService;

    /// <summary>
    /// Exposed as LogLines; LineWritten fills it through the UI thread invoker, and Dispose clears
    /// it.
    /// </summary>
    private readonly ObservableCollection<string> mLogLines = new();

    /// <summary>
    /// Not readonly because Dispose sets it to null after unsubscribing, which makes a second
    /// Dispose skip the unsubscribe.
    /// </summary>
    private IUpgradeViewLoggerService mUpgradeViewLoggerService;

    private IUpgradeCancellationService mUpgradeCancellationService;

    private string mSolutionFile;

    private string mOutputDirectory;

    private string mCurrentStepText;

    /// <summary>
    /// Starts as Cancel and is switched to Close by InternalUpgrade once the upgrade finishes.
    /// </summary>
    private string mCancelCloseCaption = CANCEL_CAPTION;

    private bool mCloseWindow;

    private bool mOutputPathEnabled = true;

    /// <summary>
    /// Always written through Status so that IsUpgradeComplete stays in step with it.
    /// </summary>
    private UpgradeStatus mStatus;

    private bool mIsUpgradeComplete;

    private string mMainProject;

    private const string CLOSE_CAPTION = "Close";

    private const string CANCEL_CAPTION = "Cancel";

    private const string INVALID_PATH_CHARACTERS = "Invalid path characters";

    #endregion

    #region Properties

    /// <summary>
    /// Filled during the upgrade and by the open-project command: success flag, written project
    /// path and whether to open it.
    /// </summary>
    public UpgradeDialogResult Result { get; } = new();

    #endregion

    #region Constructors

    /// <summary>
    /// Initializes a new instance of the UpgradeViewModel class.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public UpgradeViewModel()
    {
        CancelCloseCaption = CANCEL_CAPTION;
        // Only this constructor sets Success up front; the injected constructor leaves it to
        // InternalUpgrade.
        Result.Success = true;
        Status = UpgradeStatus.NotStarted;
    }

    /// <summary>
    /// Initializes a new instance of the UpgradeViewModel class.
    /// </summary>
    /// <param name="commandFactory">Command service.</param>
    /// <param name="upgradeLauncher">Upgrade launcher service.</param>
    /// <param name="logFileLauncher">Upgrade log launcher.</param>
    /// <param name="selectionDialogService">Directory/Folder selection dialog service.</param>
    /// <param name="taskRunner">Background task runner</param>
    /// <param name="uiThreadInvoker">UI thread invoker.</param>
    /// <param name="applicationInformation">Provides information about this application.</param>
    /// <param name="fileService">File service</param>
    /// <param name="upgradeViewLoggerService">Provides the ability to intercept upgrade logging</param>
    /// <param name="upgradeCancellationService">Service providing cancellation support.</param>
    public UpgradeViewModel(ICommandFactory commandFactory, IUpgradeLauncher upgradeLauncher, ILogFileLauncher logFileLauncher, ISelectionDialogService selectionDialogService, ITaskRunner taskRunner, IUIThreadInvoker uiThreadInvoker, IApplicationInformation applicationInformation, IFileService fileService, IUpgradeViewLoggerService upgradeViewLoggerService, IUpgradeCancellationService upgradeCancellationService)
    {
        mUpgradeLauncher = upgradeLauncher;
        mLogFileLauncher = logFileLauncher;
        mSelectionDialogService = selectionDialogService;
        mTaskRunner = taskRunner;
        mUIThreadInvoker = uiThreadInvoker;
        mApplicationInformation = applicationInformation;
        mFileService = fileService;
        mUpgradeViewLoggerService = upgradeViewLoggerService;
        mUpgradeCancellationService = upgradeCancellationService;

        Status = UpgradeStatus.NotStarted;

        // These handlers are detached again in Dispose, so the view model must be disposed to
        // release its reference from the logger service.
        mUpgradeViewLoggerService.CurrentStepUpdated += CurrentStepUpdated;
        mUpgradeViewLoggerService.LineWritten += LineWritten;

        // The can-execute delegates read Status or Result, so command availability follows the
        // upgrade's progress.
        OutputLocationCommand = commandFactory.CreateCommand(OutputLocationExecute, OutputLocationCanExecute);
        UpgradeCommand = commandFactory.CreateCommand(UpgradeExecute, UpgradeCanExecute);
        OpenLogCommand = commandFactory.CreateCommand(OpenLogExecute);
        OpenProjectCommand = commandFactory.CreateCommand(OpenProjectExecute, OpenProjectCanExecute);
        CloseCommand = commandFactory.CreateCommand(CloseExecute);
        CancelCommand = commandFactory.CreateCommand(CancelExecute, CancelCanExecute);
    }

    #endregion

    #region Methods

    /// <summary>
    /// Takes care of things that need to be disposed.
    /// </summary>
    public void Dispose()
    {
        // The null checks let Dispose run more than once without failing.
        if (mUpgradeViewLoggerService != null)
        {
            mUpgradeViewLoggerService.CurrentStepUpdated -= CurrentStepUpdated;
            mUpgradeViewLoggerService.LineWritten -= LineWritten;
            mUpgradeViewLoggerService = null;
        }

        if (mUpgradeCancellationService != null)
        {
            mUpgradeCancellationService.Dispose();
            mUpgradeCancellationService = null;
        }

        mLogLines.Clear();
    }

    /// <summary>
    /// Initializes the UpgradeViewModel.
    /// </summary>
    /// <param name="arguments">[ solutionFile : Path to the solution file to be upgraded, mainProject: The application/main executing project of the LegacyUpgrade project]</param>
    public void InitializeDialog(object arguments = null)
    {
        // The arguments must be an object array of exactly two non-blank strings, the solution
        // file and then the main project; anything else throws before any property is set, and a
        // non-string item fails its cast.
        if (arguments is not object[] args)
        {
            throw new ArgumentNullException(nameof(arguments));
        }

        if (args.Length != 2)
        {
            throw new ArgumentException("Atleast two arguments must be supplied.", "parameters");
        }

        var solutionFile = (string)args[0];
        var mainProject = (string)args[1];

        if (string.IsNullOrWhiteSpace(solutionFile))
        {
            throw new ArgumentNullException(nameof(arguments));
        }

        if (string.IsNullOrWhiteSpace(mainProject))
        {
            throw new ArgumentNullException(nameof(arguments));
        }

        SolutionFile = solutionFile;
        MainProject = mainProject;
        // Example: a default path D:\Out and the solution C:\src\Foo.sln give D:\Out\Foo.
        OutputDirectory = Path.Combine(mSelectionDialogService.DefaultPath, Path.GetFileNameWithoutExtension(SolutionFile));
    }

    #endregion

    #region Commands

    /// <summary>
    /// Gets the upgrade command.
    /// </summary>
    public ICommand UpgradeCommand { get; }

    /// <summary>
    /// Gets the open log command.
    /// </summary>
    public ICommand OpenLogCommand { get; }

    /// <summary>
    /// Gets the open project command.
    /// </summary>
    public ICommand OpenProjectCommand { get; }

    /// <summary>
    /// Gets the close dialog command.
    /// </summary>
    public ICommand CloseCommand { get; }

    /// <summary>
    /// Gets the Output location select command.
    /// </summary>
    public ICommand OutputLocationCommand { get; }
    
    /// <summary>
    /// Gets the cancel dialog command.
    /// </summary>
    public ICommand CancelCommand { get; }

    #endregion

    /// <summary>
    /// Gets a value representing whether or not the view should close.
    /// </summary>
    public bool CloseWindow
    {
        get
        {
            return mCloseWindow;
        }
        set
        {
            mCloseWindow = value;
            // Raised on every set, even if the value is unchanged.
            RaisePropertyChanged(nameof(CloseWindow));
        }
    }

    public bool OutputPathEnabled
    {
        get
        {
            return mOutputPathEnabled;
        }
        set
        {
            // Set to false when an upgrade starts and never set back to true in this class.
            mOutputPathEnabled = value;
            RaisePropertyChanged(nameof(OutputPathEnabled));
        }
    }

    public bool IsUpgradeComplete
    {
        get
        {
            return mIsUpgradeComplete;
        }

        set
        {
            mIsUpgradeComplete = value;
            RaisePropertyChanged(nameof(IsUpgradeComplete));
        }
    }

    /// <summary>
    /// Text of the Cancel and Close command button.
    /// </summary>
    public string CancelCloseCaption
    {
        get
        {
            return mCancelCloseCaption;
        }
        set
        {
            mCancelCloseCaption = value;
            RaisePropertyChanged(nameof(CancelCloseCaption));
        }
    }

    /// <summary>
    /// Gets or sets the solution to upgrade.
    /// </summary>
    public string SolutionFile
    {
        get
        {
            return mSolutionFile;
        }

        set
        {
            mSolutionFile = value;
            RaisePropertyChanged(nameof(SolutionFile));
        }
    }

    /// <summary>
    /// Gets or sets the directory to output the upgraded solution.
    /// </summary>
    public string OutputDirectory
    {
        get
        {
            return mOutputDirectory;
        }

        set
        {
            mOutputDirectory = value;
            RaisePropertyChanged(nameof(OutputDirectory));
        }
    }

    /// <summary>
    /// Gets or sets if the upgrade should use asset file type.
    /// </summary>
    public bool UseAssets { get; set; }

    /// <summary>
    /// Gets or sets the Main project of LegacyUpgrade project.
    /// </summary>
    public string MainProject
    {
        get
        {
            return mMainProject;
        }

        set
        {
            mMainProject = value;
            RaisePropertyChanged(nameof(MainProject));
        }
    }

    /// <summary>
    /// Gets the title of the Upgrade dialog.
    /// </summary>
    public string Header
    {
        // Built on every read from the application's product name.
        get { return "Upgrade " + mApplicationInformation.ProductName + " solution to Torrovio Project"; }
    }

    /// <summary>
    /// Gets the list of log lines captured during the upgrade process.
    /// </summary>
    public ObservableCollection<string> LogLines => mLogLines;

    /// <summary>
    /// Gets or sets the text of the current step in the upgrade process.
    /// </summary>
    public string CurrentStepText 
    {
        get
        {
            return mCurrentStepText;
        }

        set
        {
            mCurrentStepText = value;
            RaisePropertyChanged(nameof(CurrentStepText));
        }
    }

    /// <summary>
    /// Gets or sets the current status of the upgrade process.
    /// </summary>
    protected internal UpgradeStatus Status
    {
        get
        {
            return mStatus;
        }

        set
        {
            // IsUpgradeComplete is true only for Complete; Status itself raises no change
            // notification.
            mStatus = value;
            //Trigger the change in status.
            IsUpgradeComplete = mStatus.Equals(UpgradeStatus.Complete);
        }
    }

    #region Command Events

    /// <summary>
    /// Upgrades the loaded solution.
    /// </summary>
    [ExcludeFromCodeCoverage]
    protected internal void UpgradeExecute(object parameter)
    {
        // A failed validation leaves the status unchanged and reports its error on
        // OutputDirectory.
        if (!Validate())
        {
            return;
        }

        Status = UpgradeStatus.InProgress;
        OutputPathEnabled = false;

        // The returned task is discarded; completion is signalled only through the state that
        // InternalUpgrade sets.
        _ = mTaskRunner.Run(() => { InternalUpgrade(); });
    }

    /// <summary>
    /// Updates Output Directory details using a folder selection dialog.
    /// </summary>
    protected internal void OutputLocationExecute(object parameter)
    {
        var dir = mSelectionDialogService.GetDirectory("Select output folder");

        // An empty or null result means no folder was chosen, so the current value is kept.
        if (!string.IsNullOrEmpty(dir))
        {
            OutputDirectory = dir;
        }
    }

    /// <summary>
    /// Opens the log file that resulted from the upgrade.
    /// </summary>
    protected internal void OpenLogExecute(object parameter)
    {
        mLogFileLauncher.ShowLog();
    }

    /// <summary>
    /// Closes the dialog.
    /// </summary>
    protected internal void CancelExecute(object parameter)
    {
        // Closes without consulting the cancellation service; CancelCanExecute keeps this disabled
        // while an upgrade runs.
        CloseWindow = true;
    }

    protected internal bool OpenProjectCanExecute(object parameter)
    {
        // Enabled only once Result reports success.
        return Result.Success;
    }

    protected internal void OpenProjectExecute(object parameter)
    {
        // Flags Result so the caller can open ProjectPath after the dialog closes.
        Result.OpenProject = true;
        CloseWindow = true;
    }

    /// <summary>
    /// Closes the upgrading dialog.
    /// </summary>
    protected internal void CloseExecute(object parameter)
    {
        // The service receives a getter rather than a snapshot, so it reads the status at the
        // moment it decides; the window closes only if it returns true.
        if (mUpgradeCancellationService.RequestCancellation(() => Status))
        {
            CloseWindow = true;
        }
    }

    protected internal void InternalUpgrade()
    {
        // Runs on the task runner's thread. The output folder is made absolute, the log window is
        // suppressed and every step is run.
        var upgradeOptions = new UpgradeOptions
        {
            SolutionFile = SolutionFile,
            ProjectDirectory = Path.GetFullPath(OutputDirectory),
            DoNotShowLog = true,
            RunAll = true,
            UseAssets = UseAssets,
            MainProject = MainProject
        };

        // The launcher's return value becomes the dialog's success flag, and the written project
        // file is kept for the open-project command.
        Result.Success = mUpgradeLauncher.PerformUpgrade(upgradeOptions, null, null, false, out var writtenProjFile);
        Result.ProjectPath = writtenProjFile;
        // Setting Complete also sets IsUpgradeComplete to true and re-enables the upgrade and
        // cancel commands.
        Status = UpgradeStatus.Complete;

        CancelCloseCaption = CLOSE_CAPTION;

        // Status changed off the UI thread, so the command requery is scheduled on it to refresh
        // the can-execute states.
        UpdateCommands();
    }

    protected internal void InternalAddLogLine(string line)
    {
        mLogLines.Add(line);
    }

    protected internal bool UpgradeCanExecute(object obj)
    {
        // The upgrade is blocked only while one is running, so it can be started again after
        // Complete.
        return Status != UpgradeStatus.InProgress;
    }

    protected internal bool CancelCanExecute(object obj)
    {
        return Status != UpgradeStatus.InProgress;
    }

    protected internal bool OutputLocationCanExecute(object obj)
    {
        // The output folder can be changed only before the first upgrade starts.
        return Status == UpgradeStatus.NotStarted;
    }

    private void LineWritten(object sender, ConsoleLineEventArgs e)
    {
        // Log lines arrive from the background upgrade work; marshalling keeps changes to the
        // bound collection on the UI thread.
        mUIThreadInvoker.Invoke(() => InternalAddLogLine(e.Line));
    }

    private void CurrentStepUpdated(object sender, ConsoleLineEventArgs e)
    {
        // Marshalled for the same reason as LineWritten, since the step text is bound to the view.
        mUIThreadInvoker.Invoke(() => CurrentStepText = e.Line);
    }

    [ExcludeFromCodeCoverage]
    private void UpdateCommands()
    {
        mUIThreadInvoker.ScheduleInvoke(System.Windows.Input.CommandManager.InvalidateRequerySuggested);
    }
    #endregion Command Events

    #region Validation

    /// <summary>
    /// Validates the current view model.
    /// </summary>
    public override bool Validate()
    {
        // Clears earlier errors first, then stops at the first failing check, so at most one error
        // is reported per call.
        ClearErrors();
        var solutionDirectory = Path.GetDirectoryName(SolutionFile);
        var outputDirectory = OutputDirectory;

        if (string.IsNullOrWhiteSpace(OutputDirectory))
        {
            RaiseError(nameof(OutputDirectory), "Field is empty");
            return false;
        }

        // Only one trailing backslash is trimmed, and only for the comparison below; the later
        // checks still use the original value.
        if (OutputDirectory.EndsWithIgnoreCase("\\"))
        {
            outputDirectory = OutputDirectory.Substring(0, OutputDirectory.Length - 1);
        }

        // Example: the solution C:\src\Foo.sln has the directory C:\src, and an output of C:\src\
        // trims to C:\src and is rejected, even with different letter case.
        if (solutionDirectory.Equals(outputDirectory, StringComparison.OrdinalIgnoreCase))
        {
            RaiseError(nameof(OutputDirectory), "The output directory cannot be the same as the solution directory.");
            return false;
        }

        // Checks every character of the untrimmed path against the file service's list of invalid
        // path characters.
        if (OutputDirectory.Any(c => mFileService.GetInvalidPathChars().Contains(c)))
        {
            RaiseError(nameof(OutputDirectory), INVALID_PATH_CHARACTERS);
            return false;
        }

        // The base validation runs only after all of these checks have passed.
        return base.Validate();
    }
    #endregion

}
