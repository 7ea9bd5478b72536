/*
 * Turns each dump task process added to the shared collection into a ProcessTask. When the user
 * asks for diagnostics, it runs the whole list through an AsyncTaskController. Three commands
 * drive it: collect starts the run and blocks navigation back, cancel asks the controller to stop,
 * and open-folder shows the output directory. Command availability lives in two bool fields that
 * the CommandHandler lambdas read. The AllTasksCompleted handler resets these fields and asks WPF
 * to re-query them.
 */
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Converters;
using Torrovio.Diagnostics.Common.Interfaces;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.ProcessService.Helpers;
using Torrovio.Diagnostics.ProcessService.Shared;
using Torrovio.Diagnostics.ProcessService.Tasks;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Input;

namespace Torrovio.Diagnostics.ProcessService.ViewModels
{
    public class OutputViewModel : BaseNotifyPropertyChanged
    {
        private const string CLASS_NAME = "OutputViewModel";
        private readonly AsyncTaskController mTaskController;
        private readonly Services.ITaskResultService mTaskResultService;
        private readonly ISharedViewModelData mSharedViewModelData;
        private ObservableCollection<IDiagnosticTask> mDiagnosticTasks;
        /// <summary>
        /// These are plain fields rather than notifying properties, so the UI sees changes only
        /// when CommandManager re-queries CanExecute.
        /// </summary>
        private bool CollectDiagnostics_CanExecute;
        private bool CancelDiagnostics_CanExecute;
        private readonly IFileLoggerService mFileLoggerService;
        private readonly IDIContainer mDiContainer;
        private readonly IApplicationProcessService mApplicationProcessService;

        public ObservableCollection<IDiagnosticTask> DiagnosticTasks
        {
            get
            {
                return mDiagnosticTasks;
            }
            set
            {
                if (mDiagnosticTasks != value)
                {
                    mDiagnosticTasks = value;
                    RaisePropertyChanged(nameof(DiagnosticTasks));
                }
            }
        }

        public ICommand CollectDiagnostics_Command { get; set; }
        public ICommand CancelDiagnostics_Command { get; set; }
        public ICommand OpenOutputFolder_Command { get; set; }

        /// <summary>
        /// Leaves every field and command null, so none of the commands or handlers can be used on
        /// an instance built this way.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public OutputViewModel()
        {
        }

        public OutputViewModel(Common.Services.IProcessService processService, Services.ITaskResultService taskResultService, IDIContainer diContainer, IFileLoggerService fileLoggerService, IApplicationProcessService applicationProcessService)
        {
            mSharedViewModelData = ((ProcessService)processService).GetSharedViewModelData();

            // Tasks are created and dropped only as processes are added to or removed from the
            // shared collection after this subscription.
            mSharedViewModelData.DumpTaskProcesses.CollectionChanged += DumpTaskProcess_Changed;

            mDiagnosticTasks = new ObservableCollection<IDiagnosticTask>();

            mTaskResultService = taskResultService;

            CollectDiagnostics_CanExecute = true;

            CollectDiagnostics_Command = new CommandHandler(CollectDiagnostics, () => CollectDiagnostics_CanExecute);
            CancelDiagnostics_Command = new CommandHandler(CancelDiagnostics, () => CancelDiagnostics_CanExecute);
            OpenOutputFolder_Command = new CommandHandler(OpenOutputFolder, () => true);

            mTaskController = new AsyncTaskController(diContainer);
            // This completion handler is what re-enables collection and navigation after a run.
            mTaskController.AllTasksCompleted += TaskCompleted;

            mFileLoggerService = fileLoggerService;
            mDiContainer = diContainer;
            mApplicationProcessService = applicationProcessService;
        }

