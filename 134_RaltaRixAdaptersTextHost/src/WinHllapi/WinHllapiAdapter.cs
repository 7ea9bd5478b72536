/*
 * Runs a text adapter over a WinHLLAPI DLL, and can start or find the emulator window before the
 * text session connects. StartAdapter picks one of three paths from WindowStartupConfig. With no
 * enabled config it starts the base adapter at once. For an Autopilot-created adapter with missing
 * rules, it launches the emulator, waits for its window and copies that window's title and class
 * into the rules. Otherwise it launches the emulator if a path is given, then waits for a
 * WindowCreationMonitor to call OnWindowFound, which finishes the base start. Once started, the
 * adapter subscribes to WinHllapiSessionManager.SessionDestroyed and registers its session, so the
 * manager can stop it later. mEmulatorProcess and mWindowCreationMonitor are shared between the
 * start path, OnWindowFound and Stop, which closes or kills the process and clears both.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Runtime.CompilerServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Design.Editors;
using RaltaRix.Adapters.Text;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.Utilities;
using RaltaRix.Adapters.Text.WinHllapi;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.Models;
using RaltaRix.Adapters.Windows.WindowMonitor;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Services;
using RaltaRix.TypeManagement;
using RaltaRix.Utils.Extensions;

#endregion Using Directives

namespace RaltaRix.Adapters.Text.Host.WinHllapi
{
    /// <summary>
    /// The WinHLLAPIAdapter class is the base class for creating
    /// WinHLLAPI adapters. To use the WinHLLAPI adapter, simply
    /// set the DllName and SessionId properties.
    /// </summary>
    [ToolboxBitmap(typeof(TextAdapter))]
    public class WinHllapiAdapter : TextAdapter, IInterrogationAvailability, IWindowFinderAdapter
    {
        /// <summary>
        /// Error returned by ValidateProperty when no session is chosen and the adapter is not
        /// monitoring events.
        /// </summary>
        private const string SESSION_CANNOT_BE_NONE = "SessionID cannot be 'None'";
        /// <summary>
        /// Error returned by ValidateProperty when a session is chosen while the adapter monitors
        /// events; the two settings exclude each other.
        /// </summary>
        private const string CANNOT_MONITOR_EVENTS_AND_AUTOMATE = "Session ID and MonitorEventsMode cannot both be set. Please create a separate adapter for monitoring events.";
        /// <summary>
        /// Reason given by CanInterrogate for an adapter that monitors events.
        /// </summary>
        private const string CANNOT_INTERROGATE_MONITORING_ADAPTER = "A text adapter configured to monitor events cannot be interrogated.  Please create a separate adapter for automation.";
        /// <summary>
        /// Filter for the DllName file browse prompt in RequiredProperty, written as
        /// description|pattern pairs.
        /// </summary>
        public const string FILE_FILTER = "DLL Files (*.dll)|*.dll|All files (*.*)|*.*";

        /// <summary>
        /// Backing field for SessionID; OnStarted converts it through int to char when registering
        /// with the session manager.
        /// </summary>
        private HostSessionId mSessionID;
        protected string mDllName;
        /// <summary>
        /// Copied onto each session by CreateSession when the session is made; the setter does not
        /// update an existing session.
        /// </summary>
        private bool mShowWinhllapiHostWindow;
        protected ApiType mApiType;
        protected int mCodePage;
        protected bool mShowHiddenFields;
        protected bool mEnhancedHllapi;

        /// <summary>
        /// Both flags default to true.
        /// </summary>
        protected bool mUseExtendedFunctions = true;
        protected bool mSerializeWinhllapiAccess = true;

        #region Constructor

        public WinHllapiAdapter()
        {
            // Makes the runtime value agree with DefaultValue(true); the attribute alone does not
            // set the value, it only tells the designer which value need not be serialized.
            DoWinHllapiCleanupOnShutdown = true;
        }

        #endregion Constructor

        #region Properties

        /// <summary>
        /// Determines the Win HLLAPI Session ID
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MemberVisibility(MemberVisibilityLevel.SUBCLASSES)]
        [Category("Terminal")]
        [Torrovio.RaltaRix.PropertyViewerFilter("Main", false)]
        public virtual HostSessionId SessionID
        {
            get { return mSessionID; }
            set { mSessionID = value; }
        }

        [Description("Allow de-registering from WinHLLAPI implementation on" +
                     " shutdown. For some emulators (Reflection) this must be" +
                     " set to False when supporting multiple sessions.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [DefaultValue(true)]
        [MemberVisibility(MemberVisibilityLevel.HIDDEN)]
        [Category("Terminal")]
        public virtual bool DoWinHllapiCleanupOnShutdown { get; set; }

        /// <summary>
        /// True when Autopilot made the adapter: its host window rules may then be filled in later.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsCreatedByAutopilot { get; set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MemberVisibility(MemberVisibilityLevel.HIDDEN)]
        [Category("Terminal")]
        public virtual bool UseExtendedFunctions
        {
            get { return mUseExtendedFunctions; }
            set { mUseExtendedFunctions = value; }
        }

        /// <summary>
        /// get/set the DllName property.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Editor("RaltaRix.Adapters.Design.Editors.DllFileNameEditor, RaltaRix.Adapters.Design", typeof (UITypeEditor))]
        [MemberVisibility(MemberVisibilityLevel.CLASS)]
        [Category("Terminal")]
        [Torrovio.RaltaRix.PropertyViewerFilter("Main", false)]
        [RequiredProperty("I can't find a path for '{0}'. Will you find it for me?", ResponseMessage = "Added '{0}' application path.", InputType = RequiredPropertyInputType.FileBrowse, FileFilter = FILE_FILTER)]
        public string DllName
        {
            get { return mDllName; }
            set { mDllName = value; }
        }

        /// <summary>
        /// Prefix for the method names written into trace messages.
        /// </summary>
        const string CLASS_NAME = "WinHllapiAdapter";

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MemberVisibility(MemberVisibilityLevel.HIDDEN)]
        [Category("Terminal")]
        public bool ShowWinhllapiHostWindow
        {
            get { return mShowWinhllapiHostWindow; }
            set { mShowWinhllapiHostWindow = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MemberVisibility(MemberVisibilityLevel.HIDDEN)]
        [Description("Determines whether multithreaded access to the WinHllapi function is permitted." +
        "  This should only be set with the direction of RaltaRix support.")]
        [Category("Terminal")]
        public virtual bool SerializeWinhllapiAccess
        {
            get { return mSerializeWinhllapiAccess; }
            set { mSerializeWinhllapiAccess = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MemberVisibility(MemberVisibilityLevel.HIDDEN)]
        [Description("Sets the high level language API used to communicate with the specified DLL.")]
        [Category("Terminal")]
        public virtual ApiType ApiType
        {
            get { return mApiType; }
            set { mApiType = value; }
        }

        /// <summary>
        /// Defaults to 0 through its field; the property grid shows it through CodePageConverter.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.HIDDEN)]
        [Description("Sets the code page conversion table for the language. " +
                     "May be left blank.")]
        [TypeConverter(typeof (CodePageConverter))]
        [Category("Terminal")]
        [Torrovio.RaltaRix.PropertyViewerFilter("Main", false)]
        public virtual int CodePage
        {
            get { return mCodePage; }
            set { mCodePage = value; }
        }

        /// <summary>
        /// Controls whether hidden fields are shown during interrogation and runtime
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MemberVisibility(MemberVisibilityLevel.HIDDEN)]
        [Description("Controls whether hidden fields are shown during interrogation and runtime")]
        [Category("Terminal")]
        public virtual bool ShowHiddenFields
        {
            get { return mShowHiddenFields; }
            set
            {
                // The change is measured before assigning, so the trace and the session
                // notification happen only on a real change; setting the same value again does
                // nothing visible.
                var changed = value != mShowHiddenFields;
                if (changed)
                {
                    Diagnostic.TraceVerbose(TraceCategory.TEXT,
                                            string.Format("ShowHiddenFields: Old = {0}, New = {1}",
                                                          mShowHiddenFields,
                                                          value));
                }
                mShowHiddenFields = value;

                // Only a live WinHllapiSession is told to refresh its hidden-field handling; with
                // no session, or a session of another type, the new flag is only stored.
                if (changed && mSession != null)
                {
                    var winhllapiSession = mSession as WinHllapiSession;
                    if (winhllapiSession != null)
                    {
                        winhllapiSession.NotifyHiddenFieldsChanged();
                    }
                }
            }
        }

        /// <summary>
        /// Controls whether or not to use the enhanced Hllapi interface
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MemberVisibility(MemberVisibilityLevel.HIDDEN)]
        [Description("Controls whether or not to use the enhanced Hllapi interface. Most emulators use the standard " +
                     "Hllapi interface.")]
        [Category("Terminal")]
        public virtual bool EnhancedHllapi
        {
            get { return mEnhancedHllapi; }
            set { mEnhancedHllapi = value; }
        }

        /// <summary>
        /// Directly copy text to screen or set cursor position followed by SendKey to update text
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MemberVisibility(MemberVisibilityLevel.HIDDEN)]
        [Browsable(true)]
        [Description("Directly copy text to screen or set cursor position followed by SendKey to update text.")]
        [Category("Terminal")]
        public override bool SetRegionTextWithSendKey { get; set; }
        #region Start and stop properties

        /// <summary>
        /// The host window process start configuration
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MemberVisibility(MemberVisibilityLevel.HIDDEN)]
        [Browsable(true)]
        [Category("Start and stop")]
        [Description("Defines a process to start and monitors for a window before attempting to connect the " +
                     "Text application session.")]
        [Editor("Torrovio.Applications.Design.UI.Editors.WindowStartupConfigEditor, Torrovio.Applications.Design", typeof (UITypeEditor))]
        [TypeConverter(typeof(ProcessIdentifierModelConverter))]
        [Torrovio.RaltaRix.PropertyViewerFilter("Main", false)]
        public ProcessIdentifierModel WindowStartupConfig { get; set; }

        #endregion Start and stop properties

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Called when the runtime host has completed all initial deserialization and
        /// constructor logic for the target object. This still must occur prior
        /// to Start in the shell.
        /// </summary>
        /// <param name="sender"></param>
        public override void OnInitializationComplete(object sender)
        {
            // The base runs first, then the adapter subscribes to runtime events; both must happen
            // before Start.
            base.OnInitializationComplete(sender);
            WinHllapiSessionManager.SubscribeToRuntimeEvents(this);
        }

        /// <summary>
        /// Stop the adapter by attempting to disconnect from the host.
        /// </summary>
        public override void Stop()
        {
            // Removes the SessionDestroyed handler that OnStarted added.
            if (mSession != null)
            {
                WinHllapiSessionManager.SessionDestroyed -= WinHllapiSessionManager_SessionDestroyed;
            }
            // Clears any design-time "waiting" indicator left by StartAdapter.
            ClearIndicator();
            // The base disconnects from the host before the emulator process is closed.
            base.Stop();
            // Refresh drops cached process data so CloseMainWindow acts on the current main
            // window.
            mEmulatorProcess?.Refresh();
            // don't wait forever if the emulator took too long to shutdown.
            mEmulatorProcess?.CloseMainWindow();
            // The emulator gets TerminateTimeout to exit after the close request; if it is still
            // running, it is killed.
            if (mEmulatorProcess != null &&
                !mEmulatorProcess.WaitForExit(TerminateTimeout))
            {
                mEmulatorProcess?.Kill();
            }
            // Cleared so GetEmulatorMainWindowHandle returns zero and a later start begins with no
            // process.
            mEmulatorProcess = null;
            // Stops any monitor still waiting for a window, so a stopped adapter cannot be started
            // again by OnWindowFound.
            mWindowCreationMonitor?.Stop();
            mWindowCreationMonitor = null;
        }

        /// <summary>
        /// Validates the SessionId and the DllName property is not blank.
        /// </summary>
        /// <returns></returns>
        public override bool ValidateProperties(out string errors)
        {
            // Properties are checked in order and the first failure's message is returned; base
            // validation runs only when both pass.
            var strs = new[] {"SessionId", "DllName"};
            foreach (var prop in strs)
            {
                if (!ValidateProperty(prop, out errors))
                {
                    return false;
                }
            }
            return base.ValidateProperties(out errors);
        }

        /// <summary>
        /// Returns the main window handle of the emulator process, or zero when there is none.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.HIDDEN)]
        public IntPtr GetEmulatorMainWindowHandle()
        {
            // Refresh is needed because Process caches MainWindowHandle from its first read.
            mEmulatorProcess?.Refresh();
            // Works on a local copy of the field.
            var process = mEmulatorProcess;
            if (process == null)
            {
                return IntPtr.Zero;
            }
            return process.MainWindowHandle;
        }

        #endregion

        #region RaltaRix Implementations

        /// <summary>
        /// Starts emulator or finds existing window with adapter configuration of
        /// window title and class name, and begins monitoring for additional windows.
        /// Called during TextAdapter.Start after validating and initializing
        /// the adapter, queuing the adapter for interrogation and, in TextAdapter
        /// runtime mode, initializes WaitHandles.
        /// </summary>
        /// <returns></returns>
        protected override bool StartAdapter()
        {
            // Returns true in every path that does not throw. On the monitor path it returns
            // before the base start has run.
            string methodName = CLASS_NAME + ".StartAdapter";
            TextMatchData titleMatchData;
            TextMatchData classMatchData;
            Process emulatorProcess;
            // False only when WindowStartupConfig is missing or disabled; missing rules on a
            // non-Autopilot adapter throw from here instead.
            if (!ProcessStartupConfig(out titleMatchData, out classMatchData, out emulatorProcess))
            {
                Diagnostic.TraceInfo(TraceCategory.TEXT,
                                     methodName + ": " + nameof(WindowStartupConfig) +
                                     " not configured or " +
                                     "not enabled. Starting TextAdapter without launching emulator.");
                return base.StartAdapter();
            }
            // A process comes back only for an Autopilot-created adapter whose title or class rule
            // is blank, and only if ExePath is set.
            if (emulatorProcess != null)
            {
                mEmulatorProcess = emulatorProcess;
                try
                {
                    string windowTitle;
                    string windowClass;
                    // Blocks until the process shows a top-level visible window, polling every
                    // WINDOW_POLL_INTERVAL_MS up to StartTimeout, and reports that window's title
                    // and class.
                    WindowHelper.WaitForToplevelVisible(mEmulatorProcess, out windowTitle, out windowClass, StartTimeout, WINDOW_POLL_INTERVAL_MS);
                    Diagnostic.TraceInfo(TraceCategory.TEXT,
                                     $"{methodName}: Extracted window title='{windowTitle}', className='{windowClass}'");
                    // Writes the discovered title and class into the match rules, so later starts
                    // take the monitor path with both rules set.
                    WindowStartupConfig.ReplaceMatchRules(windowTitle, windowClass);
                }
                catch (Exception ex)
                {
                    Diagnostic.TraceError(TraceCategory.TEXT, $"{methodName}: Failed to extract window information: {ex}");
                    // not exited and we couldn't get the window title, and we're probably still waiting for redirection.
                    // go ahead and kill it.
                    if (!mEmulatorProcess.WaitForExit(TerminateTimeout))
                    {
                        mEmulatorProcess.Kill();
                    }
                    mEmulatorProcess = null;
                    throw;
                }
                // The window already exists, so the base start runs at once.
                return base.StartAdapter();
            }

            // Reached when both rules are set. Any process started here is not kept; OnWindowFound
            // later finds the process from the matched window.
            Process process;
            HandleEmulatorStart(out process);

            // Only shown at design time.
            ShowIndicator(EMULATOR_WAITING_MESSAGE);

            // Stops a monitor left from an earlier start, so only one monitor can call
            // OnWindowFound.
            if (mWindowCreationMonitor != null)
            {
                mWindowCreationMonitor.Stop();
            }
            mWindowCreationMonitor = new WindowCreationMonitor(this, null, titleMatchData, classMatchData, 200);
            mWindowCreationMonitor.StartMonitoring();
            // Returns without the base start; OnWindowFound runs it when a matching window
            // appears.
            return true;
        }

        /// <summary>
        /// Called directly after the adapter transitions into the started state.
        /// </summary>
        protected override void OnStarted()
        {
            base.OnStarted();
            // Subscribes to session destruction for as long as the adapter is started; Stop
            // removes the handler.
            WinHllapiSessionManager.SessionDestroyed += WinHllapiSessionManager_SessionDestroyed;
            // SessionID is converted to its underlying int and then to char, the form
            // RegisterAdapterSession takes.
            WinHllapiSessionManager.RegisterAdapterSession(this, (char) (int) SessionID);
        }

        /// <summary>
        /// Create the native session used by the TextAdapter for
        /// each TextApplication.
        /// </summary>
        /// <returns></returns>
        protected override NativeSession CreateSession()
        {
            // The session manager makes the session; only the host-window flag is copied here, at
            // creation time.
            var session = WinHllapiSessionManager.CreateSession(this);
            session.ShowWinhllapiHostWindow = ShowWinhllapiHostWindow;
            return session;
        }

        /// <summary>
        /// Specifies the supported 'known' TextAdapter screen types.
        /// </summary>
        protected internal override void BuildScreenDefinitions()
        {
            // The first two numbers are rows and columns; model 2 gives 24 x 80 = 1920 positions
            // and model 5 gives 27 x 132 = 3564. Only 3270 model 2 sets the third flag. UNIX and
            // Custom reverse the first two flags compared with the 3270 and 5250 types.
            ScreenDefinitions.Add(WinHllapiHostType.TN3270m2,
                                  new TextScreenDefinition(24, 80, WinHllapiHostType.TN3270m2, true, false, true));
            ScreenDefinitions.Add(WinHllapiHostType.TN3270m3,
                                  new TextScreenDefinition(32, 80, WinHllapiHostType.TN3270m3, true, false, false));
            ScreenDefinitions.Add(WinHllapiHostType.TN3270m4,
                                  new TextScreenDefinition(43, 80, WinHllapiHostType.TN3270m4, true, false, false));
            ScreenDefinitions.Add(WinHllapiHostType.TN3270m5,
                                  new TextScreenDefinition(27, 132, WinHllapiHostType.TN3270m5, true, false, false));
            ScreenDefinitions.Add(WinHllapiHostType.TN5250m2,
                                  new TextScreenDefinition(24, 80, WinHllapiHostType.TN5250m2, true, false, false));
            ScreenDefinitions.Add(WinHllapiHostType.TN5250m5,
                                  new TextScreenDefinition(27, 132, WinHllapiHostType.TN5250m5, true, false, false));
            ScreenDefinitions.Add(WinHllapiHostType.UNIX,
                                  new TextScreenDefinition(24, 80, WinHllapiHostType.UNIX, false, true, false));
            ScreenDefinitions.Add(WinHllapiHostType.Custom,
                                  new TextScreenDefinition(24, 80, WinHllapiHostType.Custom, false, true, false));
        }

        /// <summary>
        /// Validates a single property by name.
        /// </summary>
        protected virtual bool ValidateProperty(string propertyName, out string errors)
        {
            // A name that matches neither case is valid and returns an empty errors string.
            bool valid = true;
            errors = string.Empty;
            if (propertyName.Equals("SessionId", StringComparison.InvariantCultureIgnoreCase))
            {
                // Exactly one of a chosen session and event monitoring must hold. None is valid
                // only while monitoring, and any other ID is valid only when not monitoring.
                if (mSessionID == HostSessionId.None && !IsMonitoringEvents)
                {
                    valid = false;
                    errors = SESSION_CANNOT_BE_NONE;
                }
                else if (mSessionID != HostSessionId.None && IsMonitoringEvents)
                {
                    valid = false;
                    errors = CANNOT_MONITOR_EVENTS_AND_AUTOMATE;
                }
            }
            else if (propertyName.Equals("DllName", StringComparison.InvariantCultureIgnoreCase))
            {
                // A name made only of whitespace counts as blank.
                if (mDllName == null || mDllName.Trim() == string.Empty)
                {
                    valid = false;
                    errors = "DllName cannot be blank";
                }
            }
            return valid;
        }

        /// <summary>
        /// Files required by the adapter at build time.
        /// </summary>
        protected override IList<string> GetDefaultBuildReferences()
        {
            // Starts from the base references and adds the WinHLLAPI support files. The host
            // executable is added twice, once for each flag FixAssemblyName accepts.
            IList<string> references = GetBaseBuildReferences();
            references.Add("raltarix.ini");
            references.Add(PathEx.FixAssemblyName("RaltaRix.sys", false));
            references.Add(PathEx.FixAssemblyName("RaltaRix.WinHllapi.dll", false));
            references.Add(PathEx.FixAssemblyName("RaltaRix.Adapters.WinHLLAPIHost.exe", false));
            references.Add(PathEx.FixAssemblyName("RaltaRix.Adapters.WinHLLAPIHost.exe", true));
            return references;
        }

        #endregion RaltaRix Implementations

        #region Private Methods

        /// <summary>
        /// Listens for WinHllapiSession disposed event to determine if the session belongs to this
        /// adapter, then initiates the shutdown process.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void WinHllapiSessionManager_SessionDestroyed(object sender, WinHllapiSessionManager.SessionEventArgs args)
        {
            // Every subscribed adapter receives every destroyed session, so only this adapter's
            // own Session triggers a stop.
            if (args.Session != Session)
            {
                return;
            }
            // Stop also removes this handler, so the adapter reacts to its session's destruction
            // at most once per start.
            Stop();
        }

        /// <summary>
        /// Poll interval for WaitForToplevelVisible in StartAdapter.
        /// </summary>
        const int WINDOW_POLL_INTERVAL_MS = 250;

        /// <summary>
        /// Set by the Autopilot launch path or by OnWindowFound; closed, killed if needed and
        /// cleared by Stop.
        /// </summary>
        private Process mEmulatorProcess;

        internal const string SESSION_WAITING_MESSAGE = "Waiting for an emulator session...";

        /// <summary>
        /// Indicator text shown while the window monitor waits.
        /// </summary>
        const string EMULATOR_WAITING_MESSAGE = "Waiting for emulator window...";

        /// <summary>
        /// Watches for a window matching the title and class rules and calls OnWindowFound;
        /// replaced on each start and cleared by Stop.
        /// </summary>
        WindowCreationMonitor mWindowCreationMonitor;

        /// <summary>
        /// Returns false only for a missing or disabled config; otherwise returns true or throws.
        /// All out values start null so every path leaves them defined.
        /// </summary>
        private bool ProcessStartupConfig(out TextMatchData titleMatchData, out TextMatchData classMatchData, out Process emulatorProcess)
        {
            titleMatchData = null;
            classMatchData = null;
            emulatorProcess = null;
            var hostWindowConfig = WindowStartupConfig;
            if (hostWindowConfig == null || !hostWindowConfig.Enabled)
            {
                return false;
            }

            // Rules are found by their exact names, and the first match wins. A null rule list
            // leaves both match data null.
            IList<ProcessIdentifierMatchRule> rules = hostWindowConfig.MatchRules;
            ProcessIdentifierMatchRule titleRule =
                rules == null
                    ? null
                    : rules.FirstOrDefault(m => m.Name == "Window Title");
            ProcessIdentifierMatchRule classRule =
                rules == null
                    ? null
                    : rules.FirstOrDefault(m => m.Name == "Class Name");
            titleMatchData = titleRule?.TextMatchData;
            classMatchData = classRule?.TextMatchData;

            // Null match data, or text that is empty or only whitespace, counts as not set.
            var isTitleSet = !string.IsNullOrWhiteSpace(titleMatchData?.Text);
            var isClassSet = !string.IsNullOrWhiteSpace(classMatchData?.Text);
            // A manual adapter must have both rules; the title is checked first, so a config
            // missing both reports the title.
            if (!IsCreatedByAutopilot)
            {
                var ruleMsg = $"defined in the {nameof(WindowStartupConfig)} cannot be blank. " +
                        "Please specify a valid";
                if (!isTitleSet)
                {
                    throw new ApplicationException($"The Window Title {ruleMsg} window title.");
                }
                if (!isClassSet)
                {
                    throw new ApplicationException($"The Class Name {ruleMsg} class name.");
                }
            }
            else if (!isClassSet || !isTitleSet)
            {
                // An Autopilot-created adapter missing either rule launches the emulator now, so
                // StartAdapter can read the rules from its window. For example, a title set but a
                // blank class still launches.
                HandleEmulatorStart(out emulatorProcess);
            }
            return true;
        }

        private void HandleEmulatorStart(out Process emulatorProcess)
        {
            string methodName = CLASS_NAME + ".HandleEmulatorStart";
            emulatorProcess = null;
            // With no ExePath there is nothing to launch; the process stays null and the caller
            // goes on to wait for a window that already exists or will appear.
            if (string.IsNullOrWhiteSpace(WindowStartupConfig?.ExePath))
            {
                return;
            }
            // The quoted command line is built only for log and error messages; the process is
            // started from the unquoted path and arguments.
            string commandLine = WindowStartupConfig.ExePath.AddQuotes();
            if (!string.IsNullOrWhiteSpace(WindowStartupConfig.Arguments))
            {
                commandLine += " " + WindowStartupConfig.Arguments.AddQuotes();
            }
            Diagnostic.TraceInfo(TraceCategory.TEXT,
                                 methodName + ": Starting emulator process: " + commandLine);
            // Environment variables are expanded separately in the path and the arguments; null
            // arguments become an empty string.
            string expandedCommandLine = Environment.ExpandEnvironmentVariables(commandLine);
            string expandedExePath = Environment.ExpandEnvironmentVariables(WindowStartupConfig.ExePath);
            string expandedArguments = Environment.ExpandEnvironmentVariables(WindowStartupConfig.Arguments ?? string.Empty);
            try
            {
                emulatorProcess = Process.Start(expandedExePath, expandedArguments);
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.TEXT, $"{methodName}: {ex.GetType()} when attempting to launch" +
                                                          $" emulator process: {expandedCommandLine}");
                throw;
            }
            // Process.Start returns null when it started no new process resource; this is treated
            // as a failure.
            if (emulatorProcess == null)
            {
                throw new ApplicationException("Process.Start returned null when attempting to start emulator process" +
                                               " with command line: " + expandedCommandLine);
            }
        }

        #region IWindowFinderAdapter Members

        [MemberVisibility(MemberVisibilityLevel.HIDDEN)]
        public void ShowIndicator(string message)
        {
            // The indicator appears only at design time; at runtime both indicator methods do
            // nothing.
            if (DesignTime)
            {
                var service = Site.GetService<IProcessingIndicatorService>(true);
                service.Show(message);
            }
        }

        [MemberVisibility(MemberVisibilityLevel.HIDDEN)]
        public void ClearIndicator()
        {
            if (DesignTime)
            {
                var service = Site.GetService<IProcessingIndicatorService>(true);
                service.Clear();
            }
        }

        [MemberVisibility(MemberVisibilityLevel.HIDDEN)]
        public bool CanInterrogate(out string reason)
        {
            // Only an adapter that monitors events is refused interrogation.
            reason = String.Empty;
            if (IsMonitoringEvents)
            {
                reason = CANNOT_INTERROGATE_MONITORING_ADAPTER;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Called by WindowCreationMonitor when a window matches the specified criteria and
        /// is ready to be used.
        /// </summary>
        /// <param name="hwnd">The handle of the found window</param>
        [MemberVisibility(MemberVisibilityLevel.HIDDEN)]
        public void OnWindowFound(IntPtr hwnd)
        {
            string methodName = CLASS_NAME + ".OnWindowFound";
            // Clears the "waiting for emulator window" indicator before any work that may throw.
            ClearIndicator();
            string desc = $"window handle {hwnd.ToInt64():X}";
            try
            {
                int processId = 0;
                // Finds the owning process from the window handle; 0 means it could not be found.
                User.GetWindowThreadProcessId(hwnd, ref processId);
                if (processId == 0)
                {
                    throw new InvalidOperationException("Unable to determine emulator process ID from " + desc +
                        ".");
                }
                // Replaces any stored process with the one that owns the found window, so Stop
                // closes that process.
                mEmulatorProcess = Process.GetProcessById(processId);
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.TEXT, $"{methodName}: {ex.GetType()} while obtaining emulator process" +
                                                          $" from {desc}.");
                throw;
            }
            try
            {
                // Finishes the start that StartAdapter deferred; a failure is shown through the
                // notification service and then rethrown.
                base.StartAdapter();
            }
            catch (Exception ex)
            {
                Site.GetService<INotificationService>(true).ShowException(ex);
                throw;
            }
        }
        #endregion

        #endregion Private Methods
    }
}
