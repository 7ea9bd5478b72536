/*
 * Displays one connectable host (a property set, method, event or entry/exit point) as a diagram
 * group node: a header row with image, name and optional design-component name, then a header and
 * a body list of fitting rows, each a FittingBlock with in/out connection ports. Deserialize can
 * run first and only stashes the unique id, position, flags and a per-fitting XML navigator.
 * Initialize then resolves the host, fetches the services, builds the fittings from the host
 * (which is also the fitting provider) and hooks the label, fitting and connection-service events.
 * AddFitting replays any stashed fitting XML as each block is created. Layout stacks the rows and
 * sizes the rectangle, Resync re-lays out only when RefreshLayoutRequired finds a change, and
 * Dispose unhooks every event subscribed in the constructor and Initialize.
 */
namespace RaltaRix.Automation.Design.ConnectionBlocks;

using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Drawing.Design;
using Northwoods.Go;
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Services;
using RaltaRix.Serialization;
using RaltaRix.Services;
using RaltaRix.Design;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using RaltaRix.Automation.Design.Services;
using Torrovio.Exceptions;
using MessageBox = System.Windows.Forms.MessageBox;
using Size = System.Drawing.Size;
using RaltaRix.DynamicMembers;
using RaltaRix.Automation.Design.Debugging;
using Convert = System.Convert;

/// <summary>
///   A CustomBlock is a type of GoGroup which displays the information
///   of a runtime object. It comes in a header and a body.
/// </summary>
/// <remarks>
///   The header is designed to display type specific information. It uses a FittingCollection to
///   have a header fitting for either before or after something was called. It is specially
///   used for method calls to show the return type, and is sized accordingly the header
///   is required.
///   The body displays the methods information and GET/SET behaviors. This information is
///   added normally without restriction.
/// </remarks>
[RequiresUniqueName(false)]
public abstract class CustomConnectionBlock : BaseBlockComponent, IPostLinkDeserialization, IQueryRemoveChildren, ICustomRemoveChild, IChangeNotificationStatus, IStyleable, IDataBlock, IConnectionBlock, ICustomSerialization, IObjectPosition, IDisposable, IEvaluationBlock, IConnectionFittings, IStandardConnectionBlock
{
    #region Constructors
    /// <summary>
    /// Creates the header children that live as long as the block: the instance image, the
    /// block-info image, the collapse handle and the design-component label. The image positions
    /// set here are provisional because Layout moves them again. The info image is not added as a
    /// child here; LayoutHelperImage adds it only while mHasError is true.
    /// </summary>
    public CustomConnectionBlock()
    {
        // Copyable is turned off on the Go object itself, while the CanCopy override further down
        // still answers true.
        Copyable = false;
        this.mImage = new GoImage();
        // DragsNode true on the non-selectable header pieces means a mouse drag that starts on
        // them moves the whole block.
        this.mImage.DragsNode = true;
        this.mImage.Selectable = false;
        this.mImage.Reshapable = false;
        this.mImage.Resizable = false;
        this.mImage.Left = this.Left + 2;
        this.mImage.Top = this.Top + 2;
        this.Add(this.mImage);
        
        this.mBlockInfoImage = new GoImageWithToolTip();
        this.mBlockInfoImage.DragsNode = true;
        this.mBlockInfoImage.Selectable = false;
        this.mBlockInfoImage.Reshapable = false;
        this.mBlockInfoImage.Resizable = false;
        // The handle gets this block as owner; its Collapsed and Expanded events are routed to
        // Collapse and Expand, and Dispose unhooks them.
        this.mCollapseHandle = new CollapseBlockHandle(this);

        this.mCollapseHandle.Collapsed += mCollapseHandle_Collapsed;
        this.mCollapseHandle.Expanded += mCollapseHandle_Expanded;

        // Set header font to bold
        this.Label.Font = new Font(this.Label.Font, FontStyle.Bold);
            
        // The design-component label is added now, but every Layout call adds or removes it again
        // according to IsDesignComponentLabelActive.
        this.mDesignCompLabel = new GoText();
        this.mDesignCompLabel.Font = new Font(this.mDesignCompLabel.Font, FontStyle.Bold);
        this.mDesignCompLabel.DragsNode = true;
        this.mDesignCompLabel.Selectable = false;
        this.mDesignCompLabel.Reshapable = false;
        this.mDesignCompLabel.Resizable = false;
        this.Add(this.mDesignCompLabel);
    }
    #endregion
    #region Public Members

    #region QueryRemoveFittings
    /// <summary>
    ///   Use to determine if fittings can be removed from the CustomBlock.
    /// </summary>
    public event QueryRemoveFittingsHandler QueryRemoveFittings;
    #endregion // QueryRemoveFittings
    #region RemovingFittings
    /// <summary>
    ///   Fires after the selected fittings are removed.
    /// </summary>
    public event FittingsRemovingHandler RemovingFittings;
    #endregion // RemovingFittings
    #endregion // Public Members

    #region Private Members
    /// <summary>
    /// The host assigned in Initialize, seen through its fitting-provider role. It supplies the
    /// header and body fitting collections and raises FittingsChanged and FittingRenamed; Dispose
    /// unhooks both and sets it to null.
    /// </summary>
    private IFittingProvider mFittingProvider;
    private ITypeResolutionService mTypeResolutionService;
    /// <summary>
    /// Can be set by Deserialize from saved XML before Initialize. VerifyCollapsedState may then
    /// force it back to false, and Initialize calls Collapse when it stays true.
    /// </summary>
    private bool mCollapsed;
    private GoImage mImage;
    protected GoImageWithToolTip mBlockInfoImage;
    protected CollapseBlockHandle mCollapseHandle;
    private ConnectableHost mConnectableHost;
    private IServiceProvider mServiceProvider;
    private IComponentIndexService mComponentIndexService;
    private IExtendedUIService mExtendedUiService;
    protected IAutomationThemeService mAutomationThemeService;
    /// <summary>
    /// Value restored by Deserialize. The WillExecute getter returns it only while
    /// mUseWillExecuteFlag is true, that is from an Initialize with initialCreate false until
    /// OnLinksDeserialized clears the flag.
    /// </summary>
    private bool mWillExecute;
    private GoText mDesignCompLabel;
    /// <summary>
    /// Set by Deserialize when a saved fitting element carries an ActualText attribute. AddFitting
    /// then looks up the saved fitting XML by member name instead of by fitting text.
    /// </summary>
    private bool mIsVer3_FittingSerialization;
    /// <summary>
    /// Nesting counter for BeginSuppressChangesEvents and EndSuppressChangesEvents;
    /// SuppressChangeEvents reports true while it is above zero.
    /// </summary>
    private int mSuppressChangeEventsCount;
    private IConnectionService mConnectionService;
    private ConnectionBlockColor mConnectionBlockColor;
    /// <summary>
    /// When true, LayoutHelperImage shows the block-info image in place of the collapse handle.
    /// </summary>
    protected bool mHasError;
    protected bool mErrorReported;
    protected bool mIsDesignerReadOnly;
    private bool mUseWillExecuteFlag;

    /// <summary>
    /// Element names written by Serialize and read by Deserialize. Renaming any of them stops saved
    /// documents from loading the matching value. POSITION is only read, as the fallback when Left
    /// or Top is missing.
    /// </summary>
    private const string DISPLAY_NAME = "DisplayName";
    private const string CONNECTABLE_UNIQUE_ID = "ConnectableUniqueId";
    private const string PART_ID = "PartID";
    private const string POSITION = "Positition";
    private const string LEFT = "Left";
    private const string TOP = "Top";
    private const string COLLAPSED = "Collapsed";
    private const string WILL_EXECUTE = "WillExecute";
    private const string INSTANCE_NAME = "InstanceName";
    private const string FITTINGS = "Fittings";

    /// <summary>
    /// Maps each FittingBlock to the BaseFitting it was built from; AddFitting fills it and
    /// ClearFittings empties it.
    /// </summary>
    private Hashtable mFittingFromFittingBlock = new Hashtable();
    /// <summary>
    /// Maps a saved fitting element name to a cloned XPathNavigator. Deserialize fills it and
    /// AddFitting reads it. Nothing removes entries, so a rebuild via BuildFittings reapplies the
    /// same saved state.
    /// </summary>
    private Hashtable mFittingNavigators = new Hashtable();
    #endregion // Private Members

    #region Protected Members
    /// <summary>
    /// Cleared by VerifyCollapsedState for placeholder, deprecated or invalid hosts.
    /// LayoutCollapseHandle then never adds the collapse handle.
    /// </summary>
    protected bool mCollapsable = true;
    /// <summary>
    /// Stays Empty until Deserialize or Initialize sets it. Initialize with a null host throws when
    /// it is still Empty.
    /// </summary>
    private ComponentIdentity mUniqueId = ComponentIdentity.Empty;
    /// <summary>
    /// Header and body FittingBlocks in display order. Layout stacks them in this order, and the
    /// first header entry supplies DefaultExecutionInPort and DefaultExecutionOutPort.
    /// </summary>
    private ArrayList mHeaderFittings = new ArrayList();
    private ArrayList mBodyFittings = new ArrayList();
    /// <summary>
    /// Body fittings that BuildFittings skipped because ValidateBodyFitting rejected them;
    /// ClearFittings empties the list.
    /// </summary>
    protected List<BaseFitting> mBadFittings = new List<BaseFitting>();
    #endregion // Protected Members

#region Events
    #region SetDefaultColors
    /// <summary>
    /// Copies five theme colors for the block's color category. Method and EntryExitPoint share the
    /// method palette, and any other category asks the theme per host. It reads
    /// mAutomationThemeService, so it needs Initialize to have run first.
    /// </summary>
    private void SetDefaultColors()
    {
        switch(mConnectionBlockColor)
        {
            case ConnectionBlockColor.Property:
                this.HeaderColor = mAutomationThemeService.PropertyHeaderColor;
                this.HeaderTitleTextColor = mAutomationThemeService.PropertyHeaderTitleTextColor;
                this.HeaderSubTextColor = mAutomationThemeService.PropertyHeaderSubTextColor;
                this.BodyColor = mAutomationThemeService.PropertyBodyColor;
                this.BodyTextColor = mAutomationThemeService.PropertyBodyTextColor;
                break;
            case ConnectionBlockColor.Method:
            case ConnectionBlockColor.EntryExitPoint:
                this.HeaderColor = mAutomationThemeService.MethodHeaderColor;
                this.HeaderTitleTextColor = mAutomationThemeService.MethodHeaderTitleTextColor;
                this.HeaderSubTextColor = mAutomationThemeService.MethodHeaderSubTextColor;
                this.BodyColor = mAutomationThemeService.MethodBodyColor;
                this.BodyTextColor = mAutomationThemeService.MethodBodyTextColor;
                break;
            case ConnectionBlockColor.Event:
                this.HeaderColor = mAutomationThemeService.EventHeaderColor;
                this.HeaderTitleTextColor = mAutomationThemeService.EventHeaderTitleTextColor;
                this.HeaderSubTextColor = mAutomationThemeService.EventHeaderSubTextColor;
                this.BodyColor = mAutomationThemeService.EventBodyColor;
                this.BodyTextColor = mAutomationThemeService.EventBodyTextColor;
                break;
            default:
                this.HeaderColor = mAutomationThemeService.GetMemberTypeHeaderColor(mConnectableHost);
                this.HeaderTitleTextColor = mAutomationThemeService.GetMemberTypeHeaderTitleTextColor(mConnectableHost);
                this.HeaderSubTextColor = mAutomationThemeService.GetMemberTypeHeaderSubTextColor(mConnectableHost);
                this.BodyColor = mAutomationThemeService.GetMemberTypeBodyColor(mConnectableHost);
                this.BodyTextColor = mAutomationThemeService.GetMemberTypeBodyTextColor(mConnectableHost);
                break;
        }
    }
    #endregion

    #region Label handling methods
    /// <summary>
    /// Runs after a rename of the header label is accepted. It writes the new text onto the site
    /// name of the runtime instance and raises ComponentChanged for its Name property with the old
    /// and new names. Designer change tracking thus sees the rename. Layout follows because the
    /// label width changed.
    /// </summary>
    private void mLabel_TextChanged(object? sender, EventArgs e)
    {
        IComponent component = this.ConnectableHost.GetInstance(null) as IComponent;

        string oldName = component.Site.Name;

        // A missing change service throws before the site name is touched, so the rename never
        // goes unreported.
        IComponentChangeService changeService = component.Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
        if (changeService == null) 
            throw new ServiceNotAvailableException(typeof(IComponentChangeService));

        // The sender is cast to ExtendedGoText, so this handler fits only the block's own label.
        component.Site.Name = ((ExtendedGoText)sender).Text;
        var nameDescriptor = TypeDescriptor.GetProperties(component)["Name"];

        changeService.OnComponentChanged(component, nameDescriptor, oldName, component.Site.Name);
        Layout();
    }

    /// <summary>
    /// Validates a pending rename before the label text changes. The edit is cancelled when the
    /// host's instance is not an IComponent. Otherwise the new name is checked against the
    /// container of the instance's design component, not the instance's own container.
    /// </summary>
    private void mLabel_TextChanging(object? sender, CancelTextChangeEventArgs e)
    {
        INameValidationService nameValidationService = this.ConnectableHost.Site.GetService(typeof(INameValidationService)) as INameValidationService;
        if(nameValidationService == null) 
            throw new ServiceNotAvailableException(typeof(INameValidationService));

        IComponent realInstance = this.ConnectableHost.GetInstance(null) as IComponent;
        if (realInstance == null)
        {
            e.Cancel = true;
            return;
        }

        IComponent designComponent = HierarchyHelper.GetDesignComponentForInstance(realInstance);
        if (nameValidationService.IsValidName(designComponent.Site.Container, e.NewText) == false)
            e.Cancel = true;
    }

