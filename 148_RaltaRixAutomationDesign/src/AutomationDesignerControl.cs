/*
 * Hosts the automation diagram editor: a GoView canvas that, when sited, pulls its collaborators
 * from the automator's service container and site, subscribes to their events, and registers
 * itself as the connection, view, designer and toolbox services. Construction order matters:
 * services are resolved first, then InitializeComponent creates the intellisense popups, and only
 * then are those popups and the key controller initialized. The event handlers here keep blocks
 * and links consistent with outside changes: placeholder ids are swapped for real instance ids,
 * and blocks for removed entry-point methods are deleted inside an undo transaction. Dispose
 * unhooks every subscription made in the constructor.
 */
using Northwoods.Go;
using RaltaRix.Automation.Design.ConnectionBlocks;
using RaltaRix.Automation.Design.Debugging;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Services;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Design.Models;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO.Compression;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using WinControl = System.Windows.Forms.Control;
using WinCursor = System.Windows.Forms.Cursor;
using WinCursors = System.Windows.Forms.Cursors;
using WinKeys = System.Windows.Forms.Keys;
using WpfDragAction = System.Windows.DragAction;
using WpfDragEventArgs = System.Windows.DragEventArgs;

namespace RaltaRix.Automation.Design;

[ToolboxItem(false)]
public partial class AutomationDesignerControl : GoView, IAutomationView, IAutomationDesigner, IConnectionService, IToolboxComponentCreator, IAutomationToolboxBridge
{
    /// <summary>
    /// Fixed text fragments for the entry-point deletion confirmation, kept apart so that optional
    /// parts can be left out.
    /// </summary>
    private const string CONFIRMATION_PREFIX = "Deleting this Entry Point";
    private const string CONFIRMATION_TESTCASES = "will delete its test cases";
    private const string CONFIRMATION_AUTOMATIONS = "may break the following automations";
    private const string CONFIRMATION_CONTINUE = "Do you wish to continue?";
    private const string FIELD_EMPTY = "Field is empty";
    /// <summary>
    /// Property names and a data key are held as constants so that every lookup uses the same
    /// spelling.
    /// </summary>
    private const string BLOCK_TITLE_PROPERTY = "BlockTitle";
    private const string REQUIRED_REFERENCES_PROPERTY = "RequiredReferences";
    private const string COPIED_BOUNDS = "CopiedBounds";
    /// <summary>
    /// Pixel spacings in diagram units.
    /// </summary>
    private const int DESIGNBLOCK_INPORT_MARGIN = 30;
    private const int SPACING_FROM_LAST_CONTROL = 10;

    /// <summary>
    /// Owned by this control and disposed in Dispose.
    /// </summary>
    private ContextMenuStrip mPortMenu = new();
    private Point mMenuPopupPoint = new Point(0, 0);
    /// <summary>
    /// Links and blocks currently shown as highlighted, held so that the same set can be cleared
    /// again later.
    /// </summary>
    private List<AutomationLink> mHighlightedLinks = new List<AutomationLink>();
    private List<IConnectionBlock> mHighlightedBlocks = new List<IConnectionBlock>();

    private ComponentIntellisense mComponentIntellisense;
    private CreateInstanceIntellisense mCreateInstanceIntellisense;

