/*
 * Drives one notification window. InitializeDialog takes the NotificationModel and, when
 * ShowMilliseconds is positive, schedules a timed close, while CloseCommand closes on user
 * request. Closing happens in two steps under mCloseLock: Hide is set at once, then after
 * CLOSE_DELAY the timer sets CloseWindow. Only a close requested by the user runs
 * ManualCloseAction.
 */
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Notifications.Models;
using Torrovio.RaltaRix;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Input;

namespace Torrovio.Notifications.ViewModels
{
    [Service(typeof(NotificationViewModel), ServiceType.Design)]
    public class NotificationViewModel : BindableBase, IDialogInitializer
    {
        private NotificationModel mModel;

        private bool mHide;
        private bool mCloseWindow;
        private readonly object mCloseLock = new object();
        private readonly ITimerService mTimerService;
        private const int CLOSE_DELAY = 200;

        /// <summary>
        /// Supplies a sample message only; no timer service or CloseCommand is set.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public NotificationViewModel()
        {
            Model = new NotificationModel() { Message = "Test message.", };
        }

        public NotificationViewModel(ICommandFactory commandFactory, ITimerService timerService)
        {
            mTimerService = timerService;
            CloseCommand = commandFactory.CreateCommand(CloseCommandExecute, null);
        }

        public void InitializeDialog(object arguments = null)
        {
            Model = arguments as NotificationModel;
            if (Model == null)
                throw new ArgumentNullException("arguments must provide a notification model.");
            // Zero, as sent for close-action notifications, schedules nothing, so the window stays
            // open until CloseCommand runs.
            if (Model.ShowMilliseconds > 0)
                mTimerService.RunDelayedAction(() => CloseNotification(false), Model.ShowMilliseconds);
        }

        public NotificationModel Model
        {
            get => mModel;
            set
            {
                mModel = value;
                RaisePropertyChanged(nameof(Model));
            }
        }

        public bool Hide
        {
            get => mHide;
            set
            {
                mHide = value;
                RaisePropertyChanged(nameof(Hide));
            }
        }

        public bool CloseWindow
        {
            get => mCloseWindow;
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        public ICommand CloseCommand { get; }

        internal protected void CloseCommandExecute(object parameter)
        {
            CloseNotification(true);
        }

        /// <summary>
        /// Hide is the once-only flag: the timed close and a click can both arrive, and whichever
        /// comes first wins, so the close action runs only if the user closed first.
        /// </summary>
        internal protected void CloseNotification(bool runCloseAction)
        {
            lock (mCloseLock)
            {
                if (Hide)
                    return;

                Hide = true;

                mTimerService.RunDelayedAction(() => {
                    lock (mCloseLock)
                    {
                        if (CloseWindow)
                            return;

                        // Example: a click before a 5000 ms timer fires runs ManualCloseAction 200
                        // ms later; the later timer call then finds Hide set and returns.
                        if (runCloseAction)
                            Model.ManualCloseAction?.Invoke();

                        CloseWindow = true;
                    }
                },
                CLOSE_DELAY);
            }
        }


    }
}