    /// <summary>
    /// Decides whether label editing may start. It refuses when there is no instance or the
    /// instance is a ComponentTypeInfo, which has no site name to rename. On success it suspends
    /// the edit-status service, and mLabel_EditComplete resumes it.
    /// </summary>
    private void mLabel_EditStarting(object? sender, CancelEventArgs e)
    {
        object instance = this.ConnectableHost.GetInstance(null);

        if(this.ConnectableHost == null || instance == null || instance is RaltaRix.Reflection.ComponentTypeInfo)
        {
            e.Cancel = true;
            return;
        }

        IEditStatusService editStatus = this.mServiceProvider.GetService(typeof(IEditStatusService)) as IEditStatusService;
        if (editStatus != null)
            editStatus.Suspend();
    }

    /// <summary>
    /// Pairs with the Suspend in mLabel_EditStarting, so the edit-status service resumes once the
    /// label edit ends.
    /// </summary>
    void mLabel_EditComplete(object sender, EventArgs e)
    {
        IEditStatusService editStatus = this.mServiceProvider.GetService(typeof(IEditStatusService)) as IEditStatusService;
        if (editStatus != null)
            editStatus.Resume();
    }
    #endregion // Label handling methods
#endregion //Events

#region Protected

    #region IsDesignComponentLabelActive
    /// <summary>
    /// True if the design component label will be displayed. This is controlled by
    /// a setting in the designer options dialog.
    /// </summary>
    protected bool IsDesignComponentLabelActive
    {
        get
        {
            // ShowDesignCompName reads the options service on every call, so a changed option
            // takes effect on the next Layout.
            return ShowDesignCompName && this.DesignComponent != null;
        }
    }
    #endregion // IsDesignComponentLabelActive
    #region ConnectableHelperService
    /// <summary>
    /// A helper service that exposes many useful methods.
    /// </summary>
    protected IConnectableHelperService ConnectableHelperService { get; private set; }
    #endregion // ConnectableHelperService
    #region Image
    /// <summary>
    ///   Returns the GoImage used to display the instance image.
    ///   The image is located in the header, and is next to the instance name.
    /// </summary>
    protected GoImage Image
    {
        get { return mImage; }
    }
    #endregion // Image
    #region DesignComponent
    /// <summary>
    /// Gets the design component for this connection block. For connectable properties
    /// the design component is the parent component. Otherwise the actual instance is
    /// returned from the ComponentIndex.
    /// </summary>
    /// <returns>The design component or null if none can be found.</returns>
    protected IDesignComponent DesignComponent
    {
        get
        {
            // For a hosting service the design component is the host's hierarchy parent. Otherwise
            // it is looked up from the host's base instance, and null is returned when there is
            // none.
            if (this.ConnectableHost.IsHostingService())
                return HierarchyHelper.GetParent(this.ConnectableHost) as IDesignComponent;

            IComponent instance = RaltaRix.Automation.ConnectableHost.GetBaseInstance(this.ConnectableHost, null);
            if (instance == null)
                return null;

            return HierarchyHelper.GetDesignComponentForInstance(instance);
        }
    }
    #endregion DesignComponent
    #region ShowDesignCompName
    /// <summary>
    /// True if the designer options allow for displaying the design component name.
    /// </summary>
    protected virtual bool ShowDesignCompName
    {
        get
        {
            // Before Initialize stores the service provider this answers false. After that the
            // options model is fetched on every read instead of being cached.
            if (this.mServiceProvider == null) 
                return false;
            var automationDesignerOptionsService = RaltaRix.Utils.Extensions.ServiceProviderExtension
                .GetService<IAutomationDesignerOptionsService>(this.mServiceProvider, true);
            var model = automationDesignerOptionsService.GetModel();
            return model.ShowDesignCompNames;
        }
    }
    #endregion // ShowDesignCompName
    #region InstanceUniqueId
    /// <summary>
    ///   Gets the instance component identifier for the connection block.
    ///   For a property block the instance is the connectable parent.
    /// </summary>
    /// <returns>
    ///   A instance component identifier.
    /// </returns>
    protected ComponentIdentity InstanceUniqueId
    {
        get
        {
            // Returns ComponentIdentity.Empty when the host has no base instance, instead of
            // failing.
            IComponent instance = RaltaRix.Automation.ConnectableHost.GetBaseInstance(this.ConnectableHost, null);
            if (instance == null)
                return ComponentIdentity.Empty;

            return ExtendedProperty.GetUniqueId(instance);
        }
    }
    #endregion // InstanceUniqueId
    #region DesignCompLabel
    /// <summary>
    /// Displays the design component name, if design component names are
    /// enabled.
    /// </summary>
    protected virtual GoText DesignCompLabel
    {
        get { return mDesignCompLabel; }
    }
    #endregion // DesignCompLabel
    #region RequiresExecution
    /// <summary>
    ///   When true the block will generate code in either the reaction or task
    ///   method body. This value is only used during compilation.
    /// </summary>
    /// <remarks>
    ///   The value is based off two factors. The ConnectableHost must require execution,
    ///   and at least one body fitting must be being edited (not a service call).
    /// </remarks>
    public bool RequiresExecution
    {
        get
        {
            // The host's own flag wins. Otherwise the block counts as executing when any body
            // fitting is an EditableFittingBlock with Edited true; plain fittings never count.
            if (this.ConnectableHost.RequiresExecution)
                return true;

            foreach (FittingBlock fitting in this.BodyFittings)
            {
                EditableFittingBlock editableFitting = fitting as EditableFittingBlock;
                if (editableFitting != null && editableFitting.Edited)
                    return true;
            }
            return false;
        }
    }
    #endregion // RequiresExecution
    #region ExecutionConnected
    /// <summary>
    /// True if an execution input link is connected.
    /// </summary>
    public virtual bool ExecutionConnected
    {
        get
        {
            // Only incoming links flagged IsExecutionLink count; data links are ignored.
            return this.IncomingLinks.Any(l => l.IsExecutionLink);
        }
    }
    #endregion // ExecutionConnected
    #region ComponentIndexService private
    protected virtual IComponentIndexService ComponentIndexService
    {
        get { return this.mComponentIndexService; }
    }
    #endregion // ComponentIndexService private
    #region HeaderDividerHeight private
    /// <summary>
    /// Gets the header divider height. The divider is hidden if the instance
    /// is not a placeholder.
    /// </summary>
    protected int HeaderDividerHeight
    {
        get
        {
            // The divider has height only for placeholder hosts; every other host gets 0.
            if (this.ConnectableHost.IsPlaceholder)
                return this.mAutomationThemeService.HeaderDividerHeight;
            else
                return 0;
        }
    }
    #endregion // HeaderDividerHeight private
    #region ExtendedUIService
    /// <summary>
    /// Gets the IExtendedUIService service.
    /// </summary>
    public IExtendedUIService ExtendedUIService
    {
        get { return this.mExtendedUiService; }
    }
    #endregion // ExtendedUIService
    #region RelatedParentBlocks
    protected override IEnumerable<IConnectionBlock> RelatedParentBlocks
    {
        get
        {
            // For a ConnectableProperties host whose instance type implements IParamHost, the
            // document's other blocks for the same host id come first, followed by the base
            // class's related blocks.
            if (this.ConnectableHost is ConnectableProperties &&
                typeof(IParamHost).IsAssignableFrom(this.ConnectableHost.InstanceType))
            {
                IEnumerable<IConnectionBlock> blocksForConnectableHostId =
                    this.AutomationDocument.GetBlocksForConnectableHostId(this.ConnectableHost.InstanceUniqueId);
                return blocksForConnectableHostId.Concat(base.RelatedParentBlocks);
            }
            return base.RelatedParentBlocks;
        }
    }
    #endregion //RelatedParentBlocks
    #region IsDesignerReadOnly
    /// <summary>
    /// True if the parent object is read-only. This can occur if an object extends a read-only object.
    /// </summary>
    protected bool IsDesignerReadOnly
    {
        get { return this.mIsDesignerReadOnly; }
    }
    #endregion // IsDesignerReadOnly
    #region CanCopy
    public override bool CanCopy()
    {
        return true;
    }
    #endregion // CanCopy
#endregion 
#region Public
  #region Color
    /// <summary>
    /// Gets the header color. For a custom block this should be a backcolor that allows
    /// the <see cref="HeaderTitleTextColor"/>, <see cref="HeaderSubTextColor"/>, and
    /// <see cref="BodyTextColor"/> to be successfully displayed.
    /// </summary>
    public virtual Color HeaderColor
    {
        // The five colors are set by SetDefaultColors from the theme. UpdateStyle then copies
        // HeaderColor onto BackColor and TopAccentColor, and UpdateLabelStyle uses
        // HeaderTitleTextColor.
        get;
        protected set;
    }
    /// <summary>
    /// Gets the title color in the header.
    /// </summary>
    public virtual Color HeaderTitleTextColor
    {
        get;
        protected set;
    }
    /// <summary>
    ///   Gets the subtitle color in the header.
    /// </summary>
    public virtual Color HeaderSubTextColor
    {
        get;
        protected set;
    }
    /// <summary>
    /// Gets the go block (node) face color for the body of the connection block.
    /// </summary>
    public virtual Color BodyColor
    {
        get;
        protected set;
    }
    /// <summary>
    /// Gets  the color for the body text.
    /// </summary>
    public virtual Color BodyTextColor
    {
        get;
        protected set;
    }
    #endregion
  #region IConnectionBlock Members
    #region ServiceProvider
    public virtual IServiceProvider ServiceProvider
    {
        get
        {
            return mServiceProvider;
        }
    }
    #endregion // ServiceProvider
    #region DefaultExecutionOutPort
    public virtual IConnectionPort DefaultExecutionOutPort
    {
        get
        {
            // The execution ports come from the first header fitting only; with no header fittings
            // both properties return null.
            if (this.mHeaderFittings.Count > 0)
                return ((FittingBlock)this.mHeaderFittings[0]).OutPort;
            else
                return null;
        }
    }
    #endregion
    #region DefaultExecutionInPort
    public virtual IConnectionPort DefaultExecutionInPort
    {
        get
        {
            if (this.mHeaderFittings.Count > 0)
                return ((FittingBlock)this.mHeaderFittings[0]).InPort;
            else
                return null;
        }
    }
    #endregion
    #region PreferDirectDataAssignment
    public virtual bool PreferDirectDataAssignment
    {
        get
        {
            // The base block always answers false; a derived block can override it.
            return false;
        }
    }
    #endregion
    #region InstanceName
    /// <summary>
    /// Name restored by Deserialize or set by callers. The getter falls back to it whenever the
    /// host cannot supply a name.
    /// </summary>
    private string mInstanceName;
    public virtual string InstanceName
    {
        // Resolution order: a host id starting with Placeholder returns the stored name; a
        // placeholder, deprecated or invalid host returns its ComponentName, or else the stored
        // name; a host bound to an instance returns its CustomTitle, or else its InstanceName;
        // everything else falls back to the stored name. Example: a deprecated host with an empty
        // ComponentName and a stored name of Timer1 yields Timer1.
        get
        {
            // hold on for serialization property
            if (this.ConnectableHost.InstanceUniqueId.ToString()
                .StartsWith("Placeholder"))
            {
                return this.mInstanceName;
            }

            // Don't grab the connectable name off the site. The connectable could be using a custom title.
            // Check to see if our host is badly initialized
            if (this.ConnectableHost != null && this.ConnectableHost.Site != null)
            {
                //If this is a placeholder, then it won't have a parent instance
                //to pull the instance name from
                if (this.ConnectableHost.IsPlaceholder ||
                    this.ConnectableHost.IsDeprecated ||
                    !this.ConnectableHost.IsValid)
                {
                    if (!string.IsNullOrEmpty(this.ConnectableHost.ComponentName))
                        return this.ConnectableHost.ComponentName;
                    else if (!string.IsNullOrEmpty(this.mInstanceName))
                        return this.mInstanceName;
                }

                if (this.ConnectableHost.BoundToInstance == true)
                {
                    if (!string.IsNullOrEmpty(this.ConnectableHost.CustomTitle))
                        return this.ConnectableHost.CustomTitle;
                    else
                        return this.ConnectableHost.InstanceName;
                }
            }

            return this.mInstanceName;
        }
        set
        {
            mInstanceName = value;
        }
    }
    #endregion
    #region CollapseHandle
    public virtual CollapseBlockHandle CollapseHandle
    {
        get
        {
            return this.mCollapseHandle;
        }
    }
    #endregion
    #region RefreshBodyFittingOrder
    /// <summary>
    /// Reorders the body rows to follow the host's MemberPrototypes order, matching each prototype
    /// to a row by member type and name. With fewer than two rows there is nothing to reorder.
    /// </summary>
    private void RefreshBodyFittingOrder()
    {
        if (this.BodyFittings.Count < 2)
        return;

        List<FittingBlock> matchedFittings = new List<FittingBlock>();

        // Find out what matches
        foreach (MemberPrototype memberPrototype in this.ConnectableHost.MemberPrototypes)
        {
            FittingBlock fittingBlock = GetMatchingBodyFitting(memberPrototype.MatchingMember);
            matchedFittings.Add(fittingBlock);
        }

        ReorderBodyFittings(matchedFittings);
        Layout();
    }