    /// <summary>
    /// Nearly all of these services stay null when the automator has no Site, because the
    /// constructor resolves them only inside its sited branch.
    /// </summary>
    private IDesignerHost mDesignerHost;
    private GoPort mSelectedPort;
    private ISelectionService mSelectionService;
    private IComponentIndexService mCompIndexService;
    private ITypeResolutionService mTypeResolutionService;
    private IAssetManager mAssetManager;
    private IAssetReplacementStatusService mAssetReplacementStatusService;
    private AutomationDesignerContextMenuProvider mContextMenuProvider;
    private IAutomator mAutomator;
    private AutomationDocument mDocument;
    private ConnectionPort mLinkingPort;
    private IExtendedUIService mUIService;
    private IMessageService mMessageService;
    private ComponentSerializationService mUndoSerializationService;
    private IComponentChangeService mCompChangeService;
    private IGlobalComponentChangeService mGlobalComponentChangeService;
    private IComponentTaskService mCompTaskService;
    private IWorkspaceIndexBridge mWorkspaceIndexBridge;
    /// <summary>
    /// Readonly fields can be assigned only in the constructor, so these are set once in the sited
    /// branch and are never replaced.
    /// </summary>
    private readonly INotificationMessageBridge mNotificationMessageBridge;
    private readonly IMemberChangeService mMemberChangeService;
    private readonly IAutomationRecorderBridge mAutomationRecorderBridge;
    private readonly IObjectExplorerCapabilitiesService mObjectExplorerCapabilitiesService;
    private readonly ISerializerService mSerializerService;
    private readonly IUnitTestsValidationService mUnitTestsValidationService;
    private IRecordingPlaceholderResolver mRecordingPlaceholderResolver;
    private AutomationDesignerOptionsModel mAutomationDesignerOptionsModel;
    private AutomationDesignerArrangeProvider mAutomationDesignerArrangeProvider;
    private IAutomationUIBridge mAutomationUIBridge;
    private WinControl mLastControlAdded;
    private IAutomationDebuggerService mDebugger;

    private BlockKeyController mBlockKeyController;
    private bool mMoveStarted;
    /// <summary>
    /// Shared undo transaction; a handler that finds it null creates one and must commit or cancel
    /// it, while a handler that finds it set joins it.
    /// </summary>
    private DesignerTransaction mUndoTransaction;
    private bool mIsSelectingMultiple;
    private IShellThemeService mShellThemeService;
    private IAutomationThemeService mAutomationThemeService;
    private System.Windows.Controls.Primitives.ScrollBar mNewHScrollBar;
    private System.Windows.Controls.Primitives.ScrollBar mNewVScrollBar;
    public float ArrangeHorizontalMargin { get; set; } = 30;
    public float ArrangeVerticalMargin { get; set; } = 20;
    private IUndoEngineService mUndoEngineService;
    private ConnectionBlock mShadowReplacingBlock;
    private IAutomationDebuggerBridge mAutomationDebuggerBridge;
    private IToolboxActionService mToolboxActionService;
    private IAutomationDesignerOptionsChangeNotifier mDesignerOptionsChangeNotifier;
    private ITextInputWindowService mTextInputWindowService;
    private INamingService mNamingService;
    private readonly ISelectionControlBridge mSelectionControlBridge;
    private bool mPanningActivated;
    private bool mIsReadOnly;
    /// <summary>
    /// Keeps the read-only state computed at construction, separate from mIsReadOnly.
    /// </summary>
    private bool mBaseIsReadOnly;
    /// <summary>
    /// Fixed at construction from the isSplitScreenPreview argument.
    /// </summary>
    private readonly bool mIsSplitScreenPreview;
    private AutopilotSelectionOverlay mAutopilotSelectionOverlay;

    public event EventHandler ToolChanged;

    public static string COPY_PASTE_FORMAT = $"Automation Copy Format v{typeof(AutomationDesignerControl).Assembly.GetName().Version.ToString(2)}";

    /// <summary>
    /// A static constructor runs once per type, before the first instance, so the license key is
    /// set before any GoView base constructor runs.
    /// </summary>
    static AutomationDesignerControl()
    {
        GoView.LicenseKey = "<GoDiagram license key>";
    }