        /// <summary>
        /// Does nothing when the task list is empty. Otherwise it disables collect, enables cancel
        /// and blocks navigation back. It then gives the controller a snapshot copy of the tasks,
        /// so later collection changes do not alter the running list.
        /// </summary>
        private void CollectDiagnostics()
        {
            if (DiagnosticTasks.Count == 0)
            {
                return;
            }

            mFileLoggerService.Info($"{CLASS_NAME}: 'Collect Diagnostics' button clicked. There are {DiagnosticTasks.Count} processes to dump");
            CollectDiagnostics_CanExecute = false;
            CancelDiagnostics_CanExecute = true;

            mSharedViewModelData.NavBackCanExecute = false;

            mTaskController.ExecuteTasks(DiagnosticTasks.ToList(), mTaskResultService);
        }

        private void TaskCompleted(object sender, EventArgs e)
        {
            mSharedViewModelData.NavBackCanExecute = true;
            CollectDiagnostics_CanExecute = true;
            CancelDiagnostics_CanExecute = false;
            // The flags are plain fields, so WPF must be told to re-evaluate CanExecute before the
            // buttons update.
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Only disables cancel; collect and navigation are restored by TaskCompleted.
        /// </summary>
        private void CancelDiagnostics()
        {
            CancelDiagnostics_CanExecute = false;
            mTaskController.CancelTasks();
        }

        private void OpenOutputFolder()
        {
            // Shell execution with the "open" verb opens the output directory in the shell;
            // starting it is delegated to the application process service.
            ProcessStartInfo ps = new ProcessStartInfo
            {
                FileName = mSharedViewModelData.OutputDirectory,
                UseShellExecute = true,
                Verb = "open"
            };

            mApplicationProcessService.StartProcess(ps);
        }

        /// <summary>
        /// Adding any task makes collection available again.
        /// </summary>
        private void AddProcessTasks(DumpTaskProcess dumpTaskProcess)
        {
            ProcessTask processTask = new ProcessTask(dumpTaskProcess, mTaskResultService, mDiContainer, mFileLoggerService);
            DiagnosticTasks.Add(processTask);
            CollectDiagnostics_CanExecute = true;
        }

        /// <summary>
        /// Iterates a copy so the bound collection can be modified inside the loop. It removes only
        /// the first ProcessTask whose TaskId equals the process Id, and logs and skips entries of
        /// any other type. Collection is disabled once no tasks remain.
        /// </summary>
        private void RemoveProcessTask(DumpTaskProcess dumpTaskProcess)
        {
            const string METHOD_NAME = "RemoveProcessTask";
            IList<IDiagnosticTask> diagnosticsTasks = DiagnosticTasks.ToList();

            foreach (IDiagnosticTask diagnosticsTask in diagnosticsTasks)
            {
                if (diagnosticsTask is not ProcessTask process)
                {
                    mFileLoggerService.Error(nameof(OutputViewModel) + "." + METHOD_NAME + " - Process task was null when attempting to remove task from collection.");
                    continue;
                }

                if (process.TaskId != dumpTaskProcess.Id)
                {
                    continue;
                }

                DiagnosticTasks.Remove(diagnosticsTask);

                break;
            }

            if (DiagnosticTasks.Count == 0)
            {
                CollectDiagnostics_CanExecute = false;
            }
        }

        private void DumpTaskProcess_Changed(object sender, NotifyCollectionChangedEventArgs args)
        {
            const string METHOD_NAME = "DumpTaskProcess_Changed";

            switch (args.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        foreach (DumpTaskProcess dumpTaskProcess in args.NewItems)
                        {
                            AddProcessTasks(dumpTaskProcess);
                        }

                        break;
                    }

                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (DumpTaskProcess dumpTaskProcess in args.OldItems)
                        {
                            RemoveProcessTask(dumpTaskProcess);
                        }

                        break;
                    }

                default:
                    {
                        // Replace, Move and Reset are only logged and leave DiagnosticTasks
                        // unchanged.
                        mFileLoggerService.Info($"{CLASS_NAME}.{METHOD_NAME} - Action not recognized by Dump Tasks Process Changed action : {args.Action}");
                        break;
                    }
            }
        }
    }
}
