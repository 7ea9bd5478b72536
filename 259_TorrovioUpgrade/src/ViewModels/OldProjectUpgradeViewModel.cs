/*
 * Drives the dialog that copies an older project's folder to a new location. InitializeDialog
 * takes the solution file path and proposes an output folder under the selection dialog's default
 * path. The output-location command lets the user pick a different folder. The upgrade command
 * validates the output folder, copies the solution's folder into it, and fills Result with the
 * path of the copied solution. If the copy fails, the error is logged and the dialog closes
 * without setting that path. The upgrade and close commands end by setting CloseWindow, which
 * raises a change notification.
 */
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Design;
using Torrovio.Shared;
using Torrovio.Upgrade;
using Torrovio.Upgrade.Upgraders;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows.Input;

namespace Torrovio.Upgrade.ViewModels
{
    [Service(typeof(OldProjectUpgradeViewModel))]
    public class OldProjectUpgradeViewModel : InputValidationProviderBindableBase, IDialogResultProvider<OldProjectUpgradeDialogResult>, IDialogInitializer
    {
        #region Constants
        private const string INVALID_PATH_CHARACTERS = "Invalid path characters";
        #endregion
        #region Fields
        private readonly ISelectionDialogService mSelectionDialogService;
        private readonly IFileService mFileService;
        private readonly ILogger mLogger;
        private readonly IDirectoryService mDirectoryService;
        string mSolutionFile;
        string mOutputDirectory;
        bool mCloseWindow;
        #endregion

        #region Constructors
        [ExcludeFromCodeCoverage]
        public OldProjectUpgradeViewModel()
        {
            // With this constructor, the services and commands stay null, and Result starts out
            // confirmed.
            Result.UpgradeConfirmed = true;
        }
        /// <summary>
        /// With this constructor, Result.UpgradeConfirmed stays false until a copy succeeds, so
        /// closing the dialog any other way reports no confirmation.
        /// </summary>
        public OldProjectUpgradeViewModel(ICommandFactory commandFactory, ISelectionDialogService selectionDialogService, IFileService fileService, ILogger logger, IDirectoryService directoryService)
        {
            mSelectionDialogService = selectionDialogService;
            mFileService = fileService;
            mLogger = logger;
            mDirectoryService = directoryService;
            OutputLocationCommand = commandFactory.CreateCommand(OutputLocationExecute);
            UpgradeCommand = commandFactory.CreateCommand(UpgradeExecute);
            CloseCommand = commandFactory.CreateCommand(CloseExecute);
        }
        #endregion

        #region Service methods
        public void InitializeDialog(object arguments = null)
        {
            // A null or non-string argument throws. A blank string is rejected next, with the same
            // exception type.
            if (arguments is not string solutionFile)
            {
                throw new ArgumentNullException("arguments");
            }
            if (string.IsNullOrWhiteSpace(solutionFile))
            {
                throw new ArgumentNullException("arguments");
            }
            SolutionFile = solutionFile;
            // For example, default path D:\Projects and solution C:\Old\App\App.sln give
            // D:\Projects\App.
            OutputDirectory = Path.Combine(mSelectionDialogService.DefaultPath, Path.GetFileNameWithoutExtension(SolutionFile));
        }
        #endregion

        #region Commands
        public ICommand UpgradeCommand
        {
            get;
        }

        protected internal void UpgradeExecute(object parameter)
        {
            // If validation fails, the dialog stays open, with the errors raised on
            // OutputDirectory.
            if (!Validate())
            {
                return;
            }

            // The folder that holds the solution file is the one that gets copied.
            string source = mDirectoryService.GetParentDirectory(SolutionFile);
            // On failure, the error text is logged and the dialog closes with Result unchanged.
            if (!mDirectoryService.CopyDirectory(source, OutputDirectory, true, out string error))
            {
                mLogger.LogError<OldProjectUpgradeViewModel>(StudioLoggerConsts.UPGRADE, "Project upgrade failed: " + error);
                CloseWindow = true;
                return;
            }

            // The copied solution keeps its file name; for example, D:\Projects\App\App.sln.
            string projectPath = mFileService.CombinePaths(OutputDirectory, mFileService.GetFileName(SolutionFile));
            Result.ProjectPath = projectPath;
            // With the service constructor, this is the only place where the upgrade becomes
            // confirmed.
            Result.UpgradeConfirmed = true;
            CloseWindow = true;
        }

        public ICommand CloseCommand
        {
            get;
        }

        protected internal void OutputLocationExecute(object parameter)
        {
            // A cancelled or empty selection keeps the current folder.
            string directory = mSelectionDialogService.GetDirectory("Select output folder");
            if (!string.IsNullOrEmpty(directory))
            {
                OutputDirectory = directory;
            }
        }

        protected internal void CloseExecute(object parameter)
        {
            // Closes the dialog without changing Result.
            CloseWindow = true;
        }

        public ICommand OutputLocationCommand { get; }
        #endregion

        #region Properties
        /// <summary>
        /// Created together with the instance and never replaced, so anyone holding it sees later
        /// changes.
        /// </summary>
        public OldProjectUpgradeDialogResult Result { get; } = new OldProjectUpgradeDialogResult();

        public bool CloseWindow
        {
            get { return mCloseWindow; }
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        public string SolutionFile
        {
            get { return mSolutionFile; }
            set
            {
                mSolutionFile = value;
                RaisePropertyChanged(nameof(SolutionFile));
            }
        }

        public string OutputDirectory
        {
            get { return mOutputDirectory; }
            set
            {
                mOutputDirectory = value;
                RaisePropertyChanged(nameof(OutputDirectory));
            }
        }

        public string Header => "Upgrade Torrovio Project to R25";
        #endregion

        #region Validation
        public override bool Validate()
        {
            // Errors from the previous run are cleared, so only this run's problems show.
            ClearErrors();

            // The solution's folder, compared below against the output folder.
            string projectPath = Path.GetDirectoryName(SolutionFile);
            string outputPath = OutputDirectory;

            if (string.IsNullOrWhiteSpace(OutputDirectory))
            {
                RaiseError(nameof(OutputDirectory), "Field is empty");
                return false;
            }

            // One trailing backslash is dropped, so C:\Old\App\ still matches C:\Old\App. Only the
            // same-folder check uses the trimmed value.
            if (OutputDirectory.EndsWithIgnoreCase(@"\"))
            {
                outputPath = OutputDirectory.Substring(0, OutputDirectory.Length - 1);
            }

            // The comparison ignores case, so c:\old\app and C:\Old\App count as the same folder.
            if (projectPath.Equals(outputPath, StringComparison.OrdinalIgnoreCase))
            {
                RaiseError(nameof(OutputDirectory), "The output directory cannot be the same as the solution directory.");
                return false;
            }

            // GetInvalidPathChars is called again for each character checked.
            if (OutputDirectory.Any(c => mFileService.GetInvalidPathChars().Contains(c)))
            {
                RaiseError(nameof(OutputDirectory), INVALID_PATH_CHARACTERS);
                return false;
            }
            // The base validation runs only after all these checks pass.
            return base.Validate();
        }
        #endregion
    }
}
