/*
 * Hosts an autopilot assistant window. InitializeDialog fetches the hosted control from the
 * control service once, and mLoaded makes later calls return early. The four commands forward
 * window actions to services or the event aggregator. Hiding on close sends a window-state message
 * with false, the main-window command reshows the autopilot window only when ShowHide returns
 * true, size or position changes save the window position, and key input is forwarded as a
 * KeyPressMessage.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows.Controls;
using System.Windows.Input;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Messages;

namespace Torrovio.Studio.ViewModels
{
    public class AutopilotViewModel : BindableBase, IDialogInitializer
    {
        private readonly IMainWindowService mMainWindowService;
        private readonly IAutopilotService mAutopilotService;
        private readonly IEventAggregator mEventAggregator;
        private readonly IControlService mControlService;
        private readonly ILogger mLogger;

        /// <summary>
        /// Set once by InitializeDialog, and the setter raises change notification so the view
        /// picks up the control.
        /// </summary>
        private ContentControl mAutopilotControl;
        /// <summary>
        /// Becomes true after the first successful InitializeDialog, so the control is created only
        /// once per instance.
        /// </summary>
        private bool mLoaded;

        [ExcludeFromCodeCoverage]
        public AutopilotViewModel() { }

        public AutopilotViewModel(IDIProvider diProvider, ICommandFactory commandFactory,
            IMainWindowService mainWindowService, IAutopilotService autopilotService,
            IEventAggregator eventAggregator, IControlService controlService, ILogger logger)
            : base(diProvider)
        {
            mMainWindowService = mainWindowService;
            mAutopilotService = autopilotService;
            mEventAggregator = eventAggregator;
            mControlService = controlService;
            mLogger = logger;

            HideOnCloseCommand = commandFactory.CreateCommand(HideOnCloseExecute);
            MainWindowCommand = commandFactory.CreateCommand(MainWindowExecute);
            EnableInputCommand = commandFactory.CreateCommand(EnableInputExecute);
            SizePositionChangedCommand = commandFactory.CreateCommand(SizePositionChangedExecute);
        }

        #region Public Properties

        public ContentControl AutopilotControl
        {
            get { return mAutopilotControl; }
            set
            {
                mAutopilotControl = value;
                RaisePropertyChanged(nameof(AutopilotControl));
            }
        }

        public string Header
        {
            get
            {
                return "Robotics AI Assistant";
            }
        }

        public ICommand HideOnCloseCommand { get; }
        public ICommand MainWindowCommand { get; }
        public ICommand EnableInputCommand { get; }
        public ICommand SizePositionChangedCommand { get; }

        #endregion Public Properties

        /// <summary>
        /// Ignores its argument. Repeat calls return before logging or creating another control.
        /// </summary>
        public void InitializeDialog(object arguments = null)
        {
            if (mLoaded == true)
            {
                return;
            }

            mLogger.LogDebug<AutopilotViewModel>(ShellLoggerConsts.AUTOPILOT, "Starting Autopilot");

            AutopilotControl = mControlService.GetControl<IAutopilotControl>();

            mLoaded = true;
        }

        protected internal void HideOnCloseExecute(object arguments)
        {
            // Sends false on the aggregator rather than closing anything here, so whoever handles
            // AutopilotWindowStateMessage decides how the window hides.
            mEventAggregator.SendMessage(new AutopilotWindowStateMessage(false));
        }

        protected internal void MainWindowExecute(object arguments)
        {
            // The autopilot window is shown again only when ShowHide returns true. Otherwise
            // nothing more happens.
            if (mMainWindowService.ShowHide() == true)
            {
                mAutopilotService.ShowWindow(true);
            }
        }

        protected internal void SizePositionChangedExecute(object arguments)
        {
            mAutopilotService.SaveWindowPosition();
        }

        protected internal void EnableInputExecute(object arguments)
        {
            // A boxed Key passes through, while any other argument, including null, becomes
            // default(Key), which is Key.None.
            mEventAggregator.SendMessage(new KeyPressMessage(arguments as Key? ?? default(Key)));
        }
    }
}
