/*
 * Opens the AI call tracker window, keeping at most one: if the window manager already holds an
 * AICallTrackerWindow it is restored, otherwise the dialog service shows a new one.
 */
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;
using System.Windows;
using Torrovio.Autopilot.Design.Views;

namespace Torrovio.Autopilot.Design.Services
{
    [Service(typeof(IAICallTrackerService), ServiceType.SingletonSupportingReset)]
    public class AICallTrackerService(IDialogService dialogService, IWindowManagementService windowManagementService) : IAICallTrackerService
    {
        private readonly IDialogService mDialogService = dialogService;
        private readonly IWindowManagementService mWindowManagementService = windowManagementService;

        public void ShowWindow()
        {
            // Checking first keeps repeated calls from opening a second tracker window.
            if (mWindowManagementService.GetWindow<AICallTrackerWindow>() is not null)
            {
                mWindowManagementService.RestoreWindow<AICallTrackerWindow>();
                return;
            }

            mDialogService.ShowWindow<AICallTrackerWindow>();
        }
    }
}
