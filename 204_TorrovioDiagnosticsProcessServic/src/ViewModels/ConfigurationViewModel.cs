/*
 * Builds the per-process dump-mode choices for the configuration screen and keeps a synthetic "All
 * Processes" entry consistent with them. The constructor wraps the shared dump task processes in
 * ProcessDumpModeOption items and places the all entry first. It also subscribes to the shared
 * collection, so later additions and removals update DumpModeOptions. Each option writes its
 * DumpMode straight into its DumpTaskProcess, so a combo box change lands on that process object
 * itself. After any add, remove or selection, ShouldAllProcessOptionBeAvailable decides whether
 * the all entry is enabled and may align its mode with the processes.
 */
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Converters;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.ProcessService.Helpers;
using Torrovio.Diagnostics.ProcessService.Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Input;

namespace Torrovio.Diagnostics.ProcessService.ViewModels
{
    public class ConfigurationViewModel : BaseNotifyPropertyChanged
    {
        /// <summary>
        /// Wraps one DumpTaskProcess for a combo box row. DumpMode is read and written on the
        /// wrapped process rather than held here, while IsAvailable is kept on this object.
        /// </summary>
        public class ProcessDumpModeOption : BaseNotifyPropertyChanged
        {
            private bool mIsAvailable;
            private readonly DumpTaskProcess mDumpTaskProcess;
            private string mProcessInformation;
            private const int WINDOW_TITLE_MAX_LENGTH = 80;

            /// <summary>
            /// Built on first read and then cached. The all-processes entry shows only its name,
            /// because its process is created without a window title. Other entries show "Name (Id)
            /// Title", e.g. "test1 (1234) test window title", with titles cut to their first 80
            /// characters.
            /// </summary>
            public string ProcessInformation
            {
                get
                {
                    if (string.IsNullOrEmpty(mProcessInformation))
                    {
                        if (mDumpTaskProcess.Id == ALL_PROCESS_ID)
                        {
                            mProcessInformation = mDumpTaskProcess.Name;
                        }
                        else
                        {
                            string windowTitle = mDumpTaskProcess.WindowTitle;

                            if (windowTitle.Length > WINDOW_TITLE_MAX_LENGTH)
                            {
                                windowTitle = windowTitle.Substring(0, WINDOW_TITLE_MAX_LENGTH);
                            }

                            mProcessInformation = $"{mDumpTaskProcess.Name} " +
                                $"({mDumpTaskProcess.Id}) {windowTitle}";
                        }
                    }

                    return mProcessInformation;
                }
            }

            public DumpMode DumpMode
            {
                get
                {
                    return mDumpTaskProcess.DumpMode;
                }
                set
                {
                    // Raises PropertyChanged only on a real change, so ComboBoxSelectionChanged
                    // reassigning the all entry's own mode to itself does nothing.
                    if (mDumpTaskProcess.DumpMode != value)
                    {
                        mDumpTaskProcess.DumpMode = value;
                        RaisePropertyChanged(nameof(DumpMode));
                    }
                }
            }

            public bool IsAvailable
            {
                get
                {
                    return mIsAvailable;
                }
                set
                {
                    if (mIsAvailable != value)
                    {
                        mIsAvailable = value;
                        RaisePropertyChanged(nameof(IsAvailable));
                    }
                }
            }

            public int PID => mDumpTaskProcess.Id;

            public ProcessDumpModeOption(DumpTaskProcess dumpTaskProcess, bool isAvailable)
            {
                mDumpTaskProcess = dumpTaskProcess;
                mIsAvailable = isAvailable;
            }
        }

        /// <summary>
        /// Supplies the display name and description of one supported DumpMode, both read through
        /// this object's own EnumToStringConverter on every access.
        /// </summary>
        public class DumpModeInformation
        {
            private readonly DumpMode mDumpMode;
            public string Name
            {
                get
                {
                    return mEnumToStringConverter.GetDisplayName(mDumpMode);
                }
            }

            public string Description
            {
                get
                {
                    return mEnumToStringConverter.GetDescription(mDumpMode);
                }
            }

            private readonly EnumToStringConverter mEnumToStringConverter = new EnumToStringConverter();

            public DumpModeInformation(DumpMode dumpMode)
            {
                mDumpMode = dumpMode;
            }
        }

        private const string CLASS_NAME = "ConfigurationViewModel";
        private const string ALL_PROCESS_NAME = "All Processes";
        /// <summary>
        /// Id given to the synthetic all-processes DumpTaskProcess; ProcessInformation checks it to
        /// choose that entry's label.
        /// </summary>
        private const int ALL_PROCESS_ID = -2;
        private readonly ISharedViewModelData mSharedViewModelData;
        private readonly IFileLoggerService mFileLoggerService;
        private ProcessDumpModeOption mAllProcessDumpModeOption;
        public ICommand SelectOutputPathCommand { get; }
        public ICommand ComboBoxSelectionChangedCommand { get; }
        public ObservableCollection<ProcessDumpModeOption> DumpModeOptions { get; }
        public ObservableCollection<DumpModeInformation> DumpModeInformations { get; }
        /// <summary>
        /// Only these two modes are offered, and both constructors fill DumpModeInformations from
        /// this list.
        /// </summary>
        public List<DumpMode> SupportedDumpModes { get; } = new List<DumpMode>
        {
            DumpMode.DumpNow,
            DumpMode.DumpOnCrash
        };