    // Change the order of the fittings within the list to match what is laid out: the matched ones
    // (null where nothing matched is skipped), then the fittings that match nothing
    private void ReorderBodyFittings(List<FittingBlock> matchedFittings)
    {
        // Example: body [A, B, C] and matched [C, null, A]. Dropping nulls gives [C, A], appending
        // the unmatched B gives [C, A, B], and the loop writes those back into positions 0 to 2 of
        // the same ArrayList.
        matchedFittings.RemoveAll(fittingBlock => fittingBlock == null);
        foreach (FittingBlock fittingBlock in this.BodyFittings)
            if (!matchedFittings.Contains(fittingBlock))
                matchedFittings.Add(fittingBlock);

        for (int i = 0; i < matchedFittings.Count && i < this.BodyFittings.Count; i++)
            this.BodyFittings[i] = matchedFittings[i];
    }
    #endregion
    #region ValidateBodyFitting
    /// <summary>
    /// Rejects a fitting whose in or out member is a PropertyInfo reporting a null PropertyType.
    /// Any other member kind, or no member at all, passes.
    /// </summary>
    private bool ValidateBodyFitting(BaseFitting fitting)
    {
        if (fitting.OutMember is PropertyInfo property && property.PropertyType == null)
            return false;

        if (fitting.InMember is PropertyInfo testProperty && testProperty.PropertyType == null)
            return false;

        return true;
    }
    #endregion
    #region AddFitting
    /// <summary>
    ///   Adds a specified fitting to the body of header.
    /// </summary>
    /// <param name="fitting">
    ///   Fitting to be added to the CustomBlock.
    /// </param>
    /// <param name="insertIndex">
    ///   The zero-based index where the fitting should be inserted.
    /// </param>
    /// <returns>The FittingBlock for the fitting.</returns>
    protected virtual FittingBlock AddFitting(BaseFitting fitting, int insertIndex)
    {
        // Chooses the target list from the fitting's group and throws for any group other than
        // Header or Body. The new block is added as a child of this group before Initialize runs
        // on it.
        ArrayList fittings;
        bool adjustStyle;
        switch (fitting.FittingGroup)
        {
            case FittingGroup.Header:
                fittings = this.HeaderFittings;
                adjustStyle = false;
                break;
            case FittingGroup.Body:
                fittings = this.BodyFittings;
                adjustStyle = false;
                break;
            default:
                throw new BaseApplicationException("Invalid FittingGroup.");
        }

        FittingBlock fittingBlock = this.BuildFittingBlock(fitting);
        this.Add(fittingBlock);
        fittingBlock.Initialize(fitting, this.ConnectableHost, this.ServiceProvider);
        // An EditableFittingBlock keeps the text its Initialize produced; every other block shows
        // the fitting's DisplayName.
        if (!(fittingBlock is EditableFittingBlock))
            fittingBlock.Text = fitting.DisplayName;

        // With DragsNode false, a drag that starts on a fitting row does not move the whole block.
        fittingBlock.DragsNode = false;

        if (adjustStyle)
            fittingBlock.BackColor = Color.Transparent;

        // insertIndex must lie between 0 and the list count; ArrayList.Insert throws
        // ArgumentOutOfRangeException otherwise.
        fittings.Insert(insertIndex, fittingBlock);

        this.mFittingFromFittingBlock[fittingBlock] = fitting;

    
        string name;
        //With service calls which have multiple in and out members, we need to serialize more than just the text in the fittings
        //so that deserilization of fittings set the right in out members.
        if(mIsVer3_FittingSerialization && (fitting.InMember != null|| fitting.OutMember != null))
        {
            name = fitting.InMember!= null? fitting.InMember.Name: fitting.OutMember.Name;
        }
        else
            name = fittingBlock.Text;
        // When Deserialize stashed XML under that key, the new block restores its saved state from
        // it. Blocks with no saved entry keep their defaults.
        if (this.mFittingNavigators.ContainsKey(name))
        { 
            XPathNavigator fittingNav = this.mFittingNavigators[name] as XPathNavigator;
            fittingBlock.Deserialize(fittingNav, this.ServiceProvider);                    
        }        
        
        return fittingBlock;
    }
    /// <summary>
    ///   Constructs a fitting as defined by the <see cref="BaseFitting.FittingBlockType"/>,
    ///   setting the cooresponding properties from the fitting.
    /// </summary>
    /// <param name="fitting">
    ///  The fitting object.
    /// </param>
    /// <returns>
    ///   A FittingBlock of the correct type that represents <paramref name="fitting"/>.
    /// </returns>
    private FittingBlock BuildFittingBlock(BaseFitting fitting)
    {
        // Resolves the block type named by the fitting through ITypeResolutionService, passing
        // throwOnError true. A type outside the FittingBlock hierarchy throws
        // InvalidCastException, and Activator needs a public parameterless constructor. The block
        // then gets this block's port margins, the theme's corner style and no border.
        Type fittingBlockType = this.mTypeResolutionService.GetType(fitting.FittingBlockType, true);

        if (!typeof(FittingBlock).IsAssignableFrom(fittingBlockType))
            throw new InvalidCastException("FittingType must be of type FittingBlock.");

        FittingBlock fittingBlock = (FittingBlock)Activator.CreateInstance(fittingBlockType);
        fittingBlock.LeftPortMargin = this.LeftPortMargin;
        fittingBlock.RightPortMargin = this.RightPortMargin;
        fittingBlock.Corner = this.mAutomationThemeService.FittingCorner;
        fittingBlock.ShowBorder = false;

        return fittingBlock;
    }
    #endregion // AddFitting
    #region GetMatchingBodyFitting
    /// <summary>
    ///   Retrieves the FittingBlock from the body that matches the 
    ///   property or method given.
    /// </summary>
    /// <param name="memberInfo">
    ///   The property or method MemberInfo.
    /// </param>
    /// <returns>
    ///   The corresponding FittingBlock from the body.
    /// </returns>
    protected FittingBlock GetMatchingBodyFitting(MemberInfo memberInfo)
    {
        // Compares each body row's in member, or its out member when there is no in member, with
        // memberInfo by MemberType and Name. The first match wins, and null means no row matches.
        // Header rows are not searched.
        foreach (FittingBlock fitting in this.BodyFittings)
        {
            MemberInfo fittingInfo =
                (fitting.InMemberInfo != null) ? fitting.InMemberInfo : fitting.OutMemberInfo;

            if (fittingInfo.MemberType == memberInfo.MemberType && fittingInfo.Name == memberInfo.Name)
                return fitting;
        }
        return null;
    }
    #endregion
    #region GetMatchingFittingBlock
    /// <summary>
    ///   Retrieves the FittingBlock from the body that belongs to the given fitting.
    /// </summary>
    /// <param name="baseFitting">
    ///   The fitting.
    /// </param>
    /// <returns>
    ///   The corresponding FittingBlock.
    /// </returns>
    protected FittingBlock GetMatchingFittingBlock(BaseFitting baseFitting)
    {
        // Matches by reference on the row's Fitting, not by name, and searches the body rows only.
        foreach(FittingBlock fittingBlock in BodyFittings)
        {
            if(fittingBlock.Fitting == baseFitting)
                return fittingBlock;
        }
        return null;
    }
    #endregion
    #region ClearFittings
    protected virtual void ClearFittings()
    {
        // Detaches every row from the group before emptying the lists and maps. mFittingNavigators
        // is kept, so a following BuildFittings can reapply the saved fitting state.
        foreach (FittingBlock block in this.mHeaderFittings)
            this.Remove(block);
        foreach (FittingBlock block in this.mBodyFittings)
            this.Remove(block);

        this.mBodyFittings.Clear();
        this.mHeaderFittings.Clear();
        this.mFittingFromFittingBlock.Clear();
        this.mBadFittings.Clear();
    }
    #endregion // ClearFittings
    #region ClearBodyFittings
    protected virtual void ClearBodyFittings()
    {
        // Only the body rows are detached and cleared; the header rows, mFittingFromFittingBlock
        // and mBadFittings are left as they are.
        foreach (FittingBlock block in this.mBodyFittings)
            this.Remove(block);
        this.mBodyFittings.Clear();
    }
#endregion // ClearBodyFittings
    #region LayoutHelperImage
    /// <summary>
    ///   Places either the block info image or the collapse/expand handle
    ///   in the header.
    /// </summary>
    protected void LayoutHelperImage()
    {
        // Only one of the two header helpers is shown at a time. An error shows the info image,
        // otherwise the collapse handle. Layout calls this as its final step.
        if (this.mHasError)
        {
            this.Remove(this.mCollapseHandle);
            LayoutBlockInfoHandle();
            return;
        }

        this.Remove(this.mBlockInfoImage);
        LayoutCollapseHandle();
    }
    #endregion
 
    #region LayoutBlockInfoHandle
    private void LayoutBlockInfoHandle()
    {

        this.Add(this.mBlockInfoImage);

            // Centres the info image vertically on the instance image. Example: image top 10 and
            // height 16 with an info height of 12 gives 10 + 8 − 6 = 12.
            this.mBlockInfoImage.Top = this.mImage.Top + this.mImage.Height/2 - this.mBlockInfoImage.Height/2;

            // Right-aligns the info image inside the border and the theme's general padding.
            this.mBlockInfoImage.Right = this.mRect.Right - (BorderWidth + this.mAutomationThemeService.GeneralPadding);
    }
    #endregion // LayoutBlockInfoHandle
    #region LayoutCollapseHanlde
    private void LayoutCollapseHandle()
    {
        // A block with no body rows has nothing to collapse, so the handle is removed.
        if (this.BodyFittings == null || this.BodyFittings.Count == 0)
        {
            this.Remove(this.mCollapseHandle);
            return;
        }

        if (this.mCollapsable)
        {
            this.Add(this.mCollapseHandle);

            // Align around the name
            this.mCollapseHandle.Top = this.Contains(this.DesignCompLabel) ? this.DesignCompLabel.Top : this.Label.Top;

            this.mCollapseHandle.Right = this.mRect.Right - (BorderWidth + this.mAutomationThemeService.GeneralPadding);
        }
    }
    #endregion
    #region VerifyCollapsedState
    /// <summary>
    /// We cannot collapse a block if we have placeholder fittings.
    /// </summary>
    private void VerifyCollapsedState()
    {
        // Placeholder, deprecated or invalid hosts are forced expanded and made non-collapsable.
        // Initialize runs this before acting on a collapsed state restored by Deserialize.
        if (this.ConnectableHost.IsPlaceholder || 
            this.ConnectableHost.IsDeprecated || 
            !this.ConnectableHost.IsValid)
        {
            this.mCollapsed = false;
            this.mCollapsable = false;
        }
    }
    #endregion
    #region UpdateFittings
    /// <summary>
    ///   Updates the attributes and adds any new fittings necessary.
    /// </summary>
    protected virtual void UpdateFittings()
    {
        // Does nothing until the block is sited. Otherwise it refreshes the label, syncs the
        // header list and then the body list with the provider, and lays the block out once at the
        // end.
        if (this.Site == null)
            return;

            this.mLabel.Text = InstanceName;

            UpdateFittingList(this.mFittingProvider.HeaderFittings);
            UpdateFittingList(this.mFittingProvider.BodyFittings);
      
        Layout();
    }

