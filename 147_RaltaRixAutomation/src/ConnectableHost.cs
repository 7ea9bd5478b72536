/*
 * Defines the abstract base for a host that binds one component instance, static type, hosted
 * service, context proxy or placeholder, together with its members, into an automation graph of
 * property, event and decision links. A host becomes usable through Fixup or PrimeInstanceInfo.
 * These resolve the instance, the instance type and the MemberInfos from stored MemberPrototypes,
 * then cache scope, hosting-service and clone-context results in Initialize. At run time, PullData
 * gathers inputs from incoming property links, and UpdateKeyContainer chooses which cloned
 * instance applies to the current execution. GetWorkingInstance then returns that instance, while
 * PushValues and GetDecisionLinksToFire pass outputs on and choose decision links to fire. Hosts
 * can also form parent and child chains, where a child reads a sub-property path from its parent's
 * cached output.
 */
using Torrovio.Exceptions;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.AI;
using Torrovio.RaltaRix.Services;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Xml;
using RaltaRix.Adapters;
using RaltaRix.Automation.Design;
using RaltaRix.Automation.Links;
using RaltaRix.Automation.Runtime;
using RaltaRix.ComponentModel;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection;
using RaltaRix.Serialization;
using RaltaRix.Serialization.CodeDom;
using RaltaRix.Services;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
namespace RaltaRix.Automation
{
    /// <summary>
    /// A LocalComponent or an InstanceUsage in the consumer solution.
    /// </summary>
    [Serializable]
    [Resettable(false)]
    [ObjectExplorer(false)]
    [PropertyViewer(false)]
    [Scope(ConnectableScope.Global, true)]
    [RecreateOnUndo(true)]
    [ConnectableDesignInfo("RaltaRix.Automation.Design.ConnectableHostDesignInfo", "RaltaRix.Automation.Design")]
    [ToolboxItem(false)]
    public abstract class ConnectableHost : BaseConnectable, IConnectableHost, IDeserializationCallback, IFittingProvider, IDynamicMemberProvider, IDynamicPropertyHandler, IPostDeserialization
    {
        #region Fields
        /// <summary>
        /// Raised by BeginUpdateFittings and cleared by EndUpdateFittings; both only set this flag.
        /// </summary>
        private bool mUpdatingFittings;
        /// <summary>
        /// Backing value for ComponentName. Initialize overwrites it with BaseInstanceName for
        /// valid hosts, and the ComponentName getter may shorten it in place.
        /// </summary>
        protected string mComponentName;
        /// <summary>
        /// Resolved lazily by UpdateInstanceType through the InstanceType getter. It is cleared
        /// when InstanceUniqueId changes and on Dispose, so the next read resolves the type again.
        /// </summary>
        protected Type mInstanceType;
        /// <summary>
        /// Set once InitializePushPlan has filled mConnectedOutputNames and OutputLinksToPush.
        /// Later calls return at once, so the plan reflects the output links present at its first
        /// use.
        /// </summary>
        protected bool mPushPlanInited;
        /// <summary>
        /// Out-of-scope result computed once in Initialize. IsOutOfScope() returns it after
        /// initialization, and GetWorkingInstance throws when it is true.
        /// </summary>
        protected bool mOutOfScope;
        protected bool mExceptionsHandled;
        protected Automator mAutomator;
        /// <summary>
        /// Backing field for PrototypeHost. It is read only when the host is sited by a
        /// LocalComponentSite; otherwise the host serves as its own prototype.
        /// </summary>
        protected ConnectableHost mPrototypeHost;
        /// <summary>
        /// Incoming property links split by PrimeInputLinkArrays. Ordinary data links go here;
        /// links whose target member begins with the smart-key or tokenized-key prefix go to the
        /// next two arrays. A null value means the split has not been done yet.
        /// </summary>
        protected PropertyLink[] mDataInputLinks;
        protected PropertyLink[] mSmartKeyLinks;
        protected PropertyLink[] mTokenizedKeyLinks;
        /// <summary>
        /// Members resolved from mMemberPrototypes by RestoreMembers, or supplied by
        /// PrimeInstanceInfo and ReplaceMemberInfos. MemberInfo returns entry 0.
        /// </summary>
        protected MemberInfo[] mMemberInfos;
        protected IServiceProvider mServiceProvider;
        /// <summary>
        /// Whether the clone context root can be cloned, as set by PrimeCloneContextInfo at run
        /// time. It becomes false when the context component cannot be found, and then
        /// GetWorkingInstance uses the base instance instead of a clone.
        /// </summary>
        protected bool mCanClone;
        /// <summary>
        /// Distinct source member names of the outgoing property links, collected by
        /// InitializePushPlan.
        /// </summary>
        protected string[] mConnectedOutputNames;
        protected PropertyLink[] mOutputLinksToPush;
        protected DynamicMemberCollection mDynamicMembers;
        /// <summary>
        /// Backing field for Contextless. When true, GetWorkingInstance takes the prototype's key
        /// for the clone context instead of requiring a key pushed upstream into the key container.
        /// </summary>
        protected bool mContextless;
        /// <summary>
        /// Decision links grouped first by the output member they test, then by decision value, or
        /// by a source component's full name for multi-source events. It stays null until
        /// AddDecisionLink is first called, and readers check for null before use.
        /// </summary>
        protected Dictionary<string, Dictionary<string, ArrayList>> mDecisionLinksFromMemberName;
        /// <summary>
        /// Cached in Initialize from the service provider rather than looked up through the Site on
        /// each use.
        /// </summary>
        protected IRuntimeStatusService mRuntimeStatusService;
        /// <summary>
        /// Parent host. It is filled lazily from ParentUniqueId through the component index
        /// service, or set directly by SetParent.
        /// </summary>
        protected IConnectableHost mParentConnectableHost;
        /// <summary>
        /// Cached results of the static IsHostingService check, computed once in Initialize and
        /// returned by the instance overloads afterwards.
        /// </summary>
        private bool mIsHostingService;
        private object mHostedService;
        protected string mInstanceTypeName = string.Empty;
        protected string mSubProperty = string.Empty;
        /// <summary>
        /// An empty identity marks a static member (see IsStaticMember). A change made through
        /// InstanceUniqueId also clears the cached instance type.
        /// </summary>
        protected ComponentIdentity mInstanceUniqueId = ComponentIdentity.Empty;
        protected FittingCollection mHeaderFittings = new FittingCollection(FittingGroup.Header);
        protected FittingCollection mBodyFittings = new FittingCollection(FittingGroup.Body);
        protected LinkCollection mInputLinks = new LinkCollection();
        protected LinkCollection mOutputLinks = new LinkCollection();
        protected string mDisplayName = string.Empty;
        /// <summary>
        /// True by default. InitializePushPlan pushes values only to targets whose
        /// RequiresExecution is false and that will not execute.
        /// </summary>
        protected bool mRequiresExecution = true;
        protected MemberPrototypeCollection mMemberPrototypes = new MemberPrototypeCollection();
        protected ComponentIdentity mCloneContextId = ComponentIdentity.Empty;
        /// <summary>
        /// Clone context ids of enclosing contexts. Together with mCloneContextId they form the
        /// list, innermost first, that GenerateKeyInfos builds KeyInfos from.
        /// </summary>
        protected ComponentIdentity[] mParentContextIds = new ComponentIdentity[0];
        /// <summary>
        /// Key information ordered from the host's own clone context outward. UpdateKeyContainer
        /// walks it from the last entry back to entry 0.
        /// </summary>
        protected KeyInfoCollection mKeyInfos = new KeyInfoCollection();
        /// <summary>
        /// Maps a clone context id to the smart key object that PrimeCloneContextInfo created for
        /// it. Smart-key dynamic property sets write into these objects, and UpdateKeyContainer
        /// reads them as clone keys. The table also serves as the outer lock in UpdateKeyContainer.
        /// </summary>
        protected Hashtable mSmartKeyObjectFromContext = new Hashtable();
        /// <summary>
        /// Values of tokenized-key dynamic properties, keyed by their full built property name.
        /// HandleTokenizedKeyPropertySet writes them, and UpdateKeyContainer reads them when it
        /// builds a TokenizedKeyInfo.
        /// </summary>
        protected Dictionary<string, string> mTokenValueFromPropName = new Dictionary<string, string>();
        /// <summary>
        /// Output values by member name. GetCachedOutput hands out copies, and a child host reads
        /// its parent's entry for ParentMemberName when it walks a sub-property.
        /// </summary>
        protected Dictionary<string, object> mResultByMemberName = new Dictionary<string, object>();
        /// <summary>
        /// Child hosts registered under the parent member they hang from; one member name can carry
        /// several children.
        /// </summary>
        protected Dictionary<string, List<IConnectableHost>> mChildHostsByMemberName = new Dictionary<string, List<IConnectableHost>>();
        #endregion

        #region Abstract Members
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public abstract void PostContainerAdd();

        /// <summary>
        /// PushValues and GetDecisionLinksToFire call this to read an output member's current value
        /// during a run.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public abstract object GetDataValue(string outputName, ExecutionEventArgs executionArgs);

        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public abstract object GetDataValue(string outputName, ExecutionEventArgs executionArgs, bool watchEvaluation);

        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public abstract void SetDataValue(string inputName, object value, ExecutionEventArgs executionArgs);
        #endregion

        /// <summary>
        /// The runtime links that are connected to this host when it first executes.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public List<RuntimeLink> RuntimeLinks { get; } = new List<RuntimeLink>();

        #region Events
        #region ExceptionThrown
        /// <summary>
        /// Event that is fired when an exception is thrown.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public event ExecutionEventHandler ExceptionThrown;
        #endregion
        #region FittingsChanged
        /// <summary>
        /// Raised by FireFittingsChanged, which catches and reports any exception a handler throws.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public event EventHandler FittingsChanged;
        #endregion
        #region FittingRenamed
        /// <summary>
        /// Raised by FireFittingRenamed with the fitting and its old and new names; handler
        /// exceptions are caught and reported there.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public event FittingRenameEventHandler FittingRenamed;
        #endregion
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectableHost"/> class.
        /// </summary>
        public ConnectableHost()
        {
            // Creates the components container that Dispose later disposes.
            InitializeComponent();
            // Dynamic members are bound to this host. Smart-key and tokenized-key properties are
            // added to and removed from this collection by SetKeyInfos and
            // ClearTokenizedKeyProperties.
            mDynamicMembers = new DynamicMemberCollection(this);
        }

        #endregion

        #region Destructors

        /// <summary>
        /// Releases the unmanaged resources used by the <see cref="T:System.ComponentModel.Component"></see> and optionally releases the managed resources.
        /// </summary>
        /// <param name="disposing">
        /// true to release both managed and unmanaged resources; false to
        /// release only unmanaged resources.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            // Managed cleanup runs only when disposing. Event handlers and the parent's child
            // entry are removed first, while links, site and parent are still reachable; then the
            // fittings are disposed and the fields cleared.
            if (disposing)
            {
                // Remove all event handlers
                if (Site != null && !Site.DesignMode && Automator != null)
                {
                    // At run time only, and only while sited, this host is removed from the
                    // handler list of each outgoing event link that the automator reports for it.
                    foreach (EventLink outputEventLink in Automator.GetOutputEventLinks(this))
                    {
                        outputEventLink.RemoveHandler(this);
                    }
                } 

                // Remove this host from it's parent
                if (ParentConnectableHost != null)
                {
                    // Removes this host from every member list of the parent, so the parent's
                    // GetChildHosts stops returning it.
                    ParentConnectableHost.RemoveChild(this);
                }

                // Dispose the Header Fittings
                if (HeaderFittings != null)
                {
                    foreach (BaseFitting fitting in HeaderFittings)
                    {
                        // Each header fitting is disposed before the collection reference is
                        // dropped below.
                        fitting.Dispose();
                    }
                }

                // Dispose the Body Fittings
                if (BodyFittings != null)
                {
                    foreach (BaseFitting fitting in BodyFittings)
                    {
                        fitting.Dispose();
                    }
                }

                // After these assignments, HeaderFittings, BodyFittings, InputLinks, OutputLinks,
                // MemberPrototypes and MemberInfos return null, and the Automator field is
                // cleared.
                mHeaderFittings = null;
                mBodyFittings = null;
                mInputLinks = null;
                mOutputLinks = null;
                mMemberPrototypes = null;
                mInstanceType = null;
                mMemberInfos = null;
                mServiceProvider = null;
                mAutomator = null;
                if (components != null)
                {
                    components.Dispose();
                }
            }

            // The base class disposal runs in both the disposing and the finalizer path.
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

#endregion

        #region Properties

        /// <summary>
        /// Set by PrimeCloneContextInfo at the end of its first full pass, so that clone context
        /// data is computed only once.
        /// </summary>
        protected bool CloneContextInfoSet { get; set; }

        protected IServiceProvider ServiceProvider
        {
            get { return mServiceProvider; }
        }

        /// <summary>
        /// Looked up from the site on every read, and null when the host is not sited.
        /// UpdateKeyContainer and GetWorkingInstance dereference it without a check.
        /// </summary>
        protected IClonedInstanceBroker ClonedInstanceBroker
        {
            get
            {
                if (Site != null)
                {
                    return Site.GetService(typeof(IClonedInstanceBroker)) as IClonedInstanceBroker;
                }
                return null;
            }
        }

        /// <summary>
        /// Gets whether or not the ConnectableHost is in a valid state.
        /// </summary>
        /// <value></value>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsValid
        {
            // Runs the full Validate check on every read and discards its error text. That
            // includes scope, binding and project checks.
            get
            {
                string errorMessage;
                bool result = Validate(this, out errorMessage);
                return result;
            }
        }

        /// <summary>
        /// Gets whether or not the ConnectableHost is a placeholder.
        /// </summary>
        /// <value></value>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsPlaceholder
        {
            // Decided from InstanceUniqueId alone, through ExtendedProperty.
            get { return ExtendedProperty.IsPlaceholderUniqueId(InstanceUniqueId); }
        }

        /// <summary>
        /// When set, GetBaseInstance and GetInstance return null without looking up the instance.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false)]
        public bool IsNonInstantiatedPlaceholder { get; set; }

        /// <summary>
        /// Does nothing here; subclasses override it to clear their own parameter defaults.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public virtual void ClearControlBoundParameterDefaults()
        {
        }

        /// <summary>
        /// Gets whether or not the ConnectableHost is deprecated.
        /// </summary>
        /// <value></value>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsDeprecated
        {
            // Decided from this host's own UniqueId, unlike IsPlaceholder, which tests
            // InstanceUniqueId.
            get { return ExtendedProperty.IsDeprecatedUniqueId(UniqueId); }
        }

        /// <summary>
        /// Set by Restore when the instance is not found locally at run time. When present, it
        /// stands for the instance in GetInstance, GetWorkingInstance, BoundToInstance and
        /// GetMatchingMember.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Torrovio.Shared.Remoting.Common.IProxyObject ContextProxy { get; protected set; }

        /// <summary>
        /// Fixup moves it from NotStarted to InProgress and then to Complete. At run time,
        /// GetBaseInstance returns null while the status is still NotStarted.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FixupStatus FixupStatus { get; set; }

