/*
 * Builds the debugger tools view once, restores its saved Visibility and acts as the settings
 * provider that persists that value. After GetDebuggerToolsView succeeds, ShowDebuggerToolsView
 * can reveal a collapsed view and the IsVisibleChanged handler reports collapses, both by
 * notifying every IDebuggerEvents subscriber. GetSettings and the show method read mViewControl
 * directly, so they rely on the view already existing.
 */
using Torrovio.Core.Shared;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Torrovio.Studio.Services
{
  /// <summary>
  /// Implements <see cref="IDebuggerViewService"/>
  /// </summary>
  [Registration(RegistrationType.Singleton, typeof(IDebuggerViewService), typeof(IDebuggerToolsDisplayService))]
  public class DebuggerViewService : IDebuggerViewService, ISettingsProvider, IDebuggerToolsDisplayService
  {
    #region Fields		

    private readonly IDebuggerToolsViewService mDebuggerToolsViewService;
    private readonly ISettingsManager mSettingsManager;
    private readonly ILogger mLogger;
    /// <summary>
    /// Null until the view service returns a control; once set, this class never replaces it.
    /// </summary>
    private ContentControl mViewControl;
    private const string VISIBILITY = "Visibility";
    private const string DEBUGGER_TOOLS = "DebuggerTools";
    #endregion

    #region Constructors

    public DebuggerViewService(IDebuggerToolsViewService debuggerToolsViewService, ISubscriberService<IDebuggerEvents> subscription, ISettingsManager settingsManager, ILogger logger)
    {
      mDebuggerToolsViewService = debuggerToolsViewService;
      mSettingsManager = settingsManager;
      mLogger = logger;
      Subscription = subscription;	  
    }

    #endregion

    #region Properties

    public ISubscriberService<IDebuggerEvents> Subscription { get; }


    // method that returns the debugger tools view if its not created already
    public ContentControl GetDebuggerToolsView()
    {
      if (mViewControl == null)
      {
        // A null result is not cached, so a later call asks the view service again.
        mViewControl = mDebuggerToolsViewService.GetDebuggerToolsView();
        if (mViewControl != null)
        {
          // Saved settings are applied before the handler is attached, so the restore itself never
          // sends a collapse notification.
          UpdateSettings();
          mViewControl.IsVisibleChanged += ViewControl_IsVisibleChanged;
        }
      }
      return mViewControl;
    }


    #endregion

    #region ISettingsProvider
    public string Name => DEBUGGER_TOOLS;

    public IDictionary<string, object> GetSettings()
    {
      // Builds a fresh dictionary on each call holding the view's current Visibility enum value,
      // which UpdateSettings accepts back as a Visibility, a long or a string.
      return new Dictionary<string, object>()
      {
        {VISIBILITY, mViewControl.Visibility }
      };
    }

    #endregion

    #region Methods
    /// <summary>
    /// method that notify the Debugger Visibility by making it visible changing the view control.
    /// </summary>
    public void ShowDebuggerToolsView()
    {      
      if (mViewControl.Visibility == Visibility.Collapsed)
      {        
        // Subscribers receive the old and new values before the view actually changes.
        Subscription.Subscribers.ForEach(sub => sub.NotifyDebuggerVisibilityChanging(mViewControl.Visibility, Visibility.Visible));
        mViewControl.Visibility = Visibility.Visible;
      }
    }

    /// <summary>
    /// method that notify the Debugger Visibility when it is collapsed.
    /// </summary>
    protected internal void ViewControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if(mViewControl.Visibility == Visibility.Collapsed)
      {
        Subscription.Subscribers.ForEach(sub => sub.NotifyDebuggerVisibilityChanging(Visibility.Visible, Visibility.Collapsed));
      }
    }

    /// <summary>
    /// method that updates the debugger tools setting on startup.
    /// </summary>
    protected internal void UpdateSettings()
    {
      // Registering returns any previously stored settings; with none, or without a Visibility
      // key, the view keeps its default.
      var settings = mSettingsManager.RegisterProvider(this);

      if (settings == null || !settings.ContainsKey(VISIBILITY))
        return;

      if (settings[VISIBILITY] is Visibility)
      {
        mViewControl.Visibility = (Visibility)settings[VISIBILITY];
      }
      else if (settings[VISIBILITY] is long)
      {
        // Numeric settings arrive as long and are converted through int to the enum; for example,
        // 1L restores Hidden.
        mViewControl.Visibility = (Visibility)System.Convert.ToInt32(settings[VISIBILITY]);
      }
      else if (settings[VISIBILITY] is string value && System.Enum.TryParse(value, out Visibility visibility))
      {
        mViewControl.Visibility = visibility;
      }
      else
      {
        // An unrecognised value is logged and the view keeps its current Visibility, and the
        // Visible check below still runs.
        mLogger.LogError<DebuggerViewService>(ShellLoggerConsts.SHELL, "Error: invalid type for Visibility setting");
      }
      // Starting with a Visible view reports a Visible-to-Visible change so subscribers learn the
      // view is shown.
      if (mViewControl.Visibility == Visibility.Visible)
      {
        Subscription.Subscribers.ForEach(sub => sub.NotifyDebuggerVisibilityChanging(mViewControl.Visibility, Visibility.Visible));
      }
    }
    #endregion
  }
}
