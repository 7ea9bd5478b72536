/*
 * Creates the debugger tools view on first request and keeps its visibility in step with saved
 * settings and with debugger event subscribers. GetDebuggerToolsView builds the control once, then
 * registers this class as a settings provider so the stored Visibility is applied and later
 * reported back through GetSettings. ShowDebuggerToolsView and the IsVisibleChanged handler tell
 * subscribers when the view opens or collapses. The other methods read mViewControl directly, so
 * GetDebuggerToolsView must have produced a control before they run.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Torrovio.Studio.Shared;
using Torrovio.Shared;
using Torrovio.Core.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.Studio.Services
{
    [Registration(RegistrationType.Singleton, typeof(IDebuggerViewService), typeof(IDebuggerToolsDisplayService))]
    public class DebuggerViewService : IDebuggerViewService, ISettingsProvider, IDebuggerToolsDisplayService
    {
        private readonly IDebuggerToolsViewService mDebuggerToolsViewService;
        private readonly ISettingsManager mSettingsManager;
        private readonly ILogger mLogger;
        /// <summary>
        /// Created lazily; stays null until GetDebuggerToolsView gets a control back from the view
        /// service.
        /// </summary>
        private ContentControl mViewControl;

        /// <summary>
        /// Key under which the view's Visibility is stored; DEBUGGER_TOOLS below is the provider
        /// Name the settings manager sees.
        /// </summary>
        private const string VISIBILITY = "Visibility";
        private const string DEBUGGER_TOOLS = "DebuggerTools";

        public DebuggerViewService(IDebuggerToolsViewService debuggerToolsViewService, ISubscriberService<IDebuggerEvents> subscription, ISettingsManager settingsManager, ILogger logger)
        {
            mDebuggerToolsViewService = debuggerToolsViewService;
            mSettingsManager = settingsManager;
            mLogger = logger;
            Subscription = subscription;
        }

        public ISubscriberService<IDebuggerEvents> Subscription { get; }

        public ContentControl GetDebuggerToolsView()
        {
            // If the view service returns null, nothing is cached and the next call tries again.
            if (mViewControl == null)
            {
                mViewControl = mDebuggerToolsViewService.GetDebuggerToolsView();
                if (mViewControl != null)
                {
                    // Settings are applied before the IsVisibleChanged handler is attached, so
                    // restoring a saved value cannot trigger the collapse notification.
                    UpdateSettings();
                    mViewControl.IsVisibleChanged += ViewControl_IsVisibleChanged;
                }
            }
            return mViewControl;
        }

        public string Name
        {
            get { return DEBUGGER_TOOLS; }
        }

        public IDictionary<string, object> GetSettings()
        {
            return new Dictionary<string, object>
                   {
                       { VISIBILITY, mViewControl.Visibility }
                   };
        }

        public void ShowDebuggerToolsView()
        {
            // Only a collapsed view triggers a change, and subscribers hear about it before
            // Visibility is set. A Hidden or already Visible view is left as it is.
            if (mViewControl.Visibility == Visibility.Collapsed)
            {
                Subscription.Subscribers.ForEach(sub => sub.NotifyDebuggerVisibilityChanging(mViewControl.Visibility, Visibility.Visible));
                mViewControl.Visibility = Visibility.Visible;
            }
        }

        protected internal void ViewControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Reacts only when the view ends up Collapsed, reporting a Visible-to-Collapsed
            // change; Hidden views and views becoming visible send nothing here.
            if(mViewControl.Visibility == Visibility.Collapsed)
            {
                Subscription.Subscribers.ForEach(sub => sub.NotifyDebuggerVisibilityChanging(Visibility.Visible, Visibility.Collapsed));
            }
        }

        protected internal void UpdateSettings()
        {
            // RegisterProvider hands back the stored settings for this provider; a missing
            // dictionary or key leaves the view's current Visibility untouched.
            IDictionary<string, object> settings = mSettingsManager.RegisterProvider(this);
            if (settings == null || !settings.ContainsKey(VISIBILITY))
            {
                return;
            }

            if (settings[VISIBILITY] is Visibility)
            {
                mViewControl.Visibility = (Visibility)settings[VISIBILITY];
            }
            else if (settings[VISIBILITY] is long)
            {
                // Numbers stored as long are narrowed to Visibility's byte base type; for example,
                // 2L becomes Collapsed and 0L becomes Visible.
                mViewControl.Visibility = (Visibility)(byte)System.Convert.ToInt32(settings[VISIBILITY]);
            }           
            else if ((settings[VISIBILITY] is string) && System.Enum.TryParse(settings[VISIBILITY] as string, out Visibility newVisibility))
            {
                mViewControl.Visibility = newVisibility;
            }
            else
            {
                mLogger.LogError<DebuggerViewService>(ShellLoggerConsts.SHELL, "Error: invalid type for Visibility setting");
            }
            
            // A view restored as Visible announces itself to subscribers as a Visible-to-Visible
            // change, even though it was never collapsed.
            if(mViewControl.Visibility==Visibility.Visible)
            {
                Subscription.Subscribers.ForEach(sub => sub.NotifyDebuggerVisibilityChanging(mViewControl.Visibility, Visibility.Visible));
            }
        }
    }
}