    /// <summary>
    /// The automator's document is passed to the GoView base as the GoDocument it displays. Pass
    /// forceReadOnly to make the designer read-only whatever the UI bridge reports.
    /// </summary>
    public AutomationDesignerControl(IAutomator automator, bool forceReadOnly = false, bool isSplitScreenPreview = false) : base(automator.AutomationDocument as GoDocument)
    {
        mAutomator = automator ?? throw new ArgumentNullException(nameof(automator));
        mIsSplitScreenPreview = isSplitScreenPreview;

        // UserPaint with AllPaintingInWmPaint and DoubleBuffer moves all drawing into WM_PAINT
        // through an off-screen buffer, which avoids flicker while dragging.
        SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

        // Without a Site, all service wiring is skipped and the control gets only its child popups
        // and mouse and focus handlers.
        if (mAutomator.Site != null)
        {
            // listen for options change
            ApplyDesignerOptions(false);
            // GetService<T>(true) is used for services the designer cannot run without; the
            // (false) calls further down mark optional ones that may be null.
            mDesignerOptionsChangeNotifier = ((IDesignComponent)mAutomator).ServiceContainer.GetService<IAutomationDesignerOptionsChangeNotifier>(true);
            mDesignerOptionsChangeNotifier.DesignerOptionsChanged += OnDesignerOptionsChanged;

            mDesignerHost = ((IDesignComponent)mAutomator).ServiceContainer.GetService<IDesignerHost>(true);
            mDesignerHost.Activated += DesignerHost_Activated;
            mShellThemeService = ((IDesignComponent)mAutomator).ServiceContainer.GetService<IShellThemeService>(true);
            mShellThemeService.ThemeChanged += ShellThemeService_ThemeChanged;

            mAutomationThemeService = ((IDesignComponent)mAutomator).ServiceContainer.GetService<IAutomationThemeService>(true);
            mAutomationThemeService.Initialize();
            mAutomationThemeService.ThemeChanged += AutomationThemeService_ThemeChanged;
            // This is a static assignment, so every AutomationLink in the process uses the theme
            // service of the most recently constructed sited designer.
            AutomationLink.AutomationThemeService = mAutomationThemeService;

            // Selection visuals take their width and colors from the automation theme.
            // DragsRealtime moves objects live during a drag instead of dragging an outline.
            ShowsNegativeCoordinates = false;
            BoundingHandlePenWidth = mAutomationThemeService.AutomationSelectionWidth;
            PrimarySelectionColor = mAutomationThemeService.AutomationSelectionOutlineColor;
            SecondarySelectionColor = mAutomationThemeService.AutomationSelectionOutlineColor;
            DragsRealtime = true;
            ContextClickSingleSelection = false;

            ((IDesignComponent)mAutomator).ServiceContainer.AddService<IConnectionService>(this, false);
            ((IDesignComponent)mAutomator).ServiceContainer.AddService<IAutomationView>(this, false);
            // Register AutomationDesigner as service.
            ((IDesignComponent)mAutomator).ServiceContainer.AddService<IAutomationDesigner>(this, false);
            ((IDesignComponent)mAutomator).ServiceContainer.AddService<IToolboxComponentCreator>(this, false);
            ((IDesignComponent)mAutomator).ServiceContainer.AddService<IAutomationToolboxBridge>(this, false);

            //Add AutomationDesigner as service IDIContainer to invoke methods which aren't defined in IConnectionService
            IDIContainer diContainer = ((IDesignComponent)mAutomator).ServiceContainer.GetService<IDIContainer>(true);
            ((IServiceContainer)diContainer).AddService<IAutomationDesigner>(this, false);

            // Resolved as optional, which is why it is later used only through the
            // null-conditional operator.
            mSelectionService = ((IDesignComponent)mAutomator).ServiceContainer.GetService<ISelectionService>(false);
            mTypeResolutionService = ((IDesignComponent)mAutomator).ServiceContainer.GetService<ITypeResolutionService>(true);

            mAssetManager = ((IDesignComponent)mAutomator).ServiceContainer.GetService<IAssetManager>(true);
            mAssetReplacementStatusService = ((IDesignComponent)mAutomator).ServiceContainer.GetService<IAssetReplacementStatusService>(true);
            mAssetReplacementStatusService.AssetReplaced += AssetReplacementStatusService_AssetReplaced;

            mUIService = ((IDesignComponent)mAutomator).ServiceContainer.GetService<IExtendedUIService>(true);
            mMessageService = ((IDesignComponent)mAutomator).ServiceContainer.GetService<IMessageService>(true);

            // listen for renames
            mCompChangeService = ((IDesignComponent)mAutomator).ServiceContainer.GetService<IComponentChangeService>(true);
            mCompChangeService.ComponentRename += CompChangeService_ComponentRename;
            mCompChangeService.ComponentChanged += CompChangeService_ComponentChanged;

            mGlobalComponentChangeService = ((IDesignComponent)mAutomator).ServiceContainer.GetService<IGlobalComponentChangeService>(true);
            mGlobalComponentChangeService.ComponentRename += CompChangeService_ComponentRename;
            mGlobalComponentChangeService.ComponentChanged += CompChangeService_ComponentChanged;

            mCompIndexService = ((IDesignComponent)mAutomator).ServiceContainer.GetService<IComponentIndexService>(true);
            mCompIndexService.ComponentRemoved += CompIndexService_ComponentRemoved;
            // The same automator document seen as an AutomationDocument, used for block lookups by
            // connectable id.
            mDocument = automator.AutomationDocument as AutomationDocument;

            mDebugger = mAutomator.Site.GetService<IAutomationDebuggerService>(false);
            mAutomationDebuggerBridge = mAutomator.Site.GetService<IAutomationDebuggerBridge>(false);

            mWorkspaceIndexBridge = mAutomator.Site.GetService<IWorkspaceIndexBridge>(false);
            // Added check to instantiate CompTaskService without dependence on IWorkspaceIndexBridge
            mCompTaskService = mAutomator.Site.GetService<IComponentTaskService>(false);
            // The transaction handler is hooked only when the optional service is present; Dispose
            // checks for null in the same way.
            if (mCompTaskService != null)
            {
                mCompTaskService.TransactionCompleted += CompTaskService_TransactionCompleted;
            }

            mAutomationUIBridge = mAutomator.Site.GetService<IAutomationUIBridge>(true);
            
            // forceReadOnly wins outright; otherwise the UI bridge decides from the automator's
            // Id.
            mIsReadOnly = forceReadOnly || mAutomationUIBridge.IsDesignerReadOnly(((IDesignComponent)automator).Id);
            mBaseIsReadOnly = mIsReadOnly;

            var automationMemberInfoService = mAutomator.Site.GetService<IAutomationMemberInfoService>(true);
            // A property automation takes precedence, so the scoped-automation helper is queried
            // only when the check fails. If neither check matches, AssetAutomationType keeps its
            // existing value.
            if (automationMemberInfoService.IsPropertyAutomation(AutomationId.ToString()))
            {
                AssetAutomationType = AssetAutomationType.Property;
            }
            else
            {
                var scopedAutomationHelper = mAutomator.Site.GetService<IScopedAutomationHelper>(true);
                var isScopedAutomation = scopedAutomationHelper.IsScoped(AutomationId.ToString());
                if (isScopedAutomation)
                {
                    AssetAutomationType = AssetAutomationType.Method;
                }
            }

            // Optional; may stay null on sites that do not provide serialization for undo.
            mUndoSerializationService = mAutomator.Site.GetService<ComponentSerializationService>(false);
            mContextMenuProvider = new AutomationDesignerContextMenuProvider(this);
            mUndoEngineService = ((IDesignComponent)mAutomator).ServiceContainer.GetService<IUndoEngineService>(true);
            mNotificationMessageBridge = mAutomator.Site.GetService<INotificationMessageBridge>(true);
            mMemberChangeService = mAutomator.Site.GetService<IMemberChangeService>(true);
            mMemberChangeService.MemberRemoved += MemberChangeService_MemberRemoved;
            mAutomationRecorderBridge = mAutomator.Site.GetService<IAutomationRecorderBridge>(true);
            mAutomationDesignerArrangeProvider = new AutomationDesignerArrangeProvider(this);
            mObjectExplorerCapabilitiesService = mAutomator.Site.GetService<IObjectExplorerCapabilitiesService>(true);
            ToolTip = new AutomationDesignerToolTip(mAutomationThemeService);
            mSerializerService = ((IDesignComponent)mAutomator).ServiceContainer.GetService<ISerializerService>(true);
            mUnitTestsValidationService = mAutomator.Site.GetService<IUnitTestsValidationService>(true);
            mToolboxActionService = mAutomator.Site.GetService<IToolboxActionService>(true);
            mTextInputWindowService = mAutomator.Site.GetService<ITextInputWindowService>(true);
            mNamingService = mAutomator.Site.GetService<INamingService>(true);
            mSelectionControlBridge = mAutomator.Site.GetService<ISelectionControlBridge>(true);

            // Subscribing here lets recorded placeholder components be swapped for real instances
            // on blocks that are already drawn.
            mRecordingPlaceholderResolver = mAutomator.Site.GetService<IRecordingPlaceholderResolver>(true);
            mRecordingPlaceholderResolver.RecordingPlaceholderChanged += PlaceholderResolver_RecordingPlaceholderChanged;
        }

        // Must run before the calls below, because it creates mCreateInstanceIntellisense, which
        // is initialized a few lines further on.
        InitializeComponent();
        if (mAutomator.Site != null)
        {
            // Links the user draws on the canvas are created as AutomationLink instances.
            NewLinkClass = typeof(AutomationLink);
            InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
            // Starts with the automator itself as the selected component, so its properties are
            // the ones shown first.
            mSelectionService?.SetSelectedComponents(new object[] { mAutomator });
            mBlockKeyController = new BlockKeyController(((IDesignComponent)mAutomator).ServiceContainer);
            mCreateInstanceIntellisense.Initialize(this);
            UpdateStyle(false);
            ShellStateUpdate();
        }

        // These four handlers are attached whether or not the control is sited, and Dispose
        // removes them on both of its paths.
        MouseEnter += AutomationDesignerControl_MouseEnter;
        DragLeave += AutomationDesignerControl_DragLeave;
        GotFocus += AutomationDesignerControl_GotFocus;
        VisibleChanged += AutomationDesignerControl_VisibleChanged;
    }