        /// <summary>
        /// The value is stored on the shared view model data, not on this object;
        /// OutputViewModel.OpenOutputFolder reads OutputDirectory from its shared data.
        /// </summary>
        public string OutputDirectory
        {
            get
            {
                return mSharedViewModelData.OutputDirectory;
            }
            set
            {
                if (mSharedViewModelData.OutputDirectory != value)
                {
                    mSharedViewModelData.OutputDirectory = value;
                    RaisePropertyChanged(nameof(OutputDirectory));
                }
            }
        }

        /// <summary>
        /// Fills two fixed sample options and the mode descriptions only. No shared data, logger or
        /// commands are set, so the event handlers and commands cannot run on an instance built
        /// this way.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public ConfigurationViewModel()
        {
            DumpModeOptions = new ObservableCollection<ProcessDumpModeOption>();

            DumpTaskProcess dumpTaskProcess1 = new DumpTaskProcess
            {
                DumpMode = DumpMode.DumpNow,
                Id = 1234,
                IsTorrovioInjected = true,
                Name = "test1",
                WindowTitle = "test window title"
            };

            DumpTaskProcess dumpTaskProcess2 = new DumpTaskProcess
            {
                DumpMode = DumpMode.DumpNow,
                Id = 1234,
                IsTorrovioInjected = true,
                Name = "test2",
                WindowTitle = "test window title second"
            };

            DumpModeOptions.Add(new ProcessDumpModeOption(dumpTaskProcess1, true));
            DumpModeOptions.Add(new ProcessDumpModeOption(dumpTaskProcess2, true));

            DumpModeInformations = new ObservableCollection<DumpModeInformation>();

            foreach (DumpMode dumpMode in SupportedDumpModes)
            {
                DumpModeInformations.Add(new DumpModeInformation(dumpMode));
            }
        }

        public ConfigurationViewModel(Common.Services.IProcessService processService, IFileLoggerService fileLoggerService)
        {
            // The cast requires the concrete ProcessService; any other IProcessService
            // implementation throws InvalidCastException here.
            mSharedViewModelData = ((ProcessService)processService).GetSharedViewModelData();
            mFileLoggerService = fileLoggerService;

            DumpModeOptions = new ObservableCollection<ProcessDumpModeOption>();

            // The all entry starts from the shared default DumpMode and is created unavailable.
            // Its availability is recomputed only after a later add, remove or selection.
            DumpTaskProcess allDumpTaskProcess = new DumpTaskProcess
            {
                DumpMode = mSharedViewModelData.DumpMode,
                DumpPaths = new List<string>(),
                IsTorrovioInjected = false,
                Name = ALL_PROCESS_NAME,
                Id = ALL_PROCESS_ID
            };

            mAllProcessDumpModeOption = new ProcessDumpModeOption(allDumpTaskProcess, false);

            // Added before any process, so it is always the first option;
            // ShouldAllProcessOptionBeAvailable counts it as part of DumpModeOptions.
            DumpModeOptions.Add(mAllProcessDumpModeOption);

            // Subscribes before copying the current processes. Existing processes keep their own
            // DumpMode, unlike processes that arrive through the handler.
            mSharedViewModelData.DumpTaskProcesses.CollectionChanged += SelectedDumpTaskProcess_CollectionChanged;

            foreach (DumpTaskProcess dumpTaskProcess in mSharedViewModelData.DumpTaskProcesses)
            {
                DumpModeOptions.Add(new ProcessDumpModeOption(dumpTaskProcess, true));
            }

            DumpModeInformations = new ObservableCollection<DumpModeInformation>();

            foreach (DumpMode dumpMode in SupportedDumpModes)
            {
                DumpModeInformations.Add(new DumpModeInformation(dumpMode));
            }

            SelectOutputPathCommand = new CommandHandler(SelectOutputPath);
            ComboBoxSelectionChangedCommand = new CommandHandler(ComboBoxSelectionChanged);
        }

        private void AddDumpModeOptions(ProcessDumpModeOption processDumpModeOption)
        {
            DumpModeOptions.Add(processDumpModeOption);
            mAllProcessDumpModeOption.IsAvailable = ShouldAllProcessOptionBeAvailable();
        }

