/*
 * Fills the shared process list with the processes reported as injected, while a modal progress
 * window shows status. The scan runs on a background task. Each new DumpTaskProcess, and the final
 * window close, are handed to the WPF service's Invoke.
 */
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.UI.Progress;
using Torrovio.Diagnostics.Common.ViewModels;
using Torrovio.Diagnostics.ProcessService.Helpers;
using Torrovio.Diagnostics.ProcessService.Shared;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace Torrovio.Diagnostics.ProcessService.ViewModels
{
    public class ProcessSelectionViewModel : ProgressWindowContentBase
    {
        private readonly ISharedViewModelData mSharedViewModelData;
        private ProgressWindow mProgressWindow;
        private readonly IApplicationProcessService mApplicationProcessService;
        private readonly IWpfService mWpfService;

        public ProcessSelectionViewModel(Common.Services.IProcessService processService, IApplicationProcessService applicationProcessService, IWpfService wpfService)
        {
            mSharedViewModelData = ((ProcessService)processService).GetSharedViewModelData();
            mApplicationProcessService = applicationProcessService;
            mWpfService = wpfService;
        }

        /// <summary>
        /// The window reference must be stored before the background task starts, because both the
        /// success and failure paths close it. ShowDialog then blocks until that close. Any
        /// exception from the scan is swallowed and only closes the window.
        /// </summary>
        public void StartProcessSelection(ProgressWindow progressWindow)
        {
            mProgressWindow = progressWindow;

            Task.Run(() =>
            {
                try
                {
                    AddInjectedProcess();
                }
                catch (System.Exception)
                {
                    CloseProgressWindow();
                }
            });

            mProgressWindow.ShowDialog();
        }

        private void AddInjectedProcess()
        {
            ProgressText = "Retrieving Injected Processes";
            List<Common.Interfaces.IInjectedProcess> injectedProcesses = mApplicationProcessService.GetInjectedProcesses();
            ProgressText = $"Found {injectedProcesses.Count} process with torrovio injected";

            if (injectedProcesses.Count > 0)
            {
                ProgressState = 20;
                // The remaining 80 percent is split evenly with integer division. For example, 3
                // processes get 26 each and reach 98, and the final assignment below lifts the
                // value to 100. With no processes, the value is set straight to 100.
                int eachProcessProgress = (100 - ProgressState) / injectedProcesses.Count;

                foreach (Common.Interfaces.IInjectedProcess injectedProcess in injectedProcesses)
                {
                    AddProcess(injectedProcess);
                    ProgressText = "Added " + injectedProcess.ProcessName + " as injected process.";
                    ProgressState += eachProcessProgress;
                }
            }

            // finalize to complete
            ProgressState = 100;
            ProgressText = "Process Retrieval Complete";
            CloseProgressWindow();
        }

        private void AddProcess(Common.Interfaces.IInjectedProcess process)
        {
            // Each process starts with the shared default DumpMode and an empty DumpPaths list.
            DumpTaskProcess processToAdd = new DumpTaskProcess
            {
                DumpMode = mSharedViewModelData.DumpMode,
                DumpPaths = new List<string>(),
                Id = process.ProcessId,
                IsTorrovioInjected = true,
                Name = process.ProcessName,
                WindowTitle = process.Process.MainWindowTitle
            };

            // The shared collection is changed through the WPF service's Invoke rather than
            // directly from the background task.
            mWpfService.Invoke(() => mSharedViewModelData.AddProcess(processToAdd));
        }

        private void CloseProgressWindow()
        {
            mWpfService.Invoke(() => mProgressWindow.Close());
        }
    }
}
