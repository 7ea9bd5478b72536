/*
 * Hosts a WPF tab control for choosing an X-ray master (one per monitored process) from a combo
 * box, editing its configuration, browsing the tree of discovered controls loaded from the object
 * identification database, and reacting to X-ray events from running applications. InitializeTabs
 * must be called once with a Windows adapter. It resolves the designer services and subscribes to
 * component, interrogation, state, save/close and designer-activation events, and Dispose removes
 * those handlers. Choosing a process loads mCurrentXrayConfigState, which edits change only in
 * memory. MarkChanges flags those edits until SaveConfigChanges writes them or
 * ReloadConfigFromFile discards them. The mRefreshing and mInitializing flags keep UI rebuilds
 * from counting as edits or raising prompts.
 */
#define TRACE
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Utils.Extensions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using RaltaRix;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Services;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Xray.DataLoaders;
using IpcUri = Torrovio.Remoting.IpcUri;
using Color = System.Drawing.Color;
using RaltaRix.Adapters.Xray;
using RaltaRix.Adapters.Design.Xray;
using System.Security.Principal;
using RaltaRix.Utils;
using System.Windows.Media;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using ListViewItem = System.Windows.Controls.ListViewItem;
using MessageBox = System.Windows.MessageBox;
using System.Diagnostics;

namespace Torrovio.Xray.Design.AdapterDesignerTab
{
    /// <summary>
    /// Interaction logic for MainTabControl.xaml
    /// </summary>
    public partial class MainTabControl : UserControl, IDisposable
    {
        private const string CLASS_NAME = "MainTabControl";
        private const string HELP_MESSAGE_NOTE = "*NOTE* This configuration should only be changed under a Torrovio Support agent's guidance.";
        private const string UNKNOWN_APPLICATION_NAME = "(unknown)";
        private const string UNAVAILABLE_APPLICATION_NAME = "(unavailable)";
        private const string HIGHLIGHT_VERB = "Highlight";
        private const string INITIALIZE_EVENT = "Initialize";
        private const string UWA_INITIALIZE_EVENT_DESCRIPTION = "Adding framework HTML";
        private const string EMPTY = "EMPTY";
        /// <summary>
        /// Display format "name (guid)" for UWA page entries in the process combo box.
        /// ComponentChangeService_ComponentRemoved recovers the name by taking the text before the
        /// first " (".
        /// </summary>
        private const string UWA_SELECT_APP_DROPDOWN = "{0} ({1})";
        private const string HTML_DOCUMENT_TARGET_TYPE = "VirtualHtmlDocumentTarget";
        private const string HTML_FRAMEWORK_NAME = "HTML";
        private const int DEFAULT_MAX_EVENT_LINES = 5000;
        private const int MAXIUMUM_MAX_EVENT_LINES = 999999999;
        /// <summary>
        /// Highest numbered suffix GetUniqueFileName tries before it stops and returns its last
        /// candidate.
        /// </summary>
        private const int MAX_EXISTING_NAME_RETRY_COUNT = 500;
        private bool mIsDiposed;
        private IAdapter mAdapter;
        private IDesignerHost mDesignerHost;
        private ITargetDesignerContainer mTargetDesignerContainer;
        private IInterrogationService mInterrogationService;
        private IMatchRuleDebuggerService mMatchRuleDebuggerService;
        private SaveFileDialog mSaveFileDialog;
        private SaveFileDialog mSaveZipDialog;
        /// <summary>
        /// Id of the ghost last shown in the graph. Tree rebuilds reselect the entry with this id,
        /// so the graph selection survives a refresh. It starts at the generator's invalid id, so
        /// nothing is preselected.
        /// </summary>
        private int mCurrentGraphedTorrovioId = Torrovio.Xray.TorrovioIdGenerator.InvalidId;
        private List<MatchControl> mInitialControls = new List<MatchControl>();
        /// <summary>
        /// Ids of controls reported as discovered during the current interrogation, keyed by the
        /// application name the event was attributed to. Cleared when interrogation starts;
        /// AddTreeNode reads it to flag entries as new.
        /// </summary>
        private Dictionary<string, List<int>> mNewGhostTorrovioIds = new Dictionary<string, List<int>>();
        /// <summary>
        /// Links each match control to its tree entry, so NavigateToXray can find the entry when a
        /// control designer asks to navigate. Rebuilt on every tree refresh, and
        /// ClearEntriesByControl detaches the designer handlers first.
        /// </summary>
        private Dictionary<MatchControl, ControlTreeEntry> mEntriesByControl;
        /// <summary>
        /// Branches removed by the active tree filter, kept so RestoreFilteredItems can put them
        /// back when the filter is turned off.
        /// </summary>
        private List<FilteredTreeViewBranch> mFilteredBranches;
        /// <summary>
        /// Filled by RefreshSelectionCache each time the context menu opens. The verb and the
        /// designer belong to the target found for the right-clicked entry, and either stays null
        /// when none applies.
        /// </summary>
        private DesignerVerb mSelectedControlHighlightVerb;
        private IInterrogationTargetDesigner mRightClickDesigner;
        private ControlTreeEntry mRightClickedEntry;
        /// <summary>
        /// Same-type, non-matching siblings of the right-clicked entry. Recomputed only while an
        /// interrogation is running.
        /// </summary>
        private List<CompareGhostViewModel> mRightClickedEntrySiblingViewModels;
        private bool mLastItemHighlighted;
        /// <summary>
        /// True once MarkChanges has recorded an in-memory edit. Saving, reloading or discarding
        /// the configuration resets it.
        /// </summary>
        private bool mConfigChanged;
        /// <summary>
        /// Set while tabs are repopulated from loaded state. Handlers fired by that repopulation
        /// (for example the enable checkbox being set) then do not count as user edits, and no
        /// unsaved-changes prompt appears.
        /// </summary>
        private bool mRefreshing;
        /// <summary>
        /// Set during InitializeProcesses. While it is set, RefreshControlTree stops after
        /// clearing, and selection changes made while the combo box fills produce no prompt.
        /// </summary>
        private bool mInitializing;
        /// <summary>
        /// Configuration of the selected master held in memory. Null means nothing is loaded: the
        /// config UI is then read-only, and the save and prompt paths do nothing.
        /// </summary>
        private XrayConfigState mCurrentXrayConfigState;
        private string mLastSnapshotDirectory;
        private IDesignerEventService mDesignerEventService;
        private IStateChangeBridge mStateChangeBridge;
        private IDesignerIndexBridge mDesignerIndexBridge;
        private IComponentChangeService mComponentChangeService;
        private IProjectXrayContentBridgeService mProjectXrayContentBridgeService;
        private bool mDesigning;
        /// <summary>
        /// Whether the selected master's application was running with X-ray Vision on at the last
        /// tree load. Passed to new tree entries and to the graph.
        /// </summary>
        private bool mCurrentSelectedProcessAlive;
        /// <summary>
        /// Count of tree entries flagged as new during the last tree build. It is reset at the
        /// start of each rebuild and replaces the TotalNewGhosts statistic.
        /// </summary>
        private int mCurrentNewGhostsCount;
        /// <summary>
        /// Last combo item whose selection was accepted. The selection reverts to it when the user
        /// cancels the unsaved-changes prompt or the selected master's file has vanished.
        /// </summary>
        private ComboBoxItem mPreviousSelectedProcessItem;
        private AdapterDesigner mAdapterDesigner;
        /// <summary>
        /// These flags make the subscribe and unsubscribe helpers idempotent, and let Dispose
        /// remove only handlers that were actually added.
        /// </summary>
        private bool mIsXrayMasterNamesChangedRegistered;
        private bool mIsTargetCreatedRegistered;
        private IXrayTabInfoProvider mXrayTabInfoProvider;
        /// <summary>
        /// Typed references to the two tab info providers, each created at most once and reused
        /// when UpdateTabInfoProvider switches between web and default display.
        /// </summary>
        private DefaultXrayTabInfoProvider mDefaultXrayTabInfoProvider;
        private WebXrayTabInfoProvider mWebXrayTabInfoProvider;
        /// <summary>
        /// Looked up in the adapter's service container on first access and cached. A null result
        /// is not cached, so the lookup repeats until the service exists.
        /// </summary>
        private IMatchRuleDebuggerService MatchRuleDebuggerService
        {
            get
            {
                if (mMatchRuleDebuggerService == null)
                {
                    mMatchRuleDebuggerService = ((IDesignComponent)mAdapter).ServiceContainer.GetService<IMatchRuleDebuggerService>();
                }
                return mMatchRuleDebuggerService;
            }
        }

        #region Designer State

        /// <summary>
        /// The checks run in order: designer in designing state, interrogation running, no
        /// configuration loaded, then an empty process list. Any one of them makes the
        /// configuration controls read-only.
        /// </summary>
        private bool ShouldConfigUIBeReadonly
        {
            get
            {
                if (mDesigning)
                    return true;
                if (mInterrogationService?.Interrogating ?? false)
                    return true;
                if (mCurrentXrayConfigState == null)
                    return true;

                return cBoxProcesses.Items.Count == 0;
            }
        }