    #endregion
    #region UpdateFittingList
    /// <summary>
    ///   Updates the fitting list.
    /// </summary>
    protected virtual void UpdateFittingList(FittingCollection fittings)
    {
        // Works in two passes. The first walks backwards, so removals do not shift the rows still
        // to be visited. Each surviving row takes the provider's current fitting instance, and
        // rows with no match, or whose match ShouldShowFitting rejects, are removed. The second
        // pass walks the provider order, refreshes the display names of the rows that exist and
        // inserts the missing ones.
        ArrayList blockFittings;
        switch (fittings.FittingGroup)
        {
            case FittingGroup.Header:
                blockFittings = HeaderFittings;
                break;
            case FittingGroup.Body:
                blockFittings = BodyFittings;
                break;
            default:
                throw new BaseApplicationException("Invalid FittingGroup.");
        }

        // remove any fittings no longer there
        for (int i = blockFittings.Count - 1; i >= 0; i--)
        {
            FittingBlock fittingBlock = (FittingBlock)blockFittings[i];

            bool foundMatch = false;
            foreach (BaseFitting fitting in fittings)
            {
                if (fittingBlock.Fitting.Matches(fitting))
                {
                    // The row keeps its block but swaps to the provider's current fitting object,
                    // so later reference comparisons such as GetMatchingFittingBlock see the new
                    // instance.
                    fittingBlock.Fitting = fitting;

                    foundMatch = this.ShouldShowFitting(fitting);
                    break;
                }
            }

            if (!foundMatch)
            {
                // A row is dropped from both lists and detached from the group, whichever list it
                // came from.
                blockFittings.Remove(fittingBlock);
                this.HeaderFittings.Remove(fittingBlock);
                this.BodyFittings.Remove(fittingBlock);
                this.mFittingFromFittingBlock.Remove(fittingBlock.Fitting);
                Remove(fittingBlock);
            }
        }

        // add any fittings not already there.
        FittingBlock previousFitting = null;
        foreach(BaseFitting fitting in fittings)
        {
            if (!this.ShouldShowFitting(fitting))
                continue;

            FittingBlock fittingBlock = null;

            foreach (FittingBlock fb in blockFittings)
            {
                if (fb.Fitting.Matches(fitting))
                {
                    fittingBlock = fb;

                    // Sync edit fitting changes, mostly display name changes during runtime
                    EditableFitting editFitting = fitting as EditableFitting;
                    // Editable fittings show their DefaultText; other fittings have no default
                    // text and show DisplayName.
                    if (editFitting != null)
                    {
                        fittingBlock.SetDisplayName(editFitting.DefaultText);
                        break;
                    }

                    // Body fittings that are not editable have no default text, so use the display name
                    fittingBlock.SetDisplayName(fitting.DisplayName);
                    break;
                }
            }

            // Example: provider order [A, B, C] with rows [A, C]. A exists and becomes
            // previousFitting, B is inserted straight after A, and C is found. A missing first
            // fitting goes in at index 0. Rows that already exist are not reordered.
            if (fittingBlock != null)
                previousFitting = fittingBlock;
            else
            {
                // Add the fitting in the correct order
                FittingBlock newFittingBlock;
                if (previousFitting == null)
                    newFittingBlock = AddFitting(fitting, 0);
                else
                    newFittingBlock = AddFitting(fitting, previousFitting);

                newFittingBlock.Label.Text = fitting.DisplayName;
                previousFitting = newFittingBlock;
            }
        }

    }
    #endregion
    #region ShouldShowFitting
    /// <summary>
    /// The CustomConnectableBlock will show all fittings by default. This is used to
    /// check if a fitting should be shown.
    /// </summary>
    /// <param name="fitting">The fitting to check.</param>
    /// <returns>True if the fitting should be used. Defaults to true.</returns>
    protected virtual bool ShouldShowFitting(BaseFitting fitting)
    {
        // Hook used by both passes of UpdateFittingList; a derived block overrides it to hide
        // fittings.
        return true;
    }
    #endregion // ShouldShowFitting
    #region AddFitting
    /// <summary>
    ///   Adds a fitting to the body or header of the CustomBlock.
    /// </summary>
    /// <param name="fitting">
    ///   Fitting to be added to the CustomBlock.
    /// </param>
    /// <returns>The FittingBlock for the fitting.</returns>
    ///<remarks>
    ///  The FittingGroup is used to determine whether the fitting is added to the header or body.
    ///</remarks>
    protected FittingBlock AddFitting(BaseFitting fitting)
    {
        // With no anchor row, the fitting is appended at the end of its group's list.
        return AddFitting(fitting, null);
    }
    /// <summary>
    ///   Adds a fitting to the body or header of the CustomBlock.
    /// </summary>
    /// <param name="fitting">
    ///   Fitting to be added to the CustomBlock.
    /// </param>
    /// <param name="afterThisFitting">The fitting to put the new fitting after.</param>
    /// <returns>The FittingBlock for the fitting.</returns>
    ///<remarks>
    ///  The FittingGroup is used to determine whether the fitting is added to the header or body.
    ///</remarks>
    protected FittingBlock AddFitting(BaseFitting fitting, FittingBlock afterThisFitting)
    {
        ArrayList fittings;
        switch (fitting.FittingGroup)
        {
            case FittingGroup.Header:
                fittings = this.HeaderFittings;
                break;
            case FittingGroup.Body:
                fittings = this.BodyFittings;
                break;
            default:
                throw new BaseApplicationException("Invalid FittingGroup.");
        }

        // Inserts straight after afterThisFitting when it is in this group's list; otherwise the
        // new row is appended. Example: header [X, Y] with anchor X gives insert index 1.
        int insertIndex = fittings.Count;
        if(afterThisFitting != null)
        {
            int index = fittings.IndexOf(afterThisFitting);
            if (index != -1)
                insertIndex = index + 1;
        }
        return AddFitting(fitting, insertIndex);
    }
    #endregion


    #region OnQueryRemoveFittings
    /// <summary>
    /// Raised by CanRemoveChildren; a subscriber sets Cancel to block the removal.
    /// </summary>
    protected virtual void OnQueryRemoveFittings(CancelFittingsRemoveEventArgs e)
    {
        if (QueryRemoveFittings != null)
            QueryRemoveFittings(this, e);
    }
    #endregion // OnQueryRemoveFittings
    #region OnRemovingFittings
    /// <summary>
    /// Raised by Removing inside its designer transaction, between the change-service calls.
    /// </summary>
    protected virtual void OnRemovingFittings(FittingsRemoveEventArgs e)
    {
        if (RemovingFittings != null)
            RemovingFittings(this, e);
    }
    #endregion // OnRemovingFittings

    #region public GetOwningFittingBlock
    /// <summary>
    /// Get the owning FittingBlock of a given object within this CustomBlock.
    /// </summary>
    /// <param name="childObj">The child object.</param>
    /// <returns>The FittingBlock the childObj belongs to.</returns>
    protected FittingBlock GetOwningFittingBlock(GoObject childObj)
    {
        // Only body rows are searched. It returns the first row containing the object, or null for
        // a null object or no match.
        if (childObj == null)
            return null;

        FittingBlock owningFitting = null;
        foreach (FittingBlock fitting in BodyFittings)
        {
            if (fitting.Contains(childObj))
            {
                owningFitting = fitting;
                break;
            }
        }

        return owningFitting;
    }
    #endregion // public GetOwningFitting
    #region GetInstanceAndDesignImage
    /// <summary>
    /// Reloads both images and makes bitmaps transparent; a non-bitmap or null image is kept as it
    /// is. Layout calls this on every pass, so the icon follows any change in host status.
    /// </summary>
    protected virtual void InitImages()
    {
        this.mImage.Image = this.InitInstanceImage();
        if (this.mImage.Image is Bitmap imageBitmap)
        {
            this.mImage.Image = ImageHelper.MakeTransparent(imageBitmap);
        }

        this.mBlockInfoImage.Image = this.InitBlockInfoImage();
        if (this.mBlockInfoImage.Image is Bitmap infoImageBitmap)
        {
            this.mBlockInfoImage.Image = ImageHelper.MakeTransparent(infoImageBitmap);
        }
    }

    protected virtual Image InitInstanceImage()
    {
        // Status icons take precedence over type icons: deprecated first, then placeholder, then
        // invalid. Only a valid host with a known instance type gets a type-based image, and a
        // null instance type gives no image.
        if (this.mConnectableHost.IsDeprecated) return ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Automation.Design.Images.DeprecatedHost.ico") as Bitmap;
        if (this.mConnectableHost.IsPlaceholder) return ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Automation.Design.Images.PlaceholderHost.ico") as Bitmap;
        if (!this.mConnectableHost.IsValid) return ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Automation.Design.Images.InvalidHost.ico") as Bitmap;
        if (this.mConnectableHost.InstanceType == null) return null;
        if (this.mConnectableHost is ConnectableProperties)
        {
            if (this.mConnectableHost.InstanceType == typeof(EntryPoint))
            {
                // An EntryPoint properties host with exactly one body fitting and no in member
                // gets the entry-parameter icon; any other EntryPoint gets the exit-parameter
                // icon.
                if (this.mConnectableHost.BodyFittings.Count == 1 &&
                    ((this.mConnectableHost.BodyFittings[0]).InMember == null))
                {
                    return ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Automation.Design.Images.EntryParameter.ico") as Bitmap;
                }
                else
                {
                    return ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Automation.Design.Images.ExitParameter.ico") as Bitmap;
                }
            }
            if (this.mConnectableHost.InstanceType == typeof(LabelHost))
                return ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Automation.Design.Images.EntryParameter.ico") as Bitmap;
            

            return ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Automation.Design.Images.Property.ico") as Bitmap;
        }

        if (this.mConnectableHost is ConnectableEvent)
            return ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Automation.Design.Images.Event.ico") as Bitmap;

        if (this.mConnectableHost is ConnectableMethod)
            return ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Automation.Design.Images.Method.ico") as Bitmap;

        // For other hosts, walks ParentConnectableHost to the root and takes the small image
        // declared on the root host's type.
        IConnectableHost parent = this.mConnectableHost;
        while (parent.ParentConnectableHost != null)
            parent = parent.ParentConnectableHost;

        return ImageHelper.GetSmallImageFromAttribute(parent.GetType());
    }

    #region InitDesignCompImage
    protected virtual Image InitDesignCompImage()
    {
        // Returns null when the host has no base instance or no design component can be found for
        // it.
        IComponent instance = RaltaRix.Automation.ConnectableHost.GetBaseInstance(this.ConnectableHost, null);
        if (instance != null)
        {
            var designComponent = DesignComponent;
            if(designComponent != null)
                return ImageHelper.GetSmallImageFromAttribute(RaltaRix.Reflection.Reflector.GetTypeFromInstance(designComponent, false));
        }
        return null;
    }
    #endregion // InitDesignCompImage

    protected virtual Image InitBlockInfoImage()
    {
        return ImageHelper.GetImageFromEmbeddedFile("RaltaRix.Automation.Design.Images.BlockInfo.png") as Bitmap;
    }
    #endregion
#region RefreshLayoutRequired
    /// <summary>
    /// Runs its checks in order and returns true at the first change found. Several checks also
    /// apply the change they detect: fitting display names, the main label text and the
    /// design-component label text. Resync uses the result to decide whether to lay out again.
    /// </summary>
    protected virtual bool RefreshLayoutRequired()
    {
        ConnectableMethod connectableMethod = this.mFittingProvider as ConnectableMethod;
        if(connectableMethod != null)
        {
            DynamicMethodInfo methodInfo = connectableMethod.Method as DynamicMethodInfo;
            if (methodInfo != null)
            {
                // For a DynamicMethodInfo, parameter i is paired with provider body fitting i by
                // position, and its row takes the parameter's alias. Example: parameter 1 with
                // alias count against a row showing Count calls SetDisplayName with count and
                // reports a change.
                ParameterInfo[] parameters = methodInfo.GetParameters();
                bool hasChanges = false;
                for (int i = 0;i < parameters.Length; i++)
                {
                    string parameterName = (parameters[i] as DynamicParameterInfo)?.AliasName;
                    if (parameterName != null)
                    {
                        FittingBlock iAndO;
                        // iAndO and fitting hold the same block. It is null when the index is past
                        // the provider's body fittings or when no body row carries that fitting.
                        FittingBlock fitting = (iAndO = i < this.mFittingProvider.BodyFittings.Count ? GetMatchingFittingBlock(this.mFittingProvider.BodyFittings[i]) : null);
                        if (iAndO != null && fitting.DisplayName != parameterName)
                        {
                            fitting.SetDisplayName(parameterName);
                            hasChanges = true;
                        }
                    }
                }

                if (hasChanges)
                    return true;
            }
        } 

        if (this.Label.Text != this.InstanceName)
        {
            ((ExtendedGoText)this.Label).SetText(this.InstanceName, false);
            return true;
        }

        if (DesignComponent != null)
        {
            string designComponentName = DesignComponent.Site.Name;
            if (DesignCompLabel.Text != designComponentName)
            {
                ((AutomationDocument)this.Document).BeginSuppressChangeEvents();
                try
                {
                    DesignCompLabel.Text = designComponentName;
                }
                finally
                {
                    ((AutomationDocument)this.Document).EndSuppressChangeEvents();
                }

                // A changed design-component name forces a layout only while that label is
                // actually shown.
                if (ShowDesignCompName)
                    return true;
            }
        }

        // The design-component option was toggled if the label's presence no longer matches it.
        if ((ShowDesignCompName && !this.Contains(DesignCompLabel)) ||
            (!ShowDesignCompName && this.Contains(DesignCompLabel)))
            return true;

        // Fittings can get out of synch if they have a control that expands or collapses its internals dynamically
        // Chances are we have one such a case here - sync the fitting sensitivity as soon as it is required.
        if (UpdateFittingsSensitivity())
            return true;

        return false;
    }
#endregion
#region UpdateLabelStyle
    /// <summary>
    /// With the design-component label active, the title uses the theme's
    /// DesignComponentTitleFontSize and the design label gets the theme's design font and color.
    /// Otherwise the title uses TitleFontSize. The main label always ends in regular weight with
    /// HeaderTitleTextColor, replacing the bold font set in the constructor.
    /// </summary>
    protected void UpdateLabelStyle()
    {
        int titleFontSize;
        if (IsDesignComponentLabelActive)
        {
            titleFontSize = this.mAutomationThemeService.DesignComponentTitleFontSize;

            DesignCompLabel.Font = this.mAutomationThemeService.GetDesignComponentFont(titleFontSize, FontStyle.Regular);

            this.DesignCompLabel.TextColor = this.mAutomationThemeService.DesignComponentTextColor;
        }
        else
        {
            titleFontSize = this.mAutomationThemeService.TitleFontSize;
        }

        if (this.Label != null)
        {
            this.Label.Font = this.mAutomationThemeService.GetFont(titleFontSize, FontStyle.Regular);
            this.Label.TextColor = this.HeaderTitleTextColor;
        }
    }
#endregion
#region SetInstanceImage

    protected void SetInstanceImage(Image image)
    {
        this.mImage.Image = image;
    }
#endregion