    /// <summary>
    /// Replaces a placeholder component id with the new instance id wherever it appears: on a
    /// block's connectable host and on either end of each connected link. The event carries plain
    /// ids, so each one is wrapped in a ComponentIdentity before the equality checks. The work runs
    /// through mUIService.Invoke, so blocks are changed on the UI thread even when the event is
    /// raised elsewhere.
    /// </summary>
    private void PlaceholderResolver_RecordingPlaceholderChanged(object sender, ConfirmReplacementEventArgs e)
    {
        ComponentIdentity connectableHostId = new ComponentIdentity(e.ConnectableHostId);
        ComponentIdentity placeholderId = new ComponentIdentity(e.PlaceholderId);
        ComponentIdentity newInstanceId = new ComponentIdentity(e.NewInstanceId);

        mUIService.Invoke(new Action(() =>
        {
            foreach (IConnectionBlock block in GetBlocks())
            {
                // Collects changes from the host and from all links, so that each block is
                // resynced at most once, and only when one of its ids actually changed.
                bool shouldResync = false;
                if (block.ConnectableHost.InstanceUniqueId == placeholderId)
                {
                    block.ConnectableHost.InstanceUniqueId = newInstanceId;
                    // The host is restored after its id changes so that it refers to the new
                    // instance rather than the placeholder.
                    block.ConnectableHost.Restore(null);
                    shouldResync = true;
                }

                foreach (IAutomationLink link in block.ConnectedLinks)
                {
                    // Both ends are checked on their own, because a link may have the placeholder
                    // at either end, or at both.
                    if (link.ToConnectionPort.MemberComponentId == placeholderId)
                    {
                        link.ToConnectionPort.MemberComponentId = newInstanceId;
                        shouldResync = true;
                    }

                    if (link.FromConnectionPort.MemberComponentId == placeholderId)
                    {
                        link.FromConnectionPort.MemberComponentId = newInstanceId;
                        shouldResync = true;
                    }
                }

                if (shouldResync)
                {
                    block.Resync();
                }
            }
        }), null);
    }

