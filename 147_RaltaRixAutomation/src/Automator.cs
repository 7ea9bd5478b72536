/*
 * Turns an automation document's link objects into live links and keeps them indexed so the
 * components on the surface can find their input and output links. ConnectLinks walks the document
 * created in Initialize and passes each RuntimeLink to AddLink, which builds an EventLink,
 * DecisionEventLink or PropertyLink and files it by runtime link, by part id and by source and
 * target host. Every link's raise and propagate events come back here to be traced and, when
 * enabled, written to a log file that OnDeserializationComplete opens and AfterStop or Dispose
 * closes. The expected order is Initialize, OnDeserialization, OnDeserializationComplete,
 * ConnectLinks, and then Stop, which removes the links again through DisconnectLinks. Entry-point
 * calls are handed to the EntryPoint given to RegisterEntryPoint.
 */
namespace RaltaRix.Automation;

using RaltaRix.Automation.Links;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection;
using RaltaRix.Serialization.CodeDom;
using RaltaRix.Services;
using RaltaRix.TypeManagement;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.XPath;

/// <summary>
///	Summary description for Automator.
///	In RaltaRix, we no longer allow a user to drag arbitrary components (such as a
///	Connector) onto their designSurface. Instead, Adapters are allowed to dynamically
///	add components that assist in some way to the container that owns them such
///	as the case with ConnectableHost.
///
///	The Automator is our document, we do not allow the end user to drag
///	components onto this document unless it offers some capability to the
///	automation at hand.  In addition to allowing certain components to contribute to
///	automation through either drag/drop or indirectly through DynamicMethods or
///	mediating between two components, we also allow them to contribute Links
///	where links can be anything from an event -> method call to a property connection.
/// </summary>