    #region BeginSuppressChangesEvents, EndSuppressChangesEvents
    /// <summary>
    /// Calls nest, so each Begin needs a matching End before SuppressChangeEvents reads false
    /// again.
    /// </summary>
    protected void BeginSuppressChangesEvents()
    {
        mSuppressChangeEventsCount++;
    }
    protected void EndSuppressChangesEvents()
    {
        mSuppressChangeEventsCount--;
    }
#endregion

#region ManageProperties, properties only
    /// <summary>
    /// Lets the user reorder or drop the members of a properties block. It does nothing for other
    /// hosts, and nothing when the UI bridge returns null. Undo is disabled while members are
    /// replaced and restored to its prior state in the finally block.
    /// </summary>
    public void ManageProperties()
    {
        ConnectableProperties oldProperties = this.ConnectableHost as ConnectableProperties;
        if (oldProperties == null)
            return;

        IAutomationUIBridge automationUIManager = this.ServiceProvider.GetService(typeof(IAutomationUIBridge)) as IAutomationUIBridge;
        var newPropertiesOrder = automationUIManager?.ManageProperties(oldProperties)?.ToList();
        if (newPropertiesOrder == null)
            return;

        // Turn off undo when the properties order is changed since mass property
        // add or replace could crash the designer.
        IUndoEngineService undoEngine = this.ServiceProvider.GetService(typeof(IUndoEngineService)) as IUndoEngineService;
        bool enabled = undoEngine.Enabled;
        try
        {
            undoEngine.Enabled = false;
            SortedDictionary<int, MemberInfo> sortedProperties = new SortedDictionary<int, MemberInfo>();

            // Each prototype is looked up in the user's list by alias for an IMutableMember,
            // otherwise by member name. Prototypes missing from the list are dropped. The
            // SortedDictionary orders the rest by list position. Example: list [B, A] with
            // prototypes A, B and C gives {0: B, 1: A}, so C is removed.
            foreach (MemberPrototype memberPrototype in oldProperties.MemberPrototypes)
                if (newPropertiesOrder.IndexOf(memberPrototype.MatchingMember is IMutableMember mm ? mm.AliasName : memberPrototype.MemberName) is int index && index != -1)
                    sortedProperties.Add(index, memberPrototype.MatchingMember);
            IEnumerable<MemberInfo> sortedNewMembers = sortedProperties.Select(pair => pair.Value);
            try
            {
                // BeginUpdateFittings and EndUpdateFittings bracket the replacement, and the
                // finally block keeps them paired if ReplaceMembers throws.
                oldProperties.BeginUpdateFittings();
                oldProperties.ReplaceMembers(sortedNewMembers.ToArray());
            }
            finally
            {
                oldProperties.EndUpdateFittings();
            }
            // After the members are replaced, the existing rows are reordered to the new prototype
            // order and the block is laid out again.
            RefreshBodyFittingOrder();
        }
        finally
        {
            undoEngine.Enabled = enabled;
        }
    }
#endregion
    #region UpdateFittingsSensetivity
    /// <summary>
    /// Asks every sensitive body row to update itself and reports whether any changed layout. The
    /// compound |= still evaluates each call after the first true, so no row is skipped. Header
    /// rows are not checked.
    /// </summary>
    public bool UpdateFittingsSensitivity()
    {
        bool wasLayoutChanged = false;
        foreach (FittingBlock fitting in this.mBodyFittings)
        {
            if(fitting is ISensitiveFitting sensitiveFitting)
                wasLayoutChanged |= sensitiveFitting.UpdateSensitivity();
        }
        return wasLayoutChanged;
    }
    #endregion
#region GetXPort, GetXDataPort
    /// <summary>
    /// Searches the body rows first, then the header rows. For each row it tries the port's member
    /// name, then an IMutableMember alias, then the row's ActualText, all ignoring case, and the
    /// first hit wins. Header rows skip ConnectionPorts whose style is not Data, so execution ports
    /// there are never returned. Null means no match.
    /// </summary>
    public IConnectionPort GetDataPort(string propertyName, bool inPort)
    {
        foreach (FittingBlock fitting in this.mBodyFittings)
        {
            if (inPort)
            {
                if (fitting.InPort == null)
                    continue;
                if (fitting.InPort.MemberInfo.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
                    return fitting.InPort;

                if (fitting.InPort.MemberInfo is IMutableMember
                 && ((IMutableMember)fitting.InPort.MemberInfo).AliasName.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
                    return fitting.InPort;

                if (fitting.ActualText.Equals(propertyName, StringComparison.OrdinalIgnoreCase) == false)
                    continue;
                return fitting.InPort;
            }
            else
            {
                if (fitting.OutPort == null)
                    continue;
                if (fitting.OutPort.MemberInfo.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
                        return fitting.OutPort;

                if (fitting.OutPort.MemberInfo is IMutableMember
                 && ((IMutableMember)fitting.OutPort.MemberInfo).AliasName.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
                    return fitting.OutPort;
                if (fitting.ActualText.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
                    return fitting.OutPort;
            }
        }

        foreach (FittingBlock fitting in this.mHeaderFittings)
        {
            if (inPort)
            {
                if (fitting.InPort == null) continue;
                if (fitting.InPort is ConnectionPort inConnectionPort && inConnectionPort.PortStyle != ConnectionPortStyle.Data) continue;
                if (fitting.InPort.MemberInfo.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
                    return fitting.InPort;
                if (fitting.InPort.MemberInfo is IMutableMember
                 && ((IMutableMember)fitting.InPort.MemberInfo).AliasName.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
                    return fitting.InPort;
                if (fitting.ActualText.Equals(propertyName, StringComparison.OrdinalIgnoreCase) == false)
                    continue;
                return fitting.InPort;
            }
            else
            {
                if (fitting.OutPort == null) continue;
                if (fitting.OutPort is ConnectionPort outConnectionPort && outConnectionPort.PortStyle != ConnectionPortStyle.Data) continue;
                if (fitting.OutPort.MemberInfo.Name.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
                    return fitting.OutPort;

                if (fitting.OutPort.MemberInfo is IMutableMember
                 && ((IMutableMember)fitting.OutPort.MemberInfo).AliasName.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
                    return fitting.OutPort;

                if (fitting.ActualText.Equals(propertyName, StringComparison.OrdinalIgnoreCase))
                    return fitting.OutPort;
            }
        }

        return null;
    }

    public IConnectionPort GetDataPortAsConnectionPort(string propertyName, bool input)
    {
        return this.GetDataPort(propertyName, input);
    }

    public IConnectionPort? GetDefaultInDataPort()
    {
        // Defaults come from the first body row that has the port; header rows are not considered.
        return this.mBodyFittings.Cast<FittingBlock>().FirstOrDefault(f => f.InPort != null)?.InPort;
    }

    public IConnectionPort? GetDefaultOutDataPort()
    {
        return this.mBodyFittings.Cast<FittingBlock>().FirstOrDefault(f => f.OutPort != null)?.OutPort;
    }
    #endregion // GetXPort, GetXDataPort
  #endregion // IConnectionBlock Members

#region Overrides
    #region Remove
    /// <summary>
    /// Before a ConnectionPort leaves the group, each of its links is removed from the document, so
    /// no link is left attached to a detached port. Other objects go straight to the base removal.
    /// </summary>
    public override bool Remove(GoObject obj)
    {
        ConnectionPort port = obj as ConnectionPort;
        if (port != null)
        {
            foreach (var pl in port.Links)
            {
                var link = (GoLink)pl;
                this.Document.Remove(link);
            }
        }
        return base.Remove(obj);
    }
    #endregion // Remove
#endregion
    #region GetCustomFittingsHeight
    /// <summary>
    /// Overrideable method for custom body fittings added to the CustomConnectableBlock.
    /// </summary>
    /// <param name="width">The width of the block.</param>
    /// <returns>The total height of the custom body object.</returns>
    protected virtual float GetCustomFittingsHeight(float width)
    {
        // Default for blocks with no custom body objects.
        return 0f;
    }
    #endregion // GetCustomFittingsHeight
    #region ApplyFittingCustomStyling
    /// <summary>
    /// Hook called by Layout for each body row after its font is reset to regular.
    /// </summary>
    protected virtual void ApplyFittingCustomStyling(FittingBlock fitting)
    {
        
    }
    #endregion // ApplyFittingCustomStyling
    #region LayoutCustomHeaderFittings
    /// <summary>
    /// Called after the header rows are placed. Through the ref arguments, a derived block can
    /// advance the vertical cursor and become the last row that sets the final height.
    /// </summary>
    protected virtual void LayoutCustomHeaderFittings(float width, ref float top, ref BaseBlock lastFitting)
    {
        
    }
    #endregion // LayoutCustomHeaderFittings
    #region LayoutCustomBodyFittings
    /// <summary>
    /// Called after the body rows, with the same ref contract as the header hook.
    /// </summary>
    protected virtual void LayoutCustomBodyFittings(float width, ref float top, ref BaseBlock lastFitting)
    {
        
    }
    #endregion // LayoutCustomBodyFittings
    #region Layout
    /// <summary>
    /// Works in three steps. Step 1 places the title labels and image vertically and sizes the
    /// rectangle from the label bottom plus all row heights. Step 2 sets horizontal positions and
    /// the header accent band. Step 3 stacks the header rows, the custom header objects, the body
    /// rows when expanded and the custom body objects. The final height then comes from the last
    /// row's bottom, or from the image when there are no rows.
    /// </summary>
    public override void Layout(float width)
    {
        float top = mRect.Top + mAutomationThemeService.GeneralHeaderVerticalPadding;

        if (IsDesignComponentLabelActive)
        {
            Add(DesignCompLabel);
            // IsDesignComponentLabelActive already guarantees that DesignComponent is not null
            // here.
            DesignCompLabel.Text = DesignComponent.Site.Name;

            // Step 1 - Set values of elements...
            // Move the label over for the image
            this.DesignCompLabel.Left = this.mRect.Left + ColumnWidth + BorderWidth;
            this.DesignCompLabel.Top = top;

            // The main label starts 2 units above the design label's bottom, so the two lines sit
            // tightly.
            this.mLabel.Top = this.DesignCompLabel.Bottom - 2;
            
            top = mLabel.Bottom;
        }
        else
        {
            Remove(DesignCompLabel);
            mLabel.Top = top;

            top= mLabel.Bottom;

            // The font offset is applied after top was captured, so it shifts only the title text
            // and not the rows below it.
            mLabel.Top += mAutomationThemeService.TitleFontVerticalOffset;
        }
        InitImages();
        if (IsDesignComponentLabelActive)
        {
            Image.Top = DesignCompLabel.Top + 1;
        }
        else
        {
            Image.Center = mLabel.Center;
        }

        Image.Left = this.mRect.Left + BorderWidth + mAutomationThemeService.GeneralPadding;
        // Update size
        float rectHeight = top - mRect.Top;
        foreach (FittingBlock fitting in HeaderFittings)
        {
            rectHeight += fitting.Height;
        }
        foreach (FittingBlock fitting in BodyFittings)
        {
            // adjust style
            fitting.Font = new Font(fitting.Font, FontStyle.Regular);
            ApplyFittingCustomStyling(fitting);
            fitting.Left = mRect.Left;

            // Collapsed body rows are moved to the rectangle's top and collapsed, and they add
            // nothing to the height.
            if (Collapsed)
            {
                fitting.Top = mRect.Top;
                fitting.Collapse();
            }
            else
            {
                rectHeight += fitting.Height;
            }
        }
        rectHeight += BorderWidth + mAutomationThemeService.GeneralPadding;
        // The width passed in is kept and the location stays fixed while the provisional height is
        // applied.
        this.mRect.SetSizeKeepingLocation(new SizeF(width, rectHeight));

        // Step 2 - Set values of elements...
        // Move the label over for the image
        this.mLabel.Left = this.mImage.Right + mAutomationThemeService.GeneralPadding;
        if (IsDesignComponentLabelActive)
        {
            this.DesignCompLabel.Left = this.mLabel.Left;
        }

        // Find the width the fittings
        float fittingWidth = mRect.Width - (BorderWidth * 2) - (this.mAutomationThemeService.GeneralPadding * 2);

        // Show the header
        this.TopAccentHeight = this.mImage.Bottom + this.mAutomationThemeService.TopperBottomPadding - mRect.Top;

        // Step 3 - Layout the elements...
        if (IsDesignComponentLabelActive == false)
            top += mAutomationThemeService.GeneralPadding;

        BaseBlock lastFitting = null;
        foreach (FittingBlock fitting in HeaderFittings)
        {
            fitting.Top = top;
            fitting.Left = this.mRect.Left + BorderWidth + mAutomationThemeService.GeneralPadding;
            fitting.Layout(fittingWidth);
            top = fitting.Bottom + mAutomationThemeService.FittingVerticalPadding;

            fitting.BottomLeftCorner = false;
            fitting.BottomRightCorner = false;

            fitting.Label.Top += mAutomationThemeService.FittingFontVerticalOffset;
            if (fitting is EditableFittingBlock editFittingBlock)
                editFittingBlock.EditLabel.Top += mAutomationThemeService.FittingFontVerticalOffset;

            lastFitting = fitting;
        }

        LayoutCustomHeaderFittings(fittingWidth, ref top, ref lastFitting);

        // With no header rows, extra padding separates the title area from the first body row.
        if (HeaderFittings.Count == 0)
            top += mAutomationThemeService.GeneralPadding;

        if (Collapsed == false)
        {
            foreach (FittingBlock fitting in BodyFittings)
            {
                fitting.Top = top;
                fitting.Left = this.mRect.Left + BorderWidth + mAutomationThemeService.GeneralPadding;
                fitting.Layout(fittingWidth);
                top = fitting.Bottom + mAutomationThemeService.FittingVerticalPadding;
                // Non-editable body rows get the vertical padding twice, editable rows once.
                if (!(fitting is EditableFittingBlock))
                    top += mAutomationThemeService.FittingVerticalPadding;
                 

                lastFitting = fitting;

                fitting.Label.Top += mAutomationThemeService.FittingFontVerticalOffset;
                if (fitting is EditableFittingBlock editFittingBlock)
                    editFittingBlock.EditLabel.Top += mAutomationThemeService.FittingFontVerticalOffset;

                {
                    bool roundFittingCorners = mAutomationThemeService.RoundCorners;
                    fitting.SetCorners(roundFittingCorners, roundFittingCorners, roundFittingCorners, roundFittingCorners);
                }
            }
        }

        LayoutCustomBodyFittings(fittingWidth, ref top, ref lastFitting);

        if (lastFitting != null)
        {
            // Example: last row bottom 180, rectangle top 100, padding 4 and border 1 give a
            // height of 85.
            this.mRect.Height = lastFitting.Bottom - this.mRect.Top + this.mAutomationThemeService.GeneralPadding + BorderWidth;
        }
        else
        {
            this.mRect.Height = this.mImage.Bottom - this.mRect.Top + this.mAutomationThemeService.GeneralPadding + BorderWidth;
        }

        LayoutHelperImage();
    }
    #endregion // Layout
    #region Collapse
    /// <summary>
    /// Collapses every body row, records the state, syncs the handle's icon and lays out again.
    /// Unlike Expand, it does not return early when already collapsed.
    /// </summary>
    public virtual void Collapse()
    {
        foreach (FittingBlock block in this.mBodyFittings)
        {
            block.Left = this.mRect.Left;
            block.Collapse();
        }
        this.mCollapsed = true;
        if (this.mCollapseHandle != null)
            this.mCollapseHandle.SetCollapsedState(this.mCollapsed);
        Layout();
    }
    #endregion // Collapse
    #region Expand
    /// <summary>
    /// Returns early when not collapsed. After the rows expand and the block is laid out, every
    /// link on a body row is restored so it re-routes to the new port positions. Each link is cast
    /// to AutomationLink.
    /// </summary>
    public virtual void Expand()
    {
        if (this.mCollapsed == false)
            return;

        foreach (FittingBlock block in this.mBodyFittings)
            block.Expand();
        this.mCollapsed = false;
        Layout();
        // Little hack to get the links to repath after expansion.
        foreach (FittingBlock block in this.mBodyFittings)
        {
            foreach (IGoLink link in block.Links)
            {
                var automationLink = (AutomationLink)link;
                automationLink.RestoreLink();
            }
        }
    }
    #endregion // Expand
    #region BuildFittings
    /// <summary>
    ///   Builds the CustomBlock from the header and body fittings of the fitting provider.
    /// </summary>
    public virtual void BuildFittings()
    {
        // Rebuilds every row from scratch. Header fittings are added unconditionally, while body
        // fittings that fail ValidateBodyFitting are traced and kept in mBadFittings instead of
        // getting a row. Saved fitting XML from Deserialize is reapplied through AddFitting.
        ClearFittings();

        this.mLabel.Text = InstanceName;

        foreach (BaseFitting fitting in this.mFittingProvider.HeaderFittings)
            AddFitting(fitting);

        foreach (BaseFitting fitting in this.mFittingProvider.BodyFittings)
        {
            if (!this.ValidateBodyFitting(fitting))
            {
                RaltaRix.Diagnostics.Diagnostic.TraceError(RaltaRix.Diagnostics.TraceCategory.AUTOMATION,
                    $"Failed to add fitting for {FullName}. Fitting name: {fitting.DisplayName}. Connectable Id: {ConnectableUniqueId}");
                this.mBadFittings.Add(fitting);
                continue;
            }
            AddFitting(fitting);
        }
    }
    /// <summary>
    /// Like RefreshBodyFittingOrder, but orders the rows by the provider's body fittings matched by
    /// reference rather than by member prototypes. It also refreshes row sensitivity before laying
    /// out.
    /// </summary>
    public void RefreshMethodBodyFittingsOrder()
    {
        if (this.BodyFittings.Count < 2)
            return;

        List<FittingBlock> matchedFittings = new List<FittingBlock>();

        // Find out what matches
        foreach (BaseFitting baseFitting in this.mFittingProvider.BodyFittings)
        {
            FittingBlock fittingBlock = GetMatchingFittingBlock(baseFitting);
            matchedFittings.Add(fittingBlock);
        }

        ReorderBodyFittings(matchedFittings);

        UpdateFittingsSensitivity();
        Layout();
    }
    #endregion
    #region FittingProvider_FittingsChanged
    /// <summary>
    /// Brackets UpdateFittings with ComponentChanging and ComponentChanged for both this block and
    /// its host, so the designer's change tracking records the rebuilt rows. The change service is
    /// required, and a missing one surfaces before anything changes.
    /// </summary>
    private void FittingProvider_FittingsChanged(object sender, EventArgs e)
    {
        IComponentChangeService changeService = 
                Site.GetService<IComponentChangeService>(true);
        changeService.OnComponentChanging(this, null);
        changeService.OnComponentChanging(this.ConnectableHost, null);
        UpdateFittings();
        changeService.OnComponentChanged(this, null, null, null);
        changeService.OnComponentChanged(this.ConnectableHost, null, null, null);
    }
    #endregion
    #region FittingProvider_FittingRenamed
    /// <summary>
    /// Header rows are matched by their fitting's old display name and take the renamed fitting's
    /// in and out members plus the new text. Body rows are matched by reference and take the
    /// fitting's current DisplayName. The group test sits inside each loop, so only rows of the
    /// renamed fitting's group can change.
    /// </summary>
    private void FittingProvider_FittingRenamed(object sender, FittingRenameEventArgs e)
    {
        foreach (FittingBlock fittingBlock in this.HeaderFittings)
        {
            if (e.Fitting.FittingGroup == FittingGroup.Header)
            {
                if (fittingBlock.Fitting.DisplayName == e.OldName)
                {
                    fittingBlock.Fitting.InMember = e.Fitting.InMember;
                    fittingBlock.Fitting.OutMember = e.Fitting.OutMember;
                    fittingBlock.Text = e.NewName;
                }
            }
        }

        foreach (FittingBlock fittingBlock in this.BodyFittings)
        {
            if (e.Fitting.FittingGroup == FittingGroup.Body)
            {
                if (fittingBlock.Fitting == e.Fitting)
                    fittingBlock.Text = e.Fitting.DisplayName;
            }
        }

        this.Layout();
    }
    #endregion
    #region CollapseHandle_Collapsed/Expanded
    void mCollapseHandle_Collapsed(object sender, CancelEventArgs e)
    {
        Collapse();
    }
    void mCollapseHandle_Expanded(object sender, CancelEventArgs e)
    {
        Expand();
    }
    #endregion // CollapseHandle_Collapsed/Expanded
#endregion // Public

    #region Public Members
    #region IConnectableBlock Members
    #region WillExecute
    /// <summary>
    /// Decides in order: hosts the helper service says always execute give true; the deserialized
    /// flag is returned while mUseWillExecuteFlag is set; any source link that is an execution link
    /// and not being removed gives true. A host that does not require execution then asks the
    /// blocks reached through its non-execution links.
    /// </summary>
    public virtual bool WillExecute
    {
        get
        {
            // Connectables that dont have an execution port return true to prevent them from getting removed during handler compilation.
            // Ideally this should have been set in WillExecute for Connectablemethod since we dont want to assign this in case of connctable properties.
            // But since WillExecute is accessed from multiple diff places and it could change lot of things by doing this, we set it here.
            if (this.ConnectableHelperService.AlwaysExecutes(this.ConnectableHost))
                return true;

            if (this.mUseWillExecuteFlag)
                return this.mWillExecute;

            // If there is a link connected to any execution port, this block executes
            foreach (AutomationLink link in this.SourceLinks)
                if (link.ExecutionLink && link.IsRemoving == false)
                    return true;

            // If the connectable does not require execution, the block executes when a linked data block executes.
            if (!this.ConnectableHost.RequiresExecution)
            {
                // For each destination link that has both ends and is neither being removed nor an
                // execution link, the block owning the link's ToNode is asked. Links back to this
                // block are skipped, and the walk repeats through each asked block's own
                // WillExecute.
                foreach (IGoLink inLink in DestinationLinks)
                {
                    var link = (AutomationLink)inLink;
                    if (link.ToNode != null && link.FromNode != null && 
                        !link.IsRemoving && !link.ExecutionLink)
                    {
                        // Check if the linked node is some other ConnectionBlock.
                        var fromConnectionBlock = link.ToNode.ParentNode as IConnectionBlock;
                        // If the linked node is this, it must be a self connection and is usually done to get/set values for that object.
                        // In such cases returning true or false will not make a difference.
                        if (fromConnectionBlock != null && fromConnectionBlock != this)
                        {
                            // If the linked node will execute return true, else continue the loop and check the other links.
                            if (fromConnectionBlock.WillExecute)
                                return true;
                        }
                    }
                }
            }
            return false;
        }
        set
        {
            // Sets the stored flag only. The getter returns it solely while mUseWillExecuteFlag is
            // true.
            this.mWillExecute = value;
        }
    }
    #endregion
    #region Collapsed
    public virtual bool Collapsed
    {
        get
        {
            return mCollapsed;
        }
    }
    #endregion
    #region ConnectableHost

    /// <summary>
    ///   Gets or sets the connectable for the CustomBlock.
    /// </summary>
    public virtual ConnectableHost ConnectableHost
    {
        get
        {
            return this.mConnectableHost;
        }
        // Assigning a host recomputes the unique id and the colors. This uses
        // ConnectableHelperService and the theme service, so both must have been set by Initialize
        // first.
        set 
        { 
            this.mConnectableHost = value;
            if (this.mConnectableHost != null)
            {
                this.mUniqueId = ExtendedProperty.GetUniqueId(this.mConnectableHost);

                this.mConnectionBlockColor = this.ConnectableHelperService.GetConnectionBlockColor(this.mConnectableHost);
                this.SetDefaultColors();
            }
        }
    }
    
    /// <summary>
    /// The same object as ConnectableHost, exposed through the interface.
    /// </summary>
    public virtual IConnectableHost Connectable
    {
        get
        {
            return this.mConnectableHost;
        }
    }

    #endregion 
    #region ConnectableUniqueId
    public virtual ComponentIdentity ConnectableUniqueId
    {
        get
        {
            return this.mUniqueId;
        }
    }
    #endregion
    #region Fittings
    /// <summary>
    ///   Returns an ArrayList containing all FittingBlocks in the CustomBlock.
    /// </summary>
    public ArrayList Fittings
    {
        // A new list on every call, header rows first and then body rows, so changing it does not
        // change the block.
        get
        {
            ArrayList results = new ArrayList();
            results.AddRange(this.mHeaderFittings);
            results.AddRange(this.mBodyFittings);

            return results;
        }
    }
    #endregion // Fittings

    #region IExecutableBlock Members
    public virtual bool HasExecutionInput
    {
        get
        {
            // Same test as the execution-link check in WillExecute, without the IsRemoving filter.
            foreach(AutomationLink link in this.SourceLinks)
            {
                if (link.ExecutionLink)
                   return true;
            }
            return false;
        }
    }
    #region Resync
    public virtual void Resync()
    {
        // A layout happens only when RefreshLayoutRequired reports a change, and it runs with the
        // document's change events suppressed. The try/finally keeps Begin and End paired.
        if (RefreshLayoutRequired() == true)
        {
            ((AutomationDocument)this.Document).BeginSuppressChangeEvents();
            try
            {
                this.Layout();
            }
            finally
            {
                ((AutomationDocument)this.Document).EndSuppressChangeEvents();
            }
        }
    }
    #endregion // Resync
    #endregion // IExecutableBlock Members

    #region IConnectableWithStatus Members
    #region StartRenaming
    public void StartRenaming()
    {
        // Starts label editing from code; the EditStarting handler can still cancel it.
        mLabel.StartEditing();
    }
    #endregion // StartRenaming
    #region Initialize

    /// <summary>
    /// The order matters. Services are fetched first, all as required. The host comes from the
    /// argument, or else from the component index by the id restored in Deserialize. Provider
    /// events are hooked before BuildFittings, so stashed fitting XML is applied, and styling comes
    /// last once the read-only state is known.
    /// </summary>
    public virtual void Initialize(IConnectableHost connectableHost, IServiceProvider serviceProvider, bool initialCreate)
    {
        if (serviceProvider == null)
            throw new ArgumentNullException("serviceProvider");

        this.mServiceProvider = serviceProvider;
        this.mAutomationThemeService = serviceProvider.GetService<IAutomationThemeService>(true);
        this.mComponentIndexService = serviceProvider.GetService<IComponentIndexService>(true);
        this.mExtendedUiService = serviceProvider.GetService<IExtendedUIService>(true);
        this.mTypeResolutionService = serviceProvider.GetService<ITypeResolutionService>(true);
        ConnectableHelperService = serviceProvider.GetService<IConnectableHelperService>(true);
      
        if (connectableHost == null)
        {
            // Without a host argument, the id restored by Deserialize is the only way to find the
            // host, so an Empty id throws.
            if (this.mUniqueId == ComponentIdentity.Empty)
                throw new NullReferenceException("Connectable and ComponentUniqueId are invalid.");

            this.mConnectableHost = this.mComponentIndexService.GetInstance(this.mUniqueId) as ConnectableHost;
        }
        else
        {
            this.mConnectableHost = connectableHost as ConnectableHost;
            this.mUniqueId = ExtendedProperty.GetUniqueId(this.mConnectableHost);
        }


        //Dont throw exception if the undoInProgress when initializing placeholders as a result of Automate It URL.
        if (this.mConnectableHost == null)
        {
            // When the host cannot be resolved while an undo is in progress, initialization stops
            // quietly and leaves the block without fittings or hooks; in any other case it throws.
            UndoEngine undoEngine = this.mServiceProvider.GetService<UndoEngine>(false);
            if (undoEngine != null && undoEngine.UndoInProgress)
                return;
            throw new CannotResolveComponentIdException(this.mUniqueId);
        }

        this.mConnectionBlockColor = this.ConnectableHelperService.GetConnectionBlockColor(this.mConnectableHost);
        this.SetDefaultColors();

        // Example: initialCreate false, the load path, makes WillExecute return the saved flag
        // until OnLinksDeserialized; a newly created block computes it from links straight away.
        this.mUseWillExecuteFlag = !initialCreate;

        // create the fittings
        this.mFittingProvider = this.ConnectableHost;
        this.mFittingProvider.FittingsChanged += new EventHandler(this.FittingProvider_FittingsChanged);
        this.mFittingProvider.FittingRenamed += new FittingRenameEventHandler(this.FittingProvider_FittingRenamed);

        this.BuildFittings();

        //Refresh the image based on the actual type.
        this.InitImages();

        // Add product hooks
        this.mLabel.EditStyle = TextEditStyle.OnDoubleClick;
        this.mLabel.EditStarting += new CancelEventHandler(mLabel_EditStarting);
        this.mLabel.EditComplete += new EventHandler(mLabel_EditComplete);
        this.mLabel.TextChanging += new CancelTextChangeEventHandler(mLabel_TextChanging);
        this.mLabel.TextChanged += new EventHandler(this.mLabel_TextChanged);

        this.mConnectionService = serviceProvider.GetService<IConnectionService>(true);

        this.mConnectionService.PortConnected += mConnectionService_PortConnected;
        this.mConnectionService.PortDisconnected += mConnectionService_PortDisconnected;
        this.mConnectionService.LinkPortChanged += mConnectionService_LinkPortChanged;

        // Runs before the restored collapsed state is applied, so an unusable host never starts
        // collapsed.
        this.VerifyCollapsedState();
        if (this.mCollapsed)
            Collapse();

        IAutomationUIBridge automationUIBridge = this.mServiceProvider.GetService<IAutomationUIBridge>(true);
        // Read-only status is taken from the parent id of this block's unique id.
        this.mIsDesignerReadOnly = automationUIBridge.IsDesignerReadOnly(this.mUniqueId.ParentId);
        this.UpdateStyle();
    }
    #endregion // Initialize
    #endregion
#region GetPort
    /// <summary>
    /// Scans header rows first, then body rows. The member name must match exactly, case included,
    /// and so must the member type. The first matching port wins, and null means none.
    /// </summary>
    public virtual IConnectionPort GetPort(string memberName, MemberTypes memberType, bool inPort, ComponentIdentity memberComponentId)
    {
        IConnectionPort result = null;
        foreach (FittingBlock fittingBlock in this.Fittings)
        {
            IConnectionPort connectionPort;
            if (inPort)
                connectionPort = fittingBlock.InPort;
            else
                connectionPort = fittingBlock.OutPort;

            if (connectionPort != null && string.Compare(connectionPort.MemberInfo.Name, memberName) == 0 && connectionPort.MemberInfo.MemberType == memberType)
            {
                result = connectionPort;
                break;
            }
        }
        return result;
    }
    #endregion
    #region GetBestWidth
    /// <summary>
    ///   Determine the best width of this CustomBlock by its fittings.
    /// </summary>
    /// <returns>
    ///  The best width as a float.
    /// </returns>
    public override float GetBestWidth()
    {
        if (this.ConnectableHost != null)
        {
            this.mLabel.Text = InstanceName;
        }  

        float bestWidth;

        float imageWidth = this.mImage.Width + this.mAutomationThemeService.GeneralPadding*4;
        if (ShowDesignCompName && this.mDesignCompLabel.Width > this.mLabel.Width)
            bestWidth = imageWidth + this.mDesignCompLabel.Width + ColumnWidth;
        else
            bestWidth = imageWidth + this.mLabel.Width + ColumnWidth;

        foreach (FittingBlock fitting in this.HeaderFittings)
        {
            float fittingBest = fitting.GetBestWidth();
            if (fittingBest > bestWidth)
                bestWidth = fittingBest;
        }
        if (Collapsed == false)
        {
            foreach (FittingBlock fitting in this.BodyFittings)
            {
                float fittingBest = fitting.GetBestWidth();
                if (fittingBest > bestWidth)
                    bestWidth = fittingBest;
            }
        }
        return bestWidth + 3;
    }
    #endregion // GetBestWidth
    #region OnRemove
    public virtual void OnRemove()
    {
    }
#endregion
#region EnableKeyExceptionHandling
    public virtual void EnableKeyExceptionHandling()
    {
    }
#endregion
#region FullName
    /// <summary>
    ///   Gets the fully qualified name of a CustomBlock.
    /// </summary>
    public virtual string FullName
    {
        // Joins InstanceName and each header row's text with dots; example: Timer1 with header row
        // Start gives Timer1.Start. No host gives an empty string.
        get
        {
            if (this.ConnectableHost == null)
            {
                return string.Empty;
            }

            string result = this.InstanceName;

            foreach (FittingBlock fitting in this.HeaderFittings)
            {
                result = result + "." + fitting.Text;
            }
  
            return result;
        }
    }
    #endregion
#region BodyFittings
    /// <summary>
    ///   Returns an ArrayList containing all FittingBlocks in the Body of the CustomBlock.
    /// </summary>
    public virtual ArrayList BodyFittings
    {
        get { return this.mBodyFittings; }
    }
    #endregion
#region HeaderFittings
    /// <summary>
    ///   Returns an ArrayList containing all FittingBlocks in the Header of the CustomBlock.
    /// </summary>
    public virtual ArrayList HeaderFittings
    {
        get { return this.mHeaderFittings; }
    }
    #endregion

    #region IAutomationLinkable Members
    /// <summary>
    /// Filtered views over the Go link collections, keeping only IAutomationLink instances.
    /// </summary>
    public IEnumerable<IAutomationLink> ConnectedLinks
        => this.Links.OfType<IAutomationLink>();

    public IEnumerable<IAutomationLink> IncomingLinks
        => this.SourceLinks.OfType<IAutomationLink>();

    public IEnumerable<IAutomationLink> OutgoingLinks
        => this.DestinationLinks.OfType<IAutomationLink>();
    #endregion //IAutomationLinkable Members

    #region IHighlightableBlock Members
    /// <summary>
    /// Ignored until a host is assigned; otherwise the highlight is stored and the block is
    /// restyled.
    /// </summary>
    public void SetHighlight(HighlightType highlightType)
    {
        if (this.ConnectableHost == null)
            return;
        this.mHighlightType = highlightType;
        this.UpdateStyle();
    }
        
    public void Unhighlight()
    {
        this.SetHighlight(HighlightType.None);
    }
    #endregion // IHighlightableBlock Members

    #region IPortContainer Members

    /// <summary>
    /// Collects ports from the header rows, then the body rows, in port before out port for each
    /// row, skipping nulls.
    /// </summary>
    public IEnumerable<IConnectionPort> GetPorts()
    {
        List<IConnectionPort> result = new List<IConnectionPort>();
        foreach (FittingBlock fitting in this.HeaderFittings)
        {
            if (fitting.InPort != null)
                result.Add(fitting.InPort);
            if (fitting.OutPort != null)
                result.Add(fitting.OutPort);
        }
        foreach (FittingBlock fitting in this.BodyFittings)
        {
            if (fitting.InPort != null)
                result.Add(fitting.InPort);
            if (fitting.OutPort != null)
                result.Add(fitting.OutPort);
        }
        return result;
    }

    #endregion
    #endregion
    #endregion
    #region IConnectionFittings Members
    public IEnumerable<IFittingBlock> GetHeaderFittings()
    {
        return this.mHeaderFittings.Cast<IFittingBlock>();
    }

    public IEnumerable<IFittingBlock> GetBodyFittings()
    {
        return this.mBodyFittings.Cast<IFittingBlock>();
    }

    public IEnumerable<IFittingBlock> GetAllFittings()
    {
        return GetHeaderFittings().Concat(GetBodyFittings());
    }

    /// <summary>
    /// Matches editable rows by in-member name, then alias, then ActualText, all ignoring case,
    /// searching the body first and then the header. The break only leaves the body loop, so a
    /// header row matching the same name is also set; the header loop returns at its first match.
    /// </summary>
    public virtual void SetFittingsDefaultValue(string name, object value)
    {
        foreach (EditableFittingBlock editFitting in this.BodyFittings.OfType<EditableFittingBlock>())
        {
            if (editFitting.EditableFitting?.InMember == null)
                continue;

            if (editFitting.EditableFitting.InMember.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                TypeConverter converter = RaltaRix.ComponentModel.Descriptor.GetConverter(editFitting.TypeToEdit);
                if (converter != null)
                {
                    // Only a body match by in-member name converts a string value through the
                    // type's converter and also updates DefaultText. Example: the string 5 for an
                    // Int32 TypeToEdit becomes the integer 5.
                    if (value is string && converter.CanConvertFrom(typeof(string)))
                    {
                        value = converter.ConvertFrom(value);
                        editFitting.EditableFitting.DefaultText = value != null ? value.ToString() : null;
                    }
                }
                editFitting.SetDefaultValue(value);
                editFitting.ResetEditLabel(editFitting.ActualText);
                break;
            }
            else if (editFitting.EditableFitting.InMember is IMutableMember inMember &&
                inMember.AliasName.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                editFitting.SetDefaultValue(value);
                editFitting.ResetEditLabel(editFitting.ActualText);
                break;
            }
            else if (editFitting.ActualText.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                editFitting.SetDefaultValue(value);
                editFitting.ResetEditLabel(editFitting.ActualText);
                break;
            }
        }
        foreach (EditableFittingBlock editFitting in this.HeaderFittings.OfType<EditableFittingBlock>())
        {
            if (editFitting.EditableFitting?.InMember == null) 
                continue;

            if (editFitting.EditableFitting.InMember.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                editFitting.SetDefaultValue(value);
                editFitting.ResetEditLabel(editFitting.ActualText);
                return;
            }
            else if (editFitting.EditableFitting.InMember is IMutableMember inMember &&
                inMember.AliasName.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                editFitting.SetDefaultValue(value);
                editFitting.ResetEditLabel(editFitting.ActualText);
                return;
            }
            else if (editFitting.ActualText.Equals(name, StringComparison.OrdinalIgnoreCase))
            {
                editFitting.SetDefaultValue(value);
                editFitting.ResetEditLabel(editFitting.ActualText);
                return;
            }
        }
    }

    public IEnumerable<IEvaluationFitting> GetEvaluationFittings()
    {
        // Only body rows that implement IEvaluationFitting and report CanEvaluate are returned.
        return BodyFittings.OfType<IEvaluationFitting>().Where(f => f.CanEvaluate);
    }


    #endregion
    #region Public
    public bool SuppressChangeEvents
    {
        get { return mSuppressChangeEventsCount > 0; }
    }
    #endregion // Public
    #region Protected
    private void mConnectionService_PortConnected(object sender, PortConnectionEventArgs e)
    {
        // The connection service raises events for every block, so each handler keeps only ports
        // belonging to this block's host.
        if (e.Port.ConnectableHost != this.ConnectableHost)
            return;

        OnPortConnected(e.Link, e.Port, e.OtherPort, e.DisconnectingFromPort);
    }
    
    private void mConnectionService_LinkPortChanged(object sender, LinkEventArgs e)
    {
        if (e.Link.TargetPort.ConnectableHost != this.ConnectableHost)
            return;

        // A changed link port is treated as a fresh connection of the link's target port, with its
        // source port as the other end and no port being disconnected.
        OnPortConnected(e.Link, e.Link.TargetPort, e.Link.SourcePort, null);
    }


    private void mConnectionService_PortDisconnected(object sender, PortDisconnectionEventArgs e)
    {
        if (e.Port.ConnectableHost != this.ConnectableHost)
            return;

        OnPortDisconnected(e.Link, e.Port, e.OtherPort, e.ConnectingToPort);
    }

    /// <summary>
    /// Empty hooks for derived blocks that react to their ports being connected or disconnected.
    /// </summary>
    protected virtual void OnPortConnected(AutomationLink link, ConnectionPort port, ConnectionPort otherPort, ConnectionPort disconnectingFromPort)
    {
    }
    protected virtual void OnPortDisconnected(AutomationLink link, ConnectionPort port, ConnectionPort otherPort, ConnectionPort connectingToPort)
    {
    }
    #endregion

#region Serialization Members
    #region Serialize
    /// <summary>
    /// Returns null when there is no host. Left and Top go through Convert.ToInt32, which rounds
    /// floats to the nearest integer with ties to even, so 10.5 is saved as 10 and 11.5 as 12.
    /// </summary>
    public virtual XmlElement? Serialize(XmlDocument document, string name, IServiceProvider serviceProvider)
    {
        if (this.mConnectableHost == null)
        {
            return null;
        }

        XmlElement root = document.CreateElement(name);

        root.AppendChild(ConnectionBlock.CreateSimpleElement(document, DISPLAY_NAME, this.mConnectableHost.DisplayName));
        root.AppendChild(ConnectionBlock.CreateSimpleElement(document, CONNECTABLE_UNIQUE_ID, ConnectableUniqueId));
        root.AppendChild(ConnectionBlock.CreateSimpleElement(document, PART_ID, this.PartID));
        root.AppendChild(ConnectionBlock.CreateSimpleElement(document, LEFT, Convert.ToInt32(Position.X)));
        root.AppendChild(ConnectionBlock.CreateSimpleElement(document, TOP, Convert.ToInt32(Position.Y)));
        root.AppendChild(ConnectionBlock.CreateSimpleElement(document, COLLAPSED, this.mCollapsed ));
        root.AppendChild(ConnectionBlock.CreateSimpleElement(document, WILL_EXECUTE, this.WillExecute.ToString()));
        root.AppendChild(ConnectionBlock.CreateSimpleElement(document, INSTANCE_NAME, InstanceName));

        XmlElement fittingsElement = null;

        // The Fittings element is created only once a row yields XML. Each row's element is named
        // after its in member, else its out member, else its text, which is the key AddFitting
        // looks up on load.
        foreach (FittingBlock fitting in this.Fittings)
        {
            string fittingName;
            //To make sure that any service calls that have multiple inmembers or outmember serializes correctly.
            if (fitting.InMemberInfo != null)
                fittingName = fitting.InMemberInfo.Name;
            else if (fitting.OutMemberInfo != null)
                fittingName = fitting.OutMemberInfo.Name;
            else
                fittingName = fitting.Text;
            XmlElement fittingElement = fitting.Serialize(document, fittingName, serviceProvider);            
            if (fittingElement != null)
            {
                if (fittingsElement == null)
                {
                    fittingsElement = document.CreateElement(FITTINGS);
                    root.AppendChild(fittingsElement);
                }                 
                //We make sure that the actual text is serialized with the fitting 
                //for purposes of resolving issues that arise because of duplicate inmemeber/outmember names in the fitting.
                var attribute = document.CreateAttribute("ActualText");
                attribute.Value = fitting.ActualText;
                fittingElement.Attributes.Append(attribute);
                fittingsElement.AppendChild(fittingElement);
            }
        }

        return root;
    }
    #endregion
    #region Deserialize
    /// <summary>
    /// Runs before Initialize and only stores values: the unique id, PartID, collapsed state,
    /// execution flag, instance name, position and the saved fitting navigators. Each element is
    /// optional, and a missing element or Value attribute leaves the current value.
    /// </summary>
    public virtual void Deserialize(XPathNavigator navigator, IServiceProvider serviceProvider)
    {
        // Read these values ourselves because the object has not been created yet.
        // Connectable Unique Id
        string value;
        XPathNavigator subNav = SerializationHelper.SelectSingleNavigator(navigator, CONNECTABLE_UNIQUE_ID);
        if (subNav != null)
        {
            value = SerializationHelper.GetAttributeValue(subNav, "Value", null);
            if (value != null)
                this.mUniqueId = new ComponentIdentity(value);
        }

        // Part Id
        subNav = SerializationHelper.SelectSingleNavigator(navigator, PART_ID);
        if (subNav != null)
        {
            value = SerializationHelper.GetAttributeValue(subNav, "Value", null);
            if (value != null)
                this.PartID = Convert.ToInt32(value);
        }

        // Collapsed
        subNav = SerializationHelper.SelectSingleNavigator(navigator, COLLAPSED);
        if (subNav != null)
        {
            value = SerializationHelper.GetAttributeValue(subNav, "Value", null);
            if (value != null)
                this.mCollapsed = Convert.ToBoolean(value);
        }

        // WillExecute
        subNav = SerializationHelper.SelectSingleNavigator(navigator, WILL_EXECUTE);
        if (subNav != null)
        {
            value = SerializationHelper.GetAttributeValue(subNav, "Value", null);
            if (value != null)
                this.mWillExecute = Convert.ToBoolean(value);
        }

        // Display Name - Old save as method
        subNav = SerializationHelper.SelectSingleNavigator(navigator, INSTANCE_NAME);
        if (subNav != null)
        {
            value = SerializationHelper.GetAttributeValue(subNav, "Value", null);
            if (value != null)
                this.InstanceName = value;
        }
        
        int left = 0; // default left and top in case of old deserialization
        int top = 0;

        // Left
        XPathNavigator leftNav = SerializationHelper.SelectSingleNavigator(navigator, LEFT);
        XPathNavigator topNav = SerializationHelper.SelectSingleNavigator(navigator, TOP);
        // The Left and Top elements are used only when both are present; otherwise the position
        // comes from the single Position element.
        if (leftNav != null && topNav != null)
        {
            value = SerializationHelper.GetAttributeValue(leftNav, "Value", null);
            if (value != null)
                left = Convert.ToInt32(value);
            // Top
            value = SerializationHelper.GetAttributeValue(topNav, "Value", null);
            if (value != null)
                top = Convert.ToInt32(value);
        }
        else
        {
            // if left or top are null then position has been seriallized in the old method. Parse old method of serialization                
            subNav = SerializationHelper.SelectSingleNavigator(navigator, POSITION);
            if (subNav != null)
            {
                value = SerializationHelper.GetAttributeValue(subNav, "Value", null);
                if (value != null)
                {
                    // Drops the first and last characters of the stored text and reads Name=Value
                    // pairs from the rest. Example: {X=120, Y=45} gives a left of 120 and a top of
                    // 45.
                    string position = value.Substring(1, value.Length - 2);
                    Regex regex = new System.Text.RegularExpressions.Regex(@"(?<Property>[\w]+)\s*=\s*(?<Value>[\w\d]+)", RegexOptions.Compiled);
                    for (Match match = regex.Match(position); match.Success; match = match.NextMatch())
                    {
                        if (match.Result("${Property}").Equals("X"))
                            left = Convert.ToInt32(match.Result("${Value}"));
                        if (match.Result("${Property}").Equals("Y"))
                            top = Convert.ToInt32(match.Result("${Value}"));
                    }
                }
            }

        }
        // Coordinates above short.MaxValue throw and stop the load; only the upper bound is
        // checked.
        if (left > short.MaxValue)
        {
            throw new ApplicationException("Invalid X value for connection block: " + this.mUniqueId);
        }
        if (top > short.MaxValue)
        {
            throw new ApplicationException("Invalid Y value for connection block: " + this.mUniqueId);
        }


        Position = new PointF(left, top);
        //Get a list of fitting navigators to retrieve deserialized fittings for building the current block.
        subNav = SerializationHelper.SelectSingleNavigator(navigator, FITTINGS);

        // Walks the Fittings children and keeps the first element for each name. A clone is stored
        // because subNav itself keeps moving to the next sibling.
        if (subNav != null && subNav.HasChildren == true)
        {
            subNav.MoveToFirstChild();
            do
            {
                if(!this.mFittingNavigators.ContainsKey(subNav.Name))
                {
                    //We are doing this so that if there are duplicates of the same fitting name, the first one is used to match with the corresponding fitting
                    //So we use a Clone of the navigator.
                    this.mFittingNavigators.Add(subNav.Name, subNav.Clone());
                    //Check to see if we are dealing with controls that are serialized with the new serialize mechanism so that the right
                    //inmember is read off of serialization which is only for service call nodes in this release.
                    this.mIsVer3_FittingSerialization = SerializationHelper.HasAttribute(subNav.Clone(), "ActualText");
                }
            }
            while (subNav.MoveToNext());
            
        }
        
    }

    #endregion
#endregion // Serialization Members
#region IDisposable members
    /// <summary>
    /// Unhooks every event subscribed in the constructor and Initialize, so the collapse handle,
    /// the host, the label and the connection service stop calling into this block. Fields are then
    /// set to null before base disposal, and most members throw on null access after this runs.
    /// </summary>
    public override void Dispose()
    {
        //dispose of member variable and delegates as need to solve Disposed event related bugs.
        #region removing event handlers
        if (this.mCollapseHandle != null)
        {
            this.mCollapseHandle.Collapsed -= mCollapseHandle_Collapsed;
            this.mCollapseHandle.Expanded -= mCollapseHandle_Expanded;
            this.mCollapseHandle = null;
        }

        if (this.mFittingProvider != null)
        {
            this.mFittingProvider.FittingsChanged -= FittingProvider_FittingsChanged;
            this.mFittingProvider.FittingRenamed -= FittingProvider_FittingRenamed;
            this.mFittingProvider = null;
        }

        if (this.mLabel != null)
        {
            this.mLabel.EditStarting -= mLabel_EditStarting;
            this.mLabel.EditComplete -= mLabel_EditComplete;
            this.mLabel.TextChanging -= mLabel_TextChanging;
            this.mLabel.TextChanged -= mLabel_TextChanged;
            this.mLabel = null;
        }

        if (mConnectionService != null)
        {
            this.mConnectionService.PortConnected -= mConnectionService_PortConnected;
            this.mConnectionService.PortDisconnected -= mConnectionService_PortDisconnected;
            this.mConnectionService.LinkPortChanged -= mConnectionService_LinkPortChanged;
            this.mConnectionService = null;
        }
        #endregion
        #region Make member variables null
        // Physical objects
        this.mFittingFromFittingBlock = null;
        this.mFittingNavigators = null;
        // Fittings
        this.mHeaderFittings = null;
        this.mBodyFittings = null;
        this.mConnectableHost = null;
        // Services
        this.mTypeResolutionService = null;
        this.mServiceProvider = null;
        this.mComponentIndexService = null;
        this.mConnectionService = null;
        #endregion
        base.Dispose();
    }
#endregion // IDisposable members
#region IPostLinkDeserialization Members
    /// <summary>
    /// Once links exist, WillExecute stops returning the saved flag and is computed from the links;
    /// each row that also needs the notification gets it.
    /// </summary>
    public virtual void OnLinksDeserialized()
    {
        this.mUseWillExecuteFlag = false;
        foreach(object fitting in this.Fittings)
        {
            IPostLinkDeserialization postLinkDeserialization = fitting as IPostLinkDeserialization;
            if (postLinkDeserialization != null)
            {
                postLinkDeserialization.OnLinksDeserialized();
            } 
        }
    }
    #endregion // IPostLinkDeserialization Members
#region IQueryRemoveChildren Members
    public virtual bool CanRemoveChildren(GoObject[] children)
    {
        // Any child that is not a FittingBlock shows a message box and refuses the removal.
        // Otherwise QueryRemoveFittings subscribers decide, and setting Cancel blocks the removal.
        FittingBlock[] fittings = new FittingBlock[children.Length];
        int i = 0;
        foreach (GoObject childObj in children)
        {
            if (childObj as FittingBlock == null)
            {
                MessageBox.Show("Only Fittings can be removed from a ConnectionBlock.");
                return false;
            }
            fittings[i] = (FittingBlock)childObj;
            ++i;
        }
        CancelFittingsRemoveEventArgs e = new CancelFittingsRemoveEventArgs(fittings);
        OnQueryRemoveFittings(e);
        return !e.Cancel;
    }
#endregion // IQueryRemoveChildren Members
#region ICustomRemoveChild Members
    /// <summary>
    /// Throws for any child that is not a FittingBlock, and throws when the change service or
    /// designer host is missing. The change notifications, link-changed events and RemovingFittings
    /// run inside one designer transaction.
    /// </summary>
    public void Removing(GoObject[] children)
    {
        FittingBlock[] fittings = new FittingBlock[children.Length];
        int i = 0;
        foreach (GoObject childObj in children)
        {
            FittingBlock fitting = childObj as FittingBlock;
            if (fitting == null)
                throw new InvalidCastException("Only Fittings can be removed from a ConnectionBlock.");
            fittings[i] = fitting;
            ++i;
        }

        IComponentChangeService changeService = this.Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
        if (changeService == null)
            throw new ServiceNotAvailableException(typeof(IComponentChangeService));

        IDesignerHost host = this.Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
        if (host == null) 
            throw new ServiceNotAvailableException(typeof(IDesignerHost));

        DesignerTransaction transaction = host.CreateTransaction("Add fitting");

        try
        {
            changeService.OnComponentChanging(this, null);
            changeService.OnComponentChanging(this.ConnectableHost, null);
            // we need to send link changed events
            ConnectionBlock.SendLinkChangedEvents(this, changeService);

            this.OnRemovingFittings(new FittingsRemoveEventArgs(fittings));

            changeService.OnComponentChanged(this, null, null, null);
            changeService.OnComponentChanged(this.ConnectableHost, null, null, null);
        }
        catch
        {
            // On failure the transaction is cancelled and set to null, so the finally block does
            // not also commit it, and the exception is rethrown.
            transaction.Cancel();
            transaction = null;
            throw;
        }
        finally
        {
            if (transaction != null)
                transaction.Commit();
        }
    }
#endregion // ICustomRemoveChild Members
#region IStyleable
    /// <summary>
    /// Updates the implementation style, applying any <see cref="IHighlightableBlock"/> type highlighting.
    /// This method will be called after any change to the style dependent properties and at specific times
    /// during lifecycle events.
    /// </summary>
    public virtual void UpdateStyle()
    {
        // Applies the theme's base style, recomputes the category colors, paints the header and
        // accent band with HeaderColor, takes the border from the theme and restyles the labels
        // and the collapse handle.
        this.UpdateBaseStyle(this.mAutomationThemeService);

        // Update colors based off the connectable type.
        this.SetDefaultColors();

        this.BackColor = this.HeaderColor;

        this.BorderColor = this.mAutomationThemeService.GeneralBorderColor;
        this.BorderWidth = this.mAutomationThemeService.GeneralBorderWidth;
        this.BorderDashStyle = this.mAutomationThemeService.GeneralBorderDashStyle;

        this.TopAccentColor = this.HeaderColor;

        this.UpdateLabelStyle();

        if (this.mCollapseHandle != null)
            this.mCollapseHandle.UpdateStyle(this.mAutomationThemeService);
    }
#endregion // IStyleable

    #region IObjectPosition
    /// <summary>
    /// Explicit interface members that map straight onto the Go object's bounds, so setting one
    /// moves or resizes the block.
    /// </summary>
    float IObjectPosition.Left
    {
        get { return this.Left; }
        set { this.Left = value; }
    }
    float IObjectPosition.Top
    {
        get { return this.Top; }
        set { this.Top = value; }
    }
    float IObjectPosition.Right
    {
        get { return this.Right; }
        set { this.Right = value; }
    }
    float IObjectPosition.Bottom
    {
        get { return this.Bottom; }
        set { this.Bottom = value; }
    }
    float IObjectPosition.Width
    {
        get { return this.Width; }
        set { this.Width = value; }
    }
    float IObjectPosition.Height
    {
        get { return this.Height; }
        set { this.Height = value; }
    }
    #endregion // IObjectPosition
}