    /// <summary>
    /// Options are reapplied only while the automator is in design time; changes that arrive at
    /// runtime are ignored.
    /// </summary>
    private void OnDesignerOptionsChanged(object sender, EventArgs e)
    {
        if (!((IDesignComponent)mAutomator).DesignTime)
        {
            return;
        }

        ApplyDesignerOptions(true);
    }

    /// <summary>
    /// Reacts only to removed entry-point methods. It finds the scoped container that owns the
    /// entry point and removes every block in that container whose host method matches the removed
    /// one. If the entry point has no scoped container id, nothing is done.
    /// </summary>
    private void MemberChangeService_MemberRemoved(object sender, MemberEventArgs e)
    {
        if (e.MemberInfo is not EntryPointMethodInfo emi)
        {
            return;
        }

        IStudioScopedAutomationHelper scopedAutomationHelper =
            mAutomator.Site.GetService<IStudioScopedAutomationHelper>(true);
        string scopedContainerId = scopedAutomationHelper.GetScopedContainerId(emi.EntryPointAutomationId.ToString());

        if (String.IsNullOrEmpty(scopedContainerId))
        {
            return;
        }

        ComponentIdentity scopedContainerIdentity = new ComponentIdentity(scopedContainerId);
        // Records whether this call created the transaction. Only the creator commits or cancels
        // it, so a removal that happens inside an existing operation joins that operation's undo
        // step.
        bool ownsTransaction = false;
        //scope this for undo behaviour
        //some OSName is required to have undo activated
        if (mUndoTransaction == null)
        {
            // With a null MemberInfo the description becomes "Remove component: ''".
            mUndoTransaction = mDesignerHost.CreateTransaction("Remove component: '" + e.MemberInfo?.Name + "'");
            ownsTransaction = true;
        }

        try
        {
            IConnectionBlock[] cbArray = mDocument.GetBlocksForConnectableId(scopedContainerIdentity);
            foreach (IConnectionBlock connectionBlock in cbArray)
            {
                // Only method hosts are compared; blocks whose host member is not a MethodInfo are
                // left in place.
                if (connectionBlock.ConnectableHost.MemberInfo is MethodInfo memberInfo && ((DynamicMethodInfo)emi).Matches(memberInfo, true))
                {
                    mDocument.Remove(connectionBlock as GoObject);
                }
            }
        }
        catch
        {
            if (ownsTransaction)
            {
                mUndoTransaction.Cancel();
                mUndoTransaction = null;
            }

            throw;
        }
        finally
        {
            // Commits only on the success path, since the catch block has already set
            // mUndoTransaction to null after a failure.
            if (ownsTransaction && mUndoTransaction != null)
            {
                mUndoTransaction.Commit();
                mUndoTransaction = null;
            }
        }
    }

