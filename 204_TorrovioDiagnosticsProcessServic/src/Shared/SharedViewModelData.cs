/*
 * Holds state shared by every page of the process-service UI. That state is the list of dump task
 * processes, the output folder and dump mode, and the navigation button flags. OutputDirectory and
 * DumpMode keep no copy of their own, since they read and write straight through to
 * IProcessServiceSettingsService. The process list is an ObservableCollection, and AddProcess and
 * RemoveProcess lock on the collection itself while changing it. The navigation flags raise
 * PropertyChanged only when their value actually changes.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Interfaces;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.ProcessService.Helpers;
using Torrovio.Diagnostics.ProcessService.Services;

namespace Torrovio.Diagnostics.ProcessService.Shared
{
    /// <summary>
    /// Singleton viewmodel data, used to track state across all pages.
    /// </summary>
    internal class SharedViewModelData : BaseNotifyPropertyChanged, ISharedViewModelData, INavigationViewManager
    {
        #region fields

        /// <summary>
        /// CLASS_NAME constant
        /// </summary>
        private const string CLASS_NAME = nameof(SharedViewModelData);

        /// <summary>
        /// SettingsDataService instance
        /// </summary>
        private readonly IProcessServiceSettingsService mProcessServiceSettings;

        /// <summary>
        /// FileLoggerService instance
        /// </summary>
        private readonly IFileLoggerService mFileLoggerService;

        /// <summary>
        /// NavBackCanExecute property
        /// </summary>
        private bool mNavBackCanExecute;

        /// <summary>
        /// NavForwardCanExecute property
        /// </summary>
        private bool mNavForwardCanExecute;
        #endregion

        #region properties

        /// <summary>
        /// DumpTaskProcesses property
        /// </summary>
        /// <value>Type = ObservableCollection&lt;DumpTaskProcess&gt;</value>
        public ObservableCollection<DumpTaskProcess> DumpTaskProcesses { get; } = new ObservableCollection<DumpTaskProcess>();
        #endregion properties

        #region InitializationSection
        /// <summary>
        /// SharedViewModelData Constructor
        /// </summary>
        /// <param name="processServiceSettings">IProcessServiceSettingsService param</param>
        /// <param name="fileLoggerService">IFileLoggerService param</param>
        internal SharedViewModelData(IProcessServiceSettingsService processServiceSettings, IFileLoggerService fileLoggerService)
        {
            mProcessServiceSettings = processServiceSettings;
            mFileLoggerService = fileLoggerService;
        }
        #endregion InitializationSection

        #region OperationalSection

        /// <summary>
        /// OutputDirectory property
        /// </summary>
        /// <value>Type = string</value>
        public string OutputDirectory
        {
            get
            {
                return mProcessServiceSettings.OutputDirectory;
            }
            set
            {
                // Equal values are skipped so the settings service is written only on a change.
                // This property raises no PropertyChanged itself.
                if (mProcessServiceSettings.OutputDirectory == value)
                {
                    return;
                }
                mProcessServiceSettings.OutputDirectory = value;
            }
        }

        /// <summary>
        /// DumpMode property
        /// </summary>
        /// <value>Type = DumpMode</value>
        public DumpMode DumpMode
        {
            get
            {
                return mProcessServiceSettings.DumpMode;
            }
            set
            {
                // Same write-through rule as OutputDirectory: an unchanged mode is not written
                // back to settings.
                if (mProcessServiceSettings.DumpMode == value)
                {
                    return;
                }
                mProcessServiceSettings.DumpMode = value;
            }
        }

        /// <summary>
        /// AddProcess method
        /// </summary>
        /// <param name="dumpTaskProcess">DumpTaskProcess param</param>
        public void AddProcess(DumpTaskProcess dumpTaskProcess)
        {
            // Locking on the collection makes the duplicate check and the add a single step for
            // callers that also use these methods.
            lock (DumpTaskProcesses)
            {
                // A process counts as a duplicate when an entry has the same Id and Name, and
                // adding it again does nothing.
                if (DumpTaskProcesses.Any(proc => proc.Id == dumpTaskProcess.Id && proc.Name == dumpTaskProcess.Name))
                {
                    return;
                }
                DumpTaskProcesses.Add(dumpTaskProcess);
            }
        }

        /// <summary>
        /// RemoveProcess method
        /// </summary>
        /// <param name="dumpTaskProcess">DumpTaskProcess param</param>
        public void RemoveProcess(DumpTaskProcess dumpTaskProcess)
        {
            const string METHOD_NAME = CLASS_NAME + "." + nameof(RemoveProcess) + ":";

            LogCategories logCategory = LogCategories.ProcessService;
            lock(DumpTaskProcesses)
            {
                // IndexOf uses the collection's equality lookup, not the Id-and-Name match used by
                // AddProcess. An item that is not found is logged as an error and nothing is
                // removed.
                int processIndex = DumpTaskProcesses.IndexOf(dumpTaskProcess);
                if(processIndex == -1)
                {
                    mFileLoggerService.Error($"{METHOD_NAME}: Process given with Name:{dumpTaskProcess.Name} and id:{dumpTaskProcess.Id} not found", exception: default,
                                                                              logCategory);
                    return;
                }

                DumpTaskProcesses.RemoveAt(processIndex);
            }
        }

        #endregion OperationalSection

        #region INavigationViewManager impl
        /// <summary>
        /// NavBackCanExecute property
        /// </summary>
        /// <value>Type = bool</value>
        public bool NavBackCanExecute
        {
            get
            {
                return mNavBackCanExecute;
            }
            set
            {
                // PropertyChanged is raised only when the value changes, so setting the same value
                // again sends no notification to bound views.
                if (mNavBackCanExecute != value)
                {
                    mNavBackCanExecute = value;
                    RaisePropertyChanged(nameof(NavBackCanExecute));
                }
            }
        }

        /// <summary>
        /// NavForwardCanExecute property
        /// </summary>
        /// <value>Type = bool</value>
        public bool NavForwardCanExecute
        {
            get
            {
                return mNavForwardCanExecute;
            }
            set
            {
                if (mNavForwardCanExecute != value)
                {
                    mNavForwardCanExecute = value;
                    RaisePropertyChanged(nameof(NavForwardCanExecute));
                }
            }
        }

        #endregion INavigationViewManager impl
    }
}
