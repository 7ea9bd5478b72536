/*
 * Drives a terminal session through a NativeSession that each subclass supplies through
 * CreateSession, and keeps a set of designed Screen controls in step with what the host is
 * showing. StartAdapter creates the session, copies the adapter settings into it, subscribes to
 * its screen-text, keystroke, cursor, connect and disconnect events and starts it. Stop undoes
 * that in a fixed order. Each screen-text change runs MatchPresentationSpace, which either
 * refreshes the attached Screen or detaches it and attaches the first child Screen that matches
 * the new content, then raises adapter events. Key-sending and window methods (focus, show, hide,
 * minimize, maximize, restore) act on the session and its window handle, so they need a started
 * session. The subclass fills the static ScreenDefinitions table from within the constructor, and
 * the ScreenDefinition property picks its default from that table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using RaltaRix.Adapters.Text.Automation;
using RaltaRix.Adapters.Text.NativeClasses;
using RaltaRix.Adapters.Text.Targets;
using RaltaRix.Adapters.Text.Utilities;
using RaltaRix.Adapters.Windows;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using Torrovio.RaltaRix;
using Screen = RaltaRix.Adapters.Text.Automation.Screen;

namespace RaltaRix.Adapters.Text;

// ReSharper disable RedundantIndexerParentheses

/// <summary>
///     Programmatic management of terminal-based applications.
/// </summary>
/// <seealso cref="WindowsAdapterBase" />
/// <seealso cref="ITextAdapter" />
[ToolboxBitmap(typeof(TextAdapter), "TextAdapter.bmp")]
[Designer("RaltaRix.Adapters.Text.Design.TextAdapterDesigner, RaltaRix.Adapters.Text.Design", typeof(IRootDesigner))]
[DesignComponentInfo(DesignComponentKind.Adapter, DesignComponentSubKind.TextAdapter)]
[Category("Start and stop;Terminal")]
public abstract class TextAdapter : WindowsAdapterBase, ITextAdapter
{
    /// <summary>
    /// Keys into the component's Events list. ScreenChangedEvent and KeystrokeInterceptedEvent are
    /// raised here through FireEvent but have no add/remove accessor in this class.
    /// ScreenTextChangedEvent is the key behind NewScreenShowing.
    /// </summary>
    protected static readonly object ScreenChangedEvent = new();
    protected static readonly object KeystrokeInterceptedEvent = new();
    protected static readonly object ScreenTextChangedEvent = new();
    protected static readonly object ConnectedEvent = new();
    protected static readonly object DisconnectedEvent = new();

    /// <summary>
    /// Key -- Assembly file name and Value -- ScreenDefinition
    /// </summary>
    protected internal static Hashtable ScreenDefinitions;

    protected bool mSupportsAsyncNotification;

    /// <summary>
    /// Backing field for ScreenDefinition. It stays null until the getter picks a clone from
    /// ScreenDefinitions or a caller assigns one.
    /// </summary>
    protected TextScreenDefinition mScreenDefinition;

    /// <summary>
    /// The Screen control attached to the session's current content. MatchPresentationSpace
    /// replaces it. Stop and the screen's Destroying event set it to null.
    /// </summary>
    protected Screen mCurrentScreen;

    /// <summary>
    /// Session created by StartAdapter through CreateSession. It stays null before start, and it is
    /// never created when MonitorEventsMode is not None. The key and window methods dereference it
    /// without a check, so they need a started session.
    /// </summary>
    protected NativeSession mSession;

    protected bool mDesigning;

    /// <summary>
    /// Defaults for the four color properties below. They are plain fields read and written through
    /// the Color properties.
    /// </summary>
    protected Color mProtectedHigh = Color.Yellow;

    protected Color mProtectedNormal = Color.Cyan;

    protected Color mUnprotectedHigh = Color.Red;

    protected Color mUnprotectedNormal = Color.LimeGreen;

    /// <summary>
    /// Default value returned by RefreshTimeout until a caller sets it.
    /// </summary>
    protected int mRefreshTimeout = 5000;

    #region Constants

    public const string TERMINAL_CATEGORY = "Terminal";

    /// <summary>
    /// Standard Win32 ShowWindow command values, passed to User.ShowWindow by Hide, Maximize, Show,
    /// Minimize and Restore.
    /// </summary>
    private const int SW_HIDE = 0;

    private const int SW_MAXIMIZE = 3;

    private const int SW_SHOW = 5;

    private const int SW_MINIMIZE = 6;

    private const int SW_RESTORE = 9;

    #endregion

    /// <summary>
    /// Gets or sets a value indicating whether [trim region text].
    /// </summary>
    /// <value><c>true</c> if [trim region text]; otherwise, <c>false</c>.</value>
    [Description("Indicates whether or not beginning and ending spaces should be trimmed for region/field text property.")]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Category(TERMINAL_CATEGORY)]
    public virtual bool TrimRegionText { get; set; } = true;

    #region Private Fields

    /// <summary>
    /// These three settings are copied into the session only in StartAdapter. Changing the
    /// properties after start does not reach a running session.
    /// </summary>
    private bool mFastFieldQuery;

    private int mDelayBeforeScreenCopy;

    private bool mUpdateScreenOnKeyPress;

    /// <summary>
    /// Created by InitializeInvoker after deserialization and disposed in Dispose. It stays null
    /// until OnDeserializationComplete runs.
    /// </summary>
    private Control mInvokeControl;

    #endregion

    #region Constructor
    /// <summary>
    /// Initializes a new instance of the TextAdapter class.
    /// </summary>
    public TextAdapter()
    {
        // Every constructed adapter replaces this static table. All instances therefore see the
        // definitions built by the most recently constructed one.
        ScreenDefinitions = new Hashtable();
        // Registers the code-page encoding provider so legacy code-page encodings can be resolved
        // by System.Text.Encoding.
        System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

        // The abstract override runs from the base constructor, before the subclass constructor
        // body. It must not depend on state that body sets.
        BuildScreenDefinitions();
    }
    #endregion

    /// <summary>
    /// Subclasses add TextScreenDefinition entries to ScreenDefinitions here. The ScreenDefinition
    /// getter later chooses its default from these entries.
    /// </summary>
    protected internal abstract void BuildScreenDefinitions();


    /// <summary>
    /// Only the invoke control is released, and only on managed disposal. The field is set to null
    /// so a second Dispose does nothing.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && mInvokeControl != null)
        {
            mInvokeControl.Dispose();
            mInvokeControl = null;
        }

        base.Dispose(disposing);
    }
    #region Events

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public event EventHandler NewScreenShowing
    {
        // Bound to ScreenTextChangedEvent. It therefore fires on every text change handled by
        // OnScreenTextChanged, not only when a different screen is matched.
        add => Events.AddHandler(ScreenTextChangedEvent, value);
        remove => Events.RemoveHandler(ScreenTextChangedEvent, value);
    }

    /// <summary>
    ///     Occurs when a Text application session is connected.
    /// </summary>
    [Description("Occurs when a Text application session is connected.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [MemberAlias("Connected")]
    public event EventHandler ConnectionComplete
    {
        // Raised by OnConnected when the session raises its ConnectedEvent.
        add => Events.AddHandler(ConnectedEvent, value);
        remove => Events.RemoveHandler(ConnectedEvent, value);
    }

    /// <summary>
    ///     Occurs when a Text application session is disconnected.
    /// </summary>
    [Description("Occurs when a Text application session is disconnected.")]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public event EventHandler Disconnected
    {
        add => Events.AddHandler(DisconnectedEvent, value);
        remove => Events.RemoveHandler(DisconnectedEvent, value);
    }
    #endregion

    #region Public Properties
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Browsable(false)]
    [Description("Directly copy text to screen or set cursor position followed by SendKey to update text.")]
    public virtual bool SetRegionTextWithSendKey { get; set; }

    /// <summary>
    /// These overrides only forward to the base. They exist to attach Browsable(false) and Internal
    /// visibility, which hides the inherited browser, Java and WPF settings from the designer.
    /// </summary>
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public override int WPFIdleTimeout { get { return base.WPFIdleTimeout; } set { base.WPFIdleTimeout = value; } }

    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public override string IeRematchEvents { get { return base.IeRematchEvents; } set { base.IeRematchEvents = value; } }

    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public override bool IgnoreMainBrowser { get { return base.IgnoreMainBrowser; } set { base.IgnoreMainBrowser = value; } }

    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public override bool IgnoreJavaScriptFrames { get { return base.IgnoreJavaScriptFrames; } set { base.IgnoreJavaScriptFrames = value; } }


    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public override int JavaInvokeTimeout { get { return base.JavaInvokeTimeout; } set { base.JavaInvokeTimeout = value; } }

    /// <summary>
    /// True when an event-monitoring mode is set. In that mode StartAdapter returns before creating
    /// any session.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Browsable(false)]
    public bool IsMonitoringEvents => MonitorEventsMode != MonitorEventsMode.None;

    [Browsable(false)]
    public override bool IsRunning => base.IsRunning;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
    [Editor(typeof(TextScreenDefinitionEditor), typeof(UITypeEditor))]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [PropertyViewerFilter("Main", false)]
    [Category(TERMINAL_CATEGORY)]
    public virtual TextScreenDefinition ScreenDefinition
    {
        // Lazy selection happens in two passes. The first pass looks for an entry flagged
        // IsDefault. The second pass falls back to whatever the table enumerates first. Hashtable
        // order is not defined, so with several defaults, or none, the chosen entry depends on
        // table order.
        get
        {
            //if we don't have a screen definition, assign (a clone of) the first one available.
            if (mScreenDefinition == null)
            {
                //first look for a default screen definition.
                foreach (TextScreenDefinition screenDef in ScreenDefinitions.Values)
                {
                    // A clone is stored so regions added at run time do not alter the shared
                    // definition held in the static table.
                    if (screenDef.IsDefault)
                    {
                        //make a clone so regions can be added without affecting design screen
                        mScreenDefinition = screenDef.Clone();
                        break;
                    }
                }
            }

            //if we still don't have one, just use the first one available as a default
            if (mScreenDefinition == null && ScreenDefinitions.Values.Count > 0)
            {
                // The Count > 0 check guarantees that MoveNext lands on an entry. With an empty
                // table the getter returns null.
                var e = ScreenDefinitions.Values.GetEnumerator();
                e.Reset();
                e.MoveNext();
                mScreenDefinition = ((TextScreenDefinition)e.Current).Clone();
            }

            return mScreenDefinition;
        }
        // Stores the value as given, without cloning. Assigning null makes the next get pick a
        // default again.
        set => mScreenDefinition = value;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Browsable(false)]
    public Screen CurrentScreen => mCurrentScreen;

    /// <summary>
    /// False when there is no session; otherwise the session's own Connected state. Stop does not
    /// clear mSession, so after Stop this still reflects that session.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [MemberVisibility(MemberVisibilityLevel.Full)]
    [Browsable(false)]
    [MemberAlias("IsConnected")]
    public bool Connected => mSession == null ? false : mSession.Connected;

    #region Colors
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Category(TERMINAL_CATEGORY)]
    public virtual Color ProtectedHigh
    {
        get => mProtectedHigh;
        set => mProtectedHigh = value;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Category(TERMINAL_CATEGORY)]
    public virtual Color ProtectedNormal
    {
        get => mProtectedNormal;
        set => mProtectedNormal = value;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Category(TERMINAL_CATEGORY)]
    public virtual Color UnprotectedHigh
    {
        get => mUnprotectedHigh;
        set => mUnprotectedHigh = value;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Category(TERMINAL_CATEGORY)]
    public virtual Color UnprotectedNormal
    {
        get => mUnprotectedNormal;
        set => mUnprotectedNormal = value;
    }
    #endregion

    /// <summary>
    /// Null when there is no session. Fields, below, returns a new empty collection each call
    /// instead of null.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [MemberVisibility(MemberVisibilityLevel.Full)]
    [Browsable(false)]
    public string Text => mSession == null ? null : mSession.Screen.Text;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Browsable(false)]
    public FieldCollection Fields => mSession == null ? new FieldCollection() : mSession.Screen.Fields;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Browsable(false)]
    public virtual NativeSession Session => mSession;

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Browsable(false)]
    protected internal bool Designing
    {
        get => mDesigning;
        set => mDesigning = value;
    }

    /// <summary>
    /// Read into the session only by StartAdapter, as with DelayBeforeScreenCopy and
    /// UpdateScreenOnKeyPress.
    /// </summary>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Category(TERMINAL_CATEGORY)]
    public virtual bool FastFieldQuery
    {
        get => mFastFieldQuery;
        set => mFastFieldQuery = value;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Category(TERMINAL_CATEGORY)]
    public virtual int DelayBeforeScreenCopy
    {
        get => mDelayBeforeScreenCopy;
        set => mDelayBeforeScreenCopy = value;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Category(TERMINAL_CATEGORY)]
    public virtual bool UpdateScreenOnKeyPress
    {
        get => mUpdateScreenOnKeyPress;
        set => mUpdateScreenOnKeyPress = value;
    }

    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Category(TERMINAL_CATEGORY)]
    public virtual int RefreshTimeout
    {
        get => mRefreshTimeout;
        set => mRefreshTimeout = value;
    }

    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Browsable(false)]
    public override bool HookChildProcesses { get { return base.HookChildProcesses; } set { base.HookChildProcesses = value; } }

    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Browsable(false)]
    public override int IdleTimeout { get { return base.IdleTimeout; } set { base.IdleTimeout = value; } }

    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Browsable(false)]
    public override int SendMessageTimeout { get { return base.SendMessageTimeout; } set { base.SendMessageTimeout = value; } }

    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Browsable(false)]
    public override int StartTimeout { get { return base.StartTimeout; } set { base.StartTimeout = value; } }

    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Browsable(false)]
    public override int CloseTimeout { get { return base.CloseTimeout; } set { base.CloseTimeout = value; } }

    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Browsable(false)]
    public override int TerminateTimeout { get { return base.TerminateTimeout; } set { base.TerminateTimeout = value; } }

    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Browsable(false)]
    public override WindowsProcessStopMethod StopMethod { get { return base.StopMethod; } set { base.StopMethod = value; } }

    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Browsable(false)]
    public override bool HideApplicationAtRuntime { get { return base.HideApplicationAtRuntime; } set { base.HideApplicationAtRuntime = value; } }

    /// <summary>
    /// Null until OnDeserializationComplete has run InitializeInvoker.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Browsable(false)]
    public Control InvokeControl => mInvokeControl;

    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Browsable(false)]
    public override bool EnableMatchInProcess { get { return base.EnableMatchInProcess; } set { base.EnableMatchInProcess = value; } }

    /// <summary>
    /// Set true at the start of Stop. It is cleared in a finally block, so it returns to false even
    /// when the session or base.Stop throws.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [Browsable(false)]
    public bool IsTextAdapterStopping { get; set; }
    #endregion

    #region Public Methods

    #region Key Methods
    /// <summary>
    /// A null sequence is ignored. Otherwise the text is turned into a sequence by
    /// NativeSession.ParseControlSequence before it is sent.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void SendControlSequence(string controlSequence)
    {
        if (controlSequence != null)
        {
            mSession.SendControlSequence(NativeSession.ParseControlSequence(controlSequence));
        }
    }

    /// <summary>
    /// Sends a Windows key code through SendWin32Key. The char and HostKeys overloads below go
    /// through SendKey instead.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void SendKeyToHost(Keys key)
    {
        mSession.SendWin32Key(key);
    }

    /// <summary>
    /// Zero or a negative count sends nothing. Each repetition is a separate send, so a repeatCount
    /// of 3 calls SendKeyToHost(key) three times.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void SendKeyToHost(Keys key, int repeatCount)
    {
        if (repeatCount > 0)
        {
            for (int ii = 0; ii < repeatCount; ii++)
            {
                SendKeyToHost(key);
            }
        }
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void SendKeyToHost(char key)
    {
        mSession.SendKey(key);
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void SendKeyToHost(char key, int repeatCount)
    {
        if (repeatCount > 0)
        {
            for (int ii = 0; ii < repeatCount; ii++)
            {
                SendKeyToHost(key);
            }
        }
    }

    /// <summary>
    /// The whole string goes to the session in one SendKeyString call.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void SendKeyStringToHost(string keys)
    {
        mSession.SendKeyString(keys);
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void SendKeyToHost(HostKeys key)
    {
        mSession.SendKey(key);
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public void SendKeyToHost(HostKeys key, int repeatCount)
    {
        if (repeatCount > 0)
        {
            for (int ii = 0; ii < repeatCount; ii++)
            {
                SendKeyToHost(key);
            }
        }
    }

    /// <summary>
    /// Two separate sends. For "LOGON" the string is sent first, then HostKeys.Enter.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Public)]
    [Description("Sends a string of keys to the host, plus an additional 'Enter' key.")]
    public void SendKeyStringToHostPlusEnter(string key)
    {
        SendKeyStringToHost(key);
        SendKeyToHost(HostKeys.Enter);
    }
    #endregion

    /// <summary>
    /// Brings the session window forward. A minimized window is restored first. When the foreground
    /// window belongs to another thread, that thread's input is attached to the calling thread
    /// around SetForegroundWindow. Nothing happens when the handle is zero.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public virtual void Focus()
    {
        if (mSession.Hwnd != IntPtr.Zero)
        {
            if (User.IsIconic(mSession.Hwnd))
            {
                User.OpenIcon(mSession.Hwnd);
            }

            var dst = 0;
            // dst only receives the process id that GetWindowThreadProcessId writes out. The
            // returned thread id is what gets compared.
            var foreThread = User.GetWindowThreadProcessId(User.GetForegroundWindow(), ref dst);
            var appThread = Kernel.GetCurrentThreadId();
            if (foreThread != appThread)
            {
                User.AttachThreadInput(foreThread, appThread, 1);
            }

            User.SetForegroundWindow(mSession.Hwnd);

            // Detaches only when the earlier call attached, so every AttachThreadInput(…,1) has a
            // matching (…,0).
            if (foreThread != appThread)
            {
                User.AttachThreadInput(foreThread, appThread, 0);
            }
        }
    }

    /// <summary>
    /// A minimized window is opened before SW_MAXIMIZE is applied. Restore, Minimize, Show and Hide
    /// below skip that step and do nothing on a zero handle.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public virtual void Maximize()
    {
        if (mSession.Hwnd != IntPtr.Zero)
        {
            if (User.IsIconic(mSession.Hwnd))
            {
                User.OpenIcon(mSession.Hwnd);
            }

            User.ShowWindow(mSession.Hwnd, SW_MAXIMIZE);
        }
    }

    [MemberVisibility(MemberVisibilityLevel.Public)]
    public virtual void Restore()
    {
        if (mSession.Hwnd != IntPtr.Zero)
        {
            User.ShowWindow(mSession.Hwnd, SW_RESTORE);
        }
    }

    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public virtual void Minimize()
    {
        if (mSession.Hwnd != IntPtr.Zero)
        {
            User.ShowWindow(mSession.Hwnd, SW_MINIMIZE);
        }
    }

    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public override void Show()
    {
        if (mSession.Hwnd != IntPtr.Zero)
        {
            User.ShowWindow(mSession.Hwnd, SW_SHOW);
        }
    }

    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public override void Hide()
    {
        if (mSession.Hwnd != IntPtr.Zero)
        {
            User.ShowWindow(mSession.Hwnd, SW_HIDE);
        }
    }

    protected override bool StartAdapter()
    {
        Diagnostic.TraceInfo(TraceCategory.TEXT, this, null, "Starting adapter");

        //ensure the adapter will simply get the session instance
        if (MonitorEventsMode != MonitorEventsMode.None)
        {
            // In monitoring mode, start counts as successful with no session created, no handlers
            // wired and no initial match.
            return true;
        }

        //bootstrap an instance of the client automation object
        mSession = CreateSession();

        //hook up event handlers
        mSession.Adapter = this;
        // Handlers are attached before Start, so events the session raises while connecting
        // already reach the adapter.
        mSession.ScreenTextChanged += OnScreenTextChanged;
        mSession.KeystrokeIntercepted += OnKeystrokeIntercepted;
        mSession.CursorPositionChanged += OnCursorPositionChanged;
        mSession.ConnectedEvent += OnConnected;
        mSession.DisconnectedEvent += OnDisconnected;

        //assign custom settings
        mSession.FastFieldQuery = mFastFieldQuery;
        // Settings are copied before Start so the session uses them from its first screen.
        mSession.DelayBeforeScreenCopy = mDelayBeforeScreenCopy;
        mSession.UpdateScreenOnKeyPress = mUpdateScreenOnKeyPress;

        // Assign designing flag
        mSession.Designing = DesignMode;

        // Start the adapter

        try
        {
            mSession.Start();
        }
        catch (Exception ex)
        {
            // On a failed start, the exception is published and a disconnect is attempted. Any
            // error from that cleanup is swallowed so it cannot replace the original exception.
            try
            {
                Diagnostic.PublishException(ex);
                Session.Disconnect();
            }
            catch (Exception)
            {
            }

            // Rethrows the start failure with its original stack.
            throw;
        }

        // When the session connected during Start, an initial match sets the current screen
        // without waiting for the first text change. This runs while holding Session.TimerLock, so
        // it cannot interleave with other code that takes the same lock.
        lock (Session.TimerLock)
        {
            if (mSession.Connected)
            {
                OnScreenTextChanged(null, EventArgs.Empty);
            }
        }

        Diagnostic.TraceInfo(TraceCategory.TEXT, this, null, "Adapter started");
        return true;
    }

    [MemberVisibility(MemberVisibilityLevel.Full)]
    public override void Stop()
    {
        // Teardown order: set the stopping flag, unhook the session handlers, clear and detach the
        // screens, stop the session, then remove the Disconnected handler last.
        Diagnostic.TraceInfo(TraceCategory.TEXT, this, null, "Stopping  adapter");
        try
        {
            IsTextAdapterStopping = true;
            if (mSession != null)
            {
                // Disconnected stays subscribed at this point, so a disconnect raised while the
                // session stops still fires the adapter's Disconnected event.
                mSession.ScreenTextChanged -= OnScreenTextChanged;
                mSession.KeystrokeIntercepted -= OnKeystrokeIntercepted;
                mSession.CursorPositionChanged -= OnCursorPositionChanged;
                mSession.ConnectedEvent -= OnConnected;
            }

            mCurrentScreen = null;

            // Both Screen and PartialScreen children are detached. Any other control type is left
            // alone.
            foreach (IControl control in Controls)
            {
                if (control is Screen)
                {
                    ((Screen)control).Detach();
                }

                if (control is PartialScreen)
                {
                    ((PartialScreen)control).Detach();
                }
            }

            if (mSession != null)
            {
                try
                {
                    // The session is stopped only if it reports itself started. The finally block
                    // removes the Disconnected handler even if Stop throws.
                    if (mSession.Started)
                    {
                        mSession.Stop();
                    }
                }
                finally
                {
                    mSession.DisconnectedEvent -= OnDisconnected;
                }
            }
        }
        finally
        {
            try
            {
                // Runs even when an earlier step threw, so the base adapter's processes are always
                // stopped.
                base.Stop();
            }
            finally
            {
                IsTextAdapterStopping = false;
            }
        }

        Diagnostic.TraceInfo(TraceCategory.TEXT, this, null, "Adapter stopped");
    }

    /// <summary>
    /// Forces a matching pass against the current session screen, with no text change needed.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public virtual void RematchChildren()
    {
        MatchPresentationSpace();
    }

    /// <summary>
    /// Checks the backing field, not the ScreenDefinition getter, so a definition that has not been
    /// picked yet is not validated. A definition with Rows 24 and Columns 0 fails. On success
    /// errors is set to the empty string.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public virtual bool ValidateProperties(out string errors)
    {
        //validate screen definition dimensions
        if (mScreenDefinition != null)
        {
            //screen needs non-zero dimensions
            if (mScreenDefinition.Columns <= 0 || mScreenDefinition.Rows <= 0)
            {
                errors = "Screen definition rows and columns must be greater than 0";
                return false;
            }
        }

        errors = string.Empty;
        return true;
    }

    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public override void OnDeserializationComplete(object sender)
    {
        // The invoke control has to be created on the thread that owns
        // SafeInvokeHelper.InvokeControl. Invoke marshals the creation there and waits for it.
        // With no helper control, or when already on that thread, the control is created directly.
        var invokeControl = SafeInvokeHelper.InvokeControl;
        if (invokeControl != null && invokeControl.InvokeRequired)
        {
            invokeControl.Invoke(new Action(() =>
                                                {
                                                    InitializeInvoker();
                                                    return;
                                                }
                     ));
        }
        else
        {
            InitializeInvoker();
        }


        // The base handling runs after the invoke control exists.
        base.OnDeserializationComplete(sender);
    }
    #endregion

    /// <summary>
    /// Reading Handle forces the window handle to be created now. That binds the new control to the
    /// current thread, which is what InvokeRequired and Invoke on it refer to.
    /// </summary>
    private void InitializeInvoker()
    {
        //create invokable control on main UI thread
        mInvokeControl = new Control();
        // ReSharper disable once UnusedVariable
        var hWnd = mInvokeControl.Handle;
    }

    #region Overridden Properties

    /// <summary>
    /// Text adapters report GetBaseBuildReferences as their default references.
    /// GetWindowsBuildReferences below still exposes the Windows adapter's own default list to
    /// subclasses.
    /// </summary>
    protected override IList<string> GetDefaultBuildReferences() => GetBaseBuildReferences();

    #endregion

    #region Overridden Methods

    /// <summary>
    /// Only reports IsRunning; it does not try to start anything.
    /// </summary>
    public override bool AssureIsRunning()
    {
        return IsRunning;
    }

    #endregion

    #region Private Methods/Event Handlers
    /// <summary>
    /// Matching runs first, so screen controls are up to date before NewScreenShowing handlers run.
    /// </summary>
    private void OnScreenTextChanged(Object sender, EventArgs e)
    {
        MatchPresentationSpace();
        FireEvent(ScreenTextChangedEvent, e);
    }

    /// <summary>
    /// Builds a target for the session screen at offset 0. If the attached screen still matches, it
    /// is refreshed in place. Otherwise it is detached, and the children are searched for the first
    /// Screen whose Attach accepts the target. The adapter's own partial screens are matched on
    /// every pass. With no session, nothing happens.
    /// </summary>
    protected virtual void MatchPresentationSpace()
    {
        if (mSession == null)
        {
            return;
        }

        //create a target for this event
        var nativeTarget = CreateTextTarget(mSession.Screen, 0, mCurrentScreen);

        // Keeps the previous screen so ScreenChangedEvent fires only when the attached screen's
        // identity actually changes.
        var current = mCurrentScreen;
        if (current != null && current.IsMatch(nativeTarget))
        {
            Diagnostic.TraceVerbose(TraceCategory.TEXT, this, null,
                                          "MatchPresentationSpace: Screen has not changed; calling screen and region TextChanged events");
            // The same screen is still showing, so only its text-changed notification runs and its
            // own partial screens are rematched.
            current.OnScreenTextChanged(EventArgs.Empty);

            BaseScreen.MatchPartialScreens(current, nativeTarget);
        }
        else
        {
            if (current != null)
            {
                Diagnostic.TraceInfo(TraceCategory.TEXT, this, null,
                                           "MatchPresentationSpace: Screen has changed; calling screen and region OnDestroyed events");
                mCurrentScreen.Detach();
            }

            Diagnostic.TraceVerbose(TraceCategory.TEXT, this, null,
                                          "MatchPresentationSpace: looking for a matching screen...");

            //find a new screen
            bool found = false;
            // Every child in Controls is cast to BaseScreen, so all children must be BaseScreen
            // instances.
            foreach (BaseScreen region in Controls)
            {
                //check if this screen matches the current mapping
                Diagnostic.TraceInfo(TraceCategory.TEXT, this, null,
                                           string.Format(
                                               "MatchPresentationSpace: Attempting to match screen {0}",
                                               region.Name));

                // The shared target is pointed at each candidate before Attach is tried, so it
                // always refers to the screen being tested.
                nativeTarget.AttachedControl = region;
                // Only Screen instances can become current. The first one that attaches wins, so
                // child order decides between screens that would both match.
                if ((region is Screen && mSession != null) && ((Screen)region).Attach(nativeTarget))
                {
                    Diagnostic.TraceInfo(TraceCategory.TEXT, this, null,
                                               string.Format(
                                                   "MatchPresentationSpace: found matching screen {0}. Screen and region OnCreated events have been called",
                                                   region.Name));

                    found = true;
                    mCurrentScreen = region as Screen;
                    // Subscribed so the adapter drops its reference when this screen is destroyed.
                    mCurrentScreen.Destroying += OnCurrentScreenDestroying;
                    break;
                }
            }

            if (!found)
            {
                Diagnostic.TraceVerbose(TraceCategory.TEXT, this, null,
                                              "MatchPresentationSpace: No matching screen found");
            }

            // Fires on any change of reference, including a change from one screen to null.
            if (mCurrentScreen != current)
            {
                FireEvent(ScreenChangedEvent, EventArgs.Empty);
            }
        }

        // Partial screens that belong directly to the adapter are matched whether or not the full
        // screen changed.
        BaseScreen.MatchPartialScreens(this, nativeTarget);
    }

    /// <summary>
    /// Unsubscribes itself so a detached screen no longer holds this handler, then clears the
    /// current screen.
    /// </summary>
    private void OnCurrentScreenDestroying(Object sender, EventArgs e)
    {
        if (mCurrentScreen != null)
        {
            mCurrentScreen.Destroying -= OnCurrentScreenDestroying;
        }

        mCurrentScreen = null;
    }

    /// <summary>
    /// The keystroke goes to the attached screen first, then to adapter-level
    /// KeystrokeInterceptedEvent handlers.
    /// </summary>
    protected virtual void OnKeystrokeIntercepted(Object sender, KeystrokeInterceptedEventArgs args)
    {
        Diagnostic.TraceInfo(TraceCategory.TEXT, this, null,
                                       string.Format(
                                           "OnKeystrokeIntercepted: Keystroke {0} was received",
                                           args.KeyString));
        if (mCurrentScreen != null)
        {
            mCurrentScreen.OnKeystrokeIntercepted(args);
        }

        FireEvent(KeystrokeInterceptedEvent, args);
    }

    private void OnCursorPositionChanged(Object sender, EventArgs e)
    {
        // Only the attached screen is notified, and only while it still matches. Cursor moves
        // never trigger a rematch.
        var nativeTarget = new TextTarget(mSession.Screen, 0, mCurrentScreen);
        var attached = mCurrentScreen;
        if (attached != null && attached.IsMatch(nativeTarget))
        {
            attached.OnCursorPositionChanged();
        }
    }

    /// <summary>
    /// Empty by default; a virtual hook for subclasses.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public virtual void OnComponentChanged(Object sender, ComponentChangedEventArgs e)
    {
    }

    private void OnConnected(Object sender, EventArgs e)
    {
        FireEvent(ConnectedEvent, e);
    }

    private void OnDisconnected(Object sender, EventArgs e)
    {
        FireEvent(DisconnectedEvent, e);
    }
    #endregion

    /// <summary>
    /// The Windows adapter's default build references, kept reachable because
    /// GetDefaultBuildReferences is overridden above.
    /// </summary>
    protected IList<string> GetWindowsBuildReferences() => base.GetDefaultBuildReferences();

    #region ITargetProvider Members
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public override ICollection GetTargets(IControl control)
    {
        // Returns null for every control.
        return null;
    }
    #endregion

    #region Target Creation Methods
    /// <summary>
    /// Fills in a new target with the given screen, offset and attached control. The copy overload
    /// below produces a separate object, so later changes to AttachedControl do not affect the
    /// source target.
    /// </summary>
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public TextTarget CreateTextTarget(NativeScreen nativeScreen, int offset, IControl attachedControl)
    {
        var textTarget = new TextTarget();
        if (textTarget != null)
        {
            textTarget.NativeScreen = nativeScreen;
            textTarget.Offset = offset;
            textTarget.AttachedControl = attachedControl;
        }

        return textTarget;
    }

    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public TextTarget CreateTextTarget(TextTarget textTarget)
    {
        return CreateTextTarget(textTarget.NativeScreen, textTarget.Offset, textTarget.AttachedControl);
    }

    /// <summary>Creates the target.</summary>
    [MemberVisibility(MemberVisibilityLevel.Internal)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public ITarget CreateTarget(Type targetClass)
    {
        // The type needs a public parameterless constructor and must implement ITarget. Otherwise
        // Activator or the cast throws.
        return (ITarget)Activator.CreateInstance(targetClass);
    }
    #endregion

    [MemberVisibility(MemberVisibilityLevel.Internal)]
    public bool StartWindowsProcess(WindowsProcessStartMethod startMethod, string path, string args, string dir, string targetPath, int timeout,
        out IWindowsProcess process)
    {
        // The parameters are traced before starting.
        Diagnostic.TraceInfo(TraceCategory.TEXT, this, null,
                                  $"StartWindowsProcess: StartMethod={startMethod}, Path={path}, Args=({args}), Dir={dir}, TargetPath={targetPath}, Timeout={timeout}");
        var windowsProcess = new WindowsProcess(this);
        // The out parameter is set before Start, so the caller gets the process object even when
        // the start fails.
        process = windowsProcess;
        if (!windowsProcess.Start(startMethod, path, args, dir, targetPath, timeout))
            return false;
        // Only a process that started successfully is registered with the adapter.
        AddProcess(windowsProcess);
        return true;
    }

    protected override IAutopilotInfoProvider CreateDefaultAutopilotInfoProvider() { return new TextAutopilotInfoProvider(this); }

    /// <summary>
    /// Always accepts a replacement autopilot info provider.
    /// </summary>
    protected override bool ShouldSetAutopilotInfoProvider(IAutopilotInfoProvider current, IAutopilotInfoProvider value) { return true; }

    /// <summary>Creates the native session.</summary>
    protected abstract NativeSession CreateSession();
}
