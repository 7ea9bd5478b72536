/*
 * Backs the process-selection page of the dump wizard. It builds a two-level tree of running
 * processes on a background task, filters it by search text, and keeps a shared list of processes
 * chosen for dumping in step with the tree's selection marks. On each refresh
 * UpdateProcessTreeView prunes exited entries from the shared list, reads the running processes,
 * drops ignored ones and places each under its topmost valid ancestor. Changes to bound
 * collections and properties are marshalled through the WPF service onto the UI thread. Commands
 * from the view add, remove or clear entries and refresh or filter the tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.ProcessService.Helpers;
using Torrovio.Diagnostics.ProcessService.Shared;

namespace Torrovio.Diagnostics.ProcessService.ViewModels
{
    public class ProcessViewModel : BaseNotifyPropertyChanged
    {
        private const string CLASS_NAME = nameof(ProcessViewModel);
        /// <summary>
        /// Search text shorter than this is ignored by both refresh and search, so a one-character
        /// entry leaves the previous filter in place.
        /// </summary>
        private static readonly int MIN_SEARCH_STRING_LENGTH = 2;
        private static readonly string ACCESS_DENIED_PROCESS = "Access Denied";
        /// <summary>
        /// Typing this word, in any case, shows every injected process as well as those whose name
        /// or id match the text.
        /// </summary>
        private static readonly string INJECTED_SEARCH_STRING = "injected";

        /// <summary>
        /// Matched through Any with OrdinalIgnoreCase rather than the set's own lookup, so the
        /// casing of these entries does not matter. Such processes are neither listed nor used as
        /// parents.
        /// </summary>
        private static readonly HashSet<string> ProcessesToIgnore = new HashSet<string>
        {
            "SVCHOST",
            "SPOOLSV",
            "SYSTEM",
            "IDLE",
            "TORROVIO.ROBOT.DIAGNOSTICS",
            "EXPLORER",
            "SIHOST",
            "WININIT",
            "SERVICES",
            "WINSTORE.APP",
            "Cortana"
        };

        /// <summary>
        /// A name starting with either prefix, in any case, is never treated as background even
        /// without a main window.
        /// </summary>
        private static readonly string TORROVIO_PROCESS_START_NAME = "Torrovio";
        private static readonly string RALTARIX_PROCESS_START_NAME = "RaltaRix";
        private readonly ISharedViewModelData mSharedViewModelData;
        private string mSearchText;
        private string mProcessLastRefreshed;
        private bool mIncludeBackgroundProcess;
        private bool mIsUiEnabled;
        /// <summary>
        /// Access-denied result per process id, cached for one refresh so each process is queried
        /// at most once; cleared at the start of every update.
        /// </summary>
        private Dictionary<int, bool> mCheckedProcess;
        private ObservableCollection<ProcessInfo> mAllProcesses;

        private readonly IWpfService mWpfService;
        private readonly IApplicationProcessService mApplicationProcessService;
        private readonly IFileLoggerService mFileLoggerService;

        public ObservableCollection<ProcessInfo> AllProcesses
        {
            get => this.mAllProcesses;
            set
            {
                this.mAllProcesses = value;
                RaisePropertyChanged(nameof(AllProcesses));
            }
        }

        public string SearchText
        {
            get => this.mSearchText;
            set
            {
                this.mSearchText = value;
                RaisePropertyChanged(nameof(SearchText));
            }
        }

        public string ProcessLastRefreshed
        {
            get => this.mProcessLastRefreshed;
            set
            {
                this.mProcessLastRefreshed = value;
                RaisePropertyChanged(nameof(ProcessLastRefreshed));
            }
        }

        public bool IncludeBackgroundProcess
        {
            get => this.mIncludeBackgroundProcess;
            set
            {
                this.mIncludeBackgroundProcess = value;
                RaisePropertyChanged(nameof(IncludeBackgroundProcess));
            }
        }

        public bool IsUiEnabled
        {
            get => this.mIsUiEnabled;
            set
            {
                this.mIsUiEnabled = value;
                RaisePropertyChanged(nameof(IsUiEnabled));
            }
        }

        public ObservableCollection<DumpTaskProcess> SelectedDumpTaskProcesses { get; set; }

        public System.Windows.Input.ICommand SearchTextChangedCommand { get; set; }
        public System.Windows.Input.ICommand RefreshButtonClickedCommand { get; set; }
        public System.Windows.Input.ICommand SelectionChangedCommand { get; set; }
        public System.Windows.Input.ICommand RemoveDumpTaskProcessCommand { get; set; }
        public System.Windows.Input.ICommand AddDumpTaskProcessCommand { get; set; }
        public System.Windows.Input.ICommand ClearAllCommand { get; set; }

        [ExcludeFromCodeCoverage]
        public ProcessViewModel()
        {

        }

        /// <summary>
        /// Requires the concrete ProcessService, since the cast throws for any other
        /// implementation. SelectedDumpTaskProcesses is the shared data's own collection, so the
        /// view binds to the same list this class edits.
        /// </summary>
        public ProcessViewModel(Common.Services.IProcessService processService, IApplicationProcessService applicationProcessService, IWpfService wpfService, IFileLoggerService fileLoggerService)
        {
            this.mSharedViewModelData = ((ProcessService)processService).GetSharedViewModelData();
            this.mApplicationProcessService = applicationProcessService;
            this.mWpfService = wpfService;
            this.mFileLoggerService = fileLoggerService;
            this.mCheckedProcess = new Dictionary<int, bool>();
            this.AllProcesses = new ObservableCollection<ProcessInfo>();
            this.SelectedDumpTaskProcesses = this.mSharedViewModelData.DumpTaskProcesses;
            this.SearchTextChangedCommand = new CommandHandler(SearchTextChanged);
            this.RefreshButtonClickedCommand = new CommandHandler(RefreshButtonClicked);
            this.SelectionChangedCommand = new CommandHandler(TreeViewSelectionChanged);
            this.RemoveDumpTaskProcessCommand = new CommandHandler(RemoveDumpTaskProcess);
            this.AddDumpTaskProcessCommand = new CommandHandler(AddDumpTaskProcess);
            this.ClearAllCommand = new CommandHandler(ClearAll);

            // Only this first load passes true; a manual refresh never auto-selects injected
            // processes.
            Task.Run(() => UpdateProcessTreeView(true));
        }

        /// <summary>
        /// Rebuilds the tree from scratch. The finally block re-enables the UI even when reading
        /// processes throws, and the exception then ends the background task.
        /// </summary>
        private void UpdateProcessTreeView(bool addBackgroundToSelectedTaskProcess)
        {
            this.mWpfService.Invoke(() => IsUiEnabled = false);

            try
            {
                this.mWpfService.Invoke(() => AllProcesses.Clear());
                // Cleared before any lookup so access-denied results from an earlier refresh are
                // not reused for a recycled process id.
                this.mCheckedProcess.Clear();
                // Pruning runs on the UI thread because DumpTaskProcesses is the collection the
                // view shows.
                this.mWpfService.Invoke(RemoveExitedProcess);
                var processes = this.mApplicationProcessService.GetRunningProcesses();

                foreach (var process in processes)
                {
                    if (this.IsIgnorableProcess(process))
                    {
                        continue;
                    }

                    this.AddProcessInfo(process, addBackgroundToSelectedTaskProcess);
                }
                // Sorts only the top-level entries by name; child lists keep the order in which
                // processes were found.
                this.AllProcesses = new ObservableCollection<ProcessInfo>(this.AllProcesses.OrderBy(proc => proc.Name));

                // Re-applies the current search, since the tree was rebuilt from new ProcessInfo
                // objects.
                if (!string.IsNullOrEmpty(this.SearchText) && this.SearchText.Length >= MIN_SEARCH_STRING_LENGTH)
                {
                    this.FilterProcessTree(this.SearchText,
                        this.SearchText.Equals(INJECTED_SEARCH_STRING, StringComparison.OrdinalIgnoreCase));
                }

                // Stamps the current culture's long time pattern, e.g. 14:05:09.
                this.mWpfService.Invoke(() => ProcessLastRefreshed = DateTime.Now.ToString("T"));

            }
            finally
            {
                this.mWpfService.Invoke(() => IsUiEnabled = true);
            }
        }

        private void RemoveExitedProcess()
        {
            // Walks backwards so RemoveAt does not shift entries not yet visited. Surviving
            // entries get their window title and injection flag refreshed from the live process.
            for (int i = this.mSharedViewModelData.DumpTaskProcesses.Count - 1; i >= 0; i--)
            {
                if (!this.mApplicationProcessService.IsProcessRunning(this.mSharedViewModelData.DumpTaskProcesses[i].Id, this.mSharedViewModelData.DumpTaskProcesses[i].Name))
                {
                    this.mSharedViewModelData.DumpTaskProcesses.RemoveAt(i);
                    continue;
                }

                var process = Process.GetProcessById(this.mSharedViewModelData.DumpTaskProcesses[i].Id);
                this.mSharedViewModelData.DumpTaskProcesses[i].WindowTitle = process.MainWindowTitle;
                this.mSharedViewModelData.DumpTaskProcesses[i].IsTorrovioInjected =
                    this.mApplicationProcessService.IsTorrovioInjected(process);
            }
        }

        /// <summary>
        /// Skips a process already in the tree, which happens when it was added earlier as another
        /// process's parent. With a parent found, the process becomes a child of that top-level
        /// node; otherwise it becomes a top-level node. The tree therefore has only two levels,
        /// since every descendant attaches to its topmost valid ancestor.
        /// </summary>
        private void AddProcessInfo(Process process, bool addBackgroundToSelectedProcess)
        {
            var existingProcess = AllProcesses.FirstOrDefault(proc => proc.Id == process.Id && proc.Name == process.ProcessName);

            if (existingProcess != null)
            {
                return;
            }

            var parentProcessInfo = this.GetOrCreateParentProcessInfo(process);
            var childProcessInfo = this.CreateProcessInfo(process, false);

            if (parentProcessInfo == null)
            {
                // Only top-level nodes are tested here; children keep the background flag set at
                // creation.
                childProcessInfo.IsBackgroundProcess = this.IsBackgroundProcess(process);
                this.AddToAllProcessCollection(childProcessInfo);
            }
            else
            {
                this.AddToExistingProcess(parentProcessInfo, childProcessInfo);
            }

            if (addBackgroundToSelectedProcess && childProcessInfo.IsTorrovioInjected)
            {
                this.AddToDumpTaskProcess(childProcessInfo);
            }
        }

        private void AddToAllProcessCollection(ProcessInfo processInfo)
        {
            this.mWpfService.Invoke(() => this.AllProcesses.Add(processInfo));
        }

        private void AddToExistingProcess(ProcessInfo existingProcess, ProcessInfo childProcessToAdd)
        {
            this.mWpfService.Invoke(() => existingProcess.ChildProcesses.Add(childProcessToAdd));
        }

        /// <summary>
        /// Marks the node selected and appends a DumpTaskProcess copy of it, with an empty path
        /// list, to the shared list. For a leaf, the parent from FindParentProcessInfo is added
        /// first through this same method. That parent has children, so the recursion stops after
        /// one level. Whether a repeated add creates a duplicate entry depends on AddProcess.
        /// </summary>
        private void AddToDumpTaskProcess(ProcessInfo processInfo)
        {
            this.mWpfService.Invoke(() => processInfo.IsSelected = true);

            if (processInfo.ChildProcesses.Count == 0)
            {
                // we do not want to add processes with child processes as these selcted processes directly.
                var parentProcessInfo = FindParentProcessInfo(processInfo);
                if (parentProcessInfo != null)
                {
                    AddToDumpTaskProcess(parentProcessInfo);
                    parentProcessInfo.IsSelected = true;
                }
            }

            var processInfoToAdd = new DumpTaskProcess
            {
                Name = processInfo.Name,
                Id = processInfo.Id,
                WindowTitle = processInfo.WindowTitle,
                IsTorrovioInjected = processInfo.IsTorrovioInjected,
                DumpPaths = new List<string>()
            };

            this.mWpfService.Invoke(() => this.mSharedViewModelData.AddProcess(processInfoToAdd));
        }

        /// <summary>
        /// Starts from the immediate parent and returns the highest ancestor that is still valid.
        /// Example: P's parent A and grandparent B are valid, and B's parent is ignored, so
        /// parentProcess moves from A to B and B is returned. Returns null when the immediate
        /// parent is invalid. On an exception it returns the last ancestor reached, and
        /// access-denied failures are not logged.
        /// </summary>
        private Process GetParentProcess(Process process)
        {
            const string METHOD_NAME = nameof(this.GetParentProcess);
            Process parentProcess = null;
            try
            {
                parentProcess = this.mApplicationProcessService.GetParentProcess(process);

                if (!this.IsValidParentProcess(parentProcess))
                {
                    return null;
                }

                var ancestor = parentProcess;
                while (ancestor != null)
                {
                    // Asks for the parent of the latest accepted ancestor, since parentProcess
                    // moves up on every pass.
                    ancestor = this.mApplicationProcessService.GetParentProcess(parentProcess);
                    if (!this.IsValidParentProcess(ancestor))
                    {
                        break;
                    }

                    parentProcess = ancestor;
                }
            }
            catch (Exception e)
            {
                if (!this.mApplicationProcessService.IsAccessDeniedException(e))
                {
                    this.mFileLoggerService.Warn(
                        $"{CLASS_NAME}.{METHOD_NAME}: Failure getting parent process:{process.ProcessName} with id:{process.Id}",
                        LogCategories.Process);
                    this.mFileLoggerService.Error(e, LogCategories.Process);
                }
            }

            return parentProcess;
        }

        /// <summary>
        /// Access-denied processes get a placeholder title and are flagged background, without
        /// reading their window, counters or injection state. IsSelected is restored from the
        /// shared list, so selections survive a refresh.
        /// </summary>
        private ProcessInfo CreateProcessInfo(Process process, bool isBackground)
        {
            var processInfo = new ProcessInfo()
            {
                Name = process.ProcessName,
                Id = process.Id
            };

            if (this.IsAccessDeniedProcess(process))
            {
                processInfo.WindowTitle = ACCESS_DENIED_PROCESS;
                processInfo.IsBackgroundProcess = true;
            }
            else
            {
                processInfo.WindowTitle = process.MainWindowTitle;
                processInfo.CPU = this.GetProcessCPU(process);
                processInfo.HandleCount = process.HandleCount;
                processInfo.Memory = process.WorkingSet64;
                processInfo.IsTorrovioInjected = this.mApplicationProcessService.IsTorrovioInjected(process);
                processInfo.IsBackgroundProcess = isBackground;
            }

            if (this.IsProcessAlreadySelected(processInfo))
            {
                processInfo.IsSelected = true;
            }

            return processInfo;
        }

        /// <summary>
        /// Memoizes IsAccessDenied in mCheckedProcess; the ContainsKey check keeps Add from
        /// throwing on a repeated id.
        /// </summary>
        private bool IsAccessDeniedProcess(Process process)
        {
            if (this.mCheckedProcess.ContainsKey(process.Id))
            {
                return this.mCheckedProcess[process.Id];
            }

            var accessDenied = this.mApplicationProcessService.IsAccessDenied(process);

            this.mCheckedProcess.Add(process.Id, accessDenied);

            return accessDenied;
        }

        /// <summary>
        /// Returns null when the process has no valid parent. An ancestor already in the tree is
        /// reused. Otherwise a new top-level node is created for it, with its background flag
        /// computed, and appended before the child is attached.
        /// </summary>
        private ProcessInfo GetOrCreateParentProcessInfo(Process process)
        {
            var parentProcess = this.GetParentProcess(process);

            if (parentProcess == null)
            {
                return null;
            }

            var parentProcessInfo =
                AllProcesses.FirstOrDefault(currentInfo =>
                    currentInfo.Id == parentProcess.Id && currentInfo.Name == parentProcess.ProcessName);
            
            if (parentProcessInfo != null)
            {
                return parentProcessInfo;
            }

            var parentInfo = CreateProcessInfo(parentProcess, this.IsBackgroundProcess(parentProcess));

            this.AddToAllProcessCollection(parentInfo);

            return parentInfo;
        }

        /// <summary>
        /// Searches only the direct children of top-level nodes, which covers the whole two-level
        /// tree. Matching uses ProcessInfo.Equals, and a top-level node yields null.
        /// </summary>
        private ProcessInfo FindParentProcessInfo(ProcessInfo childProcess)
        {
            foreach (ProcessInfo info in AllProcesses)
            {
                if (info.ChildProcesses.Any(proc => this.IsProcessInfoMatch(proc, childProcess)))
                {
                    return info;
                }
            }

            return null;
        }

        /// <summary>
        /// Matches name and id against top-level nodes and their children. Logs at info level and
        /// returns null when the process is no longer in the tree, e.g. after a refresh dropped it.
        /// </summary>
        private ProcessInfo GetMatchingProcessInfo(DumpTaskProcess dumpTaskProcess)
        {
            const string METHOD_NAME = nameof(this.GetMatchingProcessInfo);
            foreach (ProcessInfo info in AllProcesses)
            {
                if (this.IsProcessInfoMatch(info, dumpTaskProcess))
                {
                    return info;
                }

                foreach (ProcessInfo childProcess in info.ChildProcesses)
                {
                    if (this.IsProcessInfoMatch(childProcess, dumpTaskProcess))
                    {
                        return childProcess;
                    }
                }
            }

            this.mFileLoggerService.Info(
                $"{CLASS_NAME}.{METHOD_NAME}: Failed to find matching process info for process {dumpTaskProcess.Name} pid: {dumpTaskProcess.Id}",
                LogCategories.Process);

            return null;
        }

        /// <summary>
        /// A process counts as background when it has no main window and its name starts with
        /// neither prefix; e.g. a windowless RaltaRixAgent is not background. Any exception yields
        /// false, and access-denied errors are logged only as a warning.
        /// </summary>
        private bool IsBackgroundProcess(Process process)
        {
            const string METHOD_NAME = nameof(this.IsBackgroundProcess);

            bool isBackgroundProcess = false;
            try
            {
                if (process.MainWindowHandle == IntPtr.Zero &&
                    !process.ProcessName.StartsWith(TORROVIO_PROCESS_START_NAME, StringComparison.OrdinalIgnoreCase) &&
                    !process.ProcessName.StartsWith(RALTARIX_PROCESS_START_NAME, StringComparison.OrdinalIgnoreCase))
                {
                    isBackgroundProcess = true;
                }
            }
            catch (Exception e)
            {
                if (this.mApplicationProcessService.IsAccessDeniedException(e))
                {
                    this.mFileLoggerService.Warn($"{nameof(ProcessViewModel)}.{METHOD_NAME}: Access Denied when attempting to adding process.");
                }
                else
                {
                    this.mFileLoggerService.Warn(
                        $"{CLASS_NAME}.{METHOD_NAME}: Failure adding process:{process.ProcessName} with id:{process.Id}",
                        LogCategories.Process);
                    this.mFileLoggerService.Error(e, LogCategories.Process);
                }
            }

            return isBackgroundProcess;
        }

        private bool IsIgnorableProcess(Process process)
        {
            bool ignore =
                ProcessesToIgnore.Any(ex =>
                    string.Equals(ex, process.ProcessName, StringComparison.OrdinalIgnoreCase));
            return ignore;
        }

        /// <summary>
        /// Identity is id plus name, so a recycled id under a different name is not treated as
        /// selected.
        /// </summary>
        private bool IsProcessAlreadySelected(ProcessInfo processInfo)
        {
            return this.mSharedViewModelData.DumpTaskProcesses.Any(proc =>
                proc.Id == processInfo.Id && proc.Name == processInfo.Name);
        }

        private bool IsProcessInfoMatch(ProcessInfo processInfo1, ProcessInfo processInfo2)
        {
            return processInfo1.Equals(processInfo2);
        }

        private bool IsProcessInfoMatch(ProcessInfo processInfo, DumpTaskProcess takProcess)
        {
            return processInfo.Name == takProcess.Name && processInfo.Id == takProcess.Id;
        }

        /// <summary>
        /// A valid parent exists, is accessible and is not on the ignore list. The access check
        /// goes through the per-refresh cache.
        /// </summary>
        private bool IsValidParentProcess(Process process)
        {
            // we can perform onlt hand managed check, as we will not have access 
            // to .net management calls if we do not have access to the processes
            if (process == null)
            {
                return false;
            }

            var accessDenied = this.IsAccessDeniedProcess(process);
            if (accessDenied)
            {
                // no need to get parents of access denied processes.
                return false;
            }

            return !this.IsIgnorableProcess(process);
        }

        /// <summary>
        /// Sets the <see cref="ProcessInfo.IsMatch"/> property of the given <see cref="ProcessInfo"/> instance based on whether it matches the given search criteria.
        /// </summary>
        /// <param name="info">The <see cref="ProcessInfo"/> instance to set the <see cref="ProcessInfo.IsMatch"/> property of.</param>
        /// <param name="searchText">The search text to use when checking if the <see cref="ProcessInfo"/> instance matches.</param>
        /// <param name="checkForInjected">Whether or not to check if the <see cref="ProcessInfo"/> instance is injected with Torrovio.</param>
        /// <returns>Whether or not the <see cref="ProcessInfo"/> instance matches the given search text and/or is injected.</returns>
        private bool SetIsMatch(ProcessInfo info, string searchText, bool checkForInjected)
        {
            // if we are searching for injected processes and this process is injected we neeed to show it. we do not need to check further
            if (checkForInjected && info.IsTorrovioInjected)
            {
                if (!info.IsMatch)
                    info.IsMatch = true;
                return true;
            }

            // we will need to check the pid/name of the current processInfo
            if (info.IsProcessMatch(searchText))
            {
                if (!info.IsMatch)
                    info.IsMatch = true;
                return true;
            }

            // Reached only when neither the injected check nor IsProcessMatch succeeds.
            info.IsMatch = false;
            return false;
        }

        /// <summary>
        /// Ensures that all <see cref="ProcessInfo"/> instances in the <see cref="AllProcesses"/> collection are visible by setting their <see cref="ProcessInfo.IsMatch"/> property to <c>true</c>.
        /// </summary>
        private void EnsureAllProcessInfoVisible()
        {
            foreach (ProcessInfo processInfo in AllProcesses)
            {
                if (!processInfo.IsMatch)
                    processInfo.IsMatch = true;

                foreach (ProcessInfo childProcess in processInfo.ChildProcesses)
                {
                    if (!childProcess.IsMatch)
                        childProcess.IsMatch = true;
                }
            }
        }

        /// <summary>
        /// A top-level node is shown when it matches or any child matches; children are shown or
        /// hidden one by one. Example: searching "no" with parent "devenv" and child "node" keeps
        /// devenv visible through node, while devenv's non-matching children are hidden.
        /// </summary>
        private void FilterProcessTree(string searchText, bool checkInjected)
        {
            foreach (ProcessInfo processInfo in AllProcesses)
            {
                this.SetIsMatch(processInfo, searchText, checkInjected);

                bool hasMatchingChildren = false;
                foreach (ProcessInfo childProcess in processInfo.ChildProcesses)
                {
                    // SetIsMatch runs for every child whatever the flag holds, so each child's
                    // visibility is updated.
                    if (this.SetIsMatch(childProcess, searchText, checkInjected) && !hasMatchingChildren)
                    {
                        hasMatchingChildren = true;
                    }
                }

                // we need to show the children if there are matching children.
                if (hasMatchingChildren)
                {
                    processInfo.IsMatch = true;
                }
            }
        }

        private int GetProcessCPU(Process process)
        {
            return 0;
        }

        /// <summary>
        /// A parameter that is not a ProcessInfo is logged and ignored.
        /// </summary>
        private void AddDumpTaskProcess(object selectedProcess)
        {
            const string METHOD_NAME = nameof(this.AddDumpTaskProcess);
            if (!(selectedProcess is ProcessInfo processInfo))
            {
                this.mFileLoggerService.Warn($"{nameof(ProcessViewModel)}.{METHOD_NAME}: process info found null for selected info.", LogCategories.Process);
                return;
            }

            this.AddToDumpTaskProcess(processInfo);
        }

        /// <summary>
        /// Empty text makes every node visible and then stops at the length check. One character
        /// changes nothing; only two or more characters filter.
        /// </summary>
        private void SearchTextChanged()
        {
            if (string.IsNullOrEmpty(SearchText))
            {
                this.EnsureAllProcessInfoVisible();
            }

            if (SearchText.Length < MIN_SEARCH_STRING_LENGTH)
            {
                return;
            }

            this.FilterProcessTree(SearchText,
                this.SearchText.Equals(INJECTED_SEARCH_STRING, StringComparison.OrdinalIgnoreCase));
        }

        private void RefreshButtonClicked()
        {
            Task.Run(() => UpdateProcessTreeView(false));
        }

        /// <summary>
        /// A wrong parameter type throws, unlike in the add and selection handlers. Removal from
        /// the shared list comes before the tree lookup, so the entry is gone even when no matching
        /// node is found and only an error is logged.
        /// </summary>
        private void RemoveDumpTaskProcess(object processToRemove)
        {
            const string METHOD_NAME = CLASS_NAME + "." + nameof(RemoveDumpTaskProcess);

            var dumpTaskProcess = processToRemove as DumpTaskProcess;
            if (dumpTaskProcess == null)
            {
                throw new ApplicationException("Expected type " + nameof(DumpTaskProcess) + ", but received " + (processToRemove?.GetType().ToString() ?? "null"));
            }

            // remove from shared list
            this.mSharedViewModelData.RemoveProcess(dumpTaskProcess);

            // try to find the matching process info and unselect it
            var matchingProcessInfo = this.GetMatchingProcessInfo(dumpTaskProcess);
            if (matchingProcessInfo == null)
            {
                this.mFileLoggerService.Error(($"{METHOD_NAME}: Process info not found for dump task process with Name:{dumpTaskProcess.Name} and id:{dumpTaskProcess.Id}"), null, LogCategories.Process);
                return;
            }

            matchingProcessInfo.IsSelected = false;
        }

        /// <summary>
        /// Adds the chosen node and each of its direct children. Choosing a leaf also adds its
        /// parent through AddToDumpTaskProcess.
        /// </summary>
        private void TreeViewSelectionChanged(object selectedProcessInfo)
        {
            const string METHOD_NAME = nameof(this.TreeViewSelectionChanged);
            if (!(selectedProcessInfo is ProcessInfo processInfo))
            {
                this.mFileLoggerService.Warn($"{nameof(ProcessViewModel)}.{METHOD_NAME}: process info found null for selected info.", LogCategories.Process);
                return;
            }

            // adding the parent
            this.AddToDumpTaskProcess(processInfo);

            foreach (ProcessInfo childProcess in processInfo.ChildProcesses)
            {
                this.AddToDumpTaskProcess(childProcess);
            }
        }

        /// <summary>
        /// Each pass removes the first entry through RemoveDumpTaskProcess, so its tree node is
        /// unselected too. The loop relies on RemoveProcess taking that entry out of
        /// DumpTaskProcesses; otherwise it never ends.
        /// </summary>
        private void ClearAll()
        {
            while (this.mSharedViewModelData.DumpTaskProcesses.Count > 0)
            {
                RemoveDumpTaskProcess(this.mSharedViewModelData.DumpTaskProcesses.First());
            }
        }
    }
}