        /// <summary>
        /// Once only the all entry and one process remain, the all entry takes that process's mode
        /// so that it mirrors the single process.
        /// </summary>
        private void RemoveDumpModeOptions(ProcessDumpModeOption processDumpModeOption)
        {
            DumpModeOptions.Remove(processDumpModeOption);

            if (DumpModeOptions.Count == 2)
            {
                mAllProcessDumpModeOption.DumpMode = DumpModeOptions.First(mode => !mode.Equals(mAllProcessDumpModeOption)).DumpMode;
            }

            mAllProcessDumpModeOption.IsAvailable = ShouldAllProcessOptionBeAvailable();
        }

        /// <summary>
        /// Returns false while there are fewer than two processes. Otherwise it collects the
        /// options whose mode differs from the all entry; the all entry never differs from itself,
        /// so a count of zero means every process already matches. A count of Count - 1 means every
        /// process differs, and the all entry then adopts the first differing mode. For example,
        /// All=DumpNow with P1=P2=DumpOnCrash gives 2 of 3, so All becomes DumpOnCrash and is
        /// available. A mix such as P1=DumpNow, P2=DumpOnCrash gives 1 and leaves it unavailable.
        /// </summary>
        private bool ShouldAllProcessOptionBeAvailable()
        {
            if (DumpModeOptions.Count <= 2)
            {
                return false;
            }

            List<ProcessDumpModeOption> modesExcludingAllOption = DumpModeOptions.Where(mode => mode.DumpMode != mAllProcessDumpModeOption.DumpMode).ToList();

            if (modesExcludingAllOption.Count == 0)
            {
                return true;
            }

            if (modesExcludingAllOption.Count == DumpModeOptions.Count - 1)
            {
                mAllProcessDumpModeOption.DumpMode = modesExcludingAllOption[0].DumpMode;
                return true;
            }

            return false;
        }

        private void SelectedDumpTaskProcess_CollectionChanged(object dumpTaskProcessCollection, NotifyCollectionChangedEventArgs e)
        {
            const string METHOD_NAME = "ConfigurationViewModel.SelectedDumpTaskProcess_CollectionChanged";

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    {
                        foreach (DumpTaskProcess newDumpTaskProcess in e.NewItems)
                        {
                            // A new process is set to the all entry's current mode before it is
                            // wrapped, so it arrives already in line with that choice.
                            newDumpTaskProcess.DumpMode = mAllProcessDumpModeOption.DumpMode;

                            AddDumpModeOptions(new ProcessDumpModeOption(newDumpTaskProcess, true));
                        }

                        break;
                    }

                case NotifyCollectionChangedAction.Remove:
                    {
                        foreach (DumpTaskProcess oldDumpTaskProcess in e.OldItems)
                        {
                            // Matches the removed process to its option by PID; First throws
                            // InvalidOperationException if no option has that id.
                            ProcessDumpModeOption processDumpModeOption = DumpModeOptions.First(d => d.PID == oldDumpTaskProcess.Id);

                            RemoveDumpModeOptions(processDumpModeOption);
                        }

                        break;
                    }

                default:
                    {
                        // Replace, Move and Reset are only logged, so DumpModeOptions is not
                        // updated for them.
                        mFileLoggerService.Debug($"{CLASS_NAME}.{METHOD_NAME}: Unused collection action: {e.Action}");
                        break;
                    }
            }
        }

        /// <summary>
        /// The chosen folder goes through the OutputDirectory setter, which updates the shared
        /// value and raises PropertyChanged. Cancelling the dialog leaves the value unchanged.
        /// </summary>
        private void SelectOutputPath()
        {
            using (var folderDialog = new FolderBrowserDialog())
            {
                if (folderDialog.ShowDialog() == DialogResult.OK)
                {
                    OutputDirectory = folderDialog.SelectedPath;
                }
            }
        }

        /// <summary>
        /// Expects the option whose mode was just changed. Picking the all entry pushes its mode to
        /// every option, including itself, where it is a no-op. Picking a process while only one
        /// process is present makes the all entry mirror it. In every process case, availability is
        /// then recomputed.
        /// </summary>
        private void ComboBoxSelectionChanged(object selectedDumpMode)
        {
            const string METHOD_NAME = "ConfigurationViewModel.ComboBoxSelectionChanged";

            if (selectedDumpMode is not ProcessDumpModeOption selectedOption)
            {
                // Throws when the command parameter is anything other than a
                // ProcessDumpModeOption, including null.
                throw new ArgumentException($"{METHOD_NAME}: {selectedDumpMode} is not a valid combo box type");
            }

            if (selectedOption == mAllProcessDumpModeOption)
            {
                foreach (ProcessDumpModeOption dumpMode in DumpModeOptions)
                {
                    dumpMode.DumpMode = selectedOption.DumpMode;
                }
            }
            else
            {
                if (DumpModeOptions.Count == 2)
                {
                    mAllProcessDumpModeOption.DumpMode = selectedOption.DumpMode;
                }

                mAllProcessDumpModeOption.IsAvailable = ShouldAllProcessOptionBeAvailable();
            }
        }
    }
}
