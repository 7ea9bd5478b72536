using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualInterop;
using RaltaRix.Adapters.Web.Universal.Common;
using RaltaRix.Adapters.Web.Universal.Dialogs;
using RaltaRix.Adapters.Web.Universal.Electron;
using RaltaRix.Adapters.Web.Universal.MultiProfile;
using RaltaRix.Adapters.Web.Universal.Service;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Adapters.Web.WebBase.Controls.Dialogs;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Web.WebBase.Targets.UIAutomation.Dialogs;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using Torrovio.RaltaRix;
using Torrovio.UIAutomation.DialogMonitoring;
using TraceLevel = System.Diagnostics.TraceLevel;

namespace RaltaRix.Adapters.Web.Universal
{
    using HtmlUtilities = RaltaRix.Adapters.Web.WebBase.HtmlUtilities;

    /// <summary>
    /// The web adapter that drives a browser (Chrome, Edge or an Electron application) through the browser
    /// extension and its messaging host: the messaging host connects to the adapter's sharing service, sends it
    /// the virtual controls (browser, windows, documents, elements) the extension sees, and the adapter matches
    /// the documents to its WebPage controls. Written from its callers (the sharing service, the connection
    /// matching of the multi-profile support, the dialog monitor, the autopilot info provider and the designer).
    /// </summary>
    [ToolboxItem(false)]
    [DesignComponentInfo(DesignComponentKind.Adapter, DesignComponentSubKind.WebAdapter)]
    [Designer("RaltaRix.Adapters.Web.WebBase.Design.UniversalWebAdapterDesigner, RaltaRix.Adapters.Web.WebBase.Design", typeof(System.ComponentModel.Design.IRootDesigner))]
    public class UniversalWebAdapter : WindowsAdapter, IUniversalWebAdapter, IUniversalWebSharingHandler,
        IBrowserWindowFinderProvider, IDomainFiltering, IUnmatchOnProperties
    {
        private const string ClassName = nameof(UniversalWebAdapter);

        private BrowserType mBrowserType = BrowserType.Chrome;
        private IUniversalWebSharingService mUniversalWebSharingService;
        private bool mSharingHandlerRegistered;
        private Process mBrowserProcess;
        private ElectronConfiguration mElectronConfiguration;
        private DateTime mMessagingHostConnectedTime = DateTime.MinValue;
        private DateTime mLastCompellingEvent = DateTime.MinValue;
        private readonly object mSharingServiceLock = new object();

        public UniversalWebAdapter()
        {
            mElectronConfiguration = new ElectronConfiguration(this);
        }

        #region Properties

        /// <summary>The browser the adapter drives.</summary>
        [DefaultValue(BrowserType.Chrome)]
        [RefreshProperties(RefreshProperties.All)]
        [Description("The browser the adapter drives.")]
        public BrowserType BrowserType
        {
            get { return mBrowserType; }
            set { mBrowserType = value; }
        }

        /// <summary>Whether the adapter starts the browser (Start) or takes every browser that connects (MonitorAll).</summary>
        [DefaultValue(UniversalWebAdapterStartMethod.Start)]
        [Description("Start: the adapter starts the browser. MonitorAll: the adapter takes the browsers started by others.")]
        public UniversalWebAdapterStartMethod BrowserStartMethod { get; set; } = UniversalWebAdapterStartMethod.Start;

        /// <summary>The page the browser opens when the adapter starts it.</summary>
        [DefaultValue("")]
        [Description("The page the browser opens when the adapter starts it.")]
        public string StartPage { get; set; } = string.Empty;

        /// <summary>Command line arguments added to those the adapter starts the browser with.</summary>
        [DefaultValue("")]
        [Description("Command line arguments added to those the adapter starts the browser with.")]
        public string AdditionalArguments { get; set; } = string.Empty;

        /// <summary>The browser profile (folder name under the user data directory) the browser is started with.</summary>
        [DefaultValue("")]
        [TypeConverter(typeof(ProfileConverter))]
        [Description("The browser profile the browser is started with and the adapter connects to.")]
        public string Profile { get; set; } = string.Empty;

        /// <summary>The user data directory of the browser; empty for the browser's default one.</summary>
        [DefaultValue("")]
        [Description("The user data directory of the browser; empty for the browser's default one.")]
        public string UserDataDirectory { get; set; } = string.Empty;

        /// <summary>The domains of the pages the adapter takes; empty for all.</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public AcceptedObjectList<AcceptedDomain> AcceptedDomains { get; } = new AcceptedObjectList<AcceptedDomain>();

        /// <summary>The profiles of the browsers a MonitorAll adapter takes; empty for all.</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public AcceptedObjectList<AcceptedProfile> AcceptedProfiles { get; } = new AcceptedObjectList<AcceptedProfile>();

        /// <summary>Whether the frames' content documents are filtered by the accepted domains too.</summary>
        [DefaultValue(false)]
        public bool ApplyDomainToFrameContent { get; set; }

        [DefaultValue(false)]
        public bool UnmatchOnZeroLocationAndSize { get; set; }

        /// <summary>How the Electron application is started (BrowserType Electron only).</summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ElectronConfiguration ElectronConfiguration
        {
            get { return mElectronConfiguration; }
        }

        /// <summary>Whether the adapter's component is set up (sited).</summary>
        [Browsable(false)]
        public bool Initialized
        {
            get { return Site != null; }
        }

        [Browsable(false)]
        public override bool IsUWA
        {
            get { return true; }
        }

        /// <summary>Whether the project connects the adapter to the browser profiles one by one (multi-profile).</summary>
        [Browsable(false)]
        public bool MultiProfileEnabled
        {
            get { return UniversalWebServiceContainer.GetMultiProfileEnabled(this); }
        }

        /// <summary>
        /// The sharing service the messaging host connects to; getting it the first time registers the adapter
        /// with the connection manager of its browser type.
        /// </summary>
        [Browsable(false)]
        public IUniversalWebSharingService UniversalWebSharingService
        {
            get
            {
                lock (mSharingServiceLock)
                {
                    if (mUniversalWebSharingService == null)
                    {
                        mUniversalWebSharingService = UniversalWebServiceContainer.GetUniversalWebSharingService(this);
                    }
                    return mUniversalWebSharingService;
                }
            }
        }

        /// <summary>The infix name of the messaging host the adapter is connected to.</summary>
        [Browsable(false)]
        public string InfixName
        {
            get { return UniversalWebSharingService.InfixName; }
        }

        [Browsable(false)]
        public bool IsMessagingHostConnected
        {
            get { return mUniversalWebSharingService != null && mUniversalWebSharingService.Connected; }
        }

        /// <summary>When the messaging host last connected; DateTime.MinValue before it did.</summary>
        [Browsable(false)]
        public DateTime MessagingHostConnectedTime
        {
            get { return mMessagingHostConnectedTime; }
        }

        /// <summary>When the page last changed in a way the autopilot waits for (a target created or destroyed).</summary>
        [Browsable(false)]
        public DateTime LastCompellingEvent
        {
            get { return mLastCompellingEvent; }
        }

        [Browsable(false)]
        public bool IsMonitoringForDialogs { get; private set; }

        /// <summary>The browser target the messaging host created, null before it connected.</summary>
        [Browsable(false)]
        public VirtualBrowserTarget VirtualBrowser
        {
            get { return HtmlUtilities.GetUniversalHtmlMatchingService(this).VirtualBrowser; }
        }

        /// <summary>The target the browser's dialogs stand under: the browser target.</summary>
        [Browsable(false)]
        public ITarget DialogParentTarget
        {
            get { return VirtualBrowser; }
        }

        /// <summary>The adapter's control of the browser's download manager, null if it has none.</summary>
        [Browsable(false)]
        public IControl DownloadManagerControl
        {
            get { return FindControl(Controls, control => control is MatchControl matchControl && typeof(VirtualBrowserDownloadManagerTarget).IsAssignableFrom(matchControl.GetExpectedTargetType())); }
        }

        /// <summary>The window handle of the browser's top window, IntPtr.Zero if none.</summary>
        [Browsable(false)]
        public IntPtr TopWindowHandle
        {
            get
            {
                IBrowserWindow window = HtmlUtilities.GetBrowserRegistry(this).GetBrowserWindows().FirstOrDefault();
                return (window as IWindow)?.Handle ?? IntPtr.Zero;
            }
        }

        /// <summary>The target factories among the adapter's controls.</summary>
        [Browsable(false)]
        public List<ITargetFactory> Factories
        {
            get { return Controls.OfType<ITargetFactory>().ToList(); }
        }

        [Browsable(false)]
        public AdapterInfoProperties AdapterInfoProps
        {
            get
            {
                return new AdapterInfoProperties(ProjectPath, InDesign, RecordingEnabled, true, EnableXrayVision,
                    ShouldSelfHealingBeEnabled, EnableXrayPropertyConsideration, XrayWebIdleTimeout, AdapterFeatureFlagsJson);
            }
        }

        #endregion

        #region Start and stop

        /// <summary>
        /// Registers the adapter with its sharing service, starts the browser when the start method says so and
        /// starts monitoring the browser's dialogs.
        /// </summary>
        protected override bool StartAdapter()
        {
            IUniversalWebSharingService sharingService = UniversalWebSharingService;
            if (!mSharingHandlerRegistered)
            {
                sharingService.MessagingHostConnected += OnMessagingHostConnected;
                sharingService.MessagingHostDisconnected += OnMessagingHostDisconnected;
                sharingService.RegisterHandler(this);
                mSharingHandlerRegistered = true;
            }
            sharingService.SafeStartCheck();

            if (BrowserStartMethod == UniversalWebAdapterStartMethod.Start)
            {
                if (!BrowserHelper.StartBrowser(this, out mBrowserProcess))
                {
                    Diagnostic.TraceError(TraceCategory.WEB, this, null, $"{ClassName}.StartAdapter: {BrowserType} could not be started.");
                    return false;
                }
            }

            DialogMonitorManagerContainer.StartMonitoringDialogs(this);
            IsMonitoringForDialogs = true;
            return true;
        }

        public override void Stop()
        {
            if (IsMonitoringForDialogs)
            {
                DialogMonitorManagerContainer.StopMonitoringDialogs(this);
                IsMonitoringForDialogs = false;
            }

            if (mSharingHandlerRegistered)
            {
                IUniversalWebSharingService sharingService = mUniversalWebSharingService;
                sharingService.NotifyUWAStopping();
                sharingService.UnregisterHandler(this);
                sharingService.MessagingHostConnected -= OnMessagingHostConnected;
                sharingService.MessagingHostDisconnected -= OnMessagingHostDisconnected;
                mSharingHandlerRegistered = false;
            }

            base.Stop();
        }

        /// <summary>
        /// Waits (up to the start timeout) for the messaging host to connect and the browser to show its top
        /// window; false if it did not.
        /// </summary>
        public bool WaitForTopWindow()
        {
            Stopwatch watch = Stopwatch.StartNew();
            if (!UniversalWebSharingService.MessagingHostConnectedEventWrapper.WaitOne(StartTimeout))
            {
                Diagnostic.TraceWarning(TraceCategory.WEB, this, null, $"{ClassName}.WaitForTopWindow: the messaging host did not connect in {StartTimeout} ms.");
                return false;
            }

            while (TopWindowHandle == IntPtr.Zero)
            {
                if (watch.ElapsedMilliseconds >= StartTimeout)
                {
                    Diagnostic.TraceWarning(TraceCategory.WEB, this, null, $"{ClassName}.WaitForTopWindow: no browser window in {StartTimeout} ms.");
                    return false;
                }
                System.Threading.Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>
        /// How far a browser process that connected is the one this adapter started: Confirmed for the process it
        /// started, Unmatched for another one while its own still runs, Plausible when the adapter cannot tell
        /// (it started none, or the one it started handed the page over to a running browser and exited).
        /// </summary>
        public ConnectionMatchType MatchProcessId(int browserProcessId)
        {
            Process started = mBrowserProcess;
            if (started == null || BrowserStartMethod == UniversalWebAdapterStartMethod.MonitorAll)
                return ConnectionMatchType.Plausible;

            try
            {
                if (started.Id == browserProcessId)
                    return ConnectionMatchType.Confirmed;

                return started.HasExited ? ConnectionMatchType.Plausible : ConnectionMatchType.Unmatched;
            }
            catch (InvalidOperationException)
            {
                return ConnectionMatchType.Plausible;
            }
        }

        /// <summary>
        /// The browser type changed in the designer: the sharing service of the former browser type is let go (the
        /// next one is that of the new type) and the properties shown are refreshed.
        /// </summary>
        public void OnBrowserTypeChanged()
        {
            lock (mSharingServiceLock)
            {
                if (mSharingHandlerRegistered)
                {
                    mUniversalWebSharingService.UnregisterHandler(this);
                    mUniversalWebSharingService.MessagingHostConnected -= OnMessagingHostConnected;
                    mUniversalWebSharingService.MessagingHostDisconnected -= OnMessagingHostDisconnected;
                    mSharingHandlerRegistered = false;
                }
                mUniversalWebSharingService = null;
            }

            TypeDescriptor.Refresh(this);
        }

        /// <summary>Shows a message to the user, through the designer's UI service when there is one.</summary>
        public DialogResult ShowServiceDialog(string message, string caption, MessageBoxButtons buttons)
        {
            IUIService uiService = Site?.GetService(typeof(IUIService)) as IUIService;
            if (uiService == null)
            {
                Diagnostic.TraceWarning(TraceCategory.WEB, this, null, $"{ClassName}.ShowServiceDialog: {caption}: {message}");
                return DialogResult.None;
            }
            return uiService.ShowMessage(message, caption, buttons);
        }

        protected override IAutopilotInfoProvider CreateDefaultAutopilotInfoProvider()
        {
            return new UniversalWebAutopilotInfoProvider(this);
        }

        private void OnMessagingHostConnected(object sender, EventArgs e)
        {
            mMessagingHostConnectedTime = DateTime.Now;
            UniversalWebSharingService.UpdateAdapterInfo(AdapterInfoProps);
            Diagnostic.TraceInfo(TraceCategory.WEB, this, null, $"{ClassName}: messaging host connected at {mMessagingHostConnectedTime:HH:mm:ss.fff}");
        }

        private void OnMessagingHostDisconnected(object sender, EventArgs e)
        {
            Diagnostic.TraceInfo(TraceCategory.WEB, this, null, $"{ClassName}: messaging host disconnected");
            if (BrowserStartMethod == UniversalWebAdapterStartMethod.MonitorAll)
                mUniversalWebSharingService?.MonitorAllBrowserStopped();
        }

        #endregion

        #region Messages of the messaging host

        /// <summary>
        /// A virtual control the extension created or destroyed: the browser target creates or destroys its target.
        /// </summary>
        public void VirtualControlMessageHandler(object virtualControlMessage)
        {
            VirtualBrowserTarget browser = VirtualBrowser;
            if (browser == null)
            {
                Diagnostic.TraceWarning(TraceCategory.WEB, this, null, $"{ClassName}.VirtualControlMessageHandler: no browser target yet, {virtualControlMessage?.GetType().Name} skipped.");
                return;
            }

            IdleChange change = IdleChange.None;
            browser.ContainerHelper.ProcessMessage(virtualControlMessage, false, null, ref change);
        }

        public void NotifyDocumentCreated(IHtmlDocumentTarget documentTarget)
        {
            Diagnostic.TraceVerbose(TraceCategory.WEB, this, null, $"{ClassName}.NotifyDocumentCreated: {documentTarget.UrlString}");
            NotifyCompellingEvent("document created");
        }

        public void NotifyRecordableActionOccurred(string eventName, ITarget target)
        {
            Diagnostic.TraceVerbose(TraceCategory.WEB, this, target, $"{ClassName}.NotifyRecordableActionOccurred: {eventName}");
            NotifyCompellingEvent(eventName);
        }

        public void NotifyCompellingEvent(string message)
        {
            mLastCompellingEvent = DateTime.Now;
            Diagnostic.Trace(TraceLevel.Verbose, TraceCategory.WEB, $"{ClassName}.NotifyCompellingEvent: {message}");
        }

        /// <summary>The tracked document of a broker id, null if the adapter has none.</summary>
        public VirtualHtmlDocumentTarget GetTrackedDocument(ulong brokerId)
        {
            return HtmlUtilities.GetUniversalHtmlMatchingService(this).GetDocumentFromBrokerId(brokerId);
        }

        #endregion

        #region Dialogs

        /// <summary>
        /// A dialog of the browser showed for the document of a broker id: its target is created under the
        /// browser target, marked blocking when it came from the page's blocking dialog queue, and matched to the
        /// adapter's dialog controls.
        /// </summary>
        public void HandleDialogCreation(UIAutomationDialog dialog, ulong documentBrokerId, bool fromDialogQueue)
        {
            VirtualBrowserDialogTarget target = CreateDialogTarget(dialog);
            if (target == null)
                return;

            target.IsBlocking = fromDialogQueue;
            target.Url = GetTrackedDocument(documentBrokerId)?.Url;
            MatchDialog(target);
        }

        /// <summary>A dialog whose document is unknown: its target is created and matched all the same.</summary>
        public void HandleDialogCreationForcedTarget(UIAutomationDialog dialog)
        {
            VirtualBrowserDialogTarget target = CreateDialogTarget(dialog);
            if (target != null)
                MatchDialog(target);
        }

        /// <summary>The dialog of a UI Automation runtime id closed: its targets are destroyed.</summary>
        public void HandleDialogDestroyed(string runtimeId)
        {
            VirtualBrowserTarget browser = VirtualBrowser;
            if (browser == null)
                return;

            foreach (VirtualBrowserDialogTarget dialog in browser.GetBrowserDialogs().Where(d => d.CachedRuntimeId == runtimeId).ToList())
            {
                browser.ContainerHelper.DestroyTarget(dialog);
            }
        }

        private VirtualBrowserDialogTarget CreateDialogTarget(UIAutomationDialog dialog)
        {
            VirtualBrowserTarget browser = VirtualBrowser;
            if (browser == null)
            {
                Diagnostic.TraceWarning(TraceCategory.WEB, this, null, $"{ClassName}: no browser target for dialog {dialog}.");
                return null;
            }
            return dialog.CreateTarget(browser) as VirtualBrowserDialogTarget;
        }

        private void MatchDialog(VirtualBrowserDialogTarget target)
        {
            IUniversalHtmlMatchingService matchingService = HtmlUtilities.GetUniversalHtmlMatchingService(this);
            IControl dialogParent = matchingService.DialogParentControl;
            if (dialogParent != null)
                matchingService.MatchTarget(target, dialogParent.Controls.Cast<IControl>().ToArray());
        }

        #endregion

        #region Windows, domains and controls

        public IBrowserWindowFinder GetBrowserWindowFinder(TraceDelegate traceEventHandler, bool useWindowCaching, bool ignoreWindowPosition)
        {
            return BrowserWindowFinder.GetBrowserWindowFinder(BrowserType, traceEventHandler, useWindowCaching, ignoreWindowPosition);
        }

        public bool IsDomainAccepted(string url)
        {
            return AcceptedDomains.IsObjectAccepted(url, this);
        }

        public bool ShouldApplyDomainToFrameContentDoc()
        {
            return ApplyDomainToFrameContent;
        }

        /// <summary>The adapter's top-level controls that attach to targets of the given type.</summary>
        public List<IControl> GetControlsByTargetType(Type targetType)
        {
            return Controls.OfType<MatchControl>()
                .Where(control => control.GetExpectedTargetType().IsAssignableFrom(targetType))
                .Cast<IControl>()
                .ToList();
        }

        private static IControl FindControl(ControlList controls, Func<IControl, bool> predicate)
        {
            foreach (IControl control in controls)
            {
                if (predicate(control))
                    return control;

                IControl found = FindControl(control.Controls, predicate);
                if (found != null)
                    return found;
            }
            return null;
        }

        #endregion
    }
}