    /// <summary>
    /// Each subscription made in the constructor is removed before its field is set to null, so a
    /// second Dispose skips steps already done and the services no longer hold this control through
    /// their handlers.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            if (mRecordingPlaceholderResolver != null)
            {
                mRecordingPlaceholderResolver.RecordingPlaceholderChanged -= PlaceholderResolver_RecordingPlaceholderChanged;
                mRecordingPlaceholderResolver = null;
            }
            if (mBlockKeyController != null)
            {
                mBlockKeyController.Dispose();
                mBlockKeyController = null;
            }
            if (mAssetReplacementStatusService != null)
            {
                mAssetReplacementStatusService.AssetReplaced -= AssetReplacementStatusService_AssetReplaced;
                mAssetReplacementStatusService = null;
            }
            if (mGlobalComponentChangeService != null)
            {
                mGlobalComponentChangeService.ComponentRename -= CompChangeService_ComponentRename;
                mGlobalComponentChangeService.ComponentChanged -= CompChangeService_ComponentChanged;
                mGlobalComponentChangeService = null;
            }

            if (mCompChangeService != null)
            {
                mCompChangeService.ComponentRename -= CompChangeService_ComponentRename;
                mCompChangeService.ComponentChanged -= CompChangeService_ComponentChanged;
                mCompChangeService = null;
            }

            if (mCompIndexService != null)
            {
                mCompIndexService.ComponentRemoved -= CompIndexService_ComponentRemoved;
                mCompIndexService = null;
            }

            if (mCompTaskService != null)
            {
                mCompTaskService.TransactionCompleted -= CompTaskService_TransactionCompleted;
                mCompTaskService = null;
            }

            if (mAutomationThemeService != null)
            {
                mAutomationThemeService.ThemeChanged -= AutomationThemeService_ThemeChanged;
                mAutomationThemeService = null;
            }

            if (mShellThemeService != null)
            {
                mShellThemeService.ThemeChanged -= ShellThemeService_ThemeChanged;
                mShellThemeService = null;
            }

            // The field is readonly and cannot be set to null, so only its handler is removed.
            if (mMemberChangeService != null)
            {
                mMemberChangeService.MemberRemoved -= MemberChangeService_MemberRemoved;
            }