[Designer("RaltaRix.Automation.Design.AutomationRootDesigner, Torrovio.Product", typeof(IRootDesigner))]
[DesignerCategory("Code")]
[ToolboxBitmap(typeof(Automator), "Automator.ico")]
[ToolboxItem(false)]
[ToolboxCategory(ToolboxCategoryFilter.Automation)]
[Importable(false)]
[KnownDynamicMemberNames(new[] { "Run" })]
[ApplicationName("Automation")]
[DesignComponentInfo(DesignComponentKind.Automation)]
public class Automator : DesignComponent, IAutomator, IExceptionPublisher, IDynamicMemberProvider, IDynamicMethodHandler
    {
        // Rebuilt by OnDeserializationComplete from the unique ids of container components whose
        // scope is Local. It is hidden from the property grid and from designer serialization.
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public IEnumerable<ComponentIdentity> LocalIds
        {
            get { return mLocalIds; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public int LocalsCount
        {
            get { return mLocalIds.Count; }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public IEnumerable<EventLink> EventLinks
        {
            // The values come from the part-id map, so decision links are included alongside plain
            // event links. Entries stay in that map until Dispose clears it.
            get { return mEventLinkFromPartID.Values; }
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        [Browsable(false), ExtendedMetadata(true)]
        public bool IsUnitTest
        {
            // Derived from the entry point each time it is read: false when there is none,
            // otherwise its UnitTest flag.
            get
            {
                EntryPoint entryPoint = GetEntryPoint();
                if (entryPoint == null)
                    return false;
                return entryPoint.UnitTest;
            }
            // Assignments are accepted but have no effect, because the getter never reads stored
            // state.
            set
            {
            }
        }

        // Created in the constructor with this automator as owner. Content visibility makes the
        // designer serialize the members inside the collection rather than the property itself.
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public DynamicMemberCollection DynamicMembers
        {
            get { return mDynamicMembers; }
        }

        // GridSize, GridStyle, SnapToGrid and ShowDesignCompNames are plain auto-properties for
        // editor layout. No logic in this class reads them.
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public Size GridSize { get; set; }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public AutomationGridStyle GridStyle { get; set; }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public bool SnapToGrid { get; set; }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public bool ShowDesignCompNames { get; set; }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public float DocumentScale
        {
            // Defaults to 1 through the field initializer.
            get { return mDocumentScale; }
            set { mDocumentScale = value; }
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public bool ShouldSerializeDocumentScale()
        {
            // Under the ShouldSerialize<Name> convention of System.ComponentModel, returning false
            // tells designer serialization the scale never needs to be persisted.
            return false;
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        [System.ComponentModel.Browsable(false)]
        [CodeDomSerializable(false)]
        public PointF DocumentPosition
        {
            // Starts at (0, 0). It is also excluded from CodeDom serialization by the attribute
            // above.
            get { return mDocumentPosition; }
            set { mDocumentPosition = value; }
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public bool ShouldSerializeDocumentPosition()
        {
            // Returning false here keeps the document position out of designer serialization, in
            // the same way as DocumentScale.
            return false;
        }

        [MemberVisibility(MemberVisibilityLevel.Editor),
         Browsable(true)]
        [Description("Determines if messages should be displayed when an exception is thrown during automation execution.")]
        public bool SuppressErrors
        {
            // Read only when a subscriber to ExceptionThrown itself throws. When true, the
            // notification dialog is skipped, but the failure is still traced and published.
            get { return mSuppressErrors; }
            set { mSuppressErrors = value; }
        }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        [CodeDomSerializable(false)]
        public IAutomationDocument AutomationDocument
        {
            // Normally set by Initialize through IAutomationDocumentCreator. ConnectLinks,
            // DisconnectLinks, SerializeCodeDomData and the deserialization hooks all work through
            // this document, and Dispose disposes it.
            get { return mAutomationDocument; }
            set { mAutomationDocument = value; }
        }
        //logfile and logging settings
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        [Description("Determines if automation logging is turned on.")]
        public bool LogToFile
        {
            get
            {
                return mLogToFile;
            }
            set
            {
                mLogToFile = value;
                // Turning logging on with no file name gives a default built from the component
                // name. For example, an automator named "Orders" logs to "Orders.log", which
                // GetLogFilePath then places next to the component's file. An existing name is
                // never overwritten.
                if (mLogToFile && mLogFile == "")
                    mLogFile = Name + ".log";
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        [Description("Determines the file path to be used for automation logging.")]
        public string LogFile
        {
            // A rooted path is used as given. A relative one is resolved by GetLogFilePath when
            // the log is opened or a write fails.
            get { return mLogFile; }
            set { mLogFile = value; }
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        [Description("Determines if automation execution events should be logged.")]
        public bool LogEvents
        {
            // Defaults to true. It controls whether event-link raise and executed messages go to
            // the file, and Log still requires LogToFile as well.
            get { return mLogEvents; }
            set { mLogEvents = value; }
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        [Description("Determines if log information should be pushed during automation execution.")]
        public bool LogData
        {
            // Defaults to true. It controls whether property-link propagation messages go to the
            // file, again only when LogToFile is on.
            get { return mLogData; }
            set { mLogData = value; }
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        [System.ComponentModel.Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ComponentIdentityCollection FilteredOut
        {
            // GetFilteredOutIds hands out this same collection object, not a copy.
            get { return mFilteredOut; }
            set { mFilteredOut = value; }
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public bool ShouldSerializeFilteredOut()
        {
            // The collection is persisted only when it exists and holds at least one identity, so
            // an empty list adds nothing to the saved design.
            return (mFilteredOut != null && mFilteredOut.Count > 0);
        }

        [DesignOnly(false),
         Category("Miscellaneous"),
         ExtendedProperty(true),
         MergableProperty(false),
         Browsable(false)]
        [DefaultValue(false)]
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public override bool Sensitive
        {
            get
            {
                // Only forwards to the base member. The override carries the attributes above,
                // including DefaultValue(false) and hiding from the grid.
                return base.Sensitive;
            }
            set
            {
                base.Sensitive = value;
            }
        }

        [Browsable(false)]
        [Description("Gets or Sets a value indicating whether the component is able to restart.")]
        [DefaultValue(true)]
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public override bool IsStartStoppable
        {
            // Forwards to the base. The constructor sets this to false even though the attribute
            // declares true as the default.
            get { return base.IsStartStoppable; }
            set { base.IsStartStoppable = value; }
        }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        [Description("Gets or Sets a value indicating to start this component when main project starts.")]
        [DefaultValue(true)]
        public override bool StartOnProjectStart
        {
            // Forwards to the base value unchanged. The override adds the editor attributes.
            get { return base.StartOnProjectStart; }
            set { base.StartOnProjectStart = value; }
        }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public bool IsTemporary { get; set; } = false;

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        [DefaultValue(AIGenerated.None)]
        public AIGenerated AIGenerationStatus { get; set; } = AIGenerated.None;
        // events
        [MemberVisibility(MemberVisibilityLevel.Component)]
        [Description("Fires when the Launch() method is called.")]
        public event EventHandler Launched;

        // Raised synchronously by Complete, and Launched is raised by Launch. Nothing is raised
        // when there are no subscribers.
        [MemberVisibility(MemberVisibilityLevel.Component)]
        [Description("Fires when the Complete() method is called.")]
        public event EventHandler Completed;

        // Raised by the LinkExceptionEventArgs overload of OnExceptionThrown only when the
        // exception is not tied to an entry-point execution. Exceptions thrown by its handlers are
        // caught there.
        [MemberVisibility(MemberVisibilityLevel.Component)]
        [Description("Occurs when an exception is thrown during automation execution.")]
        public event LinkExceptionEventHander ExceptionThrown;

        // Kept in a separate private delegate, apart from the public ExceptionThrown event. Only
        // the ExceptionThrownEventArgs overload of OnExceptionThrown raises it.
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        event ExceptionThrownHandler IExceptionPublisher.ExceptionThrown
        {
            add { mExceptionThrownDelg += value; }
            remove { mExceptionThrownDelg -= value; }
        }

        // Raised once at the end of ConnectLinks, after every runtime link in the document has
        // been added. It is not raised if an invalid link aborts the loop.
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public event EventHandler LinksConnected;

        // Raised once after DisconnectLinks has passed every runtime link in the document to
        // RemoveLink.
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public event EventHandler LinksDisconnected;

        // Raised from AddLink while the lock on mLinks is held, so handlers run inside that lock.
        // Other threads calling HasLink, AddLink or RemoveLink wait until the handlers return.
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public event EventHandler<LinkEventArgs> LinkAdded;

        // Raised before the runtime link leaves mLinks, so HasLink still returns true for it while
        // handlers run. The link has already been disposed at that point.
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public event EventHandler<LinkEventArgs> LinkRemoved;

        //methods

        //this method is the programmatic way to execute an entrypoint
        //it is expected that parameters match the inputs for the entrypoint

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public object InvokeEntryPoint(object[] parameters)
        {
            EntryPointExecutionArgs executionArgs;
            // The method name is passed as empty because InvokeMethod only uses it in its error
            // message. Every call goes to the registered entry point.
            return InvokeMethod(string.Empty, parameters, string.Empty, out executionArgs);
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public object InvokeEntryPoint(object[] parameters, out string exitPointExecuted)
        {
            object ret = InvokeMethod(string.Empty, parameters, string.Empty, out var executionArgs);
            // Null-conditional access yields null when no execution args came back or no exit
            // point ran. Otherwise the result is the exit point's DisplayName.
            exitPointExecuted = executionArgs?.ExitPointExecuted?.DisplayName;
            return ret;
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public object InvokeEntryPoint(object[] parameters, out string exitPointExecuted, out Torrovio.RaltaRix.Models.UnitTestResult unitTestResult, bool preferLinkExceptions)
        {
            // preferLinkExceptions is handed unchanged to EntryPoint.InvokeMethod. The unit test
            // result is null under the same conditions as the exit point name.
            object ret = InvokeMethod(string.Empty, parameters, string.Empty, out var executionArgs, preferLinkExceptions);
            exitPointExecuted = executionArgs?.ExitPointExecuted?.DisplayName;
            unitTestResult = executionArgs?.UnitTestResult;
            return ret;
        }
        //Link code

        //used for the corral scenarios
        //when ever we create a corral at design time for the specified RuntimeLinks
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public bool HasLink(RuntimeLink runtimeLink)
        {
            // A null argument throws ArgumentNullException, since a null Dictionary key would fail
            // anyway. The lookup takes the same lock as AddLink and RemoveLink.
            if (runtimeLink == null)
                throw new ArgumentNullException();
            lock (this.mLinks)
                return this.mLinks.ContainsKey(runtimeLink);
        }

        //transform the runtimelink into the appropriate baselink
        //we decide the type of baselink to create by looking at
        //the source and target infos, because of the designtime
        //versioning, we can't actually specify the type of link to
        //create in the xml so we need to infer this
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public BaseLink AddLink(RuntimeLink runtimeLink)
        {
            // AddLink can be called more than once for the same link. If the runtime link is
            // already in mLinks, the existing BaseLink is returned and nothing new is built or
            // announced.
            if (runtimeLink == null)
                throw new ArgumentNullException(nameof(runtimeLink));
            lock (this.mLinks)
            {
                BaseLink l;
                if (this.mLinks.TryGetValue(runtimeLink, out l))
                    return l;
                // Decision links skip the member check. Any other link is typed by its port
                // members, so an event source with a method target becomes an EventLink, and
                // CheckConnectionInfos throws InvalidLinkException for combinations it does not
                // accept.
                ConnectionType connectionType = runtimeLink is RuntimeDecisionLink ? ConnectionType.DecisionEventLink : this.CheckConnectionInfos(runtimeLink.SourcePortInfo.MemberInfo, runtimeLink.TargetPortInfo.MemberInfo);
                switch (connectionType)
                {
                    case ConnectionType.DecisionEventLink:
                        l = this.CreateDecisionEventLink(runtimeLink as RuntimeDecisionLink);
                        break;
                    case ConnectionType.EventLink:
                        l = this.CreateEventLink(runtimeLink);
                        break;
                    case ConnectionType.PropertyLink:
                        l = this.CreatePropertyLink(runtimeLink);
                        break;
                    case ConnectionType.BadLink:
                        l = null;
                        break;
                    default:
                        throw new ApplicationException("Impossible Case");
                }
                // A null result is neither stored nor announced, so HasLink stays false for that
                // runtime link and a later call will try again.
                if (l != null)
                {
                    this.mLinks.Add(runtimeLink, l);
                    EventHandler<LinkEventArgs> handler = this.LinkAdded;
                    handler?.Invoke(this, new LinkEventArgs(l));
                }
                return l;
            }
        }

        [Browsable(false),
         MemberVisibility(MemberVisibilityLevel.Editor)]
        public override bool IsRunning
        {
            get
            {
                // Once SuspendExecution has run, the automator reports not running whatever the
                // base state is. Nothing in this class clears the flag.
                if (mExecutionSuspended)
                    return false;
                return base.IsRunning;
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public override bool IsSuspended
        {
            // Reports only the flag set by SuspendExecution, not any suspension tracked by the
            // base class.
            get { return mExecutionSuspended; }
        }

        //removes an existing runtime.  Remove both links and data links.
        //This actually occurs after the document has been wiped and rebuilt.
        //Removes unused data and event links.

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public void RemoveLink(RuntimeLink runtimeLink)
        {
            // A null argument throws. A runtime link that was never added returns quietly, which
            // lets DisconnectLinks pass every document link without checking first.
            if (runtimeLink == null)
                throw new ArgumentNullException(nameof(runtimeLink));
            lock (this.mLinks)
            {
                BaseLink baseLink;
                if (!this.mLinks.TryGetValue(runtimeLink, out baseLink))
                    return;
                try
                {
                    // DecisionEventLink objects are stored in the EventLink part-id map, so they
                    // also take this branch. Their hosts were never put in the per-host lists, so
                    // those lookups simply find nothing to remove.
                    if (baseLink is EventLink eventLink)
                    {
                        // Only this link is taken out of the lists kept for its hosts, so other
                        // links of those hosts stay in GetOutputEventLinks and GetInputEventLinks.
                        if (baseLink.SourceHost != null && this.mEventLinksFromSource.TryGetValue(baseLink.SourceHost, out List<EventLink> sourceEventLinks))
                            sourceEventLinks.Remove(eventLink);
                        if (baseLink.TargetHost != null && this.mEventLinksFromTarget.TryGetValue(baseLink.TargetHost, out List<EventLink> targetEventLinks))
                            targetEventLinks.Remove(eventLink);
                        // The Raising and Raised handlers attached in CreateEventLink or
                        // CreateDecisionEventLink are detached before the link is disposed.
                        eventLink.Raising -= new EventHandler(this.OnEventLinkRaising);
                        eventLink.Raised -= new EventHandler(this.OnEventLinkRaised);
                        eventLink.Dispose();
                    }
                    else if (baseLink is PropertyLink propertyLink)
                    {
                        if (propertyLink.SourceHost != null && this.mDataLinksFromSource.TryGetValue(propertyLink.SourceHost, out List<PropertyLink> sourceDataLinks))
                            sourceDataLinks.Remove(propertyLink);
                        if (propertyLink.TargetHost != null && this.mDataLinksFromTarget.TryGetValue(propertyLink.TargetHost, out List<PropertyLink> targetDataLinks))
                            targetDataLinks.Remove(propertyLink);
                        propertyLink.Dispose();
                    }
                    // The ordering matters: LinkRemoved fires first, and the mLinks entry is
                    // removed afterwards.
                    EventHandler<LinkEventArgs> handler = this.LinkRemoved;
                    handler?.Invoke(this, new LinkEventArgs(baseLink));
                    this.mLinks.Remove(runtimeLink);
                }
                catch (ArgumentOutOfRangeException ex)
                {
                    // Only ArgumentOutOfRangeException is caught, and it is traced and published.
                    // Because the removal from mLinks comes last, the runtime link stays
                    // registered in that case. Other exception types propagate to the caller.
                    Diagnostic.TraceError("Caught exception removing link");
                    Diagnostic.PublishException((Exception)ex, (NameValueCollection)null);
                }
            }
        }

        //does what the name suggests
		private void PerformEarlyFixup() {
			// Runs from BeforeStart. It visits each container component that is an
			// IConnectableHost and calls Fixup with this automator's site, but only for
			// non-placeholder hosts whose type carries a FixupAttribute in BeforeStart mode.
			foreach (IComponent c in Site.Container.Components) {
				var idh = c as IConnectableHost;
				if (idh == null)
					continue;
				//if we don't have a static fixup we also don't need an early fixup
				var fixupAttr = c.GetType().GetAttributes<FixupAttribute>(true).FirstOrDefault();
				// Only the first FixupAttribute found, searching inherited attributes too, decides
				// the mode. A type with no attribute is skipped.
				if (fixupAttr != null && fixupAttr.FixupMode == FixupMode.BeforeStart) {
					if (idh.IsPlaceholder == false)
						idh.Fixup(Site);
				}
			}

		}

		private void CleanConnectableHosts() {
			// Without a site there is no container to walk, so disposal skips this step.
			if (Site == null)
				return; //leave no trace!!!
			foreach (IComponent c in Site.Container.Components) {
				// Matches the concrete ConnectableHost class rather than the interface, so hosts
				// that only implement IConnectableHost are not disposed here.
				var idh = c as ConnectableHost;
				if (idh == null)
					continue;
				idh.Dispose();
			}
		}

        
        //Builds a brand, spanking new EventLink, and registers for raising events and inits it's mappings for eventpartid->eventlink, sourattr->eventlinks, and targattr->eventlinks
        private BaseLink CreateEventLink(RuntimeLink runtimeLink)
        {
            // Links with the same PartId share one map slot, and the later link replaces the
            // earlier one. The source and target hosts are used as Dictionary keys, so both must
            // be non-null or ContainsKey throws ArgumentNullException.
            var eventLink = new EventLink(runtimeLink, this);
            eventLink.Raising += new EventHandler(this.OnEventLinkRaising);
            eventLink.Raised += new EventHandler(this.OnEventLinkRaised);
            this.mEventLinkFromPartID[eventLink.RuntimeLink.PartId] = eventLink;
            // The list for a host is created the first time that host is seen. Each later link
            // from the same host is appended in creation order.
            if (!this.mEventLinksFromSource.ContainsKey(runtimeLink.SourcePortInfo.ConnectableHost))
            {
                var eventLinkList = new List<EventLink>();
                this.mEventLinksFromSource.Add(runtimeLink.SourcePortInfo.ConnectableHost, eventLinkList);
            }
            this.mEventLinksFromSource[runtimeLink.SourcePortInfo.ConnectableHost].Add(eventLink);
            if (!this.mEventLinksFromTarget.ContainsKey(runtimeLink.TargetPortInfo.ConnectableHost))
            {
                var eventLinkList = new List<EventLink>();
                this.mEventLinksFromTarget.Add(runtimeLink.TargetPortInfo.ConnectableHost, eventLinkList);
            }
            this.mEventLinksFromTarget[runtimeLink.TargetPortInfo.ConnectableHost].Add(eventLink);
            return eventLink;
        }

        //Creates decision links...
        private BaseLink CreateDecisionEventLink(RuntimeDecisionLink runtimeLink)
        {
            // Decision links are attached to their source host through
            // ConnectableHost.AddDecisionLink rather than the per-host event lists. For that
            // reason GetInputEventLinks and GetOutputEventLinks do not return them.
            var decisionEventLink = new DecisionEventLink(runtimeLink, this);
            decisionEventLink.Raising += new EventHandler(this.OnEventLinkRaising);
            decisionEventLink.Raised += new EventHandler(this.OnEventLinkRaised);
            // The cast requires the source host to be the concrete ConnectableHost class. Any
            // other IConnectableHost implementation throws InvalidCastException here.
            ConnectableHost.AddDecisionLink((ConnectableHost)runtimeLink.SourcePortInfo.ConnectableHost, decisionEventLink);
            this.mEventLinkFromPartID[decisionEventLink.RuntimeLink.PartId] = decisionEventLink;
            return decisionEventLink;
        }
        //creates data links...
        private BaseLink CreatePropertyLink(RuntimeLink runtimeLink)
        {
            // Property links are built with this automator's site. Propagation events are routed
            // to the trace and log handlers below.
            var propertyLink = new PropertyLink(this.Site, runtimeLink);
            propertyLink.Propagating += new PropagateEventHandler(this.OnPropertyPropagating);
            propertyLink.Propagated += new PropagateEventHandler(this.OnPropertyPropagated);
            // Unlike event links, a property link may lack a host on either end. That end is
            // simply left out of its index.
            if (runtimeLink.SourcePortInfo.ConnectableHost != null)
            {
                if (!this.mDataLinksFromSource.ContainsKey(runtimeLink.SourcePortInfo.ConnectableHost))
                {
                    var propertyLinkList = new List<PropertyLink>();
                    this.mDataLinksFromSource.Add(runtimeLink.SourcePortInfo.ConnectableHost, propertyLinkList);
                }
                this.mDataLinksFromSource[runtimeLink.SourcePortInfo.ConnectableHost].Add(propertyLink);
            }
            if (runtimeLink.TargetPortInfo.ConnectableHost != null)
            {
                if (!this.mDataLinksFromTarget.ContainsKey(runtimeLink.TargetPortInfo.ConnectableHost))
                {
                    var propertyLinkList = new List<PropertyLink>();
                    this.mDataLinksFromTarget.Add(runtimeLink.TargetPortInfo.ConnectableHost, propertyLinkList);
                }
                this.mDataLinksFromTarget[runtimeLink.TargetPortInfo.ConnectableHost].Add(propertyLink);
            }
            // The subscription is made only when the source member is a PropertyConnectionInfo.
            // The handler it points to has an empty body.
            if (runtimeLink.SourcePortInfo.MemberInfo is PropertyConnectionInfo memberInfo)
                memberInfo.ValueChanged += new EventHandler(this.OnPropertyConnectionInfoValueChanged);
            return propertyLink;
        }

        //Determines what sort of connection we have here...for example, we may have an EventLink, a
        //DataLink, ElementLink,etc...Return the according link.

        private ConnectionType CheckConnectionInfos(MemberInfo sourceInfo, MemberInfo targetInfo)
        {
            // Only two shapes are accepted: an event feeding a method gives an EventLink, and a
            // property feeding a property gives a PropertyLink. Anything else, such as a property
            // feeding a method, throws InvalidLinkException, which ConnectLinks rethrows with both
            // endpoints named.
            if (sourceInfo.MemberType == MemberTypes.Event && targetInfo.MemberType == MemberTypes.Method)
                return ConnectionType.EventLink;
            if (sourceInfo.MemberType == MemberTypes.Property && targetInfo.MemberType == MemberTypes.Property)
                return ConnectionType.PropertyLink;
            throw new InvalidLinkException("Bad Connection Made");
        }
        //Tries to create an execution log file from this.LogFile.
        private void OpenLog()
        {
            // Any writer already open is closed first, so reopening does not leave the earlier
            // stream open. FileMode.Create truncates an existing file, so each opening starts an
            // empty log.
            this.CloseLog();
            string logFilePath = this.GetLogFilePath();
            try
            {
                // If opening fails, the error is traced and published but not thrown. mWriter
                // stays null, so Log then writes nothing while execution continues.
                this.mFile = new FileStream(logFilePath, FileMode.Create, FileAccess.Write);
                this.mWriter = new StreamWriter(this.mFile);
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.AUTOMATION, (IDesignComponent)this, (IComponent)null, "Unable to create automation log file: " + logFilePath);
                Diagnostic.PublishException(ex, (NameValueCollection)null);
            }
        }

        //closes the execution log file
        private void CloseLog()
        {
            // StreamWriter.Close also closes the stream it wraps. Closing mFile afterwards is a
            // no-op for an already closed FileStream, and it still handles the case where the
            // writer was never created.
            if (this.mWriter != null)
            {
                this.mWriter.Flush();
                this.mWriter.Close();
                this.mWriter = null;
            }
            if (this.mFile == null)
                return;
            this.mFile.Close();
            this.mFile = null;
        }

        //the actual method that writes the a log line to the open log file
        private void Log(string logLine)
        {
            // Log needs both LogToFile and an open writer. Otherwise the line is dropped silently,
            // which also happens when OpenLog failed.
            if (!this.mLogToFile)
                return;
            try
            {
                if (this.mWriter != null)
                {
                    // Each line is the current time in the culture's long time format, a tab, then
                    // the text. Flushing after every line puts entries on disk right away.
                    this.mWriter.WriteLine("{0}\t{1}", DateTime.Now.ToLongTimeString(), logLine);
                    this.mWriter.Flush();
                }
            }
            catch (IOException ex)
            {
                // Only IOException is caught. The log path is recomputed for the message, so it
                // reflects the current LogFile value.
                Diagnostic.TraceError(TraceCategory.AUTOMATION, (IDesignComponent)this, (IComponent)null, "Can't write to automation log file: " + this.GetLogFilePath());
                Diagnostic.PublishException((Exception)ex, (NameValueCollection)null);
            }
        }

        private string GetLogFilePath()
        {
            string logFilePath;
            // For example, with LogFile "Run.log" and the component's file in folder D, the result
            // is D\Run.log. A rooted LogFile is returned unchanged.
            if (Path.IsPathRooted(this.mLogFile))
            {
                logFilePath = this.mLogFile;
            }
            else
            {
                if (this.Site.GetService(typeof(IDesignComponentPathService)) is IDesignComponentPathService service)
                    logFilePath = Path.Combine(Path.GetDirectoryName(service.GetFullFileName((IDesignComponent)this)), this.mLogFile);
                else
                {
                    // Without the path service, a relative name falls back to
                    // EnvironmentProperties.UserPath, and the missing service is traced as an
                    // error.
                    logFilePath = Path.Combine(EnvironmentProperties.UserPath, mLogFile);
                    Diagnostic.TraceError("Could not get PathService for Automator.  Automation Log file will be written to Application directory.");
                }
            }
            return logFilePath;
        }

		internal void OnExceptionThrown(object sender, ExceptionThrownEventArgs args) {
            // Forwards to subscribers of the IExceptionPublisher event, keeping the original
            // sender. Without subscribers it does nothing.
            if (mExceptionThrownDelg != null)
                mExceptionThrownDelg(sender, args);
        }

        internal void OnExceptionThrown(object sender, LinkExceptionEventArgs args) {
			// An exception that belongs to an entry-point execution is marked handled and passed
			// to that entry point. This class then does nothing more with it.
			EntryPointExecutionArgs epArgs = EntryPointExecutionArgs.GetEntryPointArgs(args.ExecutionEventArgs);
            if (epArgs != null)
            {
                args.Handled = true;
                epArgs.EntryPoint.SetException(args, epArgs);
            }
            else if (ExceptionThrown != null) {
                // The args are flagged before the public handlers run, so a handler can tell it is
                // being called from exception handling.
                args.InExceptionHandler = true;
                try {
					ExceptionThrown( sender, args );
                }
                catch (Exception ex) {
                    // A handler that throws is caught and not rethrown. The user sees it only when
                    // SuppressErrors is false and a notification service is present, while the
                    // warning and publish happen in every case.
                    if( !SuppressErrors ) {
						INotificationService ns = Site.GetService( typeof( INotificationService ) ) as
							INotificationService;
						if (ns != null)
							ns.ShowException(ex, "Error occurred in Exception Handler");
                    }
                    Diagnostic.TraceWarning( TraceCategory.AUTOMATION, this, this, "Stopping automation execution.  Error occurred in ExceptionThrown Logic." );
					Diagnostic.PublishException( ex, (NameValueCollection)null );
                }
            }
        }

		/// <summary>
		/// This may be called to suspend execution for the remainder of 
		/// this execution session. Do this typically when entering a handled
		/// exception scenario that is a question to the user about the state
		/// of the automation.  Allow with caution, choose carefully and make
		/// sure all logic is clear to the user.
		/// </summary>

		[MemberVisibility(MemberVisibilityLevel.Editor)]
        public void SuspendExecution()
        {
            // The flag makes IsRunning return false and IsSuspended return true for the rest of
            // this instance's life.
            mExecutionSuspended = true;
        }

		//get the event link for a specified event link part id
		[MemberVisibility(MemberVisibilityLevel.Editor)]
        public EventLink GetEventLink(int partId)
        {
            // An unknown part id throws KeyNotFoundException with the id in the message rather
            // than returning null. Decision links are found here too.
            if (!mEventLinkFromPartID.ContainsKey(partId))
                throw new KeyNotFoundException("Could not find an EventLink with PartId = " + partId.ToString());
            return mEventLinkFromPartID[partId];
        }

		//used by the interactive desktop
		[MemberVisibility(MemberVisibilityLevel.Editor)]
        public void RegisterEntryPoint(EntryPoint entryPoint)
        {
            // The entry point given here is what InvokeMethod calls and what GetEntryPoint returns
            // outside design time. A second call replaces the first.
            mEntryPoint = entryPoint;
        }

		//gets the value that went through the specified output
		[MemberVisibility(MemberVisibilityLevel.Editor)]
        public object GetEntryPointDataValue(string outputName, object executionArgs)
        {
            // Returns null when no entry point has been registered. A non-null executionArgs that
            // is not an ExecutionEventArgs makes the cast throw.
            if (mEntryPoint == null)
                return null;
            return mEntryPoint.GetDataValue(outputName, (ExecutionEventArgs)executionArgs);
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public List<EventLink> GetInputEventLinks(IConnectableHost connectableHost)
        {
            // When the host has links, the method returns the index's own list, so changes a
            // caller makes change what later calls see. Otherwise it returns a new empty list that
            // is not stored. A null host throws.
            if (!this.mEventLinksFromTarget.ContainsKey(connectableHost))
                return new List<EventLink>();
            return this.mEventLinksFromTarget[connectableHost];
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public List<EventLink> GetOutputEventLinks(IConnectableHost connectableHost)
        {
            // Same rules as GetInputEventLinks, but keyed by source host. Decision links are not
            // included.
            if (!this.mEventLinksFromSource.ContainsKey(connectableHost))
                return new List<EventLink>();
            return this.mEventLinksFromSource[connectableHost];
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public List<PropertyLink> GetInputDataLinks(IConnectableHost connectableHost)
        {
            // Same rules for property links that target the host. The returned list is the live
            // index entry when one exists.
            if (!this.mDataLinksFromTarget.ContainsKey(connectableHost))
                return new List<PropertyLink>();
            return this.mDataLinksFromTarget[connectableHost];
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public List<PropertyLink> GetOutputDataLinks(IConnectableHost connectableHost)
        {
            // Same rules for property links whose source is the host.
            if (!this.mDataLinksFromSource.ContainsKey(connectableHost))
                return new List<PropertyLink>();
            return this.mDataLinksFromSource[connectableHost];
        }

        //first stage during startup of document.  We bookmark the link (pull it out of its plain old BaseLink),
        //and then when we are all set to go, we'll ask it to Connect() (which should hookup the event handlers for Property,
        //DecisionEvent, or EventLink.
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public void ConnectLinks()
        {
            // Requires AutomationDocument, which Initialize creates. Runtime links already in
            // mLinks are skipped, so calling this again adds only new links and does not add links
            // to a host's InputLinks or OutputLinks twice.
            foreach (object obj in mAutomationDocument.Objects)
            {
                if (obj is RuntimeLink runtimeLink && !this.HasLink(runtimeLink))
                {
                    BaseLink l;
                    try
                    {
                        l = AddLink(runtimeLink);
                    }
                    catch (InvalidLinkException)
                    {
                        // For example, the text reads "Invalid link connecting Reader.Done to
                        // Writer.Save". The loop stops here, and links added earlier stay
                        // connected.
                        string message = string.Format("Invalid link connecting {0}.{1} to {2}.{3}", runtimeLink.SourcePortInfo.ConnectableHost.InstanceName, runtimeLink.SourcePortInfo.MemberName, runtimeLink.TargetPortInfo.ConnectableHost.InstanceName, runtimeLink.TargetPortInfo.MemberName);
                        throw new InvalidLinkException(message);
                    }
                    if (l != null)
                    {
                        // Each new link is recorded on both endpoint hosts, as an output of the
                        // source and an input of the target.
                        runtimeLink.SourcePortInfo.ConnectableHost.OutputLinks.Add(l);
                        runtimeLink.TargetPortInfo.ConnectableHost.InputLinks.Add(l);
                    }
                }
            }
            if (this.LinksConnected == null)
                return;
            this.LinksConnected(this, EventArgs.Empty);
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public void DisconnectLinks()
        {
            // Every runtime link in the document goes through RemoveLink, which ignores links that
            // were never added. Stop calls this before the base stop.
            foreach (object obj in mAutomationDocument.Objects)
            {
                if (obj is RuntimeLink runtimeLink)
                    this.RemoveLink(runtimeLink);
            }
            if (this.LinksDisconnected == null)
                return;
            this.LinksDisconnected(this, EventArgs.Empty);
        }
        //launch and complete flow events for entry points, mostly for ATF
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public void Launch()
        {
            // Raised synchronously on the caller's thread. No event is raised when there are no
            // subscribers.
            if (Launched != null)
                Launched(this, EventArgs.Empty);
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public void Complete()
        {
            // Same pattern as Launch, for the Completed event.
            if (Completed != null)
                Completed(this, EventArgs.Empty);
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public EntryPoint GetEntryPoint()
        {
            // At design time nothing is registered, so the method returns the first EntryPoint in
            // the container, or null when there is none or no container. At run time it returns
            // only what RegisterEntryPoint stored.
            if (this.DesignTime)
            {
                if (Container != null)
                {
                    foreach (var _component in Container.Components)
                    {
                        if (_component is EntryPoint entryPoint)
                            return entryPoint;
                    }
                }
                return null;
            }
            return mEntryPoint;
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public IParamHost GetEntryPointParamHost()
        {
            // EntryPoint is returned as its IParamHost, so this gives null under the same
            // conditions as GetEntryPoint.
            return this.GetEntryPoint();
        }
        //at runtime, we want to determine the entry point MethodInfo. this allows us to get the type information for
        //the entrypoint params.
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public MethodInfo GetEntryPointMethodInfo()
        {
            EntryPoint entryPoint = this.GetEntryPoint();
            if (entryPoint == null)
                return null;
            // The method named by the entry point's MethodName is resolved as a dynamic method on
            // this automator, which gives callers the parameter types. The result is null without
            // an entry point.
            return Reflector.GetDynamicMethod(entryPoint.MethodName, this);
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public bool HasConnectableEvent()
        {
            // True when any container component implements IConnectableEvent. ShouldStartAtRuntime
            // applies the same test through the site.
            if (Container != null)
                return Container.Components.Cast<IComponent>().Any<IComponent>(c => c is IConnectableEvent);
            return false;
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public ICollection<ExitPoint> GetExitPoints()
        {
            // A new list is built on each call, in container order, and is empty without a
            // container.
            var exitPointList = new List<ExitPoint>();
            if (Container == null)
                return exitPointList;
            foreach (var c in Container.Components)
            {
                if (c is ExitPoint exitPoint)
                    exitPointList.Add(exitPoint);
            }
            return exitPointList;
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public string[] GetAdapterFriendlyNames()
        {
            // Without an IComponentIndexService the result is an empty array.
            if (!(this.GetService(typeof(IComponentIndexService)) is IComponentIndexService service))
                return new string[0];
            var dictionary = new Dictionary<ComponentIdentity, string>();
            foreach (IComponent component in Container.Components)
            {
                if (component is IConnectableHost)
                {
                    var connectableHost = component as IConnectableHost;
                    // The adapter id is the unique id text up to the first backslash. For example,
                    // "Adapter1\Child" gives "Adapter1", so hosts from the same adapter share one
                    // dictionary entry and its name appears once.
                    string adapterId = connectableHost.InstanceUniqueId.ToString().Split('\\')[0];
                    var adapterIdentity = new ComponentIdentity(adapterId);
                    if (!dictionary.ContainsKey(adapterIdentity))
                    {
                        IComponent instance = service.GetInstance(adapterIdentity);
                        // A type-info instance counts only when its fundamental type implements
                        // IAdapterMetadata. Its "FriendlyName" metadata is used, or the type name
                        // when that is missing.
                        if (instance is ComponentTypeInfo componentTypeInfo)
                        {
                            if (typeof(IAdapterMetadata).IsAssignableFrom(componentTypeInfo.FundamentalType))
                            {
                                string friendlyName = componentTypeInfo.GetExtendedMetaData("FriendlyName") as string ?? componentTypeInfo.Name;
                                dictionary[adapterIdentity] = friendlyName;
                            }
                        }
                        else if (instance is IAdapterMetadata adapterMetadata)
                        {
                            string friendlyName = adapterMetadata.FriendlyName;
                            dictionary[adapterIdentity] = friendlyName;
                        }
                    }
                }
            }
            return Enumerable.ToArray<string>(dictionary.Values);
        }
        //event handlers for whenever values changed in our inputmap...so this is assigned to and ideally is null in release mode for
        //speed
        private void OnPropertyConnectionInfoValueChanged(object sender, EventArgs e)
        {
        }
        //called whenever that an event link is raising
        private void OnEventLinkRaising(object sender, EventArgs e)
        {
            // Only EventLink senders are handled. The session id comes from the root of the
            // execution args, and "null" is printed when the args are of another type.
            if (!(sender is EventLink eventLink))
                return;
            ExecutionEventArgs executionEventArgs = null;
            if (e is ExecutionEventArgs args)
                executionEventArgs = ExecutionEventArgs.GetRootArgs(args);
            string message = string.Format("Automation: {0} - ExecutionLink From: {1} To: {2}  ID: {3}", Name, eventLink.SourceName, eventLink.TargetName, executionEventArgs != null ? executionEventArgs.SessionId.ToString() : "null");
            Diagnostic.Trace(TraceLevel.Info, TraceCategory.AUTOMATION, (IDesignComponent)this, message);
            // Tracing happens on every raise. The file gets the standard message only with
            // LogEvents, and it gets the link's own LogBeforeExecution text whenever that text is
            // non-empty. Both still depend on LogToFile.
            if (mLogEvents)
                Log(message);
            if (eventLink.RuntimeLink.LogBeforeExecution.Length <= 0)
                return;
            Log(eventLink.RuntimeLink.LogBeforeExecution);
        }

        //called after that event link has executed
        private void OnEventLinkRaised(object sender, EventArgs e)
        {
            // Mirrors OnEventLinkRaising after execution, but traces at Verbose level, says
            // "Executed" and writes the link's LogAfterExecution text.
            if (sender is EventLink eventLink)
            {
                ExecutionEventArgs executionEventArgs = null;
                if (e is ExecutionEventArgs args)
                    executionEventArgs = ExecutionEventArgs.GetRootArgs(args);
                string message = string.Format("Automation: {0} - Executed From: {1} To: {2}  ID: {3}", Name, eventLink.SourceName, eventLink.TargetName, executionEventArgs != null ? executionEventArgs.SessionId.ToString() : "null");
                Diagnostic.Trace(TraceLevel.Verbose, TraceCategory.AUTOMATION, (IDesignComponent)this, message);
                if (mLogEvents)
                    Log(message);
                if (eventLink.RuntimeLink.LogAfterExecution.Length <= 0)
                    return;
                Log(eventLink.RuntimeLink.LogAfterExecution);
            }
        }

        //called whenever a propertylink is propagating
        private void OnPropertyPropagating(object sender, PropagateEventArgs e)
        {
            if (!(sender is PropertyLink propertyLink))
                return;
            object shownValue;
            // The value is masked when the link is marked Sensitive or the sensitive-data service
            // flags either endpoint's member. The service comes from Initialize, so Initialize
            // must have run with a site before any link propagates.
            if (propertyLink.RuntimeLink.Sensitive ||
                this.mSensitiveDataService.IsSensitive(((IComponent)propertyLink.RuntimeLink.SourcePortInfo.ConnectableHost).GetUniqueId(),
                propertyLink.RuntimeLink.SourcePortInfo.MemberInfo)
                || this.mSensitiveDataService.IsSensitive(((IComponent)propertyLink.RuntimeLink.TargetPortInfo.ConnectableHost).GetUniqueId(), propertyLink.RuntimeLink.TargetPortInfo.MemberInfo))
                shownValue = "----Sensitive----";
            else if (e.PropagatingValue == null)
                 shownValue = "{Source object was null!!!}";
            else shownValue = e.PropagatingValue;
            // For example, "Automation: Flow propagating From: Reader.Text To Writer.Body Value:
            // ----Sensitive----". A null value shows a placeholder text instead of an empty field.
            string message = string.Format("Automation: {0} propagating From: {1}.{2} To {3}.{4} Value: {5}", Name, propertyLink.SourceName, propertyLink.SourceProperty.Name, propertyLink.TargetName, propertyLink.TargetProperty.Name, shownValue);
            Diagnostic.Trace(TraceLevel.Info, TraceCategory.AUTOMATION, (IDesignComponent)this, message);
            if (!mLogData)
                return;
            Log(message);
        }

        //called whenever a property link has propagated
        private void OnPropertyPropagated(object sender, PropagateEventArgs e)
        {
            if (!(sender is PropertyLink propertyLink))
                return;
            // This message carries no value, so no sensitivity check is needed. It is traced at
            // Verbose level and written to the file only with LogData.
            string message = string.Format("Automation: {0} propagated  From: {1}.{2} To: {3}.{4}", Name, propertyLink.SourceName, propertyLink.SourceProperty.Name, propertyLink.TargetName, propertyLink.TargetProperty.Name);
            Diagnostic.Trace(TraceLevel.Verbose, TraceCategory.AUTOMATION, (IDesignComponent)this, message);
            if (mLogData)
                Log(message);
        }
        //standard idesigncomponent and extensions
        //that we use.
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public override void Initialize()
        {
            // The base initialization runs first. Without a site the method stops, leaving both
            // the automation document and the sensitive-data service unset.
            base.Initialize();
            if (Site == null)
                return;
            // The document is created for any site except a ComponentSite in build mode. If the
            // creator service is missing, the document stays null.
            if (!(Site is ComponentSite) || !(Site as ComponentSite).BuildMode)
            {
                var service = (IAutomationDocumentCreator)Site.GetService(typeof(IAutomationDocumentCreator));
                if (service != null)
                    this.mAutomationDocument = service.CreateAutomationDocument(this, Site);
            }
            this.mSensitiveDataService = this.Site.GetService<ISensitiveDataService>(true);
        }


        /// <see cref="IDesignComponent.Started" />
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public override event EventHandler Started
        {
            // Started, Starting, Stopped, Stopping and Terminated only forward to the base events.
            // The overrides add the editor visibility attribute.
            add { base.Started += value; }
            remove { base.Started -= value; }
        }
        /// <see cref="IDesignComponent.Starting" />

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public override event CancelEventHandler Starting
        {
            add { base.Starting += value; }
            remove { base.Starting -= value; }
        }

        /// <see cref="IDesignComponent.Stopped" />

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public override event EventHandler Stopped
        {
            add { base.Stopped += value; }
            remove { base.Stopped -= value; }
        }
        /// <see cref="IDesignComponent.Stopping" />

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public override event CancelEventHandler Stopping
        {
            add { base.Stopping += value; }
            remove { base.Stopping -= value; }
        }

        /// <see cref="IDesignComponent.Terminated" />

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public override event EventHandler Terminated
        {
            add { base.Terminated += value; }
            remove { base.Terminated -= value; }
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public override void BeforeStart()
        {
            base.BeforeStart();
            // The early fixup runs after the base BeforeStart. The hosts it fixes are repaired
            // before Start.
            PerformEarlyFixup();
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        [Description("Starts the automation.")]
        public override void Start()
        {
            base.Start();
        }
        [MemberVisibility(MemberVisibilityLevel.Editor)]
        [Description("Stops the automation component.")]
        public override void Stop()
        {
            // Links are removed and LinksDisconnected is raised before the base stop runs.
            DisconnectLinks();
            base.Stop();
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public override void AfterStop()
        {
            // The log is closed before the base AfterStop. Only OnDeserializationComplete opens it
            // again, so file logging after a stop resumes only when that method runs once more.
            CloseLog();
            base.AfterStop();
        }

        //only called at design time, allow this extender to be transferred to other containers...

        public override bool AllowScope(ConnectableScope scope)
        {
            // Every scope is accepted.
            return true;
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        [Browsable(false)]
        public override string SerializeCodeDomData() {
			// Without a site the method returns null. With a document, the XML comes from
			// serializing that document under an "AutomationDocument" element.
			if (Site != null) {
				if( this.mAutomationDocument != null ) {
					var xml = new XmlDocument();
					var element = mAutomationDocument.Serialize(xml, "AutomationDocument", Site);
					return element.OuterXml;
				}
				// Without a document, the stored "AutomationDocument" contents are read back from
				// the component's own file. A missing path service throws
				// ServiceNotAvailableException, and a missing element returns null.
				var service = Site.GetService(typeof(IDesignComponentPathService)) as IDesignComponentPathService;
				if (service == null)
					throw new ServiceNotAvailableException(typeof(IDesignComponentPathService));

				var navigator = DesignComponentHelper.GetDesignComponentContents(service.GetFullFileName(this), "AutomationDocument", Site);
				if (navigator == null)
					return null;

				return navigator.OuterXml;
			}
			return null;
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public override bool ShouldStartAtRuntime()
        {
            // The automation starts at run time only when the container holds at least one
            // IConnectableEvent. Site must be set.
            return Site.Container.Components.OfType<IConnectableEvent>().Any();
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public override void OnDeserialization(object sender) {
            var scriptTypeLoader = this.Site.GetService<IScriptTypeLoader>(true);

            var containerTypeService = this.Site.GetService<IContainerTypeService>(true);
            // Script types are loaded before base deserialization so they are available when it
            // runs. A Tools container uses the overload with a null first argument and false, and
            // every other container uses the default call.
            if (containerTypeService.GetContainerType() == ContainerType.Tools) {
                scriptTypeLoader.GetScriptTypes(null, false);
            }
            else {
                scriptTypeLoader.GetScriptTypes();
            }
            var scopedAutomationHelper = this.Site.GetService<IScopedAutomationHelper>(true);
            foreach (IComponent component in this.Site.Container.Components) {
                var contextHelperService = this.Site.GetService<IContextHelperService>(true);
                // Outside a context instance, each component that the scoped-automation helper
                // reports as scoped also has its root's script types loaded. The context helper
                // service is fetched for every component.
                if (!contextHelperService.IsContextInstance() && scopedAutomationHelper.IsScoped(component.GetUniqueId().ToString(), out var rootId)) {
                    scriptTypeLoader.GetScriptTypes(rootId, true);
                }
            }

            base.OnDeserialization(this.Site);

            // At run time, the document XML is looked up by this component's UniqueId, and a
            // missing entry throws ApplicationException with the id and name. At design time this
            // step is skipped.
            if (this.Site != null && !this.Site.DesignMode && this.mAutomationDocument != null) {
				var contentProvider = this.Site.GetService<IDesignComponentContentProvider>(true);
				if (!contentProvider.TryGetContent(this.UniqueId.ToString(), out var content))
					throw new ApplicationException($"Could not get xml for Automation.  Id: {UniqueId} Name: '{Name}'");
				var reader = new StringReader(content);
				var doc = new XPathDocument(reader);
				mAutomationDocument.Deserialize(doc.CreateNavigator(), this.Site);
            }
            // The document's own deserialization hook runs last, whenever a document exists.
            if (mAutomationDocument != null)
                mAutomationDocument.OnDeserialization(Site);
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public override void OnDeserializationComplete(object sender)
        {
            // Base completion runs first, then the document's, then the run-time log opening,
            // which needs LogToFile.
            base.OnDeserializationComplete(Site);
            if (mAutomationDocument != null)
                mAutomationDocument.OnDeserializationComplete(Site);
            if (!DesignTime && LogToFile)
                OpenLog();
            // The list is cleared before it is refilled, so a repeated call lists each Local
            // component once.
            mLocalIds.Clear();
            foreach (IComponent component in Site.Container.Components)
            {
                if (((IComponent)component).GetScope() == ConnectableScope.Local)
                    mLocalIds.Add(component.GetUniqueId());
            }
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public object InvokeMethod(string methodName, object[] parameters, string source)
        {
            EntryPointExecutionArgs executionArgs;
            // The source argument is not forwarded, and empty text is passed in its place.
            return InvokeMethod(methodName, parameters, string.Empty, out executionArgs);
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public object InvokeMethod(string methodName, object[] parameters, string source, out EntryPointExecutionArgs entryPointArgs, bool preferLinkExceptions = false)
        {
            // Uses the registered entry point directly rather than GetEntryPoint, so the
            // design-time container scan is never used here. methodName appears only in the
            // exception text.
            if (this.mEntryPoint == null)
                throw new AutomationException(string.Format("Automation: '{0}' does not have an Entry Point named '{1}'", this.Site.Name, methodName));
            return mEntryPoint.InvokeMethod(parameters, (ComponentIdentity)null, (ExecutionEventArgs)null, out entryPointArgs, preferLinkExceptions);
        }

        [MemberVisibility(MemberVisibilityLevel.Editor)]
        public ComponentIdentityCollection GetFilteredOutIds()
        {
            // Returns the live collection, so changes made by callers affect what FilteredOut
            // reports and serializes.
            return mFilteredOut;
        }

        [MemberVisibility(MemberVisibilityLevel.Editor), Browsable(false)]
        public bool IsExternal
        {
            get
            {
                // Reads false when no component info is present. The setter then does nothing.
                return this.ComponentInfo != null && this.ComponentInfo.IsExternal;
            }
            set
            {
                if (this.ComponentInfo == null)
                    return;
                this.ComponentInfo.IsExternal = value;
            }
        }

        IContainer IAutomator.Container
        {
            // Exposes the base container through the IAutomator interface.
            get { return base.Container; }
        }

        //private members
        Dictionary<RuntimeLink, BaseLink> mLinks = new Dictionary<RuntimeLink, BaseLink>(10);
        // Per-host lists of property links indexed by source host. The Get*DataLinks methods hand
        // these lists out directly.
        Dictionary<IConnectableHost, List<PropertyLink>> mDataLinksFromSource = new Dictionary<IConnectableHost, List<PropertyLink>>(10);
        Dictionary<IConnectableHost, List<PropertyLink>> mDataLinksFromTarget = new Dictionary<IConnectableHost, List<PropertyLink>>(10);
        // Per-host lists of plain event links. Decision links are never added, and RemoveLink
        // removes single entries from them.
        Dictionary<IConnectableHost, List<EventLink>> mEventLinksFromSource = new Dictionary<IConnectableHost, List<EventLink>>(10);
        Dictionary<IConnectableHost, List<EventLink>> mEventLinksFromTarget = new Dictionary<IConnectableHost, List<EventLink>>(10);
        // Empty until set, or until LogToFile is turned on with no name, which fills in
        // "<Name>.log".
        string mLogFile = string.Empty;
        bool mLogEvents = true;
        bool mLogData = true;
        // Document view state whose ShouldSerialize methods keep it out of designer serialization.
        float mDocumentScale = 1f;
        PointF mDocumentPosition = new PointF(0.0f, 0.0f);
        // Created empty. ShouldSerializeFilteredOut persists it only when it has entries.
        ComponentIdentityCollection mFilteredOut = new ComponentIdentityCollection();
        // Maps PartId to event and decision links. The indexer overwrites duplicates, and the map
        // is cleared only in Dispose.
        Dictionary<int, EventLink> mEventLinkFromPartID = new Dictionary<int, EventLink>(20);
        
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private Container mComponents = null;
        // Owned by this automator and disposed in Dispose.
        private IAutomationDocument mAutomationDocument = null;
        private bool mLogToFile = false;
        // Opened together with mWriter by OpenLog. Both are released by CloseLog, which leaves
        // them null.
        private FileStream mFile = null;
        private StreamWriter mWriter = null;
        private bool mSuppressErrors = false;
        private DynamicMemberCollection mDynamicMembers = null;
        //NOTE WELL: in the automation scenarios, the start & stop methods of the
        //component may mean something different when we are executing or deciding
        //how to start when our primary goal is to have the AutomationEntryPoint(s) launch.
        private bool mExecutionSuspended = false;
        // Set only by RegisterEntryPoint. It is null until then, which makes InvokeMethod throw.
        private EntryPoint mEntryPoint;
        private List<ComponentIdentity> mLocalIds = new List<ComponentIdentity>();
        // Taken from the site in Initialize and queried each time a property link propagates.
        private ISensitiveDataService mSensitiveDataService;
        // Backing delegate for the explicit IExceptionPublisher.ExceptionThrown event.
        private event ExceptionThrownHandler mExceptionThrownDelg;
        // Composite format string with a single {0} placeholder.
        public const string FORMAT_ERROR = "Formatting problem likely due to older design file format: {0}";

		public Automator() {
			//This call is required by the Windows.Forms Designer.
			this.InitializeComponent();
			// The dynamic member collection is created once, owned by this automator, and exposed
			// through DynamicMembers.
			mDynamicMembers = new DynamicMemberCollection( this );
			// The property is set to false at construction, overriding the true given by its
			// DefaultValue attribute.
			IsStartStoppable = false;
		}

        //base interface requirements         

        protected override void Dispose( bool disposing ) {
            // Order on disposal: connectable hosts are disposed first, then the log is closed and
            // the document disposed. After that the link maps are null, so HasLink, AddLink,
            // RemoveLink and the Get*Links methods must not be called on a disposed automator.
            if( disposing ) {
				CleanConnectableHosts();
				CloseLog();
				//court all owned components here for disposal
				if (mAutomationDocument != null) {
					mAutomationDocument.Dispose();
					mAutomationDocument = null;
				}
                if (mEventLinkFromPartID != null) {
                    mEventLinkFromPartID.Clear();
                    mEventLinkFromPartID = null;
                }
                mLinks = null;
				mEventLinksFromSource = null;
				mEventLinksFromTarget = null;
				mDataLinksFromSource = null;
				mDataLinksFromTarget = null;
				if( mComponents != null ) {
					mComponents.Dispose();
				}
			}
			// The base Dispose runs whether or not disposing is true.
			base.Dispose( disposing );
		}

		private void InitializeComponent() {
		}
    }
