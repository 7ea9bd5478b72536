/*
 * Opens the autopilot window and remembers its bounds between runs. On the first open, Initialize
 * registers the service as a settings provider, reads back the saved Left, Top, Width and Height,
 * and turns them into start-up property values that ShowWindow hands to the dialog service. Later
 * opens restore and activate the existing window instead. GetSettings supplies the current bounds
 * whenever settings are gathered, and SaveWindowPosition triggers a save. Both open paths end by
 * sending an AutopilotWindowStateMessage with true.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using Torrovio.Core.Shared;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Shared;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Messages;
using Torrovio.Studio.UI.Windows;

namespace Torrovio.Studio.Services
{
    [Registration(RegistrationType.Singleton)]
    public class AutopilotService : IAutopilotService, ISettingsProvider
    {
        private readonly IDIProvider mDIProvider;
        private readonly IAutopilotConfigurationService mAutopilotConfigurationService;
        private readonly IDialogService mDialogService;
        private readonly IWindowManagementService mWindowManagementService;
        private readonly ISettingsManager mSettingsManager;
        private readonly IEventAggregator mEventAggregator;
        private readonly ILogger mLogger;
        /// <summary>
        /// Set by the first Initialize call, so registration and the start-up values are computed
        /// only once per service instance.
        /// </summary>
        private bool mInitialized;
        /// <summary>
        /// Start-up property values for the window, keyed by property name. Initialize fills it at
        /// most once, which is why its Add calls never meet a duplicate key.
        /// </summary>
        private readonly Dictionary<string, object> mWindowProps = new Dictionary<string, object>();
        private const string AUTO_PILOT_WINDOW = nameof(AutopilotWindow);
        protected internal const string LEFT = "Left";
        protected internal const string TOP = "Top";
        protected internal const string WIDTH = "Width";
        protected internal const string HEIGHT = "Height";
        /// <summary>
        /// Pixels taken off the screen width and height to cap the size of a window that is
        /// re-centred because its saved bounds lie off screen.
        /// </summary>
        protected internal const int MARGIN = 100;
        /// <summary>
        /// ShowInTaskbar value read from the window when it was created, put back each time the
        /// existing window is restored.
        /// </summary>
        private bool mShowInTaskbar;

        public AutopilotService(IDIProvider diProvider, IAutopilotConfigurationService autopilotConfigurationService,
            IDialogService dialogService, IWindowManagementService windowManagementService,
            ISettingsManager settingsManager, IEventAggregator eventAggregator, ILogger logger)
        {
            mDIProvider = diProvider;
            mAutopilotConfigurationService = autopilotConfigurationService;
            mDialogService = dialogService;
            mWindowManagementService = windowManagementService;
            mSettingsManager = settingsManager;
            mEventAggregator = eventAggregator;
            mLogger = logger;
        }

        public string Name => AUTO_PILOT_WINDOW;

        public IDictionary<string, object> GetSettings()
        {
            IDictionary<string, object> settings = new Dictionary<string, object>();

            var autopilotWindow = mWindowManagementService.GetWindow<AutopilotWindow>();
            // With no autopilot window open, an empty dictionary is returned and no bounds are
            // reported.
            if (autopilotWindow == null)
            {
                return settings;
            }

            if (autopilotWindow.WindowState == WindowState.Normal)
            {
                settings[LEFT] = autopilotWindow.Left;
                settings[TOP] = autopilotWindow.Top;
                settings[WIDTH] = autopilotWindow.Width;
                settings[HEIGHT] = autopilotWindow.Height;
                return settings;
            }

            // When the window is maximized or minimized, its live bounds are not its normal size,
            // so RestoreBounds is used instead; a window maximized from 800 by 600 reports 800 by
            // 600 rather than the screen size.
            var b = autopilotWindow.RestoreBounds;
            settings[LEFT] = b.Left;
            settings[TOP] = b.Top;
            settings[WIDTH] = b.Width;
            settings[HEIGHT] = b.Height;
            return settings;
        }

        public bool IsEnabled => mAutopilotConfigurationService.IsEnabled;

        public void ShowWindow(bool restore = true)
        {
            var autopilot = mWindowManagementService.GetWindow<AutopilotWindow>();
            if (autopilot == null)
            {
                // Initialize must run before the window is created, because it fills mWindowProps,
                // which the dialog service applies at creation.
                Initialize();
                autopilot = mDialogService.ShowWindow<AutopilotWindow>(null, mDIProvider, null, mWindowProps);
                if (autopilot != null)
                {
                    mShowInTaskbar = autopilot.ShowInTaskbar;
                }   
            }
            else
            {
                // With restore false, an existing window is only brought forward if it is already
                // active, visible and not minimized; otherwise the method returns before the state
                // message is sent.
                if (!restore)
                {
                    if (!autopilot.IsActive || !autopilot.IsVisible || autopilot.WindowState == WindowState.Minimized)
                    {
                        return;
                    }
                } 

                mWindowManagementService.RestoreWindow<AutopilotWindow>();
                mWindowManagementService.ActivateWindow<AutopilotWindow>();
                // Puts back the ShowInTaskbar value captured when the window was first created.
                autopilot.ShowInTaskbar = mShowInTaskbar;
            }
            mLogger.LogDebug<AutopilotService>(ShellLoggerConsts.AUTOPILOT, "Send Autopilot initialization notification");
            mEventAggregator.SendMessage<AutopilotWindowStateMessage>(new AutopilotWindowStateMessage(true));
            mLogger.LogDebug<AutopilotService>(ShellLoggerConsts.AUTOPILOT, "Processed Autopilot initialization notification");
        }

        public void SaveWindowPosition()
        {
            // Builds the current bounds dictionary, then asks the settings manager to save.
            GetSettings();
            mSettingsManager.Save();
        }

        private void Initialize()
        {
            if (mInitialized)
            {
                return;
            }

            // Set before the settings are read, so a missing or incomplete saved record still
            // counts as initialized and is not read again.
            mInitialized = true;

            var settings = mSettingsManager.RegisterProvider(this);
            // If any of the four keys is absent, mWindowProps stays empty and the window opens
            // with its own default placement.
            if (settings == null || !settings.ContainsKey(LEFT) || !settings.ContainsKey(TOP) || !settings.ContainsKey(HEIGHT) ||
                !settings.ContainsKey(WIDTH))
            {
                return;
            }

            // Convert.ToInt32 rounds stored double values to the nearest whole number, with halves
            // going to the even neighbour.
            var left = Convert.ToInt32(settings[LEFT]);
            var top = Convert.ToInt32(settings[TOP]);
            var height = Convert.ToInt32(settings[HEIGHT]);
            var width = Convert.ToInt32(settings[WIDTH]);

            var rc = new System.Drawing.Rectangle(left, top, width, height);
            var screenRectangle = GetScreenRectangle();
            // Saved bounds that overlap the virtual screen at all are reused as they are; for
            // example, 100,50,800,600 on a 1920 by 1080 screen starting at 0,0 opens at exactly
            // that place.
            if (screenRectangle.IntersectsWith(rc))
            {
                mWindowProps.Add("WindowStartupLocation", WindowStartupLocation.Manual);
                mWindowProps.Add(LEFT, left);
                mWindowProps.Add(TOP, top);
                mWindowProps.Add(HEIGHT, height);
                mWindowProps.Add(WIDTH, width);
                return;
            }

            // For off-screen bounds only the size is kept, capped at the screen size minus MARGIN:
            // a saved width of 2500 on a 1920-wide screen becomes 1820, while 800 stays 800.
            var validWidth = Math.Min(width, screenRectangle.Width - MARGIN);
            var validHeight = Math.Min(height, screenRectangle.Height - MARGIN);

            mWindowProps.Add("WindowStartupLocation", WindowStartupLocation.CenterScreen);
            mWindowProps.Add(HEIGHT, validHeight);
            mWindowProps.Add(WIDTH, validWidth);
        }

        /// <summary>
        /// Covers the whole virtual screen spanning all monitors; it is virtual so a subclass can
        /// supply another rectangle.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected virtual System.Drawing.Rectangle GetScreenRectangle()
        {
            return new System.Drawing.Rectangle(
                (int)SystemParameters.VirtualScreenLeft,
                (int)SystemParameters.VirtualScreenTop,
                (int)SystemParameters.VirtualScreenWidth,
                (int)SystemParameters.VirtualScreenHeight);
        }
    }
}
