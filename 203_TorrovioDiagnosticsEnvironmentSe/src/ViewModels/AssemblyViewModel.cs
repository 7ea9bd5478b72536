/*
 * Backs the assembly analyzer view. The Analyze command fetches processes from IAnalysisService
 * off the UI thread and fills InjectedProcesses with the result. The selected index decides which
 * process's module results are copied into AnalysisResults, and both a selection change and a new
 * process list rebuild that collection. StatusBarText reports the outcome. The parameterless
 * constructor only seeds a placeholder row for the designer and leaves the services unset.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.EnvironmentService.DataModels;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.EnvironmentService.Interfaces;
using Torrovio.Diagnostics.Common.Services;
using System.Windows.Threading;
using System.Windows.Input;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Diagnostics.EnvironmentService.ViewModels
{
    public class AssemblyViewModel : BaseNotifyPropertyChanged
    {

        private readonly IAnalysisService mAnalysisService;
        private readonly IWpfService mWpfService;
        private readonly IFileLoggerService mFileLoggerService;

        private const string READY  = "Ready...";
        private const string CLASS_NAME  = "AssemblyViewModel";

        private CommandHandler mAnalyzeCommand;
        private CommandHandler mExportResultsCommand;

        /// <summary>
        /// Index into InjectedProcesses; -1 means no process is selected and leaves AnalysisResults
        /// empty.
        /// </summary>
        private int mProcessIndex;
        private string mStatusBarText;

        public ObservableCollection<ProcessAnalysis> InjectedProcesses { get; set; }
        public ObservableCollection<ModuleAnalysisResult> AnalysisResults { get; set; }

        public int SelectedProcessIndex
        {
            get { return mProcessIndex; }
            set
            {
                // Assigning the same index again does nothing, so results are only rebuilt on a
                // real change.
                if (mProcessIndex != value)
                {
                    mProcessIndex = value;
                    RaisePropertyChanged(nameof(SelectedProcessIndex));
                    UpdateAnalysisResults();
                }
            }
        }

        public string StatusBarText
        {
            get { return mStatusBarText; }
            set
            {
                if (mStatusBarText != value)
                {
                    mStatusBarText = value;
                    RaisePropertyChanged(nameof(StatusBarText));
                }
            }
        }

        public CommandHandler AnalyzeCommand
        {
            get
            {
                // The command is created once, on first access. Its can-execute lambda reads
                // AnalyzeCommandCanExecute each time it is evaluated, so toggling the flag changes
                // whether the command reports it can run.
                return mAnalyzeCommand ?? (mAnalyzeCommand = new CommandHandler(FindInjectedProcesses, () => AnalyzeCommandCanExecute));
            }
        }
        public bool AnalyzeCommandCanExecute { get; set; }

        public CommandHandler ExportResultsCommand
        {
            get
            {
                return mExportResultsCommand ?? (mExportResultsCommand = new CommandHandler(ExportResults, () => ExportResultsCommandCanExecute));
            }
        }
        public bool ExportResultsCommandCanExecute { get; set; }

        [ExcludeFromCodeCoverage]
        public AssemblyViewModel()
        {
            InjectedProcesses = new ObservableCollection<ProcessAnalysis>();
            AnalysisResults = new ObservableCollection<ModuleAnalysisResult>();
            InjectedProcesses.Add(new ProcessAnalysis("designerProcess"));
        }

        public AssemblyViewModel(IAnalysisService analysisService, IWpfService wpfService, IFileLoggerService fileLoggerService)
        {
            mAnalysisService = analysisService;
            mWpfService = wpfService;
            mFileLoggerService = fileLoggerService;
            InjectedProcesses = new ObservableCollection<ProcessAnalysis>();
            AnalysisResults = new ObservableCollection<ModuleAnalysisResult>();
            // The backing field starts at 0, so assigning -1 passes the change check, raises the
            // notification and runs UpdateAnalysisResults with the index below zero, which leaves
            // the results empty.
            SelectedProcessIndex = -1;
            AnalyzeCommandCanExecute = true;
            ExportResultsCommandCanExecute = true;
            StatusBarText = READY;
        }

        internal void FindInjectedProcesses()
        {
            // The flag is turned off here and only turned back on in UpdateInjectedProcesses, so
            // the command reports it cannot execute until the search results have been applied.
            AnalyzeCommandCanExecute = false;

            // The calling thread's dispatcher is captured here and handed over with two delegates:
            // the first runs the process search, and the second applies the returned list through
            // UpdateInjectedProcesses.
            mWpfService.AsyncWorkAndUIThreadUpdate(Dispatcher.CurrentDispatcher,
                () =>
                {
                    // Async work to find injected processes
                    return mAnalysisService.FindInjectedProcesses();
                },
                (injectedProcesses) =>
                {
                    // UI thead update for injected processes
                    UpdateInjectedProcesses(injectedProcesses);
                }
            );
        }

        internal void UpdateInjectedProcesses(List<ProcessAnalysis> processes)
        {
            // The old list is always cleared first, so an empty result leaves no stale processes
            // on screen.
            InjectedProcesses.Clear();
            if (processes.Count > 0)
            {
                mFileLoggerService.Debug($"{CLASS_NAME}: Updating collection of injected processes", LogCategories.AssemblyAnalyzer);
                foreach (var process in processes)
                {
                    InjectedProcesses.Add(process);
                }

                // Update the anaylsis results after new injected processes have been returned
                UpdateAnalysisResults();

                // The status reflects the size of the new list; for example, 3 processes produce
                // "Found 3 injected processes". AnalysisResults has just been rebuilt for the
                // selected index, which is left unchanged.
                StatusBarText = $"Found {processes.Count} injected processes";
            }
            else
            {
                mFileLoggerService.Info($"{CLASS_NAME}: There are no injected processes", LogCategories.AssemblyAnalyzer);
                StatusBarText = $"There are no injected processes";
            }
            // Asks WPF to re-evaluate command availability, so the Analyze button can pick up the
            // flag that is restored on the next line.
            CommandManager.InvalidateRequerySuggested();
            AnalyzeCommandCanExecute = true;
        }

        internal void UpdateAnalysisResults()
        {
            AnalysisResults.Clear();
            // With a valid selection, the selected process's own result list is copied item by
            // item into the bound collection instead of replacing the collection object, which
            // raises no property notification.
            if (SelectedProcessIndex >= 0)
            {
                mFileLoggerService.Debug($"{CLASS_NAME}: Updating collection of module analysis results", LogCategories.AssemblyAnalyzer);
                List<ModuleAnalysisResult> analysisResults = InjectedProcesses[SelectedProcessIndex].AnalysisResults;
                foreach (var result in analysisResults)
                {
                    AnalysisResults.Add(result);
                }
            }
        }

        internal void ExportResults()
        {
            // Exporting only updates the status bar and logs a warning; no results are written.
            const string NOT_CURRENTLY_SUPPORTED = "Exporting results is not currently supported";
            StatusBarText = NOT_CURRENTLY_SUPPORTED;
            mFileLoggerService.Warn($"{CLASS_NAME}: {NOT_CURRENTLY_SUPPORTED}", LogCategories.AssemblyAnalyzer);
        }
    }
}