            if (mPortMenu != null)
            {
                mPortMenu.Dispose();
                mPortMenu = null;
            }

            if (mDesignerOptionsChangeNotifier != null)
            {
                mDesignerOptionsChangeNotifier.DesignerOptionsChanged -= OnDesignerOptionsChanged;
                mDesignerOptionsChangeNotifier = null;
            }

            if (mDesignerHost != null)
            {
                mDesignerHost.Activated -= DesignerHost_Activated;
                mDesignerHost = null;
            }

            if (mDesignerOptionsChangeNotifier != null)
            {
                mDesignerOptionsChangeNotifier.DesignerOptionsChanged -= OnDesignerOptionsChanged;
            }

            // Dropping these references lets the automator, document and services be collected
            // while the control itself is still referenced.
            mUndoEngineService = null;
            mSelectionService = null;
            mTypeResolutionService = null;
            mAutomator = null;
            mDocument = null;

            if (mContextMenuProvider != null)
            {
                mContextMenuProvider.Dispose();
                mContextMenuProvider = null;
            }

            // Handlers are removed only when the scroll bars were created, which happens outside
            // the constructor.
            if (mNewHScrollBar != null)
            {
                mNewHScrollBar.Scroll -= OnHorizontalScrollBarScroll;
                mNewHScrollBar.DragOver -= OnScrollBarDragOver;
                mNewHScrollBar = null;
            }

            if (mNewVScrollBar != null)
            {
                mNewVScrollBar.Scroll -= OnVerticalScrollBarScroll;
                mNewVScrollBar.DragOver -= OnScrollBarDragOver;
                mNewVScrollBar = null;
            }

            if (mAutomationDesignerArrangeProvider != null)
            {
                mAutomationDesignerArrangeProvider.Dispose();
                mAutomationDesignerArrangeProvider = null;
            }
        }

        // Runs on both the disposing and finalizer paths, before the base class releases the view.
        MouseEnter -= AutomationDesignerControl_MouseEnter;
        DragLeave -= AutomationDesignerControl_DragLeave;
        GotFocus -= AutomationDesignerControl_GotFocus;
        VisibleChanged -= AutomationDesignerControl_VisibleChanged;

        base.Dispose(disposing);
    }

    /// <summary>
    /// Creates both intellisense popups hidden at the origin, each 300 by 50, and adds them as
    /// child controls. Layout is suspended while they are set up, and ResumeLayout(false) resumes
    /// it without forcing an immediate layout pass.
    /// </summary>
    private void InitializeComponent()
    {
        mComponentIntellisense = new ComponentIntellisense();
        mCreateInstanceIntellisense = new CreateInstanceIntellisense();
        SuspendLayout();

        // 
        // mComponentIntellisense
        // 
        mComponentIntellisense.Location = new Point(0, 0);
        mComponentIntellisense.Name = "mComponentIntellisense";
        mComponentIntellisense.Size = new Size(300, 50);
        mComponentIntellisense.TabIndex = 6;
        mComponentIntellisense.Visible = false;
        // 
        // mCreateInstanceIntellisense
        // 
        mCreateInstanceIntellisense.Location = new Point(0, 0);
        mCreateInstanceIntellisense.Name = "mCreateInstanceIntellisense";
        mCreateInstanceIntellisense.Size = new Size(300, 50);
        mCreateInstanceIntellisense.TabIndex = 7;
        mCreateInstanceIntellisense.Visible = false;

        // 
        // AutomationDesignerControl
        // 
        BorderStyle = System.Windows.Forms.BorderStyle.None;

        Controls.Add((WinControl)mComponentIntellisense);
        Controls.Add((WinControl)mCreateInstanceIntellisense);
        Size = new Size(264, 244);
        ResumeLayout(false);
    }

    /// <summary>
    /// When the user drags a link end onto another port, AutomationLink instances are passed to
    /// OnLinkPortChanged before the base class raises the relinked event; other link types go
    /// straight to the base.
    /// </summary>
    protected override void OnLinkRelinked(GoSelectionEventArgs evt)
    {
        if (evt.GoObject is AutomationLink)
        {
            OnLinkPortChanged((AutomationLink)evt.GoObject);
        }

        base.OnLinkRelinked(evt);
    }
}