        /// <summary>
        /// The save button's enabled state is the backing value. Setting it also shows or collapses
        /// the active-save image, so the two always agree.
        /// </summary>
        private bool IsDiagnosticsSaveEnabled
        {
            get
            {
                return btnSaveDiagnostics.IsEnabled;
            }
            set
            {
                btnSaveDiagnostics.IsEnabled = value;
                imgActiveSave.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Each combo item carries its XrayMaster in Tag. Null when nothing is selected or the tag
        /// holds something else.
        /// </summary>
        private XrayMaster CurrentXrayMaster
        {
            get { return (cBoxProcesses.SelectedItem as FrameworkElement)?.Tag as XrayMaster; }
        }

        private XrayFramework CurrentSelectedFramework
        {
            get { return (lvDetectedFrameworks.SelectedItem as FrameworkElement)?.Tag as XrayFramework; }
        }

        #endregion

        /// <summary>
        /// The dictionaries, lists and dialogs are set up here. The zip dialog gets its folder and
        /// file name for each snapshot in btnSnapshot_Click. The "interrogated" filter option
        /// drives FilterControlTree_FilterChanged.
        /// </summary>
        public MainTabControl()
        {
            mEntriesByControl = new Dictionary<MatchControl, ControlTreeEntry>();
            mFilteredBranches = new List<FilteredTreeViewBranch>();
            InitializeComponent();
            mSaveFileDialog = new SaveFileDialog
            {
                Filter = "Text files (*.txt)|*.txt|All files (*.*)|*.*",
                InitialDirectory = EnvironmentProperties.UserPath,
                FileName = "Xray_Events.txt"
            };
            mSaveZipDialog = new SaveFileDialog
            {
                Filter = "Zip files (*.zip)|*.zip"
            };
            filterControlTree.AddFilterOption("interrogated", "Only show interrogated controls", "Show All");
        }

        /// <summary>
        /// Runs only once because of mIsDiposed. The selected master's staging data is promoted
        /// first. Then every handler added in InitializeTabs is removed, along with the optional
        /// subscriptions tracked by the registration flags. OnXrayEvent checks mIsDiposed, so
        /// events that arrive later are ignored.
        /// </summary>
        public void Dispose()
        {
            if (mIsDiposed)
                return;

            if (mAdapter != null)
            {
                mAdapter.XrayApplicationServiceAvailable -= Adapter_XrayApplicationServiceAvailable;
            }

            var master = CurrentXrayMaster;

            if (master != null)
            {
                master.PromoteStagingToMaster();
            }

            if (mComponentChangeService != null)
            {
                mComponentChangeService.ComponentChanged -= ComponentChangeService_ComponentChanged;
                mComponentChangeService.ComponentRemoved -= ComponentChangeService_ComponentRemoved;
            }
            if (mInterrogationService != null)
            {
                mInterrogationService.InterrogationStarting -= InterrogationService_InterrogationStarting;
                mInterrogationService.InterrogationStarted -= InterrogationService_InterrogationStarted;
                mInterrogationService.InterrogationStarting -= InterrogationService_InterrogationStarting;
                mInterrogationService.InterrogationStopped -= InterrogationService_InterrogationStopped;
                mInterrogationService = null;
            }
            if (mDesignerEventService != null)
            {
                mDesignerEventService.ActiveDesignerChanged -= DesignerEventService_ActiveDesignerChanged;
                mDesignerEventService.DesignerDisposed -= DesignerEventService_DesignerDisposed;
                mDesignerEventService = null;
            }
            if (mStateChangeBridge != null)
            {
                mStateChangeBridge.StateChangeDesigning -= StateChangeBridge_StateChangeDesigning;
                mStateChangeBridge.StateChangeDefault -= StateChangeBridge_StateChangeDefault;
                mStateChangeBridge.StateChangeRunningDebugging -= StateChangeBridge_StateChangeRunningDebugging;
                mStateChangeBridge = null;
            }
            if (mDesignerIndexBridge != null)
            {
                mDesignerIndexBridge.DesignerSaved -= DesignerEventsBridge_DesignerSaved;
                mDesignerIndexBridge.DesignerCanClose -= DesignerIndexBridge_DesignerCanClose;
                mDesignerIndexBridge = null;
            }
            if (mIsXrayMasterNamesChangedRegistered)
            {
                ChangeXrayMasterNameSubscription(false);
            }
            if (mIsTargetCreatedRegistered)
            {
                ChangeOnTargetCreatedSubscription(false, XrayApplicationsService);
            }

            mIsDiposed = true;
        }

        #region Event Handling & Subscription
        /// <summary>
        /// Must be called before the control is used. Adapters that are not IWindowsAdapter get
        /// NotSupportedException, and later code relies on that cast. Services are fetched with the
        /// overload that throws, so a missing service fails here instead of at first use.
        /// </summary>
        public void InitializeTabs(IAdapter adapter)
        {
            if (!(adapter is IWindowsAdapter))
                throw new NotSupportedException("Adapter does not implement IWindowsAdapter.");
            mAdapter = adapter;
            mTargetDesignerContainer = adapter.Site.GetService<ITargetDesignerContainer>(true);
            mDesignerHost = adapter.Site.GetService<IDesignerHost>(true);
            mAdapterDesigner = mDesignerHost.GetDesigner(mAdapter) as AdapterDesigner;

            mComponentChangeService = adapter.Site.GetService<IComponentChangeService>(true);
            mComponentChangeService.ComponentChanged += ComponentChangeService_ComponentChanged;
            mComponentChangeService.ComponentRemoved += ComponentChangeService_ComponentRemoved;

            mInterrogationService = ((IDesignComponent)mAdapter).ServiceContainer.GetService<IInterrogationService>(true);
            mInterrogationService.InterrogationStarting += InterrogationService_InterrogationStarting;
            mInterrogationService.InterrogationStarted += InterrogationService_InterrogationStarted;
            mInterrogationService.InterrogationStopped += InterrogationService_InterrogationStopped;

            mStateChangeBridge = adapter.Site.GetService<IStateChangeBridge>(true);
            mStateChangeBridge.StateChangeDesigning += StateChangeBridge_StateChangeDesigning;
            mStateChangeBridge.StateChangeDefault += StateChangeBridge_StateChangeDefault;
            mStateChangeBridge.StateChangeRunningDebugging += StateChangeBridge_StateChangeRunningDebugging;

            mDesignerIndexBridge = adapter.Site.GetService<IDesignerIndexBridge>(true);
            mDesignerIndexBridge.DesignerSaved += DesignerEventsBridge_DesignerSaved;
            mDesignerIndexBridge.DesignerCanClose += DesignerIndexBridge_DesignerCanClose;

            mDesignerEventService = adapter.Site.GetService<IDesignerEventService>(true);
            mDesignerEventService.DesignerDisposed += DesignerEventService_DesignerDisposed;
            mDesignerEventService.ActiveDesignerChanged += DesignerEventService_ActiveDesignerChanged;

            mAdapter.XrayApplicationServiceAvailable += Adapter_XrayApplicationServiceAvailable;
            mProjectXrayContentBridgeService = adapter.Site.GetService<IProjectXrayContentBridgeService>(true);

            // Checksum saving through the adapter designer is turned off.
            // DesignerEventsBridge_DesignerSaved saves the checksums itself through
            // XrayChecksumManager.
            mAdapterDesigner.ShouldSaveXrayChecksums = false;
            mXrayTabInfoProvider = mAdapterDesigner.XrayTabInfoProvider;

            // Exact type comparison: a subclass of either provider fills neither typed field.
            // UpdateTabInfoProvider then creates fresh instances when it switches.
            if (mXrayTabInfoProvider.GetType() == typeof(WebXrayTabInfoProvider))
            {
                mWebXrayTabInfoProvider = mXrayTabInfoProvider as WebXrayTabInfoProvider;
            }
            else if (mXrayTabInfoProvider.GetType() == typeof(DefaultXrayTabInfoProvider))
            {
                mDefaultXrayTabInfoProvider = mXrayTabInfoProvider as DefaultXrayTabInfoProvider;
            }

            graphControl.Initialize(mXrayTabInfoProvider);

            chkForceAttributePath.IsEnabled = mXrayTabInfoProvider.SupportsXrayAttributePath;

            // While the designer host is still loading, process setup waits for DesignerCreated;
            // otherwise it runs at once.
            if (mDesignerHost.Loading)
            {
                mDesignerEventService.DesignerCreated += DesignerEventService_DesignerCreated;
            }
            else
            {
                InitializeProcesses();
            }

            // The attribute-path checkbox is hidden unless the adapter is exactly WindowsAdapter,
            // independent of the enabled state set from the provider above.
            if (mAdapter.GetType() != typeof(WindowsAdapter))
            {
                chkForceAttributePath.Visibility = Visibility.Collapsed;
            }
        }



        /// <summary>
        /// Prompts with Cancel allowed; Cancel vetoes the close and No reloads from disk. There is
        /// no prompt when no configuration is loaded.
        /// </summary>
        private void DesignerIndexBridge_DesignerCanClose(object sender, CancellableDesignerEventArgs e)
        {
            if (mCurrentXrayConfigState == null)
                return;
            if (!ShowUnsavedChangesWarning(true, CurrentXrayMaster, true))
                e.Cancel = true;
        }

        /// <summary>
        /// DesignerCreated fires for every designer. Only this host's designer runs the deferred
        /// process setup, and the handler then removes itself so the setup runs once.
        /// </summary>
        private void DesignerEventService_DesignerCreated(object sender, DesignerEventArgs e)
        {
            if (e.Designer != mDesignerHost)
                return;
            InitializeProcesses();
            mDesignerEventService.DesignerCreated -= DesignerEventService_DesignerCreated;
        }

        /// <summary>
        /// The designing state locks the configuration UI, while the default and running/debugging
        /// states unlock it. Dispatcher.Invoke runs the update synchronously on this control's
        /// thread.
        /// </summary>
        private void StateChangeBridge_StateChangeDesigning(object sender, EventArgs e)
        {
            mDesigning = true;
            Dispatcher.Invoke(() => UpdateConfigUIReadOnly());
        }

        private void StateChangeBridge_StateChangeDefault(object sender, EventArgs e)
        {
            mDesigning = false;
            Dispatcher.Invoke(() => UpdateConfigUIReadOnly());
        }

        private void StateChangeBridge_StateChangeRunningDebugging(object sender, EventArgs e)
        {
            mDesigning = false;
            Dispatcher.Invoke(() => UpdateConfigUIReadOnly());
        }


        /// <summary>
        /// Rebuilds the process combo box from empty. mInitializing stays set until the finally
        /// block, so selections made while items are added skip the tree load and the prompts.
        /// Afterwards the method subscribes to master-name changes and, if the applications service
        /// already exists, to application creation.
        /// </summary>
        private void InitializeProcesses()
        {
            mInitializing = true;
            try
            {
                cBoxProcesses.Items.Clear();

                // Dispatcher processing is suspended while the selector is refilled and restored
                // when the using block ends.
                using (cBoxProcesses.Dispatcher.DisableProcessing())
                {
                    UpdateProcessSelector();
                }

                ChangeXrayMasterNameSubscription(true);
                var service = XrayApplicationsService;

                if (service != null)
                {
                    RegisterTargetCreationEvents(service);
                }
            }
            finally
            {
                mInitializing = false;
            }
        }

        /// <summary>
        /// Covers an applications service that appears only after setup.
        /// RegisterTargetCreationEvents does nothing once it has registered.
        /// </summary>
        private void Adapter_XrayApplicationServiceAvailable(object sender, EventArgs e)
        {
            RegisterTargetCreationEvents(XrayApplicationsService);
        }

        void MAdapter_XrayMasterNamesChanged(object sender, EventArgs e)
        {
            // BeginInvoke queues the selector rebuild on the dispatcher without blocking whoever
            // raised the change.
            Dispatcher.BeginInvoke(
                new Action(() =>
                {
                    using (cBoxProcesses.Dispatcher.DisableProcessing())
                    {
                        UpdateProcessSelector();
                    }

                }));

        }

        private void ChangeXrayMasterNameSubscription(bool subscribe)
        {
            // Repeated requests for the current state return early, so the handler is never added
            // twice.
            if (subscribe == mIsXrayMasterNamesChangedRegistered)
                return;
            if (subscribe)
            {
                mAdapter.XrayMasterNamesChanged += MAdapter_XrayMasterNamesChanged;
            }
            else
            {
                mAdapter.XrayMasterNamesChanged -= MAdapter_XrayMasterNamesChanged;
            }
            mIsXrayMasterNamesChangedRegistered = subscribe;
        }

        /// <summary>
        /// Returns early when already in the requested state or when the service is null. In the
        /// null case the flag stays false, so a later call with a live service can still subscribe.
        /// </summary>
        private void ChangeOnTargetCreatedSubscription(bool subscribe, IXrayApplicationsService xrayApplicationsService)
        {
            if (subscribe == mIsTargetCreatedRegistered)
                return;
            if (xrayApplicationsService == null)
                return;
            if (subscribe)
            {
                xrayApplicationsService.ApplicationCreated += OnTargetCreated;
            }
            else
            {
                xrayApplicationsService.ApplicationCreated -= OnTargetCreated;
            }
            mIsTargetCreatedRegistered = subscribe;
        }

        /// <summary>
        /// Subscribes to application creation once, then sends the applications already running
        /// through InitializeXrayEvents. Applications that started before the subscription are
        /// therefore hooked up too, and their cached events replayed.
        /// </summary>
        private void RegisterTargetCreationEvents(IXrayApplicationsService xrayApplicationsService)
        {
            if (!mIsTargetCreatedRegistered && XrayApplicationsService != null)
            {
                ChangeOnTargetCreatedSubscription(true, xrayApplicationsService);

                foreach (IXrayApplication xrayApplication in xrayApplicationsService.GetXrayApplications(true))
                {
                    InitializeXrayEvents(xrayApplication, true);
                }
            }
        }

        /// <summary>
        /// Disposes this control when its own designer host is disposed; other designers are
        /// ignored.
        /// </summary>
        private void DesignerEventService_DesignerDisposed(object sender, DesignerEventArgs e)
        {
            if (e.Designer != mDesignerHost)
                return;
            Dispose();
        }

        /// <summary>
        /// Runs synchronously on the dispatcher. Staging data is promoted to master. If a process
        /// is selected but no configuration is loaded yet, the configuration is loaded from file
        /// before read-only state is reapplied. The diagnostics save button is always turned off.
        /// </summary>
        private void InterrogationService_InterrogationStopped(object sender, EventArgs e)
        {
            Dispatcher.Invoke(
                () =>
                {
                    CurrentXrayMaster?.PromoteStagingToMaster();

                    if (cBoxProcesses.SelectedIndex != -1)
                    {
                        if (mCurrentXrayConfigState == null)
                        {
                            ReloadConfigFromFile();
                        }
                        UpdateConfigUIReadOnly();
                    }
                    IsDiagnosticsSaveEnabled = false;
                });
        }



        /// <summary>
        /// Reacts only when OldDesigner is null. If this host becomes active with no unsaved edits,
        /// the selector and configuration are refreshed from disk. If another designer becomes
        /// active while this one holds a configuration, the user gets a Yes/No prompt, and a false
        /// result reactivates this host.
        /// </summary>
        private void DesignerEventService_ActiveDesignerChanged(object sender, ActiveDesignerEventArgs e)
        {
            if (e.OldDesigner != null)
                return;
            if (e.NewDesigner == mDesignerHost)
            {
                if (!mConfigChanged)
                {
                    UpdateProcessSelector();
                    ReloadConfigFromFile();
                }
            }
            else
            {
                if (mCurrentXrayConfigState == null)
                    return;
                if (!ShowUnsavedChangesWarning(true, CurrentXrayMaster,false))
                {
                    mDesignerHost.Activate();
                }
            }
        }

        /// <summary>
        /// Applies ShouldConfigUIBeReadonly to the enable checkbox, the dictionary button and each
        /// technique row's IsEditable. Call it after any change to the state that property reads.
        /// </summary>
        private void UpdateConfigUIReadOnly()
        {
            var isEnabled = !ShouldConfigUIBeReadonly;
            chkEnableXray.IsEnabled = isEnabled;
            btnModifyTad.IsEnabled = isEnabled;
            foreach (TechniqueItem item in lvTechniques.Items)
            {
                item.IsEditable = isEnabled;
            }
        }

        /// <summary>
        /// Promotes staging data, writes the in-memory configuration and refreshes the selector
        /// before interrogation begins. The checksum manager may then warn about missing X-ray
        /// files and set cancel, which vetoes the start. The configuration has already been written
        /// even when the start is cancelled.
        /// </summary>
        private void InterrogationService_InterrogationStarting(object sender, CancelEventArgs e)
        {
            Dispatcher.Invoke(
                () =>
                    {
                        CurrentXrayMaster?.PromoteStagingToMaster();

                        SaveConfigChanges(CurrentXrayMaster);
                        UpdateProcessSelector();
                    });

            XrayChecksumManager.ShowInterrogationMissingXrayFilesWarning(mProjectXrayContentBridgeService, mAdapter, mAdapter.Site, out bool cancel);

            if (cancel)
            {
                e.Cancel = cancel;
            }
        }

        /// <summary>
        /// Clears the new-control ids, so only controls discovered in this run are flagged, then
        /// locks the configuration UI.
        /// </summary>
        private void InterrogationService_InterrogationStarted(object sender, EventArgs e)
        {
            mNewGhostTorrovioIds.Clear();
            Dispatcher.Invoke(() => UpdateConfigUIReadOnly());
        }

        /// <summary>
        /// Hooks the event and close handlers, then replays the application's cached events so
        /// events raised before hookup are still processed.
        /// </summary>
        private void InitializeXrayEvents(IXrayApplication xrayApplication, bool selectNewProcess)
        {
            xrayApplication.XrayEvent += OnXrayEvent;
            xrayApplication.ApplicationClosed += OnXrayApplicationDisposing;
            AddCachedEvents(xrayApplication);
        }

        /// <summary>
        /// Each cached event is an indexable pair: element 0 is the event type and element 1 the
        /// details. Cached events are attributed to the sending application's own name. Live events
        /// in OnXrayEvent use the application matched to the selected master.
        /// </summary>
        private void AddCachedEvents(IXrayApplication xrayApplication)
        {
            if (xrayApplication.XrayEventCachingSupported)
            {
                var events = xrayApplication.GetCachedXrayEvents();
                foreach (var xrayEvent in events)
                {
                    var eventType = xrayEvent[0];
                    var eventDetails = xrayEvent[1];

                    AddAndProcessEvent(xrayApplication.ApplicationName, eventType, eventDetails);
                }
            }
        }

        /// <summary>
        /// Only changes to the Name member of a MatchControl matter. Null old or new values become
        /// empty strings, and non-string values throw ApplicationException.
        /// </summary>
        private void ComponentChangeService_ComponentChanged(object sender, ComponentChangedEventArgs e)
        {
            if (!(e.Component is MatchControl))
                return;
            var control = e.Component as MatchControl;

            if (e.Member == null)
                return;
            if (string.IsNullOrEmpty(e.Member.Name))
                return;
            if (!e.Member.Name.Equals("Name", StringComparison.OrdinalIgnoreCase))
                return;

            string oldValue;
            if (e.OldValue == null)
                oldValue = string.Empty;
            else
            {
                oldValue = e.OldValue as string;
                if (oldValue == null)
                    throw new ApplicationException(
                        "XrayMaster.FriendlyName was previously set to a non-string. oldValue: " +
                        e.OldValue?.ToString());
            }

            string newValue;
            if (e.NewValue == null)
                newValue = string.Empty;
            else
            {
                newValue = e.NewValue as string;
                if (newValue == null)
                    throw new ApplicationException(
                        "XrayMaster.FriendlyName cannot be set to a non-string. newValue: " +
                        e.NewValue?.ToString());
            }

            // For UWA adapters where the control or a descendant has a guid, the combo entry "old
            // (guid)" is renamed. Example: renaming Page1 with guid g turns "Page1 (g)" into
            // "Page2 (g)". An entry whose text differs is left alone.
            var guid = GetXrayGuidForControl(control);
            if (guid != null && mAdapter is WindowsAdapter windowsAdapter && windowsAdapter.IsUWA)
            {
                string oldName = string.Format(UWA_SELECT_APP_DROPDOWN, oldValue, guid);
                string newName = string.Format(UWA_SELECT_APP_DROPDOWN, newValue, guid);
                var ci = cBoxProcesses.Items.Cast<ComboBoxItem>().FirstOrDefault(item => (string)item.Content == oldName);
                if (ci != null)
                {
                    ci.Content = newName;
                }
            }
        }

        /// <summary>
        /// When a match control whose target type is the HTML document target is removed, the first
        /// combo entry whose text before " (" equals the control's name is removed. Example:
        /// removing control Home removes "Home (g)". The name comparison is case-sensitive, unlike
        /// the target type check.
        /// </summary>
        private void ComponentChangeService_ComponentRemoved(object sender, ComponentEventArgs e)
        {
            var control = e.Component as IMatchControl;
            if (control != null && control.TargetType != null
                && control.TargetType.Name.Equals(HTML_DOCUMENT_TARGET_TYPE, StringComparison.OrdinalIgnoreCase))
            {
                foreach (ComboBoxItem processSelectorOption in cBoxProcesses.Items)
                {
                    string optionValue = processSelectorOption.Content as string;
                    optionValue = optionValue.Split(new string[] { " (" }, StringSplitOptions.None)[0];
                    if (optionValue.Equals(control.Name))
                    {
                        cBoxProcesses.Items.Remove(processSelectorOption);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// For a top-level application with a master file name, queues selection of the combo item
        /// whose master has that file name. If no item matches, FirstOrDefault yields null and the
        /// selection is cleared. Event hookup waits for ApplicationInitialized when the application
        /// isn't initialized yet.
        /// </summary>
        private void OnTargetCreated(object sender, GeneralTargetEventArgs args)
        {
            var xrayApplication = args.Target as IXrayApplication;
            if (xrayApplication != null)
            {
                var masterFileName = xrayApplication.XrayGetMasterFileName();
                if (!xrayApplication.XrayIsChildApplication && !String.IsNullOrEmpty(masterFileName))
                {
                    Dispatcher.BeginInvoke(
                        new Action(() =>
                        {
                            if (cBoxProcesses.Items.Count > 0)
                                cBoxProcesses.SelectedItem =
                                    cBoxProcesses.Items.Cast<ComboBoxItem>()
                                                 .FirstOrDefault(
                                                     item => (item.Tag as XrayMaster).FileName == masterFileName);
                        }));
                }
                if (!xrayApplication.IsApplicationInitialized)
                {
                    xrayApplication.ApplicationInitialized += OnVirtualControlContainerInitialized;
                }
                else
                    HandleApplicationInitialization(xrayApplication);
            }
        }

        /// <summary>
        /// One-shot: the handler removes itself before hooking the application's events.
        /// </summary>
        private void OnVirtualControlContainerInitialized(object sender, EventArgs e)
        {
            var xrayApplication = sender as IXrayApplication;
            if (xrayApplication != null)
            {
                xrayApplication.ApplicationInitialized -= OnVirtualControlContainerInitialized;
                HandleApplicationInitialization(xrayApplication);
            }
        }

        private void HandleApplicationInitialization(IXrayApplication xrayApplication)
        {
            InitializeXrayEvents(xrayApplication, false);
        }

        /// <summary>
        /// Removes the handlers added in InitializeXrayEvents when the application closes.
        /// </summary>
        private void OnXrayApplicationDisposing(object sender, EventArgs e)
        {
            var xrayApplication = sender as IXrayApplication;
            if (xrayApplication != null)
            {
                xrayApplication.XrayEvent -= OnXrayEvent;
                xrayApplication.ApplicationClosed -= OnXrayApplicationDisposing;
            }
        }

        /// <summary>
        /// The UI work is queued with BeginInvoke. The event is attributed to the application
        /// matching the selected master: "(unknown)" when there is no master or no match,
        /// "(unavailable)" when the lookup throws. Tracing happens immediately on the raising
        /// thread. The event level is converted to TraceLevel through its string form, and levels
        /// that don't convert log a parse error instead.
        /// </summary>
        private void OnXrayEvent(object sender, XrayEventArgs args)
        {
            const string CLASS_METHOD = "MainTabControl.OnXrayEvent";
            if (mIsDiposed)
                return;

            Dispatcher.BeginInvoke(
                new Action(
                    () =>
                        {
                            var processName = UNKNOWN_APPLICATION_NAME;
                            var master = CurrentXrayMaster;
                            if (master != null)
                            {
                                try
                                {
                                    var app = GetXrayApplication(master);
                                    if (app != null)
                                        processName = app.ApplicationName;
                                }
                                catch
                                {
                                    processName = UNAVAILABLE_APPLICATION_NAME;
                                }
                            }
                            AddAndProcessEvent(processName, args.EventType, args.EventDetails);
                        }));

            TraceLevel level;
            if (Enum.TryParse(args.EventLevel.ToString(), out level))
            {
                Diagnostic.Trace(level, TraceCategory.XRAY, this.mAdapter, $"{CLASS_METHOD}: {args.EventType}: {args.EventDetails}");
            }
            else
            {
                Diagnostic.TraceError(TraceCategory.XRAY, (IComponent)this.mAdapter, $"{CLASS_METHOD}: Failed to parse trace level {args.EventLevel}");
            }
        }

        /// <summary>
        /// Acts only for this host. The configuration is written only when this host is the active
        /// designer. Every running application's database is then saved and checksums recorded.
        /// Finally the configuration is reloaded on the dispatcher, so the UI shows what is on disk
        /// and mConfigChanged is cleared.
        /// </summary>
        private void DesignerEventsBridge_DesignerSaved(object sender, DesignerEventArgs e)
        {
            if (e.Designer != mDesignerHost)
                return;
            if (mDesignerEventService.ActiveDesigner == mDesignerHost)
                SaveConfigChanges(CurrentXrayMaster);
            if (XrayApplicationsService != null)
            {
                foreach (IXrayApplication app in XrayApplicationsService.GetXrayApplications(true))
                {
                    app.XraySaveDatabase();
                }
            }

            XrayChecksumManager.SaveXrayFileChecksums(mProjectXrayContentBridgeService, mAdapter, mAdapter.Name);
            Dispatcher.Invoke(() => ReloadConfigFromFile());
        }



        #endregion

        #region Configuration
        /// <summary>
        /// Does nothing without a loaded state or a master. If the configuration file is missing
        /// and createIfMissing is false, or the master's .xray file is gone, the state is dropped
        /// and the tab cleared without writing anything. Example: choosing Yes in the
        /// unsaved-changes prompt passes true and creates the file. InterrogationStarting passes
        /// false, so a missing file discards the edits there.
        /// </summary>
        private void SaveConfigChanges(XrayMaster master, bool createIfMissing = false)
        {
            if (mCurrentXrayConfigState == null)
                return;
            if (master == null)
                return;
            if (!mProjectXrayContentBridgeService.RelativeFileExists(master.ConfigurationFile))
            {
                if (!createIfMissing || !IsMasterPresent(master))
                {
                    mCurrentXrayConfigState = null;
                    RefreshConfiguration();
                    mConfigChanged = false;
                    return;
                }
            }
            XrayConfig.SaveState(master, mCurrentXrayConfigState);
            mConfigChanged = false;
        }

        /// <summary>
        /// Ignored while mRefreshing is set, so repopulating controls never counts as an edit.
        /// Otherwise it reports a change on the adapter, with no member or values, to the component
        /// change service and flags the in-memory edits.
        /// </summary>
        private void MarkChanges()
        {
            if (mRefreshing)
                return;
            mComponentChangeService.OnComponentChanged(mAdapter, null, null, null);
            mConfigChanged = true;
        }

        /// <summary>
        /// Returns true when the caller may go ahead. There is no prompt when nothing changed or
        /// during refresh or initialization. Yes saves to the given master, or the current one,
        /// creating the configuration file if needed. No reloads from disk only when performDiscard
        /// is set. Cancel (offered only with allowCancel) or any other result returns false.
        /// </summary>
        private bool ShowUnsavedChangesWarning(bool performDiscard, XrayMaster master, bool allowCancel)
        {
            if (!mConfigChanged || mRefreshing || mInitializing)
                return true;
            switch (MessageBox.Show("Save X-ray configuration changes?", "Unsaved Changes", allowCancel ? MessageBoxButton.YesNoCancel : MessageBoxButton.YesNo))
            {
                case MessageBoxResult.Yes:
                    SaveConfigChanges(master ?? CurrentXrayMaster, true);
                    return true;
                case MessageBoxResult.No:
                    if (performDiscard)
                        ReloadConfigFromFile();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Ensures the X-ray folder exists, then compares the master's path under the project
        /// folder with every listed master file path, ignoring case. Example: project path p and
        /// file name a.xray give p\a.xray, which matches a listed P\A.XRAY.
        /// </summary>
        private bool IsMasterPresent(XrayMaster master)
        {
            XrayMaster.CreateXrayPath(mProjectXrayContentBridgeService, true);
            var masterPathNames = XrayMaster.GetAllXrayMasterFiles(mProjectXrayContentBridgeService);

            string xrayMasterPath = Path.Combine(mAdapter.ProjectPath, master.FileName);

            foreach (string path in masterPathNames)
            {
                if (xrayMasterPath.Equals(path, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
        #region Configuration and Statistics Tab logic

        /// <summary>
        /// Re-selecting the accepted item returns at once, which also absorbs the reverts this
        /// handler triggers itself. Unsaved edits of the master being left are prompted for, with
        /// Cancel allowed; Cancel restores the previous item.
        /// </summary>
        private void CBoxProcesses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cBoxProcesses.SelectedItem == mPreviousSelectedProcessItem)
                return;

            var prevItem = ((FrameworkElement)e.RemovedItems.FindFirst<ComboBoxItem>())?.Tag as XrayMaster;
            if (prevItem != null && !ShowUnsavedChangesWarning(false, prevItem, true))
            {
                mPreviousSelectedProcessItem.IsSelected = true;
                return;
            }

            var master = CurrentXrayMaster;
            if (master == null)
                return;

            // A master whose file has vanished is reported and its entry removed, but only while
            // more than one entry exists. The last remaining entry is never removed here.
            if (cBoxProcesses.Items.Count > 1 && !IsMasterPresent(master))
            {
                MessageBox.Show("The X-ray master file (.xray) is no longer present for this process, removing from list.", "Invalid Selection", MessageBoxButton.OK, MessageBoxImage.Error);
                cBoxProcesses.Items.RemoveAt(cBoxProcesses.SelectedIndex);
                mPreviousSelectedProcessItem.IsSelected = true;
                return;
            }
            // Order matters. The state must load before UpdateTabInfoProvider reads its
            // frameworks, and the provider must be switched before RefreshControlTree passes it
            // the framework names. mRefreshing keeps these steps from marking edits.
            try
            {
                mRefreshing = true;
                LoadXrayConfig(master);
                UpdateTabInfoProvider();
                RefreshConfiguration();
                RefreshControlTree();
                RefreshStatistics();
            }
            finally
            {
                mRefreshing = false;
            }

            mPreviousSelectedProcessItem = cBoxProcesses.SelectedItem as ComboBoxItem;
        }
        private void LoadXrayConfig(XrayMaster master)
        {
            XrayConfig.LoadState(master, out mCurrentXrayConfigState);
        }
        /// <summary>
        /// Uses the web provider if any configured framework is named exactly "HTML", otherwise the
        /// default one. Each is created once on demand and reused, and the graph gets a provider
        /// only when it changes. Requires mCurrentXrayConfigState to be loaded.
        /// </summary>
        private void UpdateTabInfoProvider()
        {
            bool isHtml = false;

            foreach (var framework in mCurrentXrayConfigState.Frameworks)
            {
                if (framework.Name == HTML_FRAMEWORK_NAME)
                {
                    isHtml = true;
                    break;
                }
            }

            if (isHtml)
            {
                if (mWebXrayTabInfoProvider == null)
                {
                    mWebXrayTabInfoProvider = new WebXrayTabInfoProvider();
                }
                if (mWebXrayTabInfoProvider != mXrayTabInfoProvider)
                {
                    mXrayTabInfoProvider = mWebXrayTabInfoProvider;
                    this.graphControl.XrayTabInfoProvider = mXrayTabInfoProvider;
                }
            }
            else
            {
                if (mDefaultXrayTabInfoProvider == null)
                {
                    mDefaultXrayTabInfoProvider = new DefaultXrayTabInfoProvider();
                }
                if (mDefaultXrayTabInfoProvider != mXrayTabInfoProvider)
                {
                    mXrayTabInfoProvider = mDefaultXrayTabInfoProvider;
                    this.graphControl.XrayTabInfoProvider = mXrayTabInfoProvider;
                }
            }
        }

        /// <summary>
        /// Rebuilds the technique list for the selected framework. The header is updated even when
        /// the framework has no techniques. Rows start editable only when the configuration UI is
        /// not read-only.
        /// </summary>
        private void LvDetectedFrameworks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            lvTechniques.Items.Clear();
            var framework = CurrentSelectedFramework;
            if (framework == null)
                return;
            headerTechniques.Header = framework.Name + " Techniques";
            var techniques = framework.Techniques;
            if (techniques == null || techniques.Count == 0)
                return;
            if (mInterrogationService == null)
                return;

            var isEditable = !ShouldConfigUIBeReadonly;

            foreach (XrayTechniqueConfig technique in techniques)
            {
                lvTechniques.Items.Add(new TechniqueItem(technique, this, isEditable));
            }
        }

        /// <summary>
        /// Opens the master's type attribute dictionary in the dictionary editor executable from
        /// the application folder. The file goes after /f and the short identifier after /t. The UI
        /// thread blocks until the editor exits. Nothing happens when the dictionary file doesn't
        /// exist under the project path.
        /// </summary>
        private void BtnModifyTad_Click(object sender, RoutedEventArgs e)
        {
            var master = CurrentXrayMaster;
            if (master == null)
                return;
            string fileName = Path.Combine(mAdapterDesigner.ProjectPath, master.TypeAttributeDictionaryFile);
            if (!File.Exists(fileName))
                return;
            var process = new System.Diagnostics.ProcessStartInfo
            {
                Arguments = $@"/f ""{fileName}"" /t ""{master.XrayShortIdentifier}""",
                FileName = Path.Combine(EnvironmentProperties.ApplicationPath, "Torrovio.Xray.DictionaryEditor.exe"),
                UseShellExecute = true
            };

            using (var p = System.Diagnostics.Process.Start(process))
            {
                p.WaitForExit();
            }
        }
        #endregion

        /// <summary>
        /// Pending diagnostics are saved first, so the database that goes into the zip is written
        /// out. The dialog opens in the last snapshot folder, or the project folder when that is
        /// unset or gone. It proposes "&lt;adapter&gt; - &lt;short id&gt;.zip", numbered if taken.
        /// </summary>
        private void btnSnapshot_Click(object sender, RoutedEventArgs e)
        {
            XrayMaster curMaster = CurrentXrayMaster;
            if (curMaster == null)
                return;

            if (IsDiagnosticsSaveEnabled)
            {
                SaveDiagnostics();
                IsDiagnosticsSaveEnabled = false;
            }

            if (this.mLastSnapshotDirectory == null || !Directory.Exists(this.mLastSnapshotDirectory))
            {
                this.mLastSnapshotDirectory = mAdapter.ProjectPath;
            }

            var masterName = curMaster.XrayShortIdentifier;
            mSaveZipDialog.InitialDirectory = this.mLastSnapshotDirectory;
            mSaveZipDialog.FileName = this.GetUniqueFileName(this.mLastSnapshotDirectory, this.mAdapter.Name + " - " + masterName, ".zip");

            if (mSaveZipDialog.ShowDialog() != true)
                return;

            string fileName = mSaveZipDialog.FileName;

            if (File.Exists(fileName))
                File.Delete(fileName);

            using (FileStream zipToOpen = new FileStream(fileName, FileMode.Create))
            {
                using (ZipArchive arch = new ZipArchive(zipToOpen, ZipArchiveMode.Create))
                {
                    // Entries are stored under each file's project-relative name. Files that don't
                    // exist are skipped without error.
                    void AddIfExisting(string path, string fileName)
                    {
                        if (File.Exists(path))
                        {
                            arch.CreateEntryFromFile(path, fileName);
                        }
                    }

                    AddIfExisting(Path.Combine(mAdapter.ProjectPath, curMaster.FileName), curMaster.FileName);
                    AddIfExisting(Path.Combine(mAdapter.ProjectPath, curMaster.ConfigurationFile), curMaster.ConfigurationFile);
                    AddIfExisting(Path.Combine(mAdapter.ProjectPath, curMaster.ObjectIdentificationDatabaseFile), curMaster.ObjectIdentificationDatabaseFile);
                    AddIfExisting(Path.Combine(mAdapter.ProjectPath, curMaster.TypeAttributeDictionaryFile), curMaster.TypeAttributeDictionaryFile);

                }
            }


            // Remembered for the next snapshot's starting folder.
            this.mLastSnapshotDirectory = Path.GetDirectoryName(fileName);
        }
        /// <summary>
        /// Returns a file name, not a path. Example: if A.zip exists, it tries A (1).zip, A (2).zip
        /// and so on up to A (500).zip. If all of them exist, it returns A (500).zip even though it
        /// exists.
        /// </summary>
        private string GetUniqueFileName(string directory, string baseFileName, string extension)
        {
            if (!File.Exists(Path.Combine(directory, baseFileName + extension)))
            {
                return baseFileName + extension;
            }
            string path = string.Empty;
            for (int i = 1; i <= MAX_EXISTING_NAME_RETRY_COUNT; i++)
            {
                path = $"{baseFileName} ({i}){extension}";
                if (!File.Exists(Path.Combine(directory, path)))
                {
                    return path;
                }
            }
            return path;
        }

        /// <summary>
        /// RefreshGraph clears the new entry's highlight and remembers whether it was set. When the
        /// selection moves away, a remembered highlight is put back on the old entry.
        /// </summary>
        private void TvControls_SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            var oldValueAsEntry = e.OldValue as ControlTreeEntry;
            if (oldValueAsEntry != null && mLastItemHighlighted)
            {
                oldValueAsEntry.IsHighlighted = true;
            }
            mLastItemHighlighted = false;
            RefreshGraph(e.NewValue as ControlTreeEntry);
        }

        /// <summary>
        /// Only entries tagged with a Ghost are graphed, and the ghost's id is recorded so a later
        /// tree rebuild can reselect it. The process-alive flag from the last tree load is passed
        /// to the graph.
        /// </summary>
        private void RefreshGraph(ControlTreeEntry selectedEntry)
        {
            if (selectedEntry == null)
            {
                return;
            }

            var ghost = selectedEntry.Tag as Ghost;
            if (ghost != null)
            {
                mCurrentGraphedTorrovioId = ghost.TorrovioId;
                this.graphControl.PopulateGraph(ghost, selectedEntry, mCurrentSelectedProcessAlive);
            }
            mLastItemHighlighted = selectedEntry.IsHighlighted;
            selectedEntry.IsHighlighted = false;
        }

        /// <summary>
        /// Toggling the forced attribute path redraws the graph for the current selection.
        /// </summary>
        private void chkForceAttributePath_Checked(object sender, RoutedEventArgs e)
        {
            this.graphControl.ForceAttributePath = true;
            RefreshGraph(tvControls.SelectedItem as ControlTreeEntry);
        }

        private void chkForceAttributePath_Unchecked(object sender, RoutedEventArgs e)
        {
            this.graphControl.ForceAttributePath = false;
            RefreshGraph(tvControls.SelectedItem as ControlTreeEntry);
        }

        #region Configuration Tab Events
        /// <summary>
        /// Ignored with no loaded state or master. A null IsChecked counts as false. When
        /// RefreshConfiguration sets IsChecked, mRefreshing makes MarkChanges ignore the call.
        /// </summary>
        private void ChkEnableXray_Checked(object sender, RoutedEventArgs e)
        {
            if (mCurrentXrayConfigState == null)
                return;
            XrayMaster master = CurrentXrayMaster;
            if (master == null)
                return;
            if (sender is CheckBox checkBox)
            {
                bool isChecked = checkBox.IsChecked.GetValueOrDefault();
                mCurrentXrayConfigState.Enabled = isChecked;
            }
            MarkChanges();
        }

        /// <summary>
        /// The button's Tag carries its TechniqueItem. Help text is fetched on first use, and a
        /// fallback message is shown if it is still null.
        /// </summary>
        private void BtnHelp_Click(object sender, RoutedEventArgs e)
        {
            var item = (sender as Button)?.Tag as TechniqueItem;
            if (item == null)
                return;
            if (item.XrayTechnique.HelpMessage == null)
                item.XrayTechnique.RefreshHelpMessage();

            string messageText = item.XrayTechnique.HelpMessage ?? "This is an unknown or invalid technique.";

            TorrovioMessageBox.Show(messageText, item.Name, HELP_MESSAGE_NOTE);
        }

        private void BtnEditTechnique_Click(object sender, RoutedEventArgs e)
        {
            var item = (sender as Button)?.Tag as TechniqueItem;
            if (item == null)
                return;
            item.ShowEditor();
        }

        /// <summary>
        /// Row model for the techniques list. IsEnabled writes straight into the technique
        /// configuration and has the owner validate the change. IsEditable raises change
        /// notifications for binding. The edit button shows only when TypeDescriptor finds a
        /// UITypeEditor for the technique.
        /// </summary>
        private class TechniqueItem : INotifyPropertyChanged
        {
            private UITypeEditor mEditor;
            private bool mIsEditable;
            private MainTabControl mOwner;

            public event PropertyChangedEventHandler PropertyChanged;

            public XrayTechniqueConfig XrayTechnique { get; private set; }

            public string Name => XrayTechnique.Name;

            public bool IsEnabled
            {
                get { return XrayTechnique.Enabled; }
                set
                {
                    XrayTechnique.Enabled = value;
                    mOwner.UpdateTechnique(this);
                }
            }

            public bool IsEditable
            {
                get { return mIsEditable; }
                set
                {
                    if (mIsEditable == value) return;
                    mIsEditable = value;
                    RaisePropertyChanged("IsEditable");
                }
            }
            public Visibility EditorButtonVisibility => mEditor != null ? Visibility.Visible : Visibility.Hidden;

            public TechniqueItem(XrayTechniqueConfig technique, MainTabControl owner, bool isEditable)
            {
                this.XrayTechnique = technique;
                mEditor = TypeDescriptor.GetEditor(technique, typeof(UITypeEditor)) as UITypeEditor;
                mOwner = owner;
                this.IsEditable = isEditable;
            }

            /// <summary>
            /// The editor is called with no context or provider. Its returned object is treated as
            /// a bool telling whether the technique changed, and true marks changes.
            /// </summary>
            public void ShowEditor()
            {
                if ((bool)(mEditor?.EditValue(null, XrayTechnique)))
                {
                    mOwner.MarkChanges();
                }
            }

            /// <summary>
            /// An empty property name throws ArgumentNullException. The handler is copied to a
            /// local before the null check and the call.
            /// </summary>
            private void RaisePropertyChanged(string propertyName)
            {
                if (string.IsNullOrEmpty(propertyName))
                {
                    throw new ArgumentNullException("propertyName");
                }

                PropertyChangedEventHandler handler = this.PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }
            }
        }

        /// <summary>
        /// When validation fails, setting IsEnabled back to true re-enters this method. With the
        /// technique on again validation passes, so MarkChanges still runs. Example: unchecking the
        /// only enabled non-Neighbors technique is refused and switched back on.
        /// </summary>
        private void UpdateTechnique(TechniqueItem item)
        {
            var master = CurrentXrayMaster;
            if (master == null)
                return;
            var framework = CurrentSelectedFramework;
            if (framework == null)
                return;
            if (!ValidateFrameworkTechniques(item.XrayTechnique, framework))
            {
                item.IsEnabled = true;
                return;
            }
            MarkChanges();
        }

        /// <summary>
        /// Rule: at least one technique other than Neighbors must stay enabled; changes to
        /// Neighbors itself always pass. The scan looks at the state after the change. Neighbors
        /// only chooses which error text is shown. Example: Neighbors on and Text on, then Text
        /// unchecked, gives the "requires another technique" message and false.
        /// </summary>
        private bool ValidateFrameworkTechniques(XrayTechniqueConfig techniqueChanged, XrayFramework framework)
        {
            if (techniqueChanged is NeighborsTechniqueConfig)
                return true;
            var neighborsEnabled = false;
            var otherEnabled = false;
            foreach (var tech in framework.Techniques)
            {
                if (tech is NeighborsTechniqueConfig)
                    neighborsEnabled = tech.Enabled;
                else
                    otherEnabled = otherEnabled || tech.Enabled;
            }
            if (otherEnabled)
                return true;
            string errorMessage;
            if (neighborsEnabled)
                errorMessage = "Neighbors technique requires another technique to be enabled.";
            else
                errorMessage = "At least one technique needs to be enabled.";
            System.Windows.Forms.MessageBox.Show(errorMessage, "Invalid Action", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            return false;
        }
        #endregion
        #region Control Tree Tab events (and some utility methods)
        private void SearchControlTree_SearchTriggered(object sender, SearchEventArgs e)
        {
            SearchControlTree(e.Query, true);
        }

        /// <summary>
        /// Entries match when their text contains the query, ignoring case. A blank query matches
        /// nothing. The second callback sets or clears IsHighlighted on each item it is given.
        /// Diagnostic refreshes pass focusFirstResult false, so the selection they restore is kept.
        /// </summary>
        private void SearchControlTree(string searchQuery, bool focusFirstResult)
        {
            if (tvControls.Items.Count == 0)
                return;
            TreeViewHelper.SearchControlTree(tvControls,
                item =>
                {
                    if (string.IsNullOrWhiteSpace(searchQuery))
                        return false;
                    var entry = item as ControlTreeEntry;
                    if (entry == null)
                        return false;
                    return entry.Text.ContainsIgnoreCase(searchQuery);
                },
                (item, isResult) =>
                {
                    var entry = item as ControlTreeEntry;
                    if (entry == null)
                        return;
                    entry.IsHighlighted = isResult;
                },
                focusFirstResult, true);
        }

        /// <summary>
        /// The graph works at parent level. Selecting the parent entry graphs the parent's ghost
        /// through RefreshGraph, then the right-clicked ghost is selected inside it. An entry
        /// without a parent entry does nothing.
        /// </summary>
        private void MiShowGraph_Click(object sender, RoutedEventArgs e)
        {
            if (mRightClickedEntry == null)
                return;
            var parentEntry = mRightClickedEntry.Parent as ControlTreeEntry;
            if (parentEntry == null)
                return;
            parentEntry.IsSelected = true;
            graphControl.SelectedGhost = mRightClickedEntry.Ghost;
        }

        private void MiExpandAll_Click(object sender, RoutedEventArgs e)
        {
            if (mRightClickedEntry == null)
                return;
            TreeViewHelper.ExpandItems(mRightClickedEntry);
        }

        private void MiCollapseAll_Click(object sender, RoutedEventArgs e)
        {
            if (mRightClickedEntry == null)
                return;
            TreeViewHelper.CollapseItems(mRightClickedEntry);
        }

        /// <summary>
        /// Opens the compare form for the right-clicked entry and its candidate siblings. When the
        /// form confirms, every view model marked Removed has its X-ray-dependent match rules
        /// stripped from its control and descendants. One change notification follows if anything
        /// was removed, then the tree and statistics reload.
        /// </summary>
        private void MiCompareControls_Click(object sender, RoutedEventArgs e)
        {
            if (mRightClickedEntry == null || mRightClickedEntrySiblingViewModels == null)
                return;
            var app = GetXrayApplication(CurrentXrayMaster);
            if (app == null)
                return;
            var sourceViewModel = new CompareGhostViewModel
            {
                Ghost = mRightClickedEntry.Ghost,
                DisplayName = mRightClickedEntry.Text,
                Control = mRightClickedEntry.Control
            };
            if (!CompareControlsForm.ShowCompareForm(sourceViewModel, mRightClickedEntrySiblingViewModels, CurrentXrayMaster, mAdapter, app))
                return;
            var rulesRemoved = false;
            if (sourceViewModel.Removed)
                rulesRemoved = CleanMatchRules(sourceViewModel.Control);
            foreach (CompareGhostViewModel sibling in mRightClickedEntrySiblingViewModels)
            {
                if (sibling.Removed)
                    rulesRemoved = CleanMatchRules(sibling.Control) || rulesRemoved;
            }
            if (rulesRemoved)
                mComponentChangeService.OnComponentChanged(mAdapter, null, null, null);
            RefreshControlTree();
            RefreshStatistics();
        }

        /// <summary>
        /// Returns false for a null control. The control and all its descendants are cleaned, with
        /// the call ordered before || so no descendant is skipped.
        /// </summary>
        private bool CleanMatchRules(MatchControl control)
        {
            if (control == null)
                return false;
            var rulesRemoved = DeleteXrayDependentMatchRules(control);
            foreach (MatchControl child in HierarchyHelper.GetAllChildren(control))
            {
                rulesRemoved = DeleteXrayDependentMatchRules(child) || rulesRemoved;
            }
            return rulesRemoved;
        }

        /// <summary>
        /// Walks backwards so RemoveAt never shifts an index still to be visited. A rule is removed
        /// when the first MatchRuleAttribute on its type, inherited ones included, has XrayRequired
        /// set. Rules without the attribute stay. The control rematches once after any removal.
        /// </summary>
        private bool DeleteXrayDependentMatchRules(MatchControl control)
        {
            if (control.MatchRules == null)
                return false;
            var rulesRemoved = false;
            for (int i = control.MatchRules.Count - 1; i >= 0; i--)
            {
                IMatchRule rule = control.MatchRules[i];
                var attributes = (MatchRuleAttribute[])Attribute.GetCustomAttributes(rule.GetType(), typeof(MatchRuleAttribute), true);
                if (attributes.FirstOrDefault()?.XrayRequired ?? false)
                {
                    control.MatchRules.RemoveAt(i);
                    rulesRemoved = true;
                }
            }
            if (rulesRemoved)
                control.Rematch();
            return rulesRemoved;
        }

        /// <summary>
        /// Candidates are other children of the same parent that have the same target type name
        /// (ignoring case) and are not matching. The list is empty when there is no parent entry or
        /// the parent has only this child.
        /// </summary>
        private List<CompareGhostViewModel> GetValidSiblingViewModels(ControlTreeEntry sourceEntry)
        {
            var siblings = new List<CompareGhostViewModel>();
            var parentEntry = sourceEntry.Parent as ControlTreeEntry;
            if (parentEntry == null || parentEntry.Items.Count <= 1)
                return siblings;
            foreach (ControlTreeEntry entry in parentEntry.Items)
            {
                if (entry != sourceEntry
                    && sourceEntry.Ghost.TargetTypeName.Equals(entry.Ghost.TargetTypeName, StringComparison.OrdinalIgnoreCase)
                    && !entry.IsMatching)
                {
                    siblings.Add(new CompareGhostViewModel { Ghost = entry.Ghost, DisplayName = entry.Text, Control = entry.Control });
                }
            }
            return siblings;
        }

        /// <summary>
        /// Walks the logical Parent chain until it reaches a ControlTreeEntry, starting with the
        /// element itself. Returns null at the top.
        /// </summary>
        private ControlTreeEntry FindParentEntry(FrameworkElement element)
        {
            if (element == null)
                return null;
            var entry = element as ControlTreeEntry;
            if (entry != null)
                return entry;
            return FindParentEntry(element.Parent as FrameworkElement);
        }

        /// <summary>
        /// A right press records the entry under the mouse and selects it, so the context menu acts
        /// on that entry. Pressing outside any entry stores null, and ContextMenu_Opened then
        /// closes the menu.
        /// </summary>
        private void TvControls_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.RightButton != MouseButtonState.Pressed)
                return;
            mRightClickedEntry = FindParentEntry(e.Source as FrameworkElement);
            if (mRightClickedEntry != null)
                mRightClickedEntry.IsSelected = true;
        }

        private void btnSaveDiagnostics_Click(object sender, RoutedEventArgs e)
        {
            SaveDiagnostics();
        }

        /// <summary>
        /// Saves the database of the application matched to the selected master, if one is running.
        /// The save button is turned off either way.
        /// </summary>
        private void SaveDiagnostics()
        {
            var app = GetXrayApplication(CurrentXrayMaster);
            if (app != null)
                app.XraySaveDatabase();
            IsDiagnosticsSaveEnabled = false;
        }

        /// <summary>
        /// Rebuilds the tree but keeps the view state. It records the ids of collapsed entries,
        /// rebuilds (which expands everything), reapplies the search, then collapses the recorded
        /// ids again. Each recorded id is consumed once. The previously selected ghost is
        /// reselected by id, with the root as fallback.
        /// </summary>
        private void btnRefreshDiagnostics_Refreshing(object sender, EventArgs e)
        {
            try
            {
                mRefreshing = true;
                var selectedGhost = (tvControls.SelectedItem as ControlTreeEntry)?.Ghost;
                var collapsedItems = new List<int>();
                TreeViewHelper.TraverseTree(tvControls, item =>
                {
                    var entry = item as ControlTreeEntry;
                    if (entry != null && !item.IsExpanded)
                        collapsedItems.Add(entry.Ghost.TorrovioId);
                    return true;
                }, false);

                RefreshControlTree();
                RefreshStatistics();
                SearchControlTree(searchControlTree.Text, false);

                TreeViewHelper.TraverseTree(tvControls, item =>
                {
                    var entry = item as ControlTreeEntry;
                    if (entry != null)
                    {
                        var index = collapsedItems.IndexOf(entry.Ghost.TorrovioId);
                        if (index >= 0)
                        {
                            entry.IsExpanded = false;
                            collapsedItems.RemoveAt(index);
                        }
                    }
                    return true;
                }, false);

                if (selectedGhost != null && tvControls.Items.Count > 0)
                {
                    var entryToSelect = FindEntryByGhost(tvControls.Items[0] as ControlTreeEntry, selectedGhost);
                    if (entryToSelect == null)
                        entryToSelect = tvControls.Items[0] as ControlTreeEntry;
                    entryToSelect.IsSelected = true;
                    entryToSelect.EnsureVisible();
                }
            }
            finally
            {
                mRefreshing = false;
            }
        }

        /// <summary>
        /// Depth-first search by TorrovioId starting at the given entry. Returns null when no entry
        /// in that subtree matches.
        /// </summary>
        private ControlTreeEntry FindEntryByGhost(ControlTreeEntry control, Ghost ghost)
        {
            if (control.Ghost.TorrovioId == ghost.TorrovioId)
                return control;
            foreach (ControlTreeEntry child in control.Items)
            {
                var found = FindEntryByGhost(child, ghost);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Failures are traced and published. The message lists the full exception text, then each
        /// inner exception under a numbered heading. Example: two nested inner exceptions give the
        /// outer text, "Inner Exception # 1", the first inner, "Inner Exception # 2", the second
        /// inner.
        /// </summary>
        private void MiCreateControl_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                mRightClickDesigner?.InvokeCreateControl();
            }
            catch (Exception exc)
            {
                Diagnostic.Trace(TraceLevel.Error, TraceCategory.ADAPTERS, "An error occured while creating a control.");
                Diagnostic.PublishException(exc);
                var msg = new StringBuilder();
                Exception inner = exc;
                var innerExceptionCount = 1;
                do
                {
                    msg.AppendLine(inner.ToString());
                    inner = inner.InnerException;
                    if (inner != null)
                    {
                        msg.AppendLine(string.Empty);
                        msg.Append("Inner Exception # ");
                        msg.AppendLine(Convert.ToString(innerExceptionCount));
                        innerExceptionCount++;
                    }
                } while (inner != null);
                System.Windows.Forms.MessageBox.Show(msg.ToString(), "An error occured while creating a control.", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Does nothing when RefreshSelectionCache found no highlight verb for the right-clicked
        /// target.
        /// </summary>
        private void MiHighlight_Click(object sender, RoutedEventArgs e)
        {
            mSelectedControlHighlightVerb?.Invoke();
        }

        // Given a specific Ghost, find the equivalent Target from its hosting XrayApplication
        private ITarget FindTargetByContainer(IXrayApplication xrayApplication, Ghost ghost)
        {
            IpcUri containerUri;
            if (!IpcUri.Parse(ghost.CurrentInstanceUri, out containerUri))
                return null;
            return xrayApplication.XrayGetTarget(containerUri) as ITarget;
        }

        /// <summary>
        /// Closes the menu when no entry was right-clicked. Highlight shows when a verb was found,
        /// Create Control when an unattached target's designer was found, and the separator when
        /// either shows. Compare needs attribute-path support, a running interrogation, at least
        /// one sibling, and the entry itself matching.
        /// </summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            if (mRightClickedEntry == null)
            {
                var menu = sender as ContextMenu;
                if (menu != null)
                    menu.IsOpen = false;
                return;
            }
            RefreshSelectionCache();
            var showHighlight = (mSelectedControlHighlightVerb != null);
            miHighlight.Visibility = showHighlight ? Visibility.Visible : Visibility.Collapsed;
            var showCreateControl = (mRightClickDesigner != null);
            miCreateControl.Visibility = showCreateControl ? Visibility.Visible : Visibility.Collapsed;
            miSeparator.Visibility = (showHighlight || showCreateControl) ? Visibility.Visible : Visibility.Collapsed;
            if (mInterrogationService.Interrogating)
                mRightClickedEntrySiblingViewModels = GetValidSiblingViewModels(mRightClickedEntry);
            var showCompareControls = mXrayTabInfoProvider.SupportsXrayAttributePath && mInterrogationService.Interrogating && mRightClickedEntrySiblingViewModels?.Count > 0 && mRightClickedEntry.IsMatching;
            miCompareControls.Visibility = showCompareControls ? Visibility.Visible : Visibility.Collapsed;
            miCompareControlsSeparator.Visibility = miCompareControls.Visibility;
        }

        /// <summary>
        /// Clears the cache, then scans the running applications. An application with the ghost's
        /// id and the selected master's guid is itself the target; otherwise the ghost's instance
        /// URI is resolved inside it. The first target found wins. Its designer supplies the
        /// create-control designer (only if the target is unattached) and the first verb containing
        /// "Highlight".
        /// </summary>
        private void RefreshSelectionCache()
        {
            mSelectedControlHighlightVerb = null;
            mRightClickDesigner = null;
            var service = ((IDesignComponent)mAdapter).ServiceContainer.GetService<IXrayApplicationsService>();
            if (service == null)
            {
                Diagnostic.Trace(TraceLevel.Info, TraceCategory.ADAPTERS, "IXrayApplicationsService could not be found. This is perhaps due to not interrogating in this session yet.");
                return;
            }
            var runningProcesses = service.GetXrayApplications(true);
            if (mRightClickedEntry.Ghost != null && runningProcesses != null)
            {
                var currentMaster = CurrentXrayMaster;
                foreach (IXrayApplication process in runningProcesses)
                {
                    ITarget target;
                    if (process.TorrovioId == mRightClickedEntry.Ghost.TorrovioId && process.XrayGuid == currentMaster.XrayGuid)
                    {
                        target = process as ITarget;
                    }
                    else
                    {
                        target = FindTargetByContainer(process, mRightClickedEntry.Ghost);
                    }
                    if (target != null)
                    {
                        var designer = mTargetDesignerContainer.GetDesigner(target);
                        if (!target.IsAttached)
                            mRightClickDesigner = designer as IInterrogationTargetDesigner;
                        foreach (DesignerVerb verb in designer.Verbs)
                        {
                            if (verb.Text.Contains(HIGHLIGHT_VERB))
                            {
                                mSelectedControlHighlightVerb = verb;
                                break;
                            }
                        }
                        return;
                    }
                }
            }
        }

        private void MainTab_Loaded(object sender, RoutedEventArgs e)
        {

        }


        /// <summary>
        /// The predicate picks entries with no linked MatchControl, never the top item whose parent
        /// is the TreeView itself. The branches returned are kept so clearing the filter can
        /// restore them.
        /// </summary>
        private void FilterControlTree_FilterChanged(object sender, FilterChangedArgs e)
        {
            if (e.IsFilterActive)
            {
                if (tvControls.Items.Count == 0)
                    return;
                mFilteredBranches = TreeViewHelper.FilterTree(tvControls, item =>
                    {
                        var entry = item as ControlTreeEntry;
                        if (entry == null)
                        {
                            return false;
                        }
                        return (entry.Control == null && !(entry.Parent is TreeView));
                    });
            }
            else
            {
                TreeViewHelper.RestoreFilteredItems(mFilteredBranches);
            }
        }

        #endregion
        #region Event List Tab events (and some utility methods)

        /// <summary>
        /// Row of the event list, rendered as fixed-width columns of 28, 40 and 150 characters
        /// joined by "|".
        /// </summary>
        private class EventItem : INotifyPropertyChanged
        {
            private static int[] mColumnWidths = { 28, 40, 150 };
            private bool mIsHighlighted;

            public event PropertyChangedEventHandler PropertyChanged;

            public bool IsHighlighted
            {
                get { return mIsHighlighted; }
                set
                {
                    if (mIsHighlighted == value)
                        return;
                    mIsHighlighted = value;
                    RaisePropertyChanged("IsHighlighted");
                }
            }

            public string Time
            {
                get;
                set;
            }

            public string Event
            {
                get;
                set;
            }

            public string Details
            {
                get;
                set;
            }

            public EventItem(string time, string evnt, string details)
            {
                this.Time = time;
                this.Event = evnt;
                this.Details = details;
            }

            /// <summary>
            /// Returns the header row plus a line of 28 + 40 + 150 + 3 = 221 dashes, separated by
            /// CRLF.
            /// </summary>
            public static string GetHeader()
            {
                string header = $"{Clamp("Time", mColumnWidths[0])}|{Clamp("Event", mColumnWidths[1])}|{Clamp("Event Details", mColumnWidths[2])}";
                string headerSplit = new string('-', mColumnWidths[0] + mColumnWidths[1] + mColumnWidths[2] + 3);
                return header + "\r\n" + headerSplit;
            }

            public override string ToString()
            {
                return $"{Clamp(Time, mColumnWidths[0])}|{Clamp(Event, mColumnWidths[1])}|{Clamp(Details, mColumnWidths[2])}";
            }

            /// <summary>
            /// Pads with spaces or truncates to exactly maxChars. Example: Clamp("Time", 28) gives
            /// "Time" followed by 24 spaces. The input must not be null.
            /// </summary>
            private static string Clamp(string str, int maxChars)
            {
                if (str.Length == maxChars)
                    return str;
                if (str.Length > maxChars)
                    return str.Substring(0, maxChars);
                return str + new string(' ', maxChars - str.Length);
            }

            private void RaisePropertyChanged(string propertyName)
            {

                if (string.IsNullOrEmpty(propertyName))
                {
                    throw new ArgumentNullException("propertyName");
                }

                PropertyChangedEventHandler handler = this.PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs(propertyName));
                }

            }
        }

        /// <summary>
        /// Each line is preceded by a newline. Without headers, TrimStart removes that first
        /// newline along with any leading whitespace of the first row. Empty input gives an empty
        /// string even when headers were requested.
        /// </summary>
        private string EventLinesAsString(IEnumerable<EventItem> eventItems, bool addColumnHeaders)
        {
            if (!eventItems.Any())
                return string.Empty;
            var sb = new StringBuilder();
            if (addColumnHeaders)
                sb.Append(EventItem.GetHeader());
            foreach (EventItem eventItem in eventItems)
            {
                sb.Append($"{Environment.NewLine}{eventItem}");
            }
            if (!addColumnHeaders)
                return sb.ToString().TrimStart();
            return sb.ToString();
        }

        /// <summary>
        /// With X-ray Vision off, a warning is traced and the existing list is left as it is.
        /// Otherwise each property of the statistics JSON object becomes "name: value" with "Ghost"
        /// replaced by "Control". Example: TotalNewGhosts with three new entries becomes
        /// "TotalNewControls: 3", using the local count.
        /// </summary>
        private void RefreshStatistics()
        {
            if (!mAdapter.EnableXrayVision)
            {
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, this.mAdapter, null, $"X-ray Vision is disabled for {mAdapter.Name}, cannot get live statistics");
                return;
            }

            lvStatistics.Items.Clear();
            var master = CurrentXrayMaster;
            if (master == null)
                return;
            var containerUri = new ObjectUri(Convert.ToUInt64(0));
            var app = GetXrayApplication(master);
            if (app != null)
            {
                var jsonStringDictionary = app.XrayGetStatistics();
                if (jsonStringDictionary == null)
                {
                    Diagnostic.Trace(TraceLevel.Error, TraceCategory.ADAPTERS, "MainTabControl.RefreshStatistics: null statistics JSON received");
                    return;
                }
                var details = JObject.Parse(jsonStringDictionary);
                foreach (JProperty pair in details.Properties())
                {
                    string name = pair.Name;
                    string value = pair.Value.ToObject<string>();
                    if (name.Contains("TotalNewGhosts"))
                        value = mCurrentNewGhostsCount.ToString();

                    lvStatistics.Items.Add(name.Replace("Ghost", "Control") + ": " + value.Replace("Ghost", "Control"));
                }
            }
        }
        /// <summary>
        /// Detaches the NavigateToXray handlers that GetGhostControl attached before the map is
        /// emptied, so old designers stop routing to discarded entries.
        /// </summary>
        private void ClearEntriesByControl()
        {
            foreach (var kvp in mEntriesByControl)
            {
                var designer = mDesignerHost.GetDesigner(kvp.Key) as ControlDesigner;
                if (designer != null)
                    designer.NavigateToXrayRequested -= NavigateToXray;
            }
            mEntriesByControl.Clear();
        }
        /// <summary>
        /// Clears the tree, map, filter, graph, the shared GhostList and the new count first, so
        /// any early return leaves an empty tree. The method stops here during initialization or
        /// when no master is selected.
        /// </summary>
        private void RefreshControlTree()
        {
            TreeViewHelper.ClearTree(tvControls);
            ClearEntriesByControl();
            mFilteredBranches.Clear();
            graphControl.ClearGraph();
            filterControlTree.ResetFilters(false);
            GhostList.Clear();
            mCurrentNewGhostsCount = 0;
            if (mInitializing)
                return;

            var master = CurrentXrayMaster;
            if (master == null)
                return;

            string identifier = null;
            if (master != null)
                identifier = Path.GetFileName(master.XrayShortIdentifier);

            var app = GetXrayApplication(master);

            // A running application with X-ray Vision on has its database saved before the file is
            // read, and the process is then treated as alive.
            if (app != null && mAdapter.EnableXrayVision)
            {
                app.XraySaveDatabase();
                IsDiagnosticsSaveEnabled = false;
                mCurrentSelectedProcessAlive = true;
            }
            else
            {
                mCurrentSelectedProcessAlive = false;
            }

            // The staging database is preferred, with the committed one as fallback. A blank
            // staging name returns without trying the fallback, and a missing file in both places
            // raises a warning.
            var dbFileName = master.StagingObjectIdentificationDatabaseFile;
            if (string.IsNullOrWhiteSpace(dbFileName))
                return;
            if (!mProjectXrayContentBridgeService.RelativeFileExists(dbFileName))
            {
                dbFileName = master.ObjectIdentificationDatabaseFile;
            }

            if(!mProjectXrayContentBridgeService.RelativeFileExists(dbFileName))
            {
                MessageBox.Show("File " + dbFileName + " does not exist.  Unable to refresh controls.", "File Not Found", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The GhostList is filled from the database file while dispatcher processing is
            // suspended. The tree is then built from the root ghost, fully expanded, and the
            // graphed entry reselected. The framework property names are refreshed afterwards,
            // with an empty list when no configuration is loaded.
            IDisposable dispatcherDisabler = null;
            try
            {
                dispatcherDisabler = tvControls.Dispatcher.DisableProcessing();
                var loader = new FileDataLoader<GhostListWithChecksum>(mProjectXrayContentBridgeService);
                GhostListJsonUtility.InitializeGhostList(loader, dbFileName);

                var rootGhost = GhostList.GetGhost(Torrovio.Xray.TorrovioIdGenerator.RootId);

                var castRootItem = new ControlTreeEntry(rootGhost, CurrentXrayMaster?.XrayShortIdentifier) { Tag = rootGhost };
                tvControls.Items.Add(castRootItem);

                AddGhostChildren(rootGhost, castRootItem, identifier, master);

                TreeViewHelper.ExpandItems(castRootItem);

                if (mCurrentGraphedTorrovioId == rootGhost.TorrovioId)
                    castRootItem.IsSelected = true;
            }
            finally
            {
                dispatcherDisabler.Dispose();
            }

            mXrayTabInfoProvider.RefreshFrameworkPropertyNames(mCurrentXrayConfigState?.Frameworks ?? new List<XrayFramework>());
        }

        /// <summary>
        /// Syncs the combo box with the adapter's master names. Blank names, or no master files at
        /// all, clear and disable it. For each guid, the first master file path containing the guid
        /// text is opened; if there is none, that guid's entry is removed.
        /// </summary>
        private void UpdateProcessSelector()
        {
            if (string.IsNullOrWhiteSpace(mAdapter?.XrayMasterNames))
            {
                cBoxProcesses.Items.Clear();
                cBoxProcesses.IsEnabled = false;
                UpdateConfigUIReadOnly();
                return;
            }

            XrayMaster.CreateXrayPath(mProjectXrayContentBridgeService, true);
            var validMasterFiles = XrayMaster.GetAllXrayMasterFiles(mProjectXrayContentBridgeService);
            if (validMasterFiles.Count == 0)
            {
                cBoxProcesses.Items.Clear();
                cBoxProcesses.IsEnabled = false;
                UpdateConfigUIReadOnly();
                return;
            }

            XrayFileHelper.ParseXrayMasterNames(mAdapter.XrayMasterNames, out List<string> xrayGuids, out List<string> masterNames);
            foreach (var guid in xrayGuids)
            {
                var matchingFile = validMasterFiles.FirstOrDefault(p => p.Contains(guid));
                if (matchingFile == null)
                {
                    var processToRemove = cBoxProcesses.Items.Cast<ComboBoxItem>().FirstOrDefault(item => (item.Tag as XrayMaster).XrayGuid == guid);
                    if (processToRemove != null)
                        cBoxProcesses.Items.Remove(processToRemove);
                    continue;
                }
                var master = XrayMaster.Open(mProjectXrayContentBridgeService, matchingFile, false);
                if (master == null)
                {
                    Diagnostic.TraceError(TraceCategory.ADAPTERS, mAdapter, null,
                        $"UpdateProcessSelector: Failed to open xray master file: \"{matchingFile}\".");
                    continue;
                }

                // Non-UWA entries show the master identifier, and UWA entries show "page (guid)".
                // An entry with the same text only gets the freshly opened master as its tag. A
                // new entry is selected at once when a UWA adapter is running.
                var displayName = master.XrayIdentifier;
                var windowsAdapter = mAdapter as IWindowsAdapter;
                if (windowsAdapter != null && windowsAdapter.IsUWA)
                {
                    displayName = GetWebPageNameForGuid(master.XrayGuid);
                }

                var found = false;
                foreach (ComboBoxItem option in cBoxProcesses.Items)
                {
                    if (option.Content.Equals(displayName))
                    {
                        option.Tag = master;
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    var newOption = new ComboBoxItem { Tag = master, Content = displayName };
                    cBoxProcesses.Items.Add(newOption);
                    if (windowsAdapter.IsRunning && windowsAdapter.IsUWA)
                    {
                        cBoxProcesses.SelectedIndex = cBoxProcesses.Items.Count - 1;
                    }
                }
            }
            // Selecting the first item when nothing is selected fires
            // CBoxProcesses_SelectionChanged, which loads that master. With no entries, the
            // configuration is cleared through ReloadConfigFromFile.
            if (cBoxProcesses.Items.Count > 0)
            {
                cBoxProcesses.IsEnabled = true;
                if (cBoxProcesses.SelectedIndex == -1)
                    cBoxProcesses.SelectedIndex = 0;
                UpdateConfigUIReadOnly();
            }
            else
            {
                cBoxProcesses.IsEnabled = false;
                ReloadConfigFromFile();
            }
            RegisterTargetCreationEvents(XrayApplicationsService);
        }

        /// <summary>
        /// Lists each default dictionary whose path contains any configured framework's name
        /// (case-sensitive), then the master's own dictionary if it exists in the project. Example:
        /// a framework named HTML lists the default dictionaries whose paths contain "HTML".
        /// </summary>
        private void RefreshTadFiles()
        {
            if (mCurrentXrayConfigState == null)
                return;
            //add the default .TAD that is always included 
            var defaultTadFiles = TypeAttributeDictionary.GetDefaultTadFiles();
            foreach (var defaultTadFile in defaultTadFiles)
            {
                var shouldDisplay = false;
                foreach(var framework in mCurrentXrayConfigState.Frameworks)
                {
                    if(defaultTadFile.Contains(framework.Name))
                    {
                        shouldDisplay = true;
                        break;
                    }
                }
                if (shouldDisplay)
                {
                    lvDictionaries.Items.Add(new ListViewItem {Content = Path.GetFileName(defaultTadFile), Tag = defaultTadFile});
                }
            }

            //add the current xray master's custom TAD, if present.
            var currentXrayMaster = CurrentXrayMaster;
            if (currentXrayMaster == null)
                return;
            var fileName = currentXrayMaster.TypeAttributeDictionaryFile;
            if (!mProjectXrayContentBridgeService.RelativeFileExists(fileName))
                return;
            lvDictionaries.Items.Add(new ListViewItem { Content = CurrentXrayMaster.TypeAttributeDictionaryFile, Tag = CurrentXrayMaster.TypeAttributeDictionaryFile});
        }
        /// <summary>
        /// The lists are cleared and read-only state reapplied first. The path text keeps its
        /// previous value when nothing is loaded. Selecting index 0 fires
        /// LvDetectedFrameworks_SelectionChanged, which fills the techniques.
        /// </summary>
        private void RefreshConfiguration()
        {
            lvDetectedFrameworks.Items.Clear();
            lvTechniques.Items.Clear();
            lvDictionaries.Items.Clear();
            UpdateConfigUIReadOnly();
            if (mCurrentXrayConfigState == null)
            {
                chkEnableXray.IsChecked = false;
                return;
            }
            chkEnableXray.IsChecked = mCurrentXrayConfigState.Enabled;
            var master = CurrentXrayMaster;
            if (master != null)
            {
                txtConfigPath.Text = Path.Combine(mAdapter.ProjectPath, master.ConfigurationFile);
            }
            if (mCurrentXrayConfigState.Frameworks.Count > 0)
            {
                foreach (XrayFramework framework in mCurrentXrayConfigState.Frameworks)
                {
                    lvDetectedFrameworks.Items.Add(new ListViewItem { Content = framework.Name, Tag = framework });
                }
                lvDetectedFrameworks.SelectedIndex = 0;
                RefreshTadFiles();
            }
        }

        /// <summary>
        /// Scans every MatchControl under the adapter for each entry, so building the tree costs
        /// entries times controls. On a match, the control designer's navigation request is hooked
        /// to NavigateToXray; ClearEntriesByControl unhooks it at the next rebuild.
        /// </summary>
        private MatchControl GetGhostControl(ControlTreeEntry entry, XrayMaster master)
        {
            if (entry?.Ghost == null)
                return null;
            var matchControls = HierarchyHelper.GetAllChildren(mAdapter).Where(c => c is MatchControl).ToArray();
            foreach (MatchControl matchControl in matchControls)
            {
                if (IsMatchingControl(entry, matchControl, master.XrayGuid))
                {
                    var designer = mDesignerHost.GetDesigner(matchControl) as ControlDesigner;
                    if (designer != null)
                        designer.NavigateToXrayRequested += NavigateToXray;
                    return matchControl;
                }
            }
            return null;
        }

        /// <summary>
        /// A control matches an entry when its guid equals the master's guid, the entry is not the
        /// root ghost, and the ids are equal.
        /// </summary>
        private bool IsMatchingControl(ControlTreeEntry entry, MatchControl matchControl, string xrayGuid)
        {
            if (matchControl.XrayGuid != xrayGuid)
                return false;

            var root = GhostList.GetGhost(Torrovio.Xray.TorrovioIdGenerator.RootId);
            if (entry.Ghost == root)
                return false;

            return matchControl.TorrovioId == entry.Ghost.TorrovioId;
        }

        /// <summary>
        /// Switches to the diagnostics tab. A child entry works like Show Graph: its parent is
        /// selected and graphed, and the control's ghost is selected in the graph. An entry without
        /// a parent entry is selected directly.
        /// </summary>
        private void NavigateToXray(object sender, EventArgs e)
        {
            tabDiagnostics.IsSelected = true;
            ControlTreeEntry entry;
            if (!mEntriesByControl.TryGetValue(sender as MatchControl, out entry))
                return;
            var ghostParent = entry.Parent as ControlTreeEntry;
            if (ghostParent == null)
            {
                entry.EnsureVisible();
                entry.IsSelected = true;
            }
            else
            {
                ghostParent.EnsureVisible();
                ghostParent.IsSelected = true;
                graphControl.SelectedGhost = entry.Ghost;
            }
        }

        /// <summary>
        /// Resolved on every access, so it is null until the service becomes available and never
        /// goes stale.
        /// </summary>
        private IXrayApplicationsService XrayApplicationsService
        {
            [DebuggerStepThrough]
            get { return mTargetDesignerContainer.GetService(typeof(IXrayApplicationsService)) as IXrayApplicationsService; }
        }

        /// <summary>
        /// Matches running applications whose name equals the file-name part of the master's short
        /// identifier, ignoring case. Example: identifier dir\App matches application App. With no
        /// master, or an empty identifier, the first running application is returned. Null when the
        /// service is missing or nothing matches.
        /// </summary>
        private IXrayApplication GetXrayApplication(XrayMaster master = null)
        {
            string xrayIdentifier = null;
            if (master != null)
            {
                xrayIdentifier = Path.GetFileName(master.XrayShortIdentifier);
            }
            var service = XrayApplicationsService;
            if (service != null)
            {
                foreach (IXrayApplication item in service.GetXrayApplications(true))
                {
                    if (String.IsNullOrEmpty(xrayIdentifier) || item.ApplicationName.EqualsIgnoreCase(xrayIdentifier))
                        return item;
                }
            }
            return null;
        }

        /// <summary>
        /// The per-application list is created even when no id can be read. The id comes from the
        /// last "."-separated segment of the details, which must hold the id marker text followed
        /// by an integer. Example: a last segment of marker plus 42 adds 42.
        /// </summary>
        private void OnGhostCreated(string processName, string eventDetails)
        {
            if (!mNewGhostTorrovioIds.ContainsKey(processName))
            {
                mNewGhostTorrovioIds.Add(processName, new List<int>());
            }

            string possibleTorrovioId = eventDetails.Split('.').Last();
            int result;
            if (!(possibleTorrovioId.Contains("TorrovioId:")
                && int.TryParse(possibleTorrovioId.Replace("TorrovioId:", string.Empty), out result)))
            {
                return;
            }
            mNewGhostTorrovioIds[processName].Add(result);
        }

        /// <summary>
        /// Discovered controls record their id, and file-modification events enable the diagnostics
        /// save button.
        /// </summary>
        private void AddAndProcessEvent(string processName, string eventName, string eventDetails)
        {
            if (eventName == "ControlDiscovered")
            {
                OnGhostCreated(processName, eventDetails);
            }

            if (XrayEventIpcMessageTypes.IsFileModificationEvent(eventName))
            {
                IsDiagnosticsSaveEnabled = true;
            }

            // mAdapter is always an IWindowsAdapter here because InitializeTabs rejects other
            // adapters.
            IWindowsAdapter office = mAdapter as IWindowsAdapter;
            // Webformframework creates separate XrayEvents for UWA aggregated apps. To mitigate
            // this issue, check for the "adding framework HTML events" and combine applications.
            if (office.IsUWA && eventName == INITIALIZE_EVENT && eventDetails == UWA_INITIALIZE_EVENT_DESCRIPTION &&
                processName != UNKNOWN_APPLICATION_NAME && processName != EMPTY &&
                mNewGhostTorrovioIds.ContainsKey(UNKNOWN_APPLICATION_NAME) && mNewGhostTorrovioIds[UNKNOWN_APPLICATION_NAME].Count > 0)
            {

                // Ids collected under "(unknown)" are moved to the named application's list.
                // Example: unknown [5, 6] and Page [3] become Page [3, 5, 6]. When Page has no
                // list yet, it takes over the unknown list itself. The tree and statistics then
                // reload and flag those controls as new.
                if (mNewGhostTorrovioIds.ContainsKey(processName))
                {
                    mNewGhostTorrovioIds[processName].AddRange(mNewGhostTorrovioIds[UNKNOWN_APPLICATION_NAME]);
                }
                else
                {
                    mNewGhostTorrovioIds.Add(processName, mNewGhostTorrovioIds[UNKNOWN_APPLICATION_NAME]);
                }

                mNewGhostTorrovioIds.Remove(UNKNOWN_APPLICATION_NAME);
                mCurrentNewGhostsCount = mCurrentNewGhostsCount + mNewGhostTorrovioIds[processName].Count;
                RefreshControlTree();
                RefreshStatistics();
            }
        }

        /// <summary>
        /// Recursive and depth-first. Each child entry is added, reselected if it was graphed,
        /// linked to its MatchControl, and recorded in the map, where a later entry for the same
        /// control replaces an earlier one. Display text is filled after the control link is set,
        /// then the child's own children follow.
        /// </summary>
        private void AddGhostChildren(Ghost ghost, ControlTreeEntry parentEntry, string appName, XrayMaster master)
        {
            var children = GhostList.GetChildren(ghost);
            foreach (Ghost child in children)
            {
                var newEntry = AddTreeNode(child, parentEntry, appName);
                if (mCurrentGraphedTorrovioId == child.TorrovioId)
                    newEntry.IsSelected = true;
                MatchControl control = this.GetGhostControl(newEntry, master);
                if (control != null)
                {
                    newEntry.Control = control;
                    if (this.mEntriesByControl.ContainsKey(control))
                    {
                        this.mEntriesByControl.Remove(control);
                    }
                    this.mEntriesByControl.Add(control, newEntry);
                }
                newEntry.PopulateDisplayText(null);
                this.AddGhostChildren(child, newEntry, appName, master);
            }
        }

        /// <summary>
        /// appName is the file-name part of the master's short identifier, so entries are flagged
        /// new only when it equals the application name the events were keyed under. Each flagged
        /// entry adds one to the new-control count.
        /// </summary>
        private ControlTreeEntry AddTreeNode(Ghost ghost, ControlTreeEntry parent, string appName)
        {
            var newduh = new ControlTreeEntry(ghost, mCurrentSelectedProcessAlive);
            parent.Items.Add(newduh);
            newduh.Tag = ghost;
            if (mNewGhostTorrovioIds.ContainsKey(appName) && mNewGhostTorrovioIds[appName].Contains(ghost.TorrovioId))
            {
                mCurrentNewGhostsCount++;

                newduh.IsNew = true;
            }
            return newduh;
        }

        /// <summary>
        /// Refreshes the ids when the control is a MatchControl, then returns its guid. Otherwise
        /// it returns the first non-empty guid found depth-first among its descendants, or null
        /// when none has one.
        /// </summary>
        private string GetXrayGuidForControl(IMatchControl matchControl)
        {
            string xrayGuid = null;
            (matchControl as MatchControl)?.RefreshXrayIds();
            if (!string.IsNullOrEmpty(matchControl.XrayGuid))
            {
                return matchControl.XrayGuid;
            }
            foreach (IMatchControl mChildControl in matchControl.Controls)
            {
                xrayGuid = GetXrayGuidForControl(mChildControl);
                if (!string.IsNullOrEmpty(xrayGuid))
                {
                    return xrayGuid;
                }
            }
            return xrayGuid;
        }

        /// <summary>
        /// Searches each top-level adapter control and its descendants for an HTML document match
        /// control whose guid equals the given one, ignoring case. Returns "name (guid)" in the
        /// combo box format.
        /// </summary>
        private string GetWebPageNameForGuid(string xrayGuid)
        {
            foreach (IControl app in mAdapter.Controls)
            {
                List<IComponent> matchControls = HierarchyHelper.GetAllChildren(app).ToList();

                matchControls.Add(app);

                foreach (var control in matchControls)
                {
                    var match = (control as IMatchControl);

                    if (match != null)
                    {
                        if (match.XrayGuid != null && match.TargetType.Name.Equals(HTML_DOCUMENT_TARGET_TYPE, StringComparison.OrdinalIgnoreCase))
                        {
                            if (match.XrayGuid.Equals(xrayGuid, StringComparison.OrdinalIgnoreCase))
                            {
                                return String.Format(UWA_SELECT_APP_DROPDOWN, (match as IControl).Name, xrayGuid);
                            }
                        }
                    }
                }
            }

            return "";
        }
        #endregion

        /// <summary>
        /// Cancel aborts the refresh. No does not reload inside the prompt, because the reload
        /// below follows anyway.
        /// </summary>
        private void BtnRefreshConfiguration_Refreshing(object sender, EventArgs e)
        {
            if (!ShowUnsavedChangesWarning(false, CurrentXrayMaster, true))
                return;
            UpdateProcessSelector();
            ReloadConfigFromFile();
        }

        /// <summary>
        /// Loads the state for the selected master, or clears it when none is selected. The flags
        /// are reset in the finally block, so even a failed load leaves no pending changes and
        /// refresh mode off.
        /// </summary>
        private void ReloadConfigFromFile()
        {
            try
            {
                mRefreshing = true;
                var master = CurrentXrayMaster;
                if (master != null)
                {
                    LoadXrayConfig(master);
                }
                else
                {
                    mCurrentXrayConfigState = null;
                }
                RefreshConfiguration();
            }
            finally
            {
                mConfigChanged = false;
                mRefreshing = false;
            }
        }
    }
}