        /// <summary>
        /// Set by the first Initialize call. Afterwards, IsHostingService and IsOutOfScope return
        /// cached values, SubProperty changes recompute the instance type, and the deserialization
        /// callbacks return early.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false)]
        public bool Initialized { get; protected set; }

        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false)]
        public Automator Automator
        {
            // Found through the design hierarchy on every read, not from the cached mAutomator
            // field.
            get { return HierarchyHelper.GetDesignComponentForInstance(this) as Automator; }
        }

        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), CodeDomSerializable(false)]
        public PropertyLink[] OutputLinksToPush
        {
            // Filled by InitializePushPlan with the outgoing property links whose targets will not
            // run on their own.
            get { return mOutputLinksToPush; }
            set { mOutputLinksToPush = value; }
        }

        /// <summary>
        /// Gets the cloned host.
        /// <remarks>The Prototype for a host is the host instance whose owner MethodGroup is the parent to all clones.</remarks>
        /// </summary>
        /// <value>The prototype.</value>
        [MemberVisibility(MemberVisibilityLevel.Internal), Browsable(false)]
        internal ConnectableHost PrototypeHost
        {
            get 
            {
                // A host that is not sited by a LocalComponentSite is its own prototype. A local
                // component returns whatever PrototypeHost was set to, which can be null.
                if(!(this.Site is LocalComponentSite))
                {
                    return this;
                }
                return mPrototypeHost; 
            }
            set { mPrototypeHost = value; }
        }

        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), ExtendedMetadata(true), CodeDomSerializable(false)]
        public virtual string CustomTitle { get; set; }

        private static readonly string mSmartKeyPropPrefix = "_SmartKey";
        private static readonly string mTokenizedKeyPropPrefix = "_TokenizedKey";

        /// <summary>
        /// Gets the name of the component.
        /// </summary>
        /// <value>The name of the component.</value>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), ExtendedMetadata(true), CodeDomSerializable(false)]
        public virtual string ComponentName
        {
            get
            {
                if (mInstanceType == null || mInstanceType.Name != mComponentName)
                {
                    return mComponentName;
                }

                // An empty or null name is returned as is, before any character indexing is done.
                if ((string.IsNullOrEmpty(mComponentName)))
                {
                    return mComponentName;
                }

                if (mInstanceType.IsInterface)
                {
                    if (mComponentName[0].Equals('I'))
                    {
                        mComponentName = mComponentName.Substring(1);
                    }
                }

                // The suffix test uses the instance type's name, not the current field value. The
                // seven characters removed are the length of "Service".
                if (mInstanceType.Name.EndsWith("Service", StringComparison.OrdinalIgnoreCase))
                {
                    mComponentName = mComponentName.Substring(0, mComponentName.Length - 7);
                }
                return mComponentName;
            }
            set
            {
                // A null assignment is ignored, so the previous name is kept.
                if (value == null)
                {
                    return;
                } 
                mComponentName = value;
            }
        }

        /// <summary>
        /// Gets the member details.
        /// </summary>
        /// <value>The member details.</value>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), ExtendedMetadata(true), CodeDomSerializable(false)]
        public virtual string MemberDetails
        {
            get
            {
                string memberNameString = string.Empty;

                // Gives an empty string when there is no member; otherwise a dot followed by the
                // member's display name. ToString appends this to InstanceName.
                if (MemberInfo != null)
                {
                    memberNameString = "." + HierarchyHelper.GetMemberDisplayName(MemberInfo);
                }
                return memberNameString;
            }
            set { /*Not used*/ }
        }

        /// <summary>
        /// Whether or not this ConnectableHost will always be considered bound to context
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool Contextless
        {
            get { return mContextless; }
            set { mContextless = value; }
        }

        /// <summary>
        /// Will this ConnectableHost be executed due to an upstream link it has.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool WillExecute
        {
            get
            {
                // Connects runtime links first, because they add event links to InputLinks;
                // checking before that could miss an upstream event link.
                if (!RuntimeLinksConnected)
                {
                    ConnectRuntimeLinks(this);
                }

                // The host will run if at least one input link is an event link; property links
                // alone do not trigger execution.
                foreach (BaseLink link in InputLinks)
                {
                    if (link is EventLink)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Key that was used to find the correct host in the contextual tree.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ComponentIdentity CloneContextId
        {
            // Filled by PrimeCloneContextInfo from the base instance's hierarchy. It stays empty
            // for static members and for hosts outside any clone context.
            get { return mCloneContextId; }
        }

        /// <summary>
        /// The clone context id's that are registered with this component higher up the context tree.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public ComponentIdentity[] ParentContextIds
        {
            get { return mParentContextIds; }
        }

        /// <summary>
        /// The Type.FullName of the Instance type.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), ExtendedMetadata(true)]
        public string InstanceTypeName
        {
            // With a resolved type, the name is read from that type: the assembly-qualified name
            // when SerializeFullTypeNameAttribute asks for it, otherwise the full name. Without a
            // resolved type, the stored string is returned. The setter only stores the string and
            // does not clear the resolved type.
            get
            {
                if (mInstanceType != null)
                {
                    SerializeFullTypeNameAttribute attrib =
                        Attribute.GetCustomAttribute(mInstanceType,
                                                     typeof (SerializeFullTypeNameAttribute), true) as
                        SerializeFullTypeNameAttribute;
                    if (attrib != null && attrib.FullTypeName)
                    {
                        return mInstanceType.AssemblyQualifiedName;
                    }
                    return mInstanceType.FullName;
                }
                return mInstanceTypeName;
            }
            set { mInstanceTypeName = value; }
        }

        /// <summary>
        /// Does this component require execution?  This property is used internally.
        /// </summary>
        /// <value>Whether the component requires execution.</value>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool RequiresExecution
        {
            get { return mRequiresExecution; }
            set { mRequiresExecution = value; }
        }

        /// <summary>
        /// Gets the sub-property.  A sub-property represents a nested property on a member.  
        /// Separator list is '.'.  
        /// </summary>
        /// <value>The sub-property.</value>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), DefaultValue("")]
        public string SubProperty
        {
            get { return mSubProperty; }
            set
            {
                // The new path is stored first. Before initialization, resolving the type is
                // deferred to the next InstanceType read or to OnDeserializationComplete; after
                // initialization, the type is walked again at once.
                mSubProperty = value;

                if (Initialized)
                {
                    UpdateInstanceType();
                }
            }
        }

        /// <summary>
        /// Gets or sets the site of the component.
        /// </summary>
        /// <value></value>
        /// <returns>
        /// The <see cref="T:System.ComponentModel.ISite"></see> object associated with the component; or null, if the component does not have a site.
        /// </returns>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public override ISite Site
        {
            get { return base.Site; }
            set
            {
                // Only a change from a site to no site is examined. While an undo is in progress
                // on the current site, the null assignment is ignored, so the host keeps its site
                // until the undo puts it back.
                if (base.Site != null && value == null)
                {
                    // When the ConnectableHost is removed, it sets the Site to null.  
                    // This can happen in the middle of an 'Undo'.  
                    // This ConnectableHost stays around waiting for the undo to complete when it can then set it's Site back again.
                    ISite site = base.Site;
                    if (UndoMonitor.UndoInProgress(site))
                    {
                        return;
                    }
                }
                base.Site = value;
            }
        }

        /// <summary>
        /// The unique Id of the proxy on the consumer machine.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public ComponentIdentity UniqueId
        {
            // Read from the extended properties and Empty when none is stored. IsDeprecated and
            // IsOutOfScope rely on this identity, while instance lookups use InstanceUniqueId.
            get { return (ComponentIdentity) ExtendedProperty.GetValue(this, ExtendedProperty.UniqueId, ComponentIdentity.Empty); }
        }

        /// <summary>
        /// The unique Id that identifies this instance.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), ExtendedMetadata(true)]
        public virtual ComponentIdentity InstanceUniqueId
        {
            get { return mInstanceUniqueId; }
            set
            {
                // Assigning the same identity does nothing, which avoids change notifications and
                // a needless clear of the instance type.
                if (mInstanceUniqueId != value)
                {
                    ComponentIdentity oldValue = mInstanceUniqueId;
                    mInstanceUniqueId = value;

                    // Don't fire OnComponentChanged if we are simply restoring
                    if (Site != null && !ComponentIdentity.IsNullOrEmpty(oldValue))
                    {
                        IComponentChangeService changeService = Site.GetService<IComponentChangeService>(false);
                        if (changeService != null)
                        {
                            PropertyDescriptor instanceUniqueIdPropDesc = TypeDescriptor.GetProperties(this)["InstanceUniqueId"];
                            changeService.OnComponentChanging(this, instanceUniqueIdPropDesc);
                            // Changing and Changed are raised as a pair so the designer can record
                            // the old and new identity, for example for undo.
                            changeService.OnComponentChanged(this, instanceUniqueIdPropDesc, oldValue, mInstanceUniqueId);
                        }
                    }
                    // Forces the next InstanceType read to resolve the type from the new identity.
                    mInstanceType = null;
                }
            }
        }

        /// <summary>
        /// Gets the key info for this specific component.
        /// </summary>
        /// <value>The key info.</value>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public virtual KeyInfoCollection KeyInfos
        {
            get { return mKeyInfos; }
            set { mKeyInfos = value; }
        }

        /// <summary>
        /// Gets the member prototypes.
        /// </summary>
        /// <value>The member prototypes.</value>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), ExtendedMetadata(true)]
        public virtual MemberPrototypeCollection MemberPrototypes
        {
            get { return mMemberPrototypes; }
            set { mMemberPrototypes = value; }
        }

        /// <summary>
        /// Gets the header fittings.  These controls typically define properties or events on the component.
        /// </summary>
        /// <value>The header fittings.</value>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false)]
        public virtual FittingCollection HeaderFittings
        {
            get { return mHeaderFittings; }
        }

        /// <summary>
        /// Gets the body fittings.  These controls represent operations that the host can perform.
        /// </summary>
        /// <value>The body fittings.</value>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false)]
        public virtual FittingCollection BodyFittings
        {
            get { return mBodyFittings; }
        }

        /// <summary>
        /// Gets the member info.
        /// </summary>
        /// <value>The member info.</value>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false)]
        public virtual MemberInfo[] MemberInfos
        {
            get { return mMemberInfos; }
        }

        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false)]
        public bool ExceptionsHandled
        {
            get { return mExceptionsHandled; }
            set { mExceptionsHandled = value; }
        }

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The type always equal to instance type.  Should this be called something different?</value>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false)]
        public virtual Type InstanceType
        {
            get
            {
                // Resolved lazily on first read. If UpdateInstanceType cannot find a type, the
                // field stays null and the next read tries again.
                if (mInstanceType == null)
                {
                    UpdateInstanceType();
                }
                return mInstanceType;
            }
        }

        /// <summary>
        /// Gets the member info.
        /// </summary>
        /// <value>The member info.</value>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual MemberInfo MemberInfo
        {
            get
            {
                MemberInfo[] memberInfos = MemberInfos;
                // Null when no members are set or the array is empty; otherwise entry 0 is
                // returned.
                if (memberInfos == null || memberInfos.Length == 0)
                {
                    return null;
                }
                return memberInfos[0];
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false)]
        public MemberTypes? EffectiveMemberType
        {
            get
            {
                // Uses the resolved member's kind when it exists. For placeholders, which have no
                // resolved member, the first stored prototype's member type is used instead.
                MemberTypes? retValue = MemberInfo?.MemberType;
                if (!retValue.HasValue && IsPlaceholder && MemberPrototypes != null && MemberPrototypes.Length > 0)
                {
                    retValue = MemberPrototypes[0].MemberType;
                }
                return retValue;
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false)]
        public string BaseInstanceName
        {
            get
            {
                string name;
                // A static member has no instance, so it is named after its type: the short type
                // name when a service is hosted, otherwise InstanceTypeName.
                if (IsStaticMember)
                {
                    name = this.IsHostingService() ? InstanceType.Name : InstanceTypeName;
                    return name;
                }

                IComponent baseInstance = GetBaseInstance(this, null);
                if (baseInstance == null)
                {
                    // With no instance found, a placeholder with a non-blank CustomTitle shows
                    // that title; every other case shows the literal text <No Instance>.
                    name = IsPlaceholder && !string.IsNullOrWhiteSpace(CustomTitle) ? CustomTitle : "<No Instance>";
                }
                else
                {
                    name = HierarchyHelper.GetDisplayName(baseInstance);
                }
                return name;
            }
        }

        #region InstanceName
        /// <summary>
        /// Gets an informational name of the instance that is used in activity logging and messages to the user.
        /// InstanceName is not used in any resolution logic of the ConnectableHost and is allowed to change without breaking the ConnectableHost.
        /// </summary>
        /// <value>The name of the instance.</value>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false)]
        public override string InstanceName
        {
            get
            {
                // An unsited host has an empty instance name. A child host takes its name from its
                // parent rather than from its own base instance.
                if (Site == null)
                {
                    return string.Empty;
                }
                string name;
                if (ParentConnectableHost == null)
                {
                    name = BaseInstanceName;
                }
                else
                {
                    name = ParentConnectableHost.InstanceName;
                }

                // The sub-property path is appended, so a root host named Orders with SubProperty
                // Items.Count reports Orders.Items.Count.
                if (!string.IsNullOrEmpty(mSubProperty))
                {
                    name += "." + mSubProperty;
                }

                return name;
            }
        }
        #endregion

        #region DisplayName
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), ExtendedMetadata(true)]
        public override string DisplayName
        {
            get
            {
                // During build mode the display name is blank.
                if (ComponentSite.InBuildMode(this))
                {
                    return string.Empty;
                }

                //If we have an instance then display as InstanceName otherwise set to simple DisplayName defined by us.  This facilitates
                //generating ConnectableHosts that are not Sited and not Restored (i.e. in the MethodGroup Processing stage).
                if (GetInstance(null)!=null)
                {
                    // Any resolvable instance, including a hosted service, makes the display name
                    // equal to InstanceName; otherwise the value from SetDisplayName or Restore is
                    // used.
                    return InstanceName;
                }
                return mDisplayName;
            }
            set
            {
                //Intentionally empty.  
            }
        }
        #endregion

        /// <summary>
        /// Determines if a subproperty is being used
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false)]
        public bool UsesSubProperty
        {
            get
            {
                if (string.IsNullOrEmpty(mSubProperty))
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Determines if the workflowmember is static
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false)]
        public bool IsStaticMember { get { return InstanceUniqueId == ComponentIdentity.Empty; } }

        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false)]
        public virtual bool IsTypeProxy
        {
            get { return false; }
        }

        /// <summary>
        /// Property determines if the instance of this ConnectableHost is resolved.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false)]
        public virtual bool BoundToInstance
        {
            get
            {
                // Static, placeholder and deprecated hosts count as bound without any lookup, and
                // so does a host with a context proxy.
                if (IsStaticMember || IsPlaceholder || IsDeprecated)
                {
                    return true;
                }
                if (ContextProxy != null)
                {
                    return true;
                }
                // When no base instance is found, the host counts as bound only if it is a type
                // proxy, which is false unless a subclass overrides IsTypeProxy.
                IComponent baseInstance = GetBaseInstance(this, null);
                if(baseInstance == null)
                {
                    return IsTypeProxy;
                }

                //Can't use TypeProxy as place held.  Need UnresolvedComponent.
                if (Reflector.GetTypeFromInstance(baseInstance, false) == typeof(UnresolvedComponent))
                {
                    // An UnresolvedComponent occupies the identity's slot without being a real
                    // instance, so the host is not bound.
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Gets the links that are input to this host. 
        /// </summary>
        /// <value>The input links.</value>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false)]
        public LinkCollection InputLinks
        {
            get { return mInputLinks; }
        }

        /// <summary>
        /// Gets the links that output from this host.
        /// </summary>
        /// <value>The output links.</value>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false)]
        public LinkCollection OutputLinks
        {
            get { return mOutputLinks; }
        }

        /// <summary>
        /// Whether or not the runtime links have been connected.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool RuntimeLinksConnected { get; set; }

        /// <summary>
        /// Gets our parent host, if we have one.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IConnectableHost ParentConnectableHost
        {
            get
            {
                // The resolved parent is cached after the first lookup. When ParentUniqueId is
                // empty, there is no parent and nothing is cached.
                if (mParentConnectableHost != null)
                {
                    return mParentConnectableHost;
                }
                if (ComponentIdentity.IsNullOrEmpty(ParentUniqueId))
                {
                    return null;
                }
                // Uses a required service lookup on the site. A found instance that is not a
                // ConnectableHost yields null and is not cached, so later reads look it up again.
                IComponentIndexService idxSvc = Site.GetService<IComponentIndexService>(true);
                mParentConnectableHost = idxSvc.GetInstance(ParentUniqueId) as ConnectableHost;

                return mParentConnectableHost;
            }
            set { mParentConnectableHost = value; }
        }

        /// <summary>
        /// Gets our root host.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IConnectableHost RootConnectableHost
        {
            get
            {
                // Climbs parent links until a host without a parent is reached. For a chain C to B
                // to A, reading this on C returns A, and on a root host it returns the host
                // itself.
                IConnectableHost parent = this.ParentConnectableHost;
                IConnectableHost current = this;
                while (parent != null)
                {
                    current = parent;
                    parent = current.ParentConnectableHost;
                }

                return current;
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false)]
        public ComponentIdentity ParentUniqueId { get; set; }

        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false)]
        public string ParentTypeName { get; set; }

        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false)]
        public string ParentMemberName { get; set; }

        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false)]
        public MemberTypes? ParentMemberType { get; set; }

        [MemberVisibility(MemberVisibilityLevel.Protected), Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool ParentSupportsHiddenProxyChildren
        {
            get
            {
                // Without a parent the answer is false; otherwise it depends on whether the
                // parent's runtime class carries HiddenProxyChildrenAttribute.
                if (ParentConnectableHost == null)
                {
                    return false;
                }
                return ParentConnectableHost.GetType().GetCustomAttribute<HiddenProxyChildrenAttribute>() != null;
            }
        }

        #endregion

        #region Private Methods

        #region IsHostingService
        /// <summary>
        /// Decides whether the host stands for a service from its site rather than a component.
        /// Initialize caches the result, and the instance overloads use the cache once Initialized
        /// is set.
        /// </summary>
        private static bool IsHostingService(ConnectableHost connectableHost, out object serviceInstance)
        {
            serviceInstance = null;

            // Without an instance type, no service type can be derived.
            if (connectableHost.InstanceType == null)
            {
                return false;
            }

            IComponent baseInstance = GetBaseInstance(connectableHost, null);

            // A ConnectableHost cannot be a TypeProxy
            if (baseInstance is TypeProxy || baseInstance is ComponentTypeInfo)
            {
                return false;
            }

            Type serviceType;
            // The instance type must map to a service type, which is also the key used for the
            // site lookup below.
            if (!ServiceTypeHelper.IsServiceType(connectableHost.InstanceType, out serviceType))
            {
                return false;
            }
            serviceInstance = connectableHost.Site.GetService(serviceType);
            // At run time the service object must actually exist on the site. In design mode the
            // host counts as hosting even when the lookup returns null.
            if (!connectableHost.Site.DesignMode && serviceInstance == null)
            {
                return false;
            }

            return true;
        }
        #endregion

        #region PrimeCloneContextInfo
        /// <summary>
        /// Fills CloneContextId, ParentContextIds, KeyInfos, the smart key objects and mCanClone
        /// once per host. Initialize and, in design mode, OnDeserializationComplete call it, and
        /// CloneContextInfoSet stops repeat work.
        /// </summary>
        private static void PrimeCloneContextInfo(ConnectableHost connectableHost)
        {
            // A static member has no instance to place in a clone context, so nothing is set, and
            // CloneContextInfoSet stays false.
            if (connectableHost.IsStaticMember)
            {
                //Nothing to do with static members.
                return;
            }

            if (connectableHost.CloneContextInfoSet)
            {
                return;
            }

            // Both ids come from the base instance's position in the hierarchy. Each call to
            // GetBaseInstance repeats the lookup.
            connectableHost.mCloneContextId = HierarchyHelper.GetCloneContextId(GetBaseInstance(connectableHost, null));
            connectableHost.mParentContextIds = HierarchyHelper.GetParentCloneContextIds(GetBaseInstance(connectableHost, null));

            //If we are not cloneable then build a KeyInfo
            //NOTE: this condition is here since there could be cases where we already have KeyInfos for things that we are not
            // cloneable taking into account our declared ProvidesKeyAttributes.  One last check is made for empty KeyInfos below.
            if (connectableHost.CloneContextId != ComponentIdentity.Empty && connectableHost.KeyInfos.Count == 0)
            {
                // KeyInfos are generated only when the host is in a clone context and has none
                // yet, so stored KeyInfos are kept as they are.
                GenerateKeyInfos(connectableHost);
            }

            // Smart key objects and the cloneability check are needed only at run time.
            if (!connectableHost.DesignMode)
            {
                if (connectableHost.mCloneContextId != ComponentIdentity.Empty)
                {
                    ITypeResolutionService typeResService = null;
                    foreach (KeyInfo info in connectableHost.KeyInfos)
                    {
                        // Each smart KeyInfo gets a fresh key object, created from its type name
                        // through a parameterless constructor and stored under its clone context
                        // id. A duplicate id makes Hashtable.Add throw, and that error is wrapped
                        // in the ApplicationException below.
                        if (info.KeyType == CloneKeyType.Smart)
                        {
                            // The type resolution service is fetched only once a smart key is
                            // found, and then reused for later keys.
                            if (typeResService == null)
                            {
                                typeResService =
                                    connectableHost.Site.GetService(typeof (ITypeResolutionService)) as
                                    ITypeResolutionService;
                                if (typeResService == null)
                                {
                                    throw new NullReferenceException("Could not get reference to TypeResolutionService.");
                                }
                            }
                            // Passing true asks the service to throw when the key object type
                            // cannot be resolved.
                            Type keyObjectType = typeResService.GetType(info.KeyObjectTypeName, true);

                            try
                            {
                                object keyObject = Activator.CreateInstance(keyObjectType);
                                connectableHost.mSmartKeyObjectFromContext.Add(info.CloneContextId, keyObject);
                            }
                            catch (Exception ex)
                            {
                                string message = string.Format("Error creating KeyObject of Type: {0} for Key: {1}",
                                                               keyObjectType.FullName, info.KeyName);
                                message += Environment.NewLine + Environment.NewLine +
                                           "Make sure Type has a parameterless constructor.";
                                // The wrapper message names the key object type and the key, and
                                // adds a reminder about the parameterless constructor.
                                throw new ApplicationException(message, ex);
                            }
                        }
                    }
                } 

                if (connectableHost.CloneContextId != ComponentIdentity.Empty)
                {
                    // Cloning is allowed only when the context component can be found in the
                    // component index and is a cloneable root.
                    IComponent contextComponent = GetComponentIndexService(connectableHost).GetInstance(connectableHost.CloneContextId);
                    if (contextComponent == null)
                    {
                        //Host probably under JS control.
                        connectableHost.mCanClone = false;
                    }
                    else
                    {
                        connectableHost.mCanClone = HierarchyHelper.IsCloneableRoot(contextComponent);
                    }
                }
            }

            // Marks the work as done, so later calls return early even when KeyInfos stayed empty.
            connectableHost.CloneContextInfoSet = true;
        }
        #endregion

        #region PrimeInputLinkArrays
        /// <summary>
        /// Splits the prototype host's input links, not this host's own, into data, smart-key and
        /// tokenized-key arrays by the prefix of the target member name. PullData, PullSmartKeyData
        /// and PullTokenizedKeyData call it when their array is still null. Links that are not
        /// PropertyLinks are skipped.
        /// </summary>
        private static void PrimeInputLinkArrays(ConnectableHost connectableHost)
        {
            ArrayList regularInputLinks = new ArrayList();
            ArrayList smartKeyInputlinks = new ArrayList();
            ArrayList tokenizedKeyInputLinks = new ArrayList();

            if (connectableHost == null)
            {
                Diagnostic.TraceInfo(TraceCategory.MATCHING, connectableHost, "null");
            }
            if (connectableHost.PrototypeHost == null)
            {
                Diagnostic.TraceInfo(TraceCategory.MATCHING, connectableHost, "null");
            }
            if (connectableHost.PrototypeHost.InputLinks == null)
            {
                Diagnostic.TraceInfo(TraceCategory.MATCHING, connectableHost, "null");
            }

            foreach (BaseLink baseLink in connectableHost.PrototypeHost.InputLinks)
            {
                PropertyLink propLink = baseLink as PropertyLink;
                if (propLink == null)
                {
                    continue;
                }
                // Names built by BuildSmartKeyPropName and BuildTokenizedKeyPropName start with
                // these prefixes, such as _SmartKey%ctx%key%prop, and only those links are routed
                // to the key arrays.
                if (propLink.TargetMember.Name.StartsWith(mSmartKeyPropPrefix))
                {
                    smartKeyInputlinks.Add(baseLink);
                }
                else if (propLink.TargetMember.Name.StartsWith(mTokenizedKeyPropPrefix))
                {
                    tokenizedKeyInputLinks.Add(baseLink);
                }
                else
                {
                    regularInputLinks.Add(baseLink);
                }
            }

            // All three arrays are filled in one pass, so whichever caller triggers priming, the
            // other two arrays are ready as well.
            connectableHost.mDataInputLinks = (PropertyLink[]) regularInputLinks.ToArray(typeof (PropertyLink));
            connectableHost.mSmartKeyLinks = (PropertyLink[]) smartKeyInputlinks.ToArray(typeof (PropertyLink));
            connectableHost.mTokenizedKeyLinks = (PropertyLink[]) tokenizedKeyInputLinks.ToArray(typeof (PropertyLink));
        }
        #endregion

        #region GetSubPropertyInstance
        /// <summary>
        /// Walks the SubProperty path by reflection, from either the host's own instance or its
        /// parent's cached output, and returns the value at the end of the path. A missing property
        /// or a null value along the way throws, naming the partial path reached.
        /// </summary>
        private static object GetSubPropertyInstance(ConnectableHost connectableHost, object instance)
        {
            // A type proxy is replaced by the instance it proxies before the walk starts.
            if (instance is TypeProxy)
            {
                instance = ((TypeProxy) instance).GetInstance();
            }

            string[] subMemberInfoNames;
            int startIndex;
            string startName;
            if (connectableHost.ParentConnectableHost == null)
            {
                // A root host with no real instance, or with only type info, has nothing to walk,
                // so the result is null.
                if (instance == null || instance is ComponentTypeInfo)
                {
                    return null;
                }
                // A root host walks the whole path, starting at segment 0 and naming steps from
                // BaseInstanceName.
                subMemberInfoNames = connectableHost.SubProperty.Split('.');
                startIndex = 0;
                startName = connectableHost.BaseInstanceName;
            }
            else
            {
                // A child host ignores the instance it was given and starts from the parent's
                // cached result for ParentMemberName. When that result is missing, the child
                // returns null.
                IDictionary<string, object> memberOutputValues = connectableHost.ParentConnectableHost.GetCachedOutput();
                if (!memberOutputValues.ContainsKey(connectableHost.ParentMemberName))
                {
                    return null;
                }
                instance = memberOutputValues[connectableHost.ParentMemberName];

                // The starting segment depends on the parent's member kind; see
                // GetStartingSubMemberInfo.
                connectableHost.GetStartingSubMemberInfo(out subMemberInfoNames, out startIndex, out startName);
            }

            PropertyInfo previousPropInfo = null;
            // Each segment is resolved on the current value's runtime type. For SubProperty
            // Customer.Name, the value moves to instance.Customer and then to Customer.Name, while
            // startName grows to Base.Customer and then Base.Customer.Name for error messages.
            for (int i = startIndex; i < subMemberInfoNames.Length; i++)
            {
                startName = startName + "." + subMemberInfoNames[i];
                PropertyInfo propInfo = Reflector.GetProperty(subMemberInfoNames[i], instance);
                // COM objects may not expose their properties by reflection, so for child hosts
                // the property is looked up on the declared type instead.
                if (propInfo == null && instance.GetType().IsCOMObject && connectableHost.ParentConnectableHost != null)
                {
                    // On the first COM step no property info exists yet, so the declared type
                    // comes from the parent's member: a matching out parameter, the method's
                    // return type, or the matching property's type.
                    if (previousPropInfo == null)
                    {
                        Type t = null;
                        MemberTypes? parentMemberType = connectableHost.ParentConnectableHost.MemberInfo?.MemberType;
                        if (parentMemberType.HasValue)
                        {
                            switch (parentMemberType.GetValueOrDefault())
                            {
                                case MemberTypes.Method:
                                    MethodInfo parentMethod = (MethodInfo)connectableHost.ParentConnectableHost.MemberInfo;
                                    ParameterInfo[] parameters = parentMethod.GetParameters();
                                    foreach (ParameterInfo parameter in parameters)
                                    {
                                        // The out parameter must share its name with the previous
                                        // path segment. When none matches, the method's return
                                        // type is used.
                                        if (parameter.IsOut && parameter.Name == subMemberInfoNames[i - 1])
                                        {
                                            t = parameter.ParameterType;
                                            break;
                                        }
                                    }

                                    if (t != null)
                                    {
                                        break;
                                    }

                                    t = parentMethod.ReturnType;
                                    break;
                                case MemberTypes.Property:
                                    // The parent's members are assumed to be properties here, and
                                    // the one named like the previous segment supplies the type.
                                    foreach (MemberInfo member in connectableHost.ParentConnectableHost.MemberInfos)
                                    {
                                        PropertyInfo parentProp = (PropertyInfo)member;
                                        if (parentProp.Name == subMemberInfoNames[i - 1])
                                        {
                                            t = parentProp.PropertyType;
                                            break;
                                        }
                                    }

                                    break;
                            }
                        }

                        if (t != null)
                        {
                            propInfo = t.GetProperty(subMemberInfoNames[i]);
                        }
                    }
                    else
                    {
                        // Later COM steps take the type from the previous step's property type.
                        propInfo = previousPropInfo.PropertyType.GetProperty(subMemberInfoNames[i]);
                    }
                }
                // Recorded before the null check, so the next COM step can continue from this
                // property's type.
                previousPropInfo = propInfo;
                if (propInfo == null)
                {
                    string message =
                        $"Could not get PropertyInfo for Property: {startName} on Instance: {connectableHost.mInstanceUniqueId}";
                    throw new BaseApplicationException(message);
                }
                // SafeInvokeHelper reads the value. A null result ends the walk with an exception,
                // because later segments cannot be resolved on null.
                instance = SafeInvokeHelper.GetPropertyValue(instance, propInfo);
                if (instance == null)
                {
                    string message =
                        $"Property: {startName} on Instance: {connectableHost.mInstanceUniqueId} is null.";
                    throw new BaseApplicationException(message);
                }
            }
            return instance;
        }
        #endregion

        /// <summary>
        /// Looks up a component by identity, preferring the project-specific index at run time. The
        /// project is taken from the automator's dependency whose Id equals the parent part of the
        /// host's InstanceUniqueId. It throws when the host has no automator.
        /// </summary>
        protected static IComponent GetInstanceFromProjectSpecificDictionary(IConnectableHost connectableHost, ComponentIdentity compId)
        {
            if (connectableHost.Automator == null)
            {
                Diagnostic.TraceError(TraceCategory.AUTOMATION, "Failed to get project specific component instance due to null Automator");
                throw new BaseApplicationException($"Could not get instance for ConnectableHost with ComponentIdentity '{compId}'.");
            }

            // When no dependency matches, or it has no ProjectId, projectId stays null and the
            // plain lookup below is used.
            DesignComponentDependency projDep = connectableHost.Automator.ComponentInfo.Dependencies.FirstOrDefault(ci => ci.Id == connectableHost.InstanceUniqueId?.ParentId);
            string projectId = projDep?.ProjectId?.ToString();
            IComponentIndexService idxSvc = connectableHost.Site.GetService<IComponentIndexService>(true);
            // In design mode, or without a project id, the identity is looked up in the shared
            // index.
            if (!connectableHost.Site.DesignMode && projectId != null)
            {
                return idxSvc.GetInstance(projectId, compId);
            }
            return idxSvc.GetInstance(compId);
        }

        #region GetMemberInfos
        /// <summary>
        /// Finds candidate members by name, kind and flags, from the most specific source
        /// available: a script type, a placeholder's instance, the instance type, or the live
        /// instance. GetMatchingMember then picks one by prototype.
        /// </summary>
        private static MemberInfo[] GetMemberForInstance(ConnectableHost connectableHost, string memberName, MemberTypes memberType, MemberFlags memberFlags)
        {
            List<MemberInfo> infos = new List<MemberInfo>();
            IMemberService memberService = connectableHost.Site.GetService<IMemberService>(true);
            // Need to handle special cases where the connectableHost is really a Torrovio Script
            if (typeof(Torrovio.RaltaRix.Services.IScriptComponent).IsAssignableFrom(connectableHost.InstanceType))
            {
                // Script hosts take their members from the script type loaded under the instance's
                // identity, and the memberFlags argument is not applied here.
                Torrovio.RaltaRix.Services.IScriptTypeLoader loader = connectableHost.Site.GetService<Torrovio.RaltaRix.Services.IScriptTypeLoader>(true);
                Type scriptType = loader.GetScriptType(connectableHost.InstanceUniqueId.ToString(), true);
                infos.AddRange(memberService.GetMember(memberName, memberType, scriptType));
                return infos.ToArray();
            }
            // Need to handle the case where there is no instance due to the fact that 
            // this ConnectableHost is a placeholder that has been converted to a dynamic method call
            else if(connectableHost.IsPlaceholder)
            {
                // If a StaticMethod call, then fall into the GetInstance() check
                IComponent baseInstance = GetBaseInstance(connectableHost, null);
                if (baseInstance != null)
                {
                    return memberService.GetMembers(baseInstance).ToArray();
                }
            }
            // Members come from the type for static members, for sub-property hosts whose parent
            // has no hidden proxy children, for hosts with no instance and for context-proxied
            // hosts. Only an ordinary live instance is inspected directly. With no type either,
            // the result is empty.
            if ((connectableHost.IsStaticMember || (connectableHost.UsesSubProperty && !connectableHost.ParentSupportsHiddenProxyChildren)) || (connectableHost.GetInstance(null) == null || connectableHost.ContextProxy != null))
            {
                if (connectableHost.InstanceType != null)
                {
                    infos.AddRange(memberService.GetMember(memberName, memberType, connectableHost.InstanceType, memberFlags));
                }
            }
            else
            {
                infos.AddRange(memberService.GetMember(memberName, memberType, connectableHost.GetInstance(null), memberFlags));
            }
            return infos.ToArray();
        }
        #endregion

        #region GetComponentIndexService
        /// <summary>
        /// Returns null when the service is missing; use the overload with throwError set to true
        /// to get a ConnectableException instead.
        /// </summary>
        protected static IComponentIndexService GetComponentIndexService(ConnectableHost connectableHost)
        {
            return GetComponentIndexService(connectableHost, false);
        }

        protected static IComponentIndexService GetComponentIndexService(ConnectableHost connectableHost, bool throwError)
        {
            IComponentIndexService svc = connectableHost.Site.GetService(typeof(IComponentIndexService)) as IComponentIndexService;
            if (svc == null && throwError)
            {
                throw new ConnectableException(connectableHost,
                                               "Unable to get reference to ComponentIndexService.");
            }
            return svc;
        }
        #endregion

        #region GetSmartKeyPropertyInfo
        /// <summary>
        /// Resolves a smart-key dynamic property name to the key object and the property to set on
        /// it. The name is split on '%' into exactly four parts: prefix, clone context id, key name
        /// and property name. For _SmartKey%ctx%Customer%Id, the object is looked up under ctx and
        /// the property is Id.
        /// </summary>
        private static void GetSmartKeyPropertyInfo(ConnectableHost connectableHost, string smartKeyPropName,
                                                    out object smartKeyObject, out PropertyInfo propInfo)
        {
            string[] parts = smartKeyPropName.Split("%".ToCharArray());
            // Any '%' inside the id or the names gives a different part count and ends with an
            // exception.
            if (parts.Length != 4)
            {
                throw
                    new ApplicationException(
                        string.Format("SmartKey dynamic property name: {0} is not in expected format.", smartKeyPropName));
            }
            ComponentIdentity cloneContextId = new ComponentIdentity(parts[1]);
            string propName = parts[3];

            // The key object must have been created by PrimeCloneContextInfo for this context; a
            // missing entry gives null and throws.
            smartKeyObject = connectableHost.mSmartKeyObjectFromContext[cloneContextId];
            if (smartKeyObject == null)
            {
                throw new NullReferenceException("Could not find SmartKey object for property: " + smartKeyPropName);
            }
            propInfo = smartKeyObject.GetType().GetProperty(propName);
            if (propInfo == null)
            {
                const string message = "Could not find property: {0} for SmartKey Object Type: {1}";
                throw new NullReferenceException(string.Format(message, propName, smartKeyObject.GetType()));
            }
        }
        #endregion

        #region VerifyCanDoWork
        /// <summary>
        /// Throws when the host cannot run, naming the first reason found in the order deprecated,
        /// out of scope, invalid, then placeholder. PushValues calls it on each target and PullData
        /// calls it on each source.
        /// </summary>
        protected static void VerifyCanDoWork(IConnectableHost connectableHost)
        {
            bool bCanDoWork = true;
            string message = string.Empty;

            if (connectableHost.IsDeprecated)
            {
                bCanDoWork = false;
                message = "Deprecated";
            }
            else if (connectableHost.IsOutOfScope())
            {
                bCanDoWork = false;
                message = "Restricted";
            }
            else if (!connectableHost.IsValid)
            {
                bCanDoWork = false;
                message = "Invalid";
            }
            else if (connectableHost.IsPlaceholder)
            {
                bCanDoWork = false;
                message = "Placeholder";
            }

            if (!bCanDoWork)
            {
                // The message also reads MemberInfo's name and kind, so it expects the host to
                // have a resolved member.
                string error = "Error type: " + message + " component. ";
                error += $"ID: {connectableHost.InstanceUniqueId}, Name: {connectableHost.ComponentName}, ";
                error += $"Member Name: {connectableHost.MemberInfo.Name}, Member Type: {connectableHost.MemberInfo.MemberType}, ";
                error += $"Connectable Host: {connectableHost.UniqueId}.";
                throw new ApplicationException(error);
            }
        }
        #endregion

        #region ConnectRuntimeLinks
        /// <summary>
        /// Turns the host's RuntimeLinks into real automator links, once, at run time. Placeholder
        /// identities on both ends are swapped for their recorded replacements, the host is
        /// restored when an end changed, and each new link is added to the automator and to both
        /// hosts' link collections.
        /// </summary>
        protected internal static void ConnectRuntimeLinks(ConnectableHost connectableHost)
        {
            if (connectableHost.Site.DesignMode)
            {
                return;
            }

            // An empty list returns before RuntimeLinksConnected is set, so later calls check
            // again.
            if (connectableHost.RuntimeLinks.Count == 0)
            {
                return;
            }

            // The flag is checked before the lock and set at the end of it, so a second thread
            // that waited on the lock still repeats the loop. Links that already exist are skipped
            // by the HasLink check below.
            if (connectableHost.RuntimeLinksConnected)
            {
                return;
            }

            lock (connectableHost)
            {
                IRuntimePlaceholderTracker tracker = connectableHost.Site.GetService<IRuntimePlaceholderTracker>(true);
                ILinkFixupService fixupService = connectableHost.Site.GetService<ILinkFixupService>(true);

                foreach (RuntimeLink runtimeLink in connectableHost.RuntimeLinks)
                {
                    string replacement = string.Empty;
                    bool replacedId = false;
                    //can't test the host since we don't have the component yet for placeholders so replace before
                    if (tracker.GetReplacement(runtimeLink.SourcePortInfo.ConnectableHost.InstanceUniqueId.ToString(),
                                               out replacement))
                    {
                        runtimeLink.SourcePortInfo.ConnectableHost.InstanceUniqueId = new ComponentIdentity(replacement);
                        replacedId = true;
                    }

                    if (
                        tracker.GetReplacement(runtimeLink.TargetPortInfo.ConnectableHost.InstanceUniqueId.ToString(),
                                               out replacement))
                    {
                        runtimeLink.TargetPortInfo.ConnectableHost.InstanceUniqueId = new ComponentIdentity(replacement);
                        replacedId = true;
                    }

                    // Restore runs again when either end's identity changed. It is called on this
                    // host, not on the end that changed.
                    if (replacedId)
                    {
                        connectableHost.Restore();
                    }

                    // Member identities on each port are replaced in the same way, though they do
                    // not trigger a restore.
                    if (tracker.GetReplacement(runtimeLink.SourcePortInfo.MemberId.ToString(), out replacement))
                    {
                        runtimeLink.SourcePortInfo.MemberId = new ComponentIdentity(replacement);
                    }

                    if (tracker.GetReplacement(runtimeLink.TargetPortInfo.MemberId.ToString(), out replacement))
                    {
                        runtimeLink.TargetPortInfo.MemberId = new ComponentIdentity(replacement);
                    }

                    // Links the automator already has are not added twice, which keeps the input
                    // and output collections free of duplicates.
                    if (connectableHost.Automator.HasLink(runtimeLink))
                    {
                        continue;
                    }

                    // Fixup runs before AddLink so that the link refers to resolved members.
                    fixupService.Fixup(runtimeLink);

                    BaseLink link;
                    try
                    {
                        link = connectableHost.Automator.AddLink(runtimeLink);
                    }
                    catch (InvalidLinkException)
                    {
                        // The rethrown exception names both ends by instance and member name,
                        // because the original carries no such context.
                        string message = "Invalid link connecting {0}.{1} to {2}.{3}";
                        message = string.Format(message, runtimeLink.SourcePortInfo.ConnectableHost.InstanceName,
                                                   runtimeLink.SourcePortInfo.MemberName,
                                                   runtimeLink.TargetPortInfo.ConnectableHost.InstanceName,
                                                   runtimeLink.TargetPortInfo.MemberName);
                        throw new InvalidLinkException(message);
                    }

                    // A null result from AddLink leaves both hosts' collections untouched.
                    if (link == null)
                    {
                        continue;
                    }

                    // The link is recorded on the source's outputs and the target's inputs.
                    // InitializePushPlan and WillExecute read these collections later.
                    runtimeLink.SourcePortInfo.ConnectableHost.OutputLinks.Add(link);
                    runtimeLink.TargetPortInfo.ConnectableHost.InputLinks.Add(link);
                }

                // Set only after every link has been handled. An exception partway through leaves
                // the flag false.
                connectableHost.RuntimeLinksConnected = true;
            }
        }
        #endregion

        #region GetParentContextIds
        /// <summary>
        /// Takes the clone context ids of every KeyInfo after the first, since entry 0 belongs to
        /// the host's own context. For KeyInfos A, B and C, it returns B and C; with no KeyInfos,
        /// it returns an empty array.
        /// </summary>
        protected static ComponentIdentity[] GetParentContextIds(ConnectableHost connectableHost)
        {
            if (connectableHost.KeyInfos.Count == 0)
            {
                return new ComponentIdentity[0];
            }

            ArrayList parentKeys = new ArrayList(connectableHost.KeyInfos.Count - 1);
            for (int i = 1; i < connectableHost.KeyInfos.Count; i++)
            {
                parentKeys.Add(connectableHost.KeyInfos[i].CloneContextId);
            }

            return (ComponentIdentity[]) parentKeys.ToArray(typeof (ComponentIdentity));
        }
        #endregion

        #region PushValues
        /// <summary>
        /// Pushes output values to targets that will not run on their own, then collects the
        /// decision links whose tests match current output values. The caller gets those links to
        /// fire. Values come from outputValueHash, keyed by source member name.
        /// </summary>
        protected static ICollection<EventLink> PushValues(ConnectableHost connectableHost, Hashtable outputValueHash, ExecutionEventArgs executionArgs)
        {
            InitializePushPlan(connectableHost);

            List<EventLink> decisionEventLinks = new List<EventLink>();
            //Now pass all of our output property values to their destinations
            foreach (PropertyLink propLink in connectableHost.OutputLinksToPush)
            {
                // Each target must be able to do work; the first that cannot stops the push with
                // an exception.
                VerifyCanDoWork(propLink.TargetHost);

                ConnectableHost targetHost = propLink.TargetHost as ConnectableHost;
                if (targetHost != null && !(targetHost is IConnectableEvent))
                {
                    //This invocation is just to make sure the target clone is available, because the key
                    //may not have been pushed down yet in cases where we have a ConnectableMethod followed
                    //by a PropertyToProperty pair.  This is to handle the case where someone wants to retrieve 
                    //a subObject from Context and have the key set for the resultant object.
                    UpdateKeyContainer(targetHost, executionArgs);
                }
                // A source member missing from the table pushes null, because a Hashtable returns
                // null for an absent key.
                object outputValue = outputValueHash[propLink.SourceMember.Name];
                propLink.PushValue(outputValue, executionArgs);
            }

            if (connectableHost.mDecisionLinksFromMemberName != null)
            {
                // For each tested output member backed by a property fitting, the value is read
                // from this host's working instance, or from the component that owns the fitting,
                // and matched against the decision cases.
                foreach (string outMemberName in connectableHost.mDecisionLinksFromMemberName.Keys)
                {
                    BaseFitting fitting = connectableHost.BodyFittings.GetFittingByOutMemberName(outMemberName);
                    if (fitting != null && fitting.OutMember is PropertyInfo)
                    {
                        object instance;
                        if (fitting.OutComponentId == connectableHost.InstanceUniqueId)
                        {
                            instance = GetWorkingInstance(connectableHost, executionArgs);
                        }
                        else
                        {
                            instance = GetComponentIndexService(connectableHost).GetInstance(fitting.OutComponentId);
                            if (instance is TypeProxy)
                            {
                                instance = ((TypeProxy) instance).GetInstance();
                            }
                        }

                        if (instance != null)
                        {
                            object outputValue;
                            ConnectableHost targetHost = instance as ConnectableHost;
                            if (targetHost != null)
                            {
                                // A host-backed component supplies the value through GetDataValue.
                                // A remoting proxy object is read through GetProperty, and any
                                // other object by plain reflection.
                                outputValue = targetHost.GetDataValue(outMemberName, executionArgs);
                            }
                            else
                            {
                                Torrovio.Shared.Remoting.Common.IProxyObject proxyTarget = instance as Torrovio.Shared.Remoting.Common.IProxyObject;
                                if (proxyTarget != null)
                                {
                                    outputValue = proxyTarget.GetProperty(outMemberName);
                                }
                                else
                                {
                                    outputValue = ((PropertyInfo)fitting.OutMember).GetValue(instance, null);
                                }
                            }

                            // A null output matches no decision case, so no links are added for
                            // it.
                            if (outputValue != null)
                            {
                                foreach (DecisionEventLink link in GetDecisionLinks(connectableHost, outMemberName,
                                                                                    outputValue))
                                {
                                    decisionEventLinks.Add(link);
                                }
                            }
                        }
                    }
                }
            }
            return decisionEventLinks;
        }

        #endregion

        #region GetDecisionLinks
        /// <summary>
        /// Returns the decision links registered for a tested member whose case matches
        /// decisionValue, or an empty array when that member has none. Events with other event
        /// sources use the source-matching rules of GetDecisionLinksMultipleEvents.
        /// </summary>
        protected static DecisionEventLink[] GetDecisionLinks(ConnectableHost connectableHost, string parentMemberName, object decisionValue)
        {
            if (!connectableHost.mDecisionLinksFromMemberName.ContainsKey(parentMemberName))
            {
                return new DecisionEventLink[0];
            }
            ArrayList linkList = new ArrayList();
            ConnectableEvent connEvt = connectableHost as ConnectableEvent;
            if (connEvt != null && connEvt.OtherEventSourceIds.Count > 0)
            {
                GetDecisionLinksMultipleEvents(connEvt, parentMemberName, decisionValue, ref linkList);
            }
            else
            {
                GetDecisionLinks(connectableHost, parentMemberName, decisionValue, ref linkList);
            }

            return (DecisionEventLink[]) linkList.ToArray(typeof (DecisionEventLink));
        }

        /// <summary>
        /// Boolean and enum values are matched by value as usual. Any other value is matched by
        /// identity of source, where each case key is the full name of this event's component or of
        /// one of its other event sources, and a case matches when that component object equals
        /// decisionValue.
        /// </summary>
        private static void GetDecisionLinksMultipleEvents(ConnectableEvent connectableEvent, string parentMemberName,
                                                          object decisionValue, ref ArrayList linkList)
        {
            TypeConverter converter = Descriptor.GetConverter(decisionValue.GetType());
            if (converter is BooleanConverter || decisionValue.GetType().IsEnum)
            {
                GetDecisionLinks(connectableEvent, parentMemberName, decisionValue, ref linkList);
            }
            else
            {
                // Maps the full name of each event source, this one and every other, to its
                // component object. Two sources sharing a full name make Dictionary.Add throw.
                Dictionary<string, object> decisionSourceDictionary = new Dictionary<string, object>();
                object connectableEventInstance = GetComponentIndexService(connectableEvent).GetInstance(connectableEvent.InstanceUniqueId);
                string fullName = connectableEventInstance is ComponentTypeInfo componentTypeInfo
                    ? componentTypeInfo.FullName
                    : (string)ExtendedProperty.GetValue((IComponent)connectableEventInstance, ExtendedProperty.FullName, string.Empty);
                decisionSourceDictionary.Add(fullName, connectableEventInstance);

                foreach (string uniqueId in connectableEvent.OtherEventSourceIds)
                {
                    object otherSource = GetComponentIndexService(connectableEvent).GetInstance(new ComponentIdentity(uniqueId));
                    string fullNameComponent = otherSource is ComponentTypeInfo cti
                        ? cti.FullName
                        : (string)ExtendedProperty.GetValue((IComponent)otherSource, ExtendedProperty.FullName, string.Empty);
                    decisionSourceDictionary.Add(fullNameComponent, otherSource);
                }

                foreach (string fullname in connectableEvent.mDecisionLinksFromMemberName[parentMemberName].Keys)
                {
                    try
                    {
                        // A case key naming no known source throws KeyNotFoundException, which is
                        // logged with the key and member name before it is rethrown.
                        var objectInDecisionDictionary = decisionSourceDictionary[fullname];

                        if (objectInDecisionDictionary.Equals(decisionValue))
                        {
                            linkList.AddRange(connectableEvent.mDecisionLinksFromMemberName[parentMemberName][fullname]);
                        }
                    }
                    catch (System.Collections.Generic.KeyNotFoundException) // The decision link reference has been changed so much that it is throwing exceptions, we will log them now.
                    {
                        Diagnostic.TraceError(TraceCategory.AUTOMATION, connectableEvent.Automator, connectableEvent, $"Failed to find a decision link for '{fullname}' under member '{parentMemberName}'");
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Each case key is a string converted to decisionValue's type before comparison. For a
        /// bool true and keys True and False, True converts to true and matches, so its links are
        /// added. Several matching keys add all of their links.
        /// </summary>
        private static void GetDecisionLinks(ConnectableHost connectableHost, string parentMemberName, object decisionValue, ref ArrayList linkList)
        {
            foreach (string memberName in connectableHost.mDecisionLinksFromMemberName[parentMemberName].Keys)
            {
                object decisionCase = ConvertHelper.ConvertTo(memberName, decisionValue.GetType(), true);
                if (decisionValue.Equals(decisionCase))
                {
                    linkList.AddRange(connectableHost.mDecisionLinksFromMemberName[parentMemberName][memberName]);
                }
            }
        }
        #endregion

        #region GetDecisionLinksToFire
        /// <summary>
        /// Like the decision half of PushValues, but it can read a default value through
        /// GetDataValue and it applies any cast type stored for the member. Errors while reading
        /// are logged and published rather than thrown, and the member then contributes no links.
        /// </summary>
        protected static ICollection<EventLink> GetDecisionLinksToFire(ConnectableHost connectableHost,
                                                                       ExecutionEventArgs executionArgs)
        {
            var eventLinks = new List<EventLink>();
            if (connectableHost.mDecisionLinksFromMemberName != null)
            {
                foreach (string outMemberName in connectableHost.mDecisionLinksFromMemberName.Keys)
                {
                    BaseFitting fitting = connectableHost.BodyFittings.GetFittingByOutMemberName(outMemberName);
                    if (fitting != null && fitting.OutMember is PropertyInfo)
                    {
                        object instance;

                        if (fitting.OutComponentId == connectableHost.InstanceUniqueId)
                        {
                            instance = GetWorkingInstance(connectableHost, executionArgs);
                        }
                        else
                        {
                            instance = GetComponentIndexService(connectableHost).GetInstance(fitting.OutComponentId);
                            if (instance is TypeProxy)
                            {
                                instance = ((TypeProxy) instance).GetInstance();
                            }
                        }

                        object outputValue = null;
                        try
                        {
                            // When the host reports a default for the member, its own GetDataValue
                            // is used whatever the fitting's owner is.
                            if (connectableHost.HasDefaultValue(outMemberName))
                            {
                                // get data value.
                                outputValue = connectableHost.GetDataValue(outMemberName, executionArgs);
                            }
                            else
                            {
                                ConnectableHost targetHost = instance as ConnectableHost;
                                if (targetHost != null)
                                {
                                    outputValue = targetHost.GetDataValue(outMemberName,executionArgs);
                                }
                                else
                                {
                                    Torrovio.Shared.Remoting.Common.IProxyObject proxyInstance = instance as Torrovio.Shared.Remoting.Common.IProxyObject;
                                    if (proxyInstance != null)
                                    {
                                        outputValue = proxyInstance.GetProperty(outMemberName);
                                    }
                                    else if (instance != null || connectableHost.IsStaticMember)
                                    {
                                        outputValue = ((PropertyInfo)fitting.OutMember).GetValue(instance, null);
                                    }
                                }
                            }
                            // Always apply Decision Cast Type if it exist.
                            Type decCastType = connectableHost.GetCastType(outMemberName);
                            if (decCastType != null)
                            {
                                // Applies the prototype's cast type, for example so that a string
                                // "3" becomes the integer 3 before decision cases are compared. A
                                // failed conversion is caught below.
                                outputValue = Convert.ChangeType(outputValue, decCastType);
                            }
                        }
                        catch (Exception ex)
                        {
                            Diagnostic.TraceError(TraceCategory.AUTOMATION, connectableHost.Automator, connectableHost,
                                                   "Error getting property value.");
                            Diagnostic.PublishException(ex);
                        }

                        // A null value, including one left by a caught error, matches no case.
                        if (outputValue != null)
                        {
                            foreach (DecisionEventLink link in GetDecisionLinks(connectableHost, outMemberName,
                                                                               outputValue))
                            {
                                eventLinks.Add(link);
                            }
                        }
                    }
                }
            }
            return eventLinks;
        }
        #endregion

        #region InitializePushPlan
        /// <summary>
        /// Builds, once, the list of outgoing property links to push directly and the distinct
        /// output member names. A link is pushed only when its target neither requires execution
        /// nor will execute; a target that runs reads its inputs itself through PullData.
        /// </summary>
        protected static void InitializePushPlan(ConnectableHost connectableHost)
        {
            if (connectableHost.mPushPlanInited)
            {
                return;
            }
            ArrayList outputMemberNames = new ArrayList();
            ArrayList outputLinksToPush = new ArrayList();
            foreach (BaseLink link in connectableHost.OutputLinks)
            {
                if (link is PropertyLink)
                {
                    PropertyLink propLink = (PropertyLink) link;
                    // Duplicate source member names are stored once, however many links leave the
                    // same member.
                    if (!outputMemberNames.Contains(propLink.SourceMember.Name))
                    {
                        outputMemberNames.Add(propLink.SourceMember.Name);
                    }
                    if (!link.TargetHost.RequiresExecution && !link.TargetHost.WillExecute)
                    {
                        //Don't call GetDataValue on it since it's not gonna execute
                        outputLinksToPush.Add(link);
                    }
                }
            }
            connectableHost.mConnectedOutputNames = (string[]) outputMemberNames.ToArray(typeof (string));
            connectableHost.OutputLinksToPush = (PropertyLink[]) outputLinksToPush.ToArray(typeof (PropertyLink));
            // Later calls return early even if OutputLinks changes afterwards.
            connectableHost.mPushPlanInited = true;
        }
        #endregion

        #region SetMemberInfos
        /// <summary>
        /// Replaces the members without rebuilding prototypes, unlike ReplaceMemberInfos.
        /// </summary>
        protected static void SetMemberInfos(ConnectableHost connectableHost, MemberInfo[] memberInfos)
        {
            connectableHost.mMemberInfos = memberInfos;
        }
        #endregion

        #region UpdateKeyContainer
        /// <summary>
        /// Selects the clone for each clone context of this host by setting keys in the execution's
        /// key container, walking KeyInfos from the outermost context back to the host's own. Each
        /// step looks up the key provider under the clone chosen one level further out. For
        /// KeyInfos A (own) and B (outer), B is resolved first and A is then found inside B's
        /// clone.
        /// </summary>
        protected static void UpdateKeyContainer(ConnectableHost connectableHost, ExecutionEventArgs executionArgs)
        {
            if (connectableHost.KeyInfos.Count == 0)
            {
                return;
            }
            // Smart and tokenized key parts are pulled inside the lock, so their stored values do
            // not change while keys are being built from them.
            lock (connectableHost.mSmartKeyObjectFromContext)
            {
                PullSmartKeyData(connectableHost, executionArgs);
                PullTokenizedKeyData(connectableHost, executionArgs);

                lock (connectableHost.mTokenValueFromPropName)
                {
                    KeyInfo lastInfo = null;
                    for (int i = connectableHost.KeyInfos.Count - 1; i >= 0; i--)
                    {
                        KeyInfo keyInfo = connectableHost.KeyInfos[i];
                        //This can happen in the MethodGroup processing stage
                        IComponent keyContextComponent = GetComponentIndexService(connectableHost).GetInstance(keyInfo.CloneContextId);
                        // Contexts whose component is not a cloneable root need no key and are
                        // skipped, and lastInfo is left unchanged.
                        if (!HierarchyHelper.IsCloneableRoot(keyContextComponent))
                        {
                            continue;
                        }

                        // A key set upstream is already in the container. It only becomes the
                        // parent for the next inner context.
                        if (keyInfo.SetUpstream)
                        {
                            //For the time being we will allow the first upstream key to be used.
                            lastInfo = keyInfo;
                            continue;
                        }
                        // A key named None uses the prototype's own key, for example for an object
                        // produced by a constructor method.
                        if (keyInfo.KeyName == "None")
                        {
                            //This could happen for the result object in a constructor method
                            IComponent prototype = connectableHost.ClonedInstanceBroker.GetPrototype(keyInfo.CloneContextId);
                            Guid key = connectableHost.ClonedInstanceBroker.GetKey(prototype);
                            executionArgs.KeyContainer.SetKeyForContextId(key);
                            lastInfo = keyInfo;
                            continue;
                        }
                        //retrieve cloned instance from injection instance
                        IComponent contextClone = null;
                        // The parent clone is found from the key set for the previous, outer
                        // context.
                        if (lastInfo != null)
                        {
                            KeyInfo lastKeyInfo = lastInfo;
                            Guid key = executionArgs.KeyContainer.GetKeyForContextId(lastKeyInfo.CloneContextId);
                            // A missing outer key is an error only when the outer context is a
                            // cloneable root; otherwise the clone stays as the context component
                            // found in the index.
                            if (key == Guid.Empty)
                            {
                                contextClone =
                                    GetComponentIndexService(connectableHost).GetInstance(lastKeyInfo.CloneContextId);
                                if (HierarchyHelper.IsCloneableRoot(contextClone))
                                {
                                    string objName = string.Empty;
                                    if (connectableHost.GetInstance(null) != null)
                                    {
                                        objName += connectableHost.InstanceName;
                                    }
                                    else
                                    {
                                        objName = "NoInstance";
                                    }
                                    if (connectableHost.MemberInfo != null)
                                    {
                                        objName += "." + connectableHost.MemberInfo.Name;
                                    }
                                    string message = string.Format("Key not set for {0}.  CloneContextId {1}", objName, lastKeyInfo.CloneContextId);
                                    throw new ApplicationException(message);
                                }
                            }
                            else
                            {
                                contextClone = connectableHost.ClonedInstanceBroker.GetCloneInstance(key);
                            }
                        }
                        if (contextClone != null)
                        {
                            //verify that this isn't passthrough component
                            ContainsNoChildrenAttribute containsNoChildren = (ContainsNoChildrenAttribute)HierarchyHelper.GetSingleAttribute(contextClone.GetType(), typeof(ContainsNoChildrenAttribute), true);
                            // A context marked as holding no children cannot be a parent, so the
                            // key provider is looked up without a parent clone.
                            if (containsNoChildren != null)
                            {
                                if (containsNoChildren.HasNoChildren)
                                {
                                    contextClone = null;
                                }
                            }
                        }

                        // The provider is the clone of this context's component inside the parent
                        // clone, or a top-level one when there is no parent.
                        IComponent keyProvider = connectableHost.ClonedInstanceBroker.GetCloneInstance(keyInfo.CloneContextId, contextClone);
                        if (keyProvider == null)
                        {
                            if (contextClone == null)
                            {
                                throw new NullReferenceException(
                                    "Could not find a registered instance for CloneContextId: " + keyInfo.CloneContextId);
                            }
                            const string message =
                                "Could not get find an instance for CloneContextId: {0} under specified parent instance: {1}";
                            throw new NullReferenceException(string.Format(message, keyInfo.CloneContextId, contextClone.Site.Name));
                        }

                        if (keyProvider is TypeProxy)
                        {
                            keyProvider = (keyProvider as TypeProxy).GetInstance() as IComponent;
                        }

                        // The provider, after a type proxy is replaced by its instance, must
                        // implement IKeyProvider; the cast throws otherwise.
                        IKeyProvider nonClonedKeyProvider = (IKeyProvider)keyProvider;

                        object cloneKey = null;
                        // The key value depends on the key type: a smart key uses the object
                        // filled through dynamic properties, and a tokenized key collects one
                        // value per token. A key of another type passes null.
                        if (keyInfo.KeyType == CloneKeyType.Smart)
                        {
                            cloneKey = connectableHost.mSmartKeyObjectFromContext[keyInfo.CloneContextId];
                        }
                        else if (keyInfo.KeyType == CloneKeyType.Tokenized)
                        {
                            List<string> tokenValues = new List<string>(keyInfo.Tokens.Count);
                            foreach (string token in keyInfo.Tokens)
                            {
                                string propName = BuildTokenizedKeyPropName(keyInfo.CloneContextId, keyInfo.KeyName, token);
                                if (connectableHost.mTokenValueFromPropName != null && connectableHost.mTokenValueFromPropName.ContainsKey(propName))
                                {
                                    tokenValues.Add(connectableHost.mTokenValueFromPropName[propName]);
                                }
                                else
                                {
                                    // A token whose property was never set contributes an empty
                                    // string, so the value list always lines up with the token
                                    // list.
                                    tokenValues.Add(string.Empty);
                                }
                            }

                            cloneKey = new TokenizedKeyInfo(keyInfo.TokenizedText, keyInfo.Tokens.ToArray(), tokenValues.ToArray());
                        }
                        // The provider returns the instance that matches the key. A null result
                        // throws KeyNotFoundException with the key name and context.
                        IComponent keyFromContext = nonClonedKeyProvider.GetKeyInstance(keyInfo.KeyName, cloneKey);
                        if (keyFromContext == null)
                        {
                            string message = "Could not find instance from KeyProvider.  KeyName: {0} KeyProviderName: {1}";
                            throw new KeyNotFoundException(string.Format(message, keyInfo.KeyName, keyProvider.Site.Name), keyInfo.KeyName, keyInfo.CloneContextId);
                        }
                        Guid cloneGuid = connectableHost.ClonedInstanceBroker.GetKey(keyFromContext);
                        executionArgs.KeyContainer.SetKeyForContextId(cloneGuid);
                        // This context becomes the parent for the next, inner iteration.
                        lastInfo = keyInfo;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Pulls every data input, including inputs from sources that will execute.
        /// </summary>
        protected static Hashtable PullData(ConnectableHost connectableHost, ExecutionEventArgs executionArgs)
        {
            return PullData(connectableHost, executionArgs, false);
        }

        /// <summary>
        /// Builds the input table keyed by target member name, pulling each value through its link.
        /// With ifNoExecute set, inputs from sources that will execute are left out. A target
        /// member named twice keeps the value of the later link.
        /// </summary>
        protected static Hashtable PullData(ConnectableHost connectableHost, ExecutionEventArgs executionArgs, bool ifNoExecute)
        {
            // The link arrays are split on first use; see PrimeInputLinkArrays.
            if (connectableHost.mDataInputLinks == null)
            {
                PrimeInputLinkArrays(connectableHost);
            }

            // The push plan is also primed here, so a host that pulls has its output plan ready
            // before it pushes.
            InitializePushPlan(connectableHost);

            Hashtable inputValues = new Hashtable();
            foreach (PropertyLink propLink in connectableHost.mDataInputLinks)
            {
                VerifyCanDoWork(propLink.SourceHost);
                if(ifNoExecute && propLink.SourceHost.WillExecute)
                {
                    continue;
                }
                inputValues[propLink.TargetMember.Name] = propLink.PullValue(executionArgs);
            }
            return inputValues;
        }

        #region PullSmartKeyData
        /// <summary>
        /// Pulls each smart-key input and writes it into the host's property of the same name, a
        /// name built by BuildSmartKeyPropName. Those names carry the prefix that SetPropertyValue
        /// routes to the smart key objects. A missing property throws.
        /// </summary>
        protected static void PullSmartKeyData(ConnectableHost connectableHost, ExecutionEventArgs executionArgs)
        {
            if (connectableHost.mSmartKeyLinks == null)
            {
                PrimeInputLinkArrays(connectableHost);
            }

            foreach (PropertyLink propLink in connectableHost.mSmartKeyLinks)
            {
                PropertyInfo propInfo = Reflector.GetProperty(propLink.TargetMember.Name, connectableHost);
                if (propInfo == null)
                {
                    throw new NullReferenceException("Could not find dynamic SmartKey property: " + propLink.TargetMember.Name);
                }
                object smartKeyPart = propLink.PullValue(executionArgs);
                propInfo.SetValue(connectableHost, smartKeyPart, null);
            }
        }
        #endregion

        #region PullTokenizedKeyData
        /// <summary>
        /// Pulls each tokenized-key input into the host's property of the same name.
        /// SetPropertyValue stores those values as strings in mTokenValueFromPropName for
        /// UpdateKeyContainer.
        /// </summary>
        protected static void PullTokenizedKeyData(ConnectableHost connectableHost, ExecutionEventArgs executionArgs)
        {
            if (connectableHost.mTokenizedKeyLinks == null)
            {
                PrimeInputLinkArrays(connectableHost);
            }

            foreach (PropertyLink propLink in connectableHost.mTokenizedKeyLinks)
            {
                PropertyInfo propInfo = Reflector.GetProperty(propLink.TargetMember.Name, connectableHost);
                if (propInfo == null)
                {
                    throw new NullReferenceException("Could not find dynamic SmartKey property: " + propLink.TargetMember.Name);
                }
                object smartKeyPart = propLink.PullValue(executionArgs);
                propInfo.SetValue(connectableHost, smartKeyPart, null);
            }
        }
        #endregion

        #region SetDisplayName
        /// <summary>
        /// A null name is stored as an empty string, so DisplayName never returns null through this
        /// field.
        /// </summary>
        protected static void SetDisplayName(ConnectableHost connectableHost, string name)
        {
            if (name == null)
            {
                connectableHost.mDisplayName = string.Empty;
                return;
            }

            connectableHost.mDisplayName = name;
        }
        #endregion

        #region GetMatchingMembers
        /// <summary>
        /// Lists the instance's members of the prototype's kind that the prototype matches, with
        /// flags true and false. A null instance gives an empty array.
        /// </summary>
        protected static MemberInfo[] GetMatchingMembers(object instance, MemberPrototype prototype)
        {
            if (instance == null)
            {
                return new MemberInfo[0];
            }

            ArrayList matchingMembers = new ArrayList();
            foreach (MemberInfo info in Reflector.GetMembers(instance, prototype.MemberType))
            {
                if (prototype.Matches(info, true, false))
                {
                    matchingMembers.Add(info);
                }
            }

            return (MemberInfo[]) matchingMembers.ToArray(typeof (MemberInfo));
        }
        #endregion

        #region UserReplaceMember
        /// <summary>
        /// Shows a dialog offering the matching members as replacements for a member that could not
        /// be found, and returns the user's pick. A null instance returns null without any dialog.
        /// </summary>
        protected static MemberInfo UserReplaceMember(object instance, MemberPrototype prototype, string instanceName)
        {
            if (instance == null)
            {
                return null;
            }

            string message = "Could not find {0} '{1}.{2}'.  Do you wish to replace this {3} with one of the following members?";
            message = string.Format(message, prototype.MemberType, instanceName, prototype.MemberName, prototype.MemberType);
            return ReplaceMemberDialog.PickMember(GetMatchingMembers(instance, prototype), message);
        }
        #endregion

        #region Internal Methods

        /// <summary>
        /// Files a decision link under its parent member name and then its decision value, creating
        /// the dictionaries on first use. Links with the same member and value gather in one list,
        /// so all of them fire together.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        internal static void AddDecisionLink(ConnectableHost connectableHost, DecisionEventLink decisionLink)
        {
            if (decisionLink == null)
            {
                throw new ArgumentNullException("decisionLink");
            }

            if (connectableHost.mDecisionLinksFromMemberName == null)
            {
                connectableHost.mDecisionLinksFromMemberName = new Dictionary<string, Dictionary<string, ArrayList>>();
            }
            if (!connectableHost.mDecisionLinksFromMemberName.ContainsKey(decisionLink.ParentMemberName))
            {
                connectableHost.mDecisionLinksFromMemberName.Add(decisionLink.ParentMemberName, new Dictionary<string, ArrayList>());
            }
            if (!connectableHost.mDecisionLinksFromMemberName[decisionLink.ParentMemberName].ContainsKey(decisionLink.DecisionValue))
            {
                connectableHost.mDecisionLinksFromMemberName[decisionLink.ParentMemberName].Add(decisionLink.DecisionValue, new ArrayList());
            }
            connectableHost.mDecisionLinksFromMemberName[decisionLink.ParentMemberName][decisionLink.DecisionValue].Add(decisionLink);
        }
        #endregion
        #region Validate
        /// <summary>
        /// Checks, in order, scope, instance binding and project access, and returns false with a
        /// short reason for the first failure. A null host throws rather than returning false.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public static bool Validate(ConnectableHost connectableHost, out string error)
        {
            if (connectableHost == null)
            {
                throw new ArgumentNullException("connectableHost");
            }
            error = string.Empty;

            if (connectableHost.IsOutOfScope())
            {
                error = "Out of scope.";
                return false;
            }

            if (!connectableHost.BoundToInstance)
            {
                error = "Cannot resolve instance.";
                return false;
            }

            if (!IsProjectAccessible(connectableHost))
            {
                error = "Project not accessible.";
                return false;
            }

            return true;
        }
        #endregion

        #region GenerateKeyInfo
        /// <summary>
        /// Builds a KeyInfo for one clone context from attributes on the context component's type.
        /// The key name is DefaultKeyAttribute's name or None. The type is Smart when a
        /// ProvidesSmartKeyAttribute has that name, otherwise Tokenized when a
        /// ProvidesTokenizedKeyAttribute does; with neither, the KeyType is left at its default.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public static KeyInfo GenerateKeyInfo(ConnectableHost connectableHost, ComponentIdentity contextId)
        {
            string defaultKey = "None";
            Type cloneContextType = GetComponentIndexService(connectableHost).GetType(contextId);
            DefaultKeyAttribute defaultKeyAttrib =
                HierarchyHelper.GetSingleAttribute(cloneContextType, typeof (DefaultKeyAttribute), true) as
                DefaultKeyAttribute;
            if (defaultKeyAttrib != null)
            {
                defaultKey = defaultKeyAttrib.Name;
            }

            KeyInfo info = new KeyInfo();
            info.CloneContextId = contextId;
            info.KeyName = defaultKey;
            info.SetUpstream = false;

            bool found = false;
            foreach (ProvidesSmartKeyAttribute attrib in
                cloneContextType.GetCustomAttributes(typeof (ProvidesSmartKeyAttribute), true))
            {
                // Only the attribute for the default key counts. If several share that name, the
                // last one seen decides the key object type.
                if (attrib.Name != defaultKey)
                {
                    continue;
                }
                found = true;
                info.KeyType = CloneKeyType.Smart;
                info.KeyObjectTypeName = attrib.Type.FullName;
            }

            if (!found)
            {
                foreach (ProvidesTokenizedKeyAttribute attrib in
                    cloneContextType.GetCustomAttributes(typeof(ProvidesTokenizedKeyAttribute), true))
                {
                    if (attrib.Name != defaultKey)
                    {
                        continue;
                    }
                    info.KeyType = CloneKeyType.Tokenized;
                }
            }

            return info;
        }
        #endregion

        #region GenerateKeyInfos
        /// <summary>
        /// Rebuilds KeyInfos from the host's own clone context and its parents, in that order. With
        /// one own context and two parents, three KeyInfos result, own first, and SetKeyInfos then
        /// syncs the smart-key dynamic properties.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public static void GenerateKeyInfos(ConnectableHost connectableHost)
        {
            connectableHost.KeyInfos.Clear();
            // Outside any clone context the collection is left empty, and SetKeyInfos is not
            // called.
            if (connectableHost.mCloneContextId == ComponentIdentity.Empty)
            {
                return;
            }
            ComponentIdentity[] cids = new ComponentIdentity[connectableHost.mParentContextIds.Length + 1];
            cids[0] = connectableHost.mCloneContextId;
            connectableHost.mParentContextIds.CopyTo(cids, 1);
            List<KeyInfo> keyInfos = new List<KeyInfo>();
            foreach (ComponentIdentity contextId in cids)
            {
                keyInfos.Add(GenerateKeyInfo(connectableHost, contextId));
            }

            SetKeyInfos(connectableHost, keyInfos.ToArray());
        }
        #endregion

        #region IsOutOfScope
        /// <summary>
        /// The host is never out of scope under a temporary automator, nor when it has no instance.
        /// Otherwise the scope check is made against the parent part of the host's UniqueId.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public static bool IsOutOfScope(ConnectableHost connectableHost)
        {
            if (connectableHost?.Automator != null && connectableHost.Automator.IsTemporary)
            {
                return false;
            }

            IComponent instance = GetBaseInstance(connectableHost, null);
            if (instance == null)
            {
                return false;
            }

            //We want to check this with respect to our parent.  This is because LocalComponents live at the parent level.
            ComponentIdentity parentId = connectableHost.UniqueId.ParentId;

            IConnectableHostHelperBridgeService svc = connectableHost.Site.GetService<IConnectableHostHelperBridgeService>(true);
            return !svc.IsInScope(instance, parentId.ToString());
        }

        /// <summary>
        /// Applies the same scope test to stored type info: only ConnectableHost types with an
        /// InstanceUniqueId in their extended metadata and a live instance can be out of scope.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public static bool IsOutOfScope(ComponentTypeInfo typeInfo)
        {
            if (!typeof(ConnectableHost).IsAssignableFrom(typeInfo.FundamentalType))
            {
                return false;
            }

            ComponentIdentity instanceUniqueId = typeInfo.GetExtendedMetaData("InstanceUniqueId") as ComponentIdentity;
            if (instanceUniqueId == null)
            {
                return false;
            }

            // ContextHelper knows only to get InstanceUI from cliet dictionary and register it in the 
            // ComponentTypes as extended metadata.
            IComponentIndexService idxSvc = typeInfo.Site.GetService<IComponentIndexService>(true);
            IComponent instance = idxSvc.GetInstance(instanceUniqueId);

            if (instance == null)
            {
                return false;
            }

            ComponentIdentity typeInfoId = ExtendedProperty.GetUniqueId(typeInfo);

            IConnectableHostHelperBridgeService svc = typeInfo.Site.GetService<IConnectableHostHelperBridgeService>(true);
            return !svc.IsInScope(instance, typeInfoId.ParentId.ToString());
        }
        #endregion

        #region IsBoundToInstance
        /// <summary>
        /// True only when the type info describes a ConnectableHost whose stored InstanceUniqueId
        /// resolves to a live instance. It throws when the index service is missing.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public static bool IsBoundToInstance(ComponentTypeInfo typeInfo)
        {
            if (!typeof(ConnectableHost).IsAssignableFrom(typeInfo.FundamentalType))
            {
                return false;
            }
            
            object instanceUniqueId = typeInfo.GetExtendedMetaData("InstanceUniqueId");
            if(instanceUniqueId == null )
            {
                return false;
            }

            ComponentIdentity uniqueId = (ComponentIdentity)instanceUniqueId;
            IComponentIndexService idxSvc = typeInfo.Site.GetService(typeof(IComponentIndexService)) as IComponentIndexService;
            if (idxSvc == null)
            {
                throw new ServiceNotAvailableException(typeof(IComponentIndexService));
            }
            IComponent instance = idxSvc.GetInstance(uniqueId);
            bool hasInstance = instance != null;
            return hasInstance;
        }
        #endregion

        #region IsProjectAccessible
        /// <summary>
        /// Returns true for every host, so Validate never fails on this check.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public static bool IsProjectAccessible(ConnectableHost connectableHost)
        {
            return true;
        }

        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public static bool IsProjectAccessible(ComponentTypeInfo typeInfo)
        {
            return true;
        }

        #endregion

        #region BuildSmartKeyPropName
        /// <summary>
        /// Builds a name such as _SmartKey%ctx%Customer%Id from prefix, clone context id, key name
        /// and property name. GetSmartKeyPropertyInfo splits it back apart on '%'.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public static string BuildSmartKeyPropName(ComponentIdentity cloneContextId, string keyName, string propName)
        {
            //Note: using the '%' in the smartKeyPropName since it gets tokenized in the DynamicMember.
            return string.Format("{0}%{1}%{2}%{3}", mSmartKeyPropPrefix, cloneContextId, keyName, propName);
        }
        #endregion

        #region BuildTokenizedKeyPropName
        /// <summary>
        /// Same layout with the tokenized prefix; one name per token, for example
        /// _TokenizedKey%ctx%Key%Token.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public static string BuildTokenizedKeyPropName(ComponentIdentity cloneContextId, string keyName, string propName)
        {
            //Note: using the '%' in the smartKeyPropName since it gets tokenized in the DynamicMember.
            return string.Format("{0}%{1}%{2}%{3}", mTokenizedKeyPropPrefix, cloneContextId, keyName, propName);
        }
        #endregion

        #region ClearTokenizedKeyProperties
        /// <summary>
        /// Removes every tokenized-key dynamic property for one clone context; keyName is not used
        /// in the match. Names are gathered before any removal, so removal does not happen while
        /// the properties are being enumerated.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public static void ClearTokenizedKeyProperties(ConnectableHost connectableHost, ComponentIdentity cloneContextId, string keyName)
        {
            if (connectableHost == null)
            {
                throw new ArgumentNullException();
            }

            List<string> propertyNames = new List<string>();

            foreach (PropertyInfo info in Reflector.GetDynamicProperties(connectableHost))
            {
                if (info.Name.StartsWith(mTokenizedKeyPropPrefix + "%" + cloneContextId))
                {
                    propertyNames.Add(info.Name);
                }
            }

            foreach (string name in propertyNames)
            {
                connectableHost.DynamicMembers.RemoveProperty(name);
            }
        }
        #endregion        

        #region GetKeyInfo
        /// <summary>
        /// Returns the first KeyInfo for the clone context, or null when there is none.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public static KeyInfo GetKeyInfo(ConnectableHost connectableHost, ComponentIdentity cloneContextId)
        {
            foreach (KeyInfo info in connectableHost.mKeyInfos)
            {
                if (info.CloneContextId != cloneContextId)
                {
                    continue;
                }

                return info;
            }
            return null;
        }
        #endregion

        #region SetKeyInfos
        /// <summary>
        /// Replaces KeyInfos and brings the smart-key dynamic properties in line with them. There
        /// is one property for each writable property of each smart key type, and smart-key
        /// properties no longer used are removed. Tokenized-key properties are left alone.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public static void SetKeyInfos(ConnectableHost connectableHost, KeyInfo[] keyInfos)
        {
            connectableHost.KeyInfos = new KeyInfoCollection(keyInfos);

            ArrayList smartKeyPropNamesUsed = new ArrayList();
            foreach (KeyInfo info in connectableHost.KeyInfos)
            {
                // A None key uses the prototype's key and needs no dynamic properties.
                if (info.KeyName == "None")
                {
                    continue;
                }
                IComponent contextInst = GetComponentIndexService(connectableHost).GetInstance(info.CloneContextId);
                if (contextInst == null)
                {
                    throw
                        new NullReferenceException(
                            "Could not get prototype component reference for CloneContextId: " +
                            info.CloneContextId);
                }
                ProvidesKeyAttribute attrib =
                    HierarchyHelper.GetProvidesKeyAttribute(Reflector.GetTypeFromInstance(contextInst, false), info.KeyName);
                // A key that the context type does not provide is logged and skipped, and its old
                // properties are then removed below.
                if (attrib == null)
                {
                    const string message = "Could not get ProvidesKey attribute on type: {0} for key named: {1}.  This key could be UnProvided by a subclass.";
                    string typeFullName = Reflector.GetTypeFromInstance(contextInst, false).FullName;
                    Diagnostic.TraceWarning(TraceCategory.AUTOMATION, string.Format(message, typeFullName, info.KeyName));
                    continue;
                }
                if (attrib is ProvidesSmartKeyAttribute)
                {
                    foreach (
                        PropertyInfo pi in ((ProvidesSmartKeyAttribute) attrib).Type.GetProperties())
                    {
                        if (!pi.CanWrite)
                        {
                            continue;
                        }
                        //Note: using the '%' in the smartKeyPropName since it gets tokenized in the DynamicMember.
                        string smartKeyPropName = BuildSmartKeyPropName(info.CloneContextId,
                                                                        info.KeyName, pi.Name);
                        smartKeyPropNamesUsed.Add(smartKeyPropName);
                        PropertyInfo smartKeyProp =
                            Reflector.GetProperty(smartKeyPropName, connectableHost);
                        // An existing property is kept, so its current value survives the rebuild.
                        if (smartKeyProp != null)
                        {
                            continue;
                        }
                        connectableHost.mDynamicMembers.AddProperty(smartKeyPropName, pi.PropertyType, false, true);
                    }
                }
            }
            //can remove unused smartKey properties.
            ArrayList smartKeyPropsToRemove = new ArrayList();
            // Smart-key properties whose names were not produced above are removed, for example
            // after a context leaves KeyInfos.
            foreach (PropertyInfo pi in connectableHost.mDynamicMembers.GetProperties())
            {
                if (
                    pi.Name.StartsWith(mSmartKeyPropPrefix) &&
                    !smartKeyPropNamesUsed.Contains(pi.Name))
                {
                    smartKeyPropsToRemove.Add(pi.Name);
                }
            }
            foreach (string smartKeyProp in smartKeyPropsToRemove)
            {
                connectableHost.mDynamicMembers.RemoveProperty(smartKeyProp);
            }
        }
        #endregion

        /// <summary>
        /// At run time, swaps a placeholder InstanceUniqueId for the real identity found by the
        /// recording placeholder resolver. The swap is recorded with the runtime tracker so that
        /// ConnectRuntimeLinks can apply it to links, and then the host is restored. It does
        /// nothing when unsited, in design mode, or when no resolver is registered.
        /// </summary>
        public static void CheckAndResolvePlaceholder(IConnectableHost connectableHost)
        {
            if (connectableHost == null)
            {
                throw new ArgumentNullException("connectableHost");
            }

            if (connectableHost.Site == null)
            {
                return;
            }

            if (ComponentIdentity.IsNullOrEmpty(connectableHost.InstanceUniqueId))
            {
                return;
            }

            if (connectableHost.Site.DesignMode)
            {
                return;
            }

            // Placeholder identities are recognized by containing the text placeholder in any
            // letter case.
            if (connectableHost.InstanceUniqueId.ToString().IndexOf("placeholder", StringComparison.OrdinalIgnoreCase) == -1)
            {
                return;
            }
            IRecordingPlaceholderResolver resolverService = connectableHost.Site.GetService<IRecordingPlaceholderResolver>(false);
            if (resolverService == null)
            {
                return;
            }
            IRuntimePlaceholderTracker tracker = connectableHost.Site.GetService<IRuntimePlaceholderTracker>(true);
            IComponentIndexService idxSvc = connectableHost.Site.GetService<IComponentIndexService>(true);
            string instanceName = idxSvc.GetName(connectableHost.InstanceUniqueId);
            string parentId = connectableHost.InstanceUniqueId.ParentId.ToString();
            string hostId = connectableHost.UniqueId.ToString();
            string newId;
            // An unresolved placeholder throws, naming the instance.
            if (!resolverService.TryResolvePlaceholder(hostId, parentId, connectableHost.InstanceUniqueId.ToString(), instanceName, out newId))
            {
                throw new ApplicationException("Unable to resolve placeholder: '"+instanceName+"'");
            }
            ComponentIdentity newRef = new ComponentIdentity(newId);
            // The mapping is registered before the identity changes, while the old identity is
            // still known.
            tracker.RegisterPlaceholderReplacement(connectableHost.InstanceUniqueId.ToString(), newRef.ToString());
            connectableHost.InstanceUniqueId = newRef;
            ((ConnectableHost) connectableHost).Restore(connectableHost.Site);
        }

        #region GetInstance
        /// <summary>
        /// Looks up the instance behind InstanceUniqueId. At run time, it returns null until fixup
        /// has started, and returns null for non-instantiated placeholders. For a non-global
        /// instance during an execution, the copy on the execution's local stack is returned
        /// instead of the shared one.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public static IComponent GetBaseInstance(IConnectableHost connectableHost, ExecutionEventArgs executionArgs = null)
        {
            if (connectableHost == null)
            {
                throw new ArgumentNullException("connectableHost");
            }

            if (connectableHost.Site == null)
            {
                return null;
            }

            if (!connectableHost.Site.DesignMode && connectableHost.FixupStatus == FixupStatus.NotStarted)
            {
                return null;
            }

            if (connectableHost.IsNonInstantiatedPlaceholder)
            {
                return null;
            }

            // Tries the project-specific index before the shared one; see
            // GetInstanceFromProjectSpecificDictionary.
            IComponent inst = GetInstanceFromProjectSpecificDictionary(connectableHost, connectableHost.InstanceUniqueId);
            if (inst == null)
            {
                return null;
            }

            //If we are in DesignMode then there is no need to look in the local stack.
            if (connectableHost.Site.DesignMode)
            {
                return inst;
            }

            //If we are calcing up the memberinfos in Restore() then we don't have an executionArgs yet.
            if (executionArgs == null)
            {
                // Without execution arguments, as during Restore, there is no local stack, so the
                // shared instance is returned.
                return inst;
            }

            ConnectableScope scope = ExtendedProperty.GetScope(inst);
            if (scope == ConnectableScope.Global)
            {
                return inst;
            }

            // Returns null when the local stack has no entry for this identity.
            return executionArgs.LocalStack.GetLocal(connectableHost.InstanceUniqueId) as IComponent;
        }
        #endregion

        #region BuildMemberToPrototypeConversions
        /// <summary>
        /// Rebuilds one prototype per current MemberInfo, in the same order.
        /// </summary>
        protected virtual void BuildMemberPrototypes()
        {
            mMemberPrototypes.Clear();

            for (int i = 0; i < mMemberInfos.Length; i++)
            {
                MemberPrototype proto = new MemberPrototype(mMemberInfos[i]);
                mMemberPrototypes.Add(proto);
            }
        }
        #endregion

        #region Initialize
        /// <summary>
        /// Stores the service provider on every call, but performs the one-time setup only on the
        /// first. That setup fills the clone context data, drops KeyInfos whose context is gone,
        /// and caches the scope and hosting-service results. For valid hosts, the component name is
        /// also refreshed.
        /// </summary>
        protected virtual void Initialize(IServiceProvider serviceProvider, bool initialCreate)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }

            mServiceProvider = serviceProvider;

            if (Initialized)
            {
                return;
            }
            // Set before the work below, so a reentrant call returns early, and the scope and
            // service checks that follow are not yet served from the cache.
            Initialized = true;

            //Grab and cache the runtime status service otherwise
            //multithreaded programs at runtime can cause LocalComponents to get
            //their Site removed momentarily when in fact they are still
            //perfectly alive (i.e. ps.QueryResult).
            mRuntimeStatusService = serviceProvider.GetService<IRuntimeStatusService>(true);

            //Prime the GhostKeyInfo property before we create any proxies
            //so that if the context type is not available then just continue on.
            PrimeCloneContextInfo(this);

            // Remove any KeyInfos that have no corresponding component.  This
            // can happen when a Context component is disabled.
            for (int i = KeyInfos.Count - 1; i >= 0; i--)
            {
                // Walks backwards, so RemoveAt does not shift entries that have not been checked
                // yet.
                IComponent component = GetComponentIndexService(this).GetInstance(KeyInfos[i].CloneContextId);
                if (component == null)
                {
                    KeyInfos.RemoveAt(i);
                }
            }

            //Check to see if we don't have a Context instance and then determine the out of scope condition
            IContextHelperService ctxHelperSvc = Site.GetService<IContextHelperService>(true);
            // A context instance is never out of scope, and mOutOfScope stays false for it.
            if (!ctxHelperSvc.IsContextInstance())
            {
                mOutOfScope = IsOutOfScope(this);
            }

            // Cache whether or not we are hosting a service
            mIsHostingService = IsHostingService(this, out mHostedService);
            
            if (!IsPlaceholder && !IsDeprecated && IsValid)
            {
                // Only hosts that are real, current and valid take their name from the base
                // instance.
                mComponentName = BaseInstanceName;
            }
        }
        #endregion

        #region PrimeParent
        /// <summary>
        /// Registers this host with its parent under ParentMemberName, after deserialization, when
        /// only the stored parent identity is known. A parent without a member name throws.
        /// </summary>
        protected void PrimeParent()
        {
            if (ParentConnectableHost == null)
            {
                return;
            }

            if (string.IsNullOrWhiteSpace(ParentMemberName))
            {
                throw new BaseApplicationException($"{nameof(ParentMemberName)} value is null for '{this}' with parent '{ParentConnectableHost}'.");
            }

            ParentConnectableHost.AddChild(ParentMemberName, this);
        }
        #endregion

        #region RestoreMembers
        /// <summary>
        /// Resolves every stored prototype to a member, trying system, dynamic and extension
        /// members before all members. Matches fill mMemberInfos from index 0 in prototype order;
        /// unmatched prototypes get a null MatchingMember and leave trailing entries null, which
        /// Fixup reports.
        /// </summary>
        protected virtual void RestoreMembers()
        {
            if (mMemberPrototypes == null)
            {
                mMemberPrototypes = new MemberPrototypeCollection();
            }
            mMemberInfos = new MemberInfo[mMemberPrototypes.Length];

            int index = 0;
            foreach (MemberPrototype memberProto in mMemberPrototypes)
            {
                MemberInfo info;
                info = GetMatchingMember(memberProto, MemberFlags.System | MemberFlags.Dynamic | MemberFlags.Extension) ??
                    GetMatchingMember(memberProto, MemberFlags.All);
                if (info == null)
                {
                    memberProto.MatchingMember = null;
                    continue;
                }
                memberProto.MatchingMember = info;
                mMemberInfos[index] = info;
                index++;
            }
        }
        #endregion

        #region OnExceptionThrown
        /// <summary>
        /// Raises ExceptionThrown with the execution arguments and the exception.
        /// </summary>
        protected void OnExceptionThrown(ExecutionEventArgs executingArgs, Exception exception)
        {
            if (ExceptionThrown != null)
            {
                ExceptionThrown(this, new ExceptionEventArgs(executingArgs, exception));
            }
        }
        #endregion

        #region OnFittingsChanged
        /// <summary>
        /// Raises FittingsChanged. A handler exception is published and shown through the
        /// notification service instead of being rethrown, and a missing notification service
        /// throws ServiceNotAvailableException.
        /// </summary>
        protected void FireFittingsChanged()
        {
            if (FittingsChanged != null)
            {
                try
                {
                    FittingsChanged(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    Diagnostic.PublishException(ex);
                    INotificationService notification = (INotificationService)mServiceProvider.GetService(typeof(INotificationService));
                    if (notification == null)
                    {
                        throw new ServiceNotAvailableException(typeof(INotificationService));
                    }
                    notification.ShowError("Error occurred on ConnectableHost.FittingsChanged event." + Environment.NewLine + Environment.NewLine + ex.Message);
                }
            }
        }
        #endregion

        #region OnFittingRenamed
        /// <summary>
        /// Raises FittingRenamed, with the same error handling as FireFittingsChanged.
        /// </summary>
        protected void FireFittingRenamed(BaseFitting fitting, string oldName, string newName)
        {
            if (FittingRenamed != null)
            {
                try
                {
                    FittingRenamed(this, new FittingRenameEventArgs(fitting, oldName, newName));
                }
                catch (Exception ex)
                {
                    Diagnostic.PublishException(ex);
                    INotificationService notification = (INotificationService)mServiceProvider.GetService(typeof(INotificationService));
                    if (notification == null)
                    {
                        throw new ServiceNotAvailableException(typeof(INotificationService));
                    }
                    notification.ShowError("Error occurred on ConnectableHost.FittingRenamed event." + Environment.NewLine + Environment.NewLine + ex.Message);
                }
            }
        }
        #endregion

        /// <summary>
        /// Returns the first candidate member that the prototype matches. The second argument tells
        /// Matches whether more than one candidate was found. A context-proxied host with no match
        /// gets a proxy member made by the factory, so remote members resolve without a local type.
        /// </summary>
        private MemberInfo GetMatchingMember(MemberPrototype prototype, MemberFlags memberFlags)
        {
            MemberInfo[] inInstance = GetMemberForInstance(this, prototype.MemberName, prototype.MemberType, memberFlags);
            MemberInfo foundMember = null;
            foreach (MemberInfo info in inInstance)
            {
                if (!prototype.Matches(info, inInstance.Length > 1))
                {
                    continue;
                }
                foundMember = info;
                break;
            }
            // When no member matches and the host is backed by a context proxy, create a proxy member instead.
            if (foundMember == null && ContextProxy != null)
            {
                IProxyMemberFactory memFact = Site.GetService<IProxyMemberFactory>(true);
                foundMember = memFact.CreateMember(this, prototype.MemberName, prototype.MemberType);
            }
            return foundMember;
        }

        /// <summary>
        /// Resolves mInstanceType from the static type name, the live instance, a type proxy,
        /// stored type info or the stored name. When a sub-property is used, it then follows the
        /// path's property types, so the result is the type of the path's last property.
        /// </summary>
        private void UpdateInstanceType()
        {
            ITypeResolutionService typeResSvc = Site.GetService<ITypeResolutionService>(true);
            IComponent instance = GetBaseInstance(this, null);
            // Static members resolve the stored type name and must succeed. An empty name takes
            // the instance path instead.
            if (IsStaticMember && mInstanceTypeName != string.Empty)
            {
                mInstanceType = typeResSvc.GetType(mInstanceTypeName, false);
                if (mInstanceType == null)
                {
                    throw new BaseApplicationException("Failed to resolve type '"+mInstanceTypeName+"'.");
                }
            }
            else
            {
                // An unresolved component leaves the type null, so the next InstanceType read
                // tries again.
                if (instance != null && Reflector.GetTypeFromInstance(instance, false) == typeof(UnresolvedComponent))
                {
                    mInstanceType = null;
                    return;
                }
                if (instance is ComponentTypeInfo)
                {
                    mInstanceType = (instance as ComponentTypeInfo).Type;
                }
                else if (instance is TypeProxy)
                {
                    mInstanceType = (instance as TypeProxy).ProxiedType;
                }
                else if (instance != null)
                {
                    mInstanceType = instance.GetType();
                }
                else {
                    // instance could be null, but this doesn't mean its inappropriate to have an InstanceType variable
                    mInstanceType = typeResSvc.GetType(mInstanceTypeName, false);
                    if (mInstanceType == null)
                    {
                        return;
                    }
                }
            }

            if (UsesSubProperty)
            {
                string[] subMemberInfoNames;
                string startName;
                int startIndex;
                if (ComponentIdentity.IsNullOrEmpty(ParentUniqueId))
                {
                    // A root host that has a type but no instance keeps the base type rather than
                    // walking the path.
                    if(instance==null && mInstanceType != null)
                    {
                        return;
                    }
                    subMemberInfoNames = SubProperty.Split('.');
                    startName = BaseInstanceName;
                    startIndex = 0;
                }
                else
                {
                    // A child host starts from the parent's type and skips the segments that
                    // GetStartingSubMemberInfo assigns to the parent's member.
                    mInstanceType = typeResSvc.GetType(ParentTypeName);
                    if (mInstanceType == null)
                    {
                        return;
                    }
                    GetStartingSubMemberInfo(out subMemberInfoNames, out startIndex, out startName);
                }

                if (mInstanceType != null)
                {
                    for (int i = startIndex; i < subMemberInfoNames.Length; i++)
                    {
                        startName = startName + "." + subMemberInfoNames[i];
                        // Follows the most derived property of each segment. For SubProperty
                        // Items.Count on an order type, the walk moves to the Items property's
                        // type and ends with Count's type.
                        PropertyInfo propInfo = Reflector.GetLowestProperty(mInstanceType, subMemberInfoNames[i]);
                        if (propInfo == null)
                        {
                            string message =
                                $"Could not get PropertyInfo for Property: {startName} on Instance: {mInstanceUniqueId} ";
                            throw new BaseApplicationException(message);
                        }
                        mInstanceType = propInfo.PropertyType;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Decides where a child's path walk starts. A method parent uses the first two segments,
        /// the method and its result or out parameter, so the walk starts at index 2; a property
        /// parent uses one, so it starts at index 1. For Method with Result.Customer.Name, the walk
        /// starts at Name with startName ComponentName.Result.Customer. Other member kinds throw.
        /// </summary>
        private void GetStartingSubMemberInfo(out string[] subMemberNames, out int startIndex, out string startName)
        {
            subMemberNames = SubProperty.Split('.');
            switch (ParentMemberType)
            {
                case MemberTypes.Method:
                    startIndex = 2;
                    startName = $"{ComponentName}.{subMemberNames[0]}.{subMemberNames[1]}";
                    break;
                case MemberTypes.Property:
                    startIndex = 1;
                    startName = ComponentName + "." + subMemberNames[0];
                    break;
                default:
                    throw new BaseApplicationException($"Parent ConnectableHost MemberType cannot be {ParentMemberType}.");
            }
        }


        /// <summary>
        /// Finds the first prototype with an exactly equal member name, or null when there is none.
        /// </summary>
        private MemberPrototype GetPrototype(string memberName)
        {
            if (mMemberPrototypes == null)
            {
                return null;
            }
            foreach (MemberPrototype prototype in mMemberPrototypes)
            {
                if (memberName != prototype.MemberName)
                {
                    continue;
                }
                return prototype;
            }

            return null;
        }

        /// <summary>
        /// Only instance-backed hosts that are neither service hosts nor out of scope should have
        /// their dependency updated.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public virtual bool ShouldUpdateDependency()
        {
            if (ComponentIdentity.IsNullOrEmpty(InstanceUniqueId))
            {
                return false;
            }

            if (this.IsHostingService())
            {
                return false;
            }

            if (this.IsOutOfScope())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Combines instance name and display name; the eventLink argument does not affect the
        /// result.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public virtual string GetPlaybackDescription(bool eventLink)
        {
            string playbackDesc = InstanceName + "." + DisplayName;
            return playbackDesc;
        }

        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public bool IsHostingService()
        {
            object serviceInstance;
            return IsHostingService(out serviceInstance);
        }

        /// <summary>
        /// After initialization, returns the values cached in Initialize; before it, computes them
        /// fresh on every call.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public bool IsHostingService(out object serviceInstance)
        {
            if (Initialized)
            {
                serviceInstance = mHostedService;
                return mIsHostingService;
            }
            return IsHostingService(this, out serviceInstance);
        }

        /// <summary>
        /// Before initialization, a context instance is never out of scope, and any other host is
        /// checked directly; afterwards, the cached result is returned.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public bool IsOutOfScope()
        {
            if (Initialized)
            {
                return mOutOfScope;
            }

            IContextHelperService ctxHelperSvc = Site.GetService<IContextHelperService>(true);
            if (ctxHelperSvc.IsContextInstance())
            {
                return false;
            }

            return IsOutOfScope(this);
        }

        /// <summary>
        /// No member has a default here. When a subclass returns true, GetDecisionLinksToFire reads
        /// the member through GetDataValue.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public virtual bool HasDefaultValue(string memberName)
        {
            return false;
        }

        /// <summary>
        /// Add or modify decision case data type for memberName
        /// </summary>
        /// <param name="memberName"></param>
        /// <param name="newType"></param>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public virtual void ApplyTypeCast(string memberName, Type newType)
        {
            // Stores the cast type's assembly-qualified name on the prototype. GetCastType
            // resolves it later, and GetDecisionLinksToFire converts decision values with it.
            // Unknown member names are ignored.
            if (String.IsNullOrEmpty(memberName))
            {
                throw new ArgumentNullException(nameof(memberName));
            }

            MemberPrototype prototype = GetPrototype(memberName);
            if (prototype != null)
            {
                prototype.CastTypeName = newType.AssemblyQualifiedName;
            }
        }

        /// <summary>
        /// Remove custom decision case datat type attribute for memberName
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public virtual void RemoveTypeCast(string memberName)
        {
            // Clears the stored cast type so decision values are compared without conversion.
            // Unknown member names are ignored.
            if (String.IsNullOrEmpty(memberName))
            {
                throw new ArgumentNullException(nameof(memberName));
            }

            MemberPrototype prototype = GetPrototype(memberName);
            if (prototype != null)
            {
                prototype.CastTypeName = null;
            }
        }

        /// <summary>
        /// Returns the AssemblyQualifiedName of the custom type associated with the memberName
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public virtual string GetCastTypeName(string memberName)
        {
            // Returns null when no prototype has that member name or when no cast is set.
            if (String.IsNullOrEmpty(memberName))
            {
                throw new ArgumentNullException(nameof(memberName));
            }

            MemberPrototype prototype = GetPrototype(memberName);
            if (prototype == null)
            {
                return null;
            }

            return prototype.CastTypeName;
        }

        /// <summary>
        /// Resolves the stored cast type name through the type resolution service from the stored
        /// service provider, so it needs Restore or Initialize to have run.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public Type GetCastType(string memberName)
        {
            if (String.IsNullOrEmpty(memberName))
            {
                throw new ArgumentNullException(nameof(memberName));
            }

            string assemblyQualifiedTypename = GetCastTypeName(memberName);
            if (string.IsNullOrEmpty(assemblyQualifiedTypename))
            {
                return null;
            }

            ITypeResolutionService typeResSvc = mServiceProvider.GetService<ITypeResolutionService>(true);
            return typeResSvc.GetType(assemblyQualifiedTypename);
        }

        /// <summary>
        /// Runs restore and initialization once, then checks that every member prototype resolved.
        /// The lock covers only the status transition, so concurrent callers after the first return
        /// at once. The finally block marks the status Complete even when restore or the member
        /// check throws.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public virtual void Fixup(IServiceProvider serviceProvider)
        {
            lock (this)
            {
                if(FixupStatus != FixupStatus.NotStarted)
                {
                    return;
                }
                FixupStatus = FixupStatus.InProgress;
            }
            try
            {
                Restore(serviceProvider);
                Initialize(serviceProvider, false);

                // A placeholder has no members to check, so unresolved prototypes do not fail
                // fixup.
                if (IsPlaceholder)
                {
                    return;
                }

                ArrayList invalidMemberProtos = new ArrayList();
                foreach (MemberPrototype proto in MemberPrototypes)
                {
                    if (proto.MatchingMember == null)
                    {
                        invalidMemberProtos.Add(proto);
                    }
                }
                if (invalidMemberProtos.Count > 0)
                {
                    MemberPrototype[] prototypes = (MemberPrototype[]) invalidMemberProtos.ToArray(typeof (MemberPrototype));
                    // The exception names the type when it resolved and the type name otherwise,
                    // listing every unresolved prototype.
                    if (InstanceType == null)
                    {
                        throw new CannotResolveMemberException(InstanceTypeName, prototypes,
                                                               string.Format("Could not resolve Type: '{0}'",
                                                                             InstanceTypeName));
                    }
                    else
                    {
                        throw new CannotResolveMemberException(InstanceType, prototypes);
                    }
                }
            }
            finally
            {
                FixupStatus = FixupStatus.Complete;
            }
        }

        #region BeginUpdateFittings
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public void BeginUpdateFittings()
        {
            mUpdatingFittings = true;
        }
        #endregion

        #region EndUpdateFittings
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public void EndUpdateFittings()
        {
            mUpdatingFittings = false;
        }
        #endregion
        /// <summary>
        /// Returns the object this host acts on, in priority order: a hosted service, then nothing
        /// for static, deprecated and non-instantiated hosts, then the context proxy. After that
        /// come a query-control clone for the execution, the execution's local stack, and the
        /// component index. A sub-property path is then walked from whatever was found.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public virtual object GetInstance(ExecutionEventArgs executionArgs)
        {
            object serviceInstance;
            if (this.IsHostingService(out serviceInstance))
            {
                return serviceInstance;
            }

            if (IsStaticMember)
            {
                //Nothing to do with static members.
                return null;
            }

            if (IsDeprecated)
            {
                return null;
            }

            if (IsNonInstantiatedPlaceholder)
            {
                return null;
            }

            if (ContextProxy != null)
            {
                return ContextProxy;
            }

            object instance = null;
            if (executionArgs != null)
            {
                IQueryControlBroker queryControlBroker = Site.GetService<IQueryControlBroker>(true);
                string potentialQueryKey, potentialQueueId;
                // The outermost query key in the execution's metadata selects a clone of this
                // instance from the query control broker.
                potentialQueryKey = executionArgs.GetOuterMostMetadata(queryControlBroker.ExecuteQueryKey,
                                                                       out potentialQueueId);
                if (!string.IsNullOrWhiteSpace(potentialQueryKey))
                {
                    instance = queryControlBroker.GetQueryControlClone(potentialQueueId, potentialQueryKey,
                                                                       this.InstanceUniqueId);
                }
            }
            // The local stack is used only when execution arguments exist and hold this identity;
            // otherwise the component index is used.
            if (instance == null && executionArgs != null && executionArgs.LocalStack.ExistsOnStack(mInstanceUniqueId))
            {
                instance = executionArgs.LocalStack.GetLocal(mInstanceUniqueId);
            }
            else if (instance == null)
            {
                instance = GetInstanceFromProjectSpecificDictionary(this, mInstanceUniqueId);
            }

            if (instance == null)
            {
                return null;
            }
            
            // The sub-property value replaces the instance. A broken path throws inside
            // GetSubPropertyInstance.
            if (UsesSubProperty)
            {
                instance = GetSubPropertyInstance(this, instance);
            }

            return instance;
        }

        /// <summary>
        /// Returns the instance a running host acts on. A query-control clone is tried first, with
        /// its control timeout set. After that, the instance comes from the script dictionary, the
        /// context proxy, a hosted service, the base instance, or the clone chosen by the key
        /// container. A sub-property walk comes last.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public static object GetWorkingInstance(ConnectableHost connectableHost, ExecutionEventArgs executionArgs)
        {
            // try to retrieve the instance being operated upon using a key provided via a query token
            object instance;

            IQueryControlBroker queryControlBroker = connectableHost.Site.GetService<IQueryControlBroker>(false);

            string potentialQueueId = null;
            // When the broker service is missing, no query key is read and the query path is
            // skipped.
            string potentialQueryKey = (queryControlBroker == null)
                                        ? null
                                        : executionArgs.GetOuterMostMetadata(queryControlBroker.ExecuteQueryKey, out potentialQueueId);

            if (!string.IsNullOrWhiteSpace(potentialQueryKey)
                && !ComponentIdentity.IsNullOrEmpty(connectableHost.InstanceUniqueId))
            {
                instance = queryControlBroker.GetQueryControlClone(potentialQueueId,
                                                                   potentialQueryKey,
                                                                   connectableHost.InstanceUniqueId);

                // A query clone whose sub-property walk returns null falls through to the lookups
                // below; other failures of the walk throw.
                if (connectableHost.UsesSubProperty
                    && instance != null)
                {
                    instance = GetSubPropertyInstance(connectableHost, instance);
                    if (instance != null)
                    {
                        IControlBase controlBase = instance as IControlBase;
                        if (controlBase != null)
                        {
                            controlBase.Timeout = executionArgs.ControlWaitTimeout;
                        }
                        return instance;
                    }
                }
                else if (instance != null)
                {
                    IControlBase controlBase = instance as IControlBase;
                    if (controlBase != null)
                    {
                        controlBase.Timeout = executionArgs.ControlWaitTimeout;
                    }
                    return instance;
                }
            }

            // do things the old way in order to setup default consumer type behavior
            // better handling of static methods invoked from consumers	
            IClonedInstanceBroker broker = connectableHost.ClonedInstanceBroker;
            if (connectableHost.CloneContextId != ComponentIdentity.Empty)
            {
                // The clone context's prototype is registered with the broker before any clone is
                // requested.
                IComponent prototype = broker.GetPrototype(connectableHost.mCloneContextId);
                if (!broker.IsRegistered(prototype))
                {
                    broker.RegisterInstance(prototype);
                }
            }

            // Checked after the query path, so a query-control clone is still returned for an
            // out-of-scope host.
            if (connectableHost.mOutOfScope)
            {
                throw new ConnectableException(connectableHost, "Local component accessed out of scope.");
            }

            // Need to handle special cases where the connectableHost is really a Torrovio Script
            if (typeof(Torrovio.RaltaRix.Services.IScriptComponent).IsAssignableFrom(connectableHost.InstanceType))
            {
                Torrovio.RaltaRix.Services.IScriptDictionaryService scriptDict = connectableHost.Site.GetService<Torrovio.RaltaRix.Services.IScriptDictionaryService>(true);
                instance = scriptDict.GetScript(connectableHost.InstanceUniqueId.ToString());
                return instance;
            }

            if (connectableHost.ContextProxy != null)
            {
                return connectableHost.ContextProxy;
            }

            object serviceInstance;
            if (connectableHost.IsHostingService(out serviceInstance))
            {
                instance = serviceInstance;
            }
            else if (connectableHost.CloneContextId == ComponentIdentity.Empty || !connectableHost.mCanClone)
            {
                instance = GetBaseInstance(connectableHost, executionArgs);
            }
            else
            {
                Guid key;
                // A host that depends on context reads the key pushed upstream by
                // UpdateKeyContainer, and a missing key throws. A contextless host always uses the
                // prototype's key.
                if (!connectableHost.Contextless)
                {
                    key = executionArgs.KeyContainer.GetKeyForContextId(connectableHost.CloneContextId);
                    if (key == Guid.Empty)
                    {
                        string message = string.Format("Expected Key to be set upstream for component: {0} on CloneContextId: {1}", connectableHost.InstanceName, connectableHost.CloneContextId);
                        throw new KeyNotFoundException(message);
                    }
                }
                else
                {
                    key = connectableHost.ClonedInstanceBroker.GetPrototypeKey(connectableHost.CloneContextId);
                    if (key == Guid.Empty)
                    {
                        throw new KeyNotFoundException("Cannot get prototype's key for CloneContextId: " + connectableHost.CloneContextId);
                    }
                }

                // The clone is found by context, component name and key; a null result throws with
                // all three values.
                instance = connectableHost.ClonedInstanceBroker.GetInstance(connectableHost.CloneContextId, connectableHost.mComponentName, key);
                if (instance == null)
                {
                    const string message = "Could not get Cloned instance for CloneContextId: {0} Component: {1} Key: {2}";
                    throw new NullReferenceException(string.Format(message, connectableHost.CloneContextId, connectableHost.mComponentName, key));
                }
            }

            // Only static members may end up with no instance.
            if (!connectableHost.IsStaticMember && instance == null)
            {
                throw new NullReferenceException("GetWorkingInstance() did not return a valid instance.  InstanceName: " + connectableHost.InstanceName);
            }

            //Static Instance Targeted to other machine:
            if (instance is TypeProxy)
            {
                instance = ((TypeProxy)instance).GetInstance();
                if (instance == null)
                {
                    throw new NullReferenceException("GetWorkingInstance() could not get instance from TypeProxy.  InstanceName: " + connectableHost.InstanceName);
                }
            }

            if (connectableHost.UsesSubProperty)
            {
                instance = GetSubPropertyInstance(connectableHost, instance);
            }
            return instance;
        }

        /// <summary>
        /// Sets identity, members, type and sub-property directly, for hosts built in code rather
        /// than deserialized. Prototypes are then rebuilt from the members and the host is
        /// initialized. The fields must be set before UpdateInstanceType runs, and the host must be
        /// sited, because Initialize uses the site.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public virtual void PrimeInstanceInfo(ComponentIdentity instanceUniqueId, MemberInfo[] memberInfos, Type instanceType, string subProperty)
        {
            mMemberInfos = memberInfos;
            mSubProperty = subProperty;
            mInstanceType = instanceType;
            mInstanceUniqueId = instanceUniqueId;
            // For a static member, the type name is stored so that UpdateInstanceType can resolve
            // it again later; instanceType must not be null here.
            if (IsStaticMember)
            {
                mInstanceTypeName = instanceType.FullName;
            }
            // Placeholders keep the given type; other hosts with a sub-property replace it with
            // the path's end type.
            if (!IsPlaceholder && UsesSubProperty)
            {
                UpdateInstanceType();
            }
            BuildMemberPrototypes();

            if (Site == null)
            {
                // on runtime we are trying to create a port and serialize it out 
                throw new NullReferenceException("The connectable host is not sited.");
            }

            // The site is passed as the service provider for Initialize.
            Initialize(Site, true);
        }

        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public override string ToString()
        {
            return this.InstanceName + this.MemberDetails;
        }

        /// <summary>
        /// Replaces the members and rebuilds the prototypes from them; null throws.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public virtual void ReplaceMemberInfos(MemberInfo[] memberInfos)
        {
            if (memberInfos == null)
            {
                throw new ArgumentNullException("memberInfos");
            }
            mMemberInfos = memberInfos;
            BuildMemberPrototypes();
        }

        /// <summary>
        /// Returns the clone context ids of all KeyInfos in order; the outputMember argument does
        /// not affect the result.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public virtual ICollection<ComponentIdentity> GetKeyContextIds(MemberInfo outputMember)
        {
            List<ComponentIdentity> contextCloneIds = new List<ComponentIdentity>(KeyInfos.Count);
            foreach (KeyInfo info in KeyInfos)
            {
                contextCloneIds.Add(info.CloneContextId);
            }
            return contextCloneIds;
        }

        #region SetParent
        /// <summary>
        /// Attaches this host to a parent member: it registers with the parent first, then stores
        /// the identity, member name, member kind, type name and path used later for type
        /// resolution and for walking the cached output. Every argument is required.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public void SetParent(ConnectableHost parent, string parentMemberName, string fullSubMemberPath, 
                    MemberTypes parentMemberType, Type parentType)
        {
            if (parent == null)
            {
                throw new ArgumentNullException("parent");
            }
            if (string.IsNullOrWhiteSpace(parentMemberName))
            {
                throw new ArgumentNullException("parentMemberName");
            }
            if (string.IsNullOrWhiteSpace(fullSubMemberPath))
            {
                throw new ArgumentNullException("fullSubMemberPath");
            }
            if (parentType == null)
            {
                throw new ArgumentNullException("parentType");
            }

            ParentConnectableHost = parent;

            parent.AddChild(parentMemberName, this);

            ParentUniqueId = parent.UniqueId;
            ParentMemberName = parentMemberName;
            ParentMemberType = parentMemberType;
            ParentTypeName = parentType.FullName;
            // Set last, because after initialization the SubProperty setter resolves the instance
            // type from the parent data set above.
            SubProperty = fullSubMemberPath;
        }
        #endregion

        #region AddChild
        /// <summary>
        /// Appends the child to the list for memberName and creates the list on first use. The same
        /// child added twice appears twice.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public void AddChild(string memberName, IConnectableHost childHost)
        {
            if (string.IsNullOrWhiteSpace(memberName))
            {
                throw new ArgumentNullException("memberName");
            }
            if (childHost == null)
            {
                throw new ArgumentNullException("childHost");
            }

            if(mChildHostsByMemberName.ContainsKey(memberName))
            {
                mChildHostsByMemberName[memberName].Add(childHost);
            }
            else
            {
                mChildHostsByMemberName[memberName] = new List<IConnectableHost> {childHost};
            }
        }
        #endregion

        #region RemoveChild
        /// <summary>
        /// Removes the child from every member list and drops lists that become empty. Keys are
        /// removed after the loop, because removing them while enumerating Keys would throw.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public void RemoveChild(ConnectableHost childHost)
        {
            if (childHost == null)
            {
                throw new ArgumentNullException("childHost");
            }

            List<string> keysToRemove = new List<string>();

            foreach(string key in mChildHostsByMemberName.Keys)
            {
                // List.Remove takes out only the first occurrence in each list.
                mChildHostsByMemberName[key].Remove(childHost);
                if(mChildHostsByMemberName[key].Count == 0)
                {
                    keysToRemove.Add(key);
                }
            }

            foreach(string key in keysToRemove)
            {
                mChildHostsByMemberName.Remove(key);
            }
        }
        #endregion

        #region GetCachedOutput
        /// <summary>
        /// Returns a copy, so callers can change the result without affecting the host's table.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public Dictionary<string, object> GetCachedOutput()
        {
            return new Dictionary<string, object>(mResultByMemberName);
        }
        #endregion

        #region GetChildHosts
        /// <summary>
        /// Flattens all member lists into one sequence; it is evaluated lazily, so it reflects the
        /// dictionary at enumeration time.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public IEnumerable<IConnectableHost> GetChildHosts()
        {
            return mChildHostsByMemberName.Values.SelectMany(child => child);
        }
        #endregion

        /// <summary>
        /// Re-links the host to its services, automator, instance and members. The service provider
        /// may be omitted after one has been stored. At run time, when the instance cannot be
        /// found, a context proxy for it must exist or the call throws. RestoreMembers then
        /// resolves the prototypes.
        /// </summary>
        public virtual void Restore(IServiceProvider serviceProvider = null)
        {
            if (serviceProvider == null && mServiceProvider==null)
            {
                throw new ArgumentNullException("serviceProvider", "Argument cannot be null if mServiceProvider hasn't already been set.");
            }
            if (serviceProvider != null)
            {
                mServiceProvider = serviceProvider;
            }

            if (DesignMode)
            {
                // In design mode, the stored display name is refreshed from the current instance
                // name.
                mDisplayName = InstanceName;
            }

            // Get the automator
            IDesignComponent automator = HierarchyHelper.GetDesignComponentForInstance(this);
            mAutomator = automator as Automator;

            // Get my instance
            IComponent baseInstance = GetBaseInstance(this, null);

            // Only a real, non-static, non-deprecated identity with no local instance at run time
            // needs a proxy.
            if (!DesignMode
                && this.InstanceUniqueId != ComponentIdentity.Empty
                && baseInstance == null
                && !this.IsPlaceholder
                && !this.IsDeprecated)
            {
                IContextProxyDictionary proxyDict = Site.GetService<IContextProxyDictionary>(true);
                ContextProxy = proxyDict.GetProxy(this.InstanceUniqueId);
                if (ContextProxy == null)
                {
                    string msg = $"{((IComponent)automator).Site.Name}.{Site.Name} could not get reference to: " +
                        $"{this.InstanceUniqueId}. Context may not have been started.";
                    throw new NullReferenceException(msg);
                }
            }

            RestoreMembers();
        }

        #region IConnectableHost Members
        /// <summary>
        /// Stores the given dictionary instance itself, not a copy.
        /// </summary>
        void IConnectableHost.SetChildHostsByMemberName(Dictionary<string, List<IConnectableHost>> childHostsByMemberName)
        {
            if (childHostsByMemberName == null)
            {
                throw new ArgumentNullException("childHostsByMemberName");
            }
            mChildHostsByMemberName = childHostsByMemberName;
        }

        /// <summary>
        /// Stores the given dictionary instance itself, not a copy.
        /// </summary>
        void IConnectableHost.SetResultByMemberName(Dictionary<string, object> resultByMemberName)
        {
            if (resultByMemberName == null)
            {
                throw new ArgumentNullException("resultByMemberName");
            }
            mResultByMemberName = resultByMemberName;
        }

        /// <summary>
        /// Hands this host's own child and result dictionaries to the other host. When that host is
        /// a ConnectableHost, it keeps the same instances, so later changes on either host are seen
        /// by both.
        /// </summary>
        void IConnectableHost.SyncChildHostsAndResult(IConnectableHost connectableHost)
        {
            if (connectableHost == null)
            {
                throw new ArgumentNullException("connectableHost");
            }
            connectableHost.SetChildHostsByMemberName(mChildHostsByMemberName);
            connectableHost.SetResultByMemberName(mResultByMemberName);
        }
        #endregion

        #region Dynamic Member Provider Methods

        /// <summary>
        /// Holds the smart-key and tokenized-key properties that SetKeyInfos and
        /// ClearTokenizedKeyProperties maintain.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public DynamicMemberCollection DynamicMembers
        {
            get { return mDynamicMembers; }
        }

        /// <summary>
        /// Returns null for every property name.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public virtual object GetPropertyValue(string propertyName, string source)
        {
            return null;
        }

        /// <summary>
        /// Routes sets on dynamic key properties by name prefix: smart-key parts go into their key
        /// object, and tokenized-key parts into the token table. Other names are ignored.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public virtual void SetPropertyValue(string propertyName, object newValue, string source)
        {
            if (propertyName.StartsWith(mSmartKeyPropPrefix))
            {
                HandleSmartKeyPropertySet(propertyName, newValue);
            }
            else if (propertyName.StartsWith(mTokenizedKeyPropPrefix))
            {
                HandleTokenizedKeyPropertySet(propertyName, newValue);
            }
        }

        /// <summary>
        /// Sets the named property on the smart key object for the clone context encoded in the
        /// name; see GetSmartKeyPropertyInfo.
        /// </summary>
        private void HandleSmartKeyPropertySet(string propertyName, object newValue)
        {
            object smartKeyObject;
            PropertyInfo propertyInfo;
            GetSmartKeyPropertyInfo(this, propertyName, out smartKeyObject, out propertyInfo);
            propertyInfo.SetValue(smartKeyObject, newValue, null);
        }

        /// <summary>
        /// Stores the value as a string under the full property name. A value that is not a string
        /// makes the cast throw.
        /// </summary>
        private void HandleTokenizedKeyPropertySet(string propertyName, object newValue)
        {
            if (mTokenValueFromPropName == null)
            {
                mTokenValueFromPropName = new Dictionary<string, string>();
            }
            mTokenValueFromPropName[propertyName] = (string)newValue;
        }
        #endregion
        
        #region IDeserializationCallback Event
        /// <summary>
        /// Called any time the ConnectableHost is deserialized.
        /// </summary>
        /// <param name="sender">The sender.</param>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public virtual void OnDeserialization(object sender)
        {
            // An initialized host does nothing. In design mode, fixup runs with the sender as
            // service provider, and the sender must implement IServiceProvider. At run time,
            // nothing happens here.
            if (Initialized)
            {
                return;
            }

            if (DesignMode)
            {
                IServiceProvider provider = sender as IServiceProvider;
                if (provider == null)
                {
                    throw new ArgumentException("sender does not implement IServiceProvider");
                }
                Fixup(provider);
            }
        }
        #endregion

        #region IPostDeserialization Event
        /// <summary>
        /// Completes setup that needs every object deserialized: clone context data in design mode,
        /// then the sub-property type, then registration with the parent. An initialized host skips
        /// all of it.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public void OnDeserializationComplete(object sender)
        {
            if (Initialized)
            {
                return;
            }

            if (DesignMode)
            {
                PrimeCloneContextInfo(this);
            }

            if (!string.IsNullOrWhiteSpace(mSubProperty))
            {
                // The path's end type is resolved now, because the SubProperty setter does not do
                // it before initialization.
                UpdateInstanceType();
            }

            PrimeParent();
        }
        #endregion

    }
}
