/*
 * Keeps a tree of targets that mirror controls living in another process, driven by window
 * messages whose payloads sit in shared memory. ParseMessage opens the transport container named
 * by LParam, ParseMessageWithoutProcessing reads one typed structure per message id, and
 * ProcessMessage routes each result to create, reparent, replace, change or destroy targets, or to
 * raise an event through the lazily created invoke manager. Every live VirtualObject is keyed by
 * URI in one dictionary. Objects created while queueing wait in a second dictionary until a later
 * non-queued created message promotes them. Children whose parent has not arrived yet wait in an
 * orphan dictionary, and non-VirtualObject targets such as windows keep their parent in a separate
 * mapping. The constructor throws unless every required site service is found, so the other
 * methods use those services without null checks.
 */
namespace RaltaRix.Adapters.Virtual
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Windows.Forms;
    using Diagnostics;
    using Torrovio.Exceptions;
    using RaltaRix;
    using RaltaRix.Adapters.ExpressTranslators;
    using RaltaRix.Adapters.Virtual.VirtualInterop;
    using RaltaRix.Adapters.Virtual.VirtualTargets;
    using RaltaRix.Adapters.Windows;
    using RaltaRix.Interop.External.Windows;
    using RaltaRix.Design;
    using RaltaRix.Utils.Extensions;
    using Torrovio.Memory;
    using Torrovio.Remoting;
    using Torrovio.Remoting.InvokeStructs;

    /// <summary>
    /// Helper that tracks the virtual targets of a virtual control container.
    /// </summary>
    public class VirtualControlContainerHelper
    {
        #region Private Fields

        /// <summary>
        /// Used as the prefix of trace messages and method-name constants.
        /// </summary>
        private const string ClassName = nameof(VirtualControlContainerHelper);

        /// <summary>
        /// The container whose component Site supplies every service. Its Handle, Process, Control
        /// and target events are also used throughout.
        /// </summary>
        private readonly IVirtualControlContainer mContainer;
        /// <summary>
        /// Top-level targets only: those whose parent is the container itself, because the parent
        /// URI was empty or an orphan was sent to the root. Deeper children are held by their
        /// parent VirtualObject, not here.
        /// </summary>
        private readonly List<ITarget> mTargets;
        /// <summary>
        /// Every live VirtualObject at any depth, keyed by URI. Its SyncRoot also guards whole
        /// destruction passes, so destroying a subtree holds this lock throughout.
        /// </summary>
        private readonly Dictionary<IpcUri, VirtualObject> mTargetsDictionary;
        /// <summary>
        /// Orphans keyed by the object, with the parent URI they are waiting for as the value. This
        /// map is locked on the dictionary instance itself, not on its SyncRoot.
        /// </summary>
        private readonly Dictionary<VirtualObject, IpcUri> mOrphanedTargetsDictionary;
        /// <summary>
        /// VirtualObjects created while queueing. They are initialised but not subscribed to events
        /// and not placed in the tree until ProcessMessage promotes them.
        /// </summary>
        private readonly Dictionary<IpcUri, VirtualObject> mEnqueuedTargetsDictionary;
        /// <summary>
        /// Factory used to instantiate target types.
        /// </summary>
        private readonly ITargetContainer mTargetContainer;
        /// <summary>
        /// Parent for targets that are not VirtualObject, such as windows. This class assigns a
        /// Parent property directly only on VirtualObject, so other targets need this map so they
        /// can later be removed from the right parent.
        /// </summary>
        private readonly Dictionary<ITarget, VirtualObject> mTargetParentMapping;
        /// <summary>
        /// Last non-zero handle reported by the container's GetInvokeManagerWindowHandle.
        /// CreateTarget compares against it so the invoke manager handle is reassigned and traced
        /// only when the reported handle changes.
        /// </summary>
        private IntPtr mSubstituteInvokeManagerWindowHandle;
        /// <summary>
        /// Resolves the type names carried in messages into Types.
        /// </summary>
        private readonly ITypeResolutionService mTypeResolutionService;
        /// <summary>
        /// Optional service. Unlike the others it has no null check in the constructor, and
        /// GetExpressTranslatorTargetType tests it for null before use.
        /// </summary>
        private readonly IExpressTranslatorService mExpressTranslatorService;

        /// <summary>
        /// Created on first read of InvokeManager, not in the constructor.
        /// </summary>
        private WindowsMessageInvokeManagementService mInvokeManager;
        private IWindowsAdapter mWindowsAdapter;
        private IMatchingService mMatchingService;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new <see cref="VirtualControlContainerHelper"/> class that is tied to a specific alias control for
        /// all notifications and interfaces intended for external users.
        /// </summary>
        /// <param name="container">The alias control container for this control helper.</param>
        /// <exception cref="ArgumentNullException">If the container is null.</exception>
        /// <exception cref="ServiceNotAvailableException">If the container is missing an RaltaRix.TargetContainer.</exception>
        public VirtualControlContainerHelper(IVirtualControlContainer container)
        {
            // A null container fails at once, before any field is assigned.
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            this.mContainer = container;
            this.mTargetsDictionary = new Dictionary<IpcUri, VirtualObject>();
            this.mOrphanedTargetsDictionary = new Dictionary<VirtualObject, IpcUri>();
            this.mEnqueuedTargetsDictionary = new Dictionary<IpcUri, VirtualObject>();
            this.mTargets = new List<ITarget>();
            this.mTargetParentMapping = new Dictionary<ITarget, VirtualObject>();

            // The container must also be an IComponent with a Site, since every service below is
            // read from that site.
            this.mTargetContainer = (this.mContainer as IComponent).Site.GetService(typeof(ITargetContainer)) as ITargetContainer;

            if (this.mTargetContainer == null)
            {
                throw new ServiceNotAvailableException(typeof(ITargetContainer), "Could not retrieve ITargetContainer.");
            }

            // Needed to turn the target and interface type names from messages into Types.
            this.mTypeResolutionService = (this.mContainer as IComponent).Site.GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;

            if (this.mTypeResolutionService == null)
            {
                throw new ServiceNotAvailableException(typeof(ITypeResolutionService), "Could not retrieve ITypeResolutionService.");
            }

            // Read without a null check because express translators are optional; a missing
            // service only means no dynamic target types are looked up.
            this.mExpressTranslatorService = (this.mContainer as IComponent).Site.GetService<IExpressTranslatorService>(false);

            // Required for window targets, tracing and the replacement target manager.
            this.mWindowsAdapter = (this.mContainer as IComponent).Site.GetService(typeof(IWindowsAdapter)) as IWindowsAdapter;

            if (this.mWindowsAdapter == null)
            {
                throw new ServiceNotAvailableException(typeof(IWindowsAdapter), "Could not retrieve IWindowsAdapter.");
            }
            
            // Required to match targets against parent control collections in ChangeTarget and
            // CreateWindowTarget.
            this.mMatchingService = (this.mContainer as IComponent).Site.GetService(typeof(IMatchingService)) as IMatchingService;

            if (this.mMatchingService == null)
            {
                throw new ServiceNotAvailableException(typeof(IMatchingService), "Could not retrieve IMatchingService.");
            }
        }

        #endregion

        #region Public Properies
                /// <summary>
        /// Gets the service that provides engines for this <see cref="IAdapter"/> project.
        /// </summary>
        public virtual ITargetContainer TargetContainer
        {
            // Virtual so that derived helpers can supply a different factory; CreateTarget and
            // related methods read it through this property.
            [System.Diagnostics.DebuggerStepThrough]
            get { return this.mTargetContainer; }
        }

        /// <summary>
        /// Gets the type resolution service for this control container.
        /// </summary>
        protected virtual ITypeResolutionService TypeResolutionService
        {
            // Read through this property by the type lookups in CreateTarget and
            // GetOrCreateVirtualTarget, so an override changes how names resolve.
            [System.Diagnostics.DebuggerStepThrough]
            get { return this.mTypeResolutionService; }
        }

        /// <summary>
        /// Gets the windows adapter for this container.
        /// </summary>
        protected virtual IWindowsAdapter WindowsAdapter
        {
            // Used by CreateWindowTarget to obtain the IWindow for a native handle.
            [System.Diagnostics.DebuggerStepThrough]
            get { return this.mWindowsAdapter; }
        }

        /// <summary>
        /// Gets the matching service for this container.
        /// </summary>
        protected virtual IMatchingService MatchingService
        {
            // Used after a control changes or a window is created to match the target against its
            // parent's controls.
            [System.Diagnostics.DebuggerStepThrough]
            get { return this.mMatchingService; }
        }

        /// <summary>
        /// Gets the <see cref="InvokeManagementService"/> for this service.
        /// </summary>
        public WindowsMessageInvokeManagementService InvokeManager
        {
            // Any member that reads this property, including trace lines, will create the manager
            // if it does not exist yet.
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                if (this.mInvokeManager == null)
                {
                    // The first manager is bound to the container's own Handle. CreateTarget or
                    // ProvideInvokeManagerHwnd may later point it at another window.
                    this.mInvokeManager = new WindowsMessageInvokeManagementService(this.TypeResolutionService, this.mContainer.Handle, null);
                }

                return this.mInvokeManager;
            }
        }

        /// <summary>
        /// Gets the targets for this container.
        /// </summary>
        public IList<ITarget> Targets
        {
            // Returns the live list, not a copy, so callers see later additions and removals.
            get { return this.mTargets; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Moves one live target from oldUri to newUri. The object's Replace call runs first, and
        /// then the dictionary entry is re-keyed under the lock, so the same object stays in the
        /// tree under its new key.
        /// </summary>
        public void ReplaceTarget(IpcUri oldUri, IpcUri newUri)
        {
            // Logs the old and new URI before any lookup, so a replace that finds nothing still
            // leaves a verbose trace.
            Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, this.mWindowsAdapter, null, $"Replacing VirtualObject - OldUri: {oldUri}, NewUri: {newUri}");

            // Only live targets are searched; an object still in the enqueued dictionary is not
            // found here.
            VirtualObject target = this.GetVirtualObject(oldUri);

            // An unknown old URI is only traced; the dictionary and the tree are left as they
            // were.
            if (target == null)
            {
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, this.mWindowsAdapter, null, $"VirtualObjectContainerHelper.ReplaceTarget: Could not find VirtualObject to replace - Control ID: {oldUri}, Container: {this.mContainer}");
                return;
            }

            // Runs outside the dictionary lock, so during Replace the dictionary still lists the
            // target under oldUri.
            target.Replace(newUri);
           
            // Remove and Add sit under one lock, so other lookups never see both keys or neither
            // key during the swap.
            lock (((ICollection)this.mTargetsDictionary).SyncRoot)
            {
                this.mTargetsDictionary.Remove(oldUri);
                // Dictionary.Add throws ArgumentException if newUri is already a key, so newUri
                // must not belong to another live target.
                this.mTargetsDictionary.Add(newUri, target);
            }
        }
        
        /// <summary>
        /// Rebinds an existing target to its control. The target is detached from its current
        /// control and matched again against the controls of its parent, or of the container when
        /// the target has no parent.
        /// </summary>
        public void ChangeTarget(IpcUri uri)
        {
            Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, $"Changing VirtualObject - Uri: {uri}");

            // Only live targets are considered; an unknown URI is traced and ignored.
            VirtualObject target = this.GetVirtualObject(uri);

            if (target == null)
            {
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, $"Could not find VirtualObject to change - Control ID: {uri}, Container: {this.mContainer}");
                return;
            }

            if (target.Control != null)
            {
                // Detaching first means the target is unbound even if no parent control is
                // available for the rematch below.
                target.Control.Detach();
            } 

            // Root-level targets are matched against the container's control. If that control is
            // also null, no match runs and the target stays detached.
            IControl parentControl = target.Parent != null ? target.Parent.Control : this.mContainer.Control;
            if (parentControl != null)
            {
                // MatchTarget receives the whole child collection of the parent control.
                this.MatchingService.MatchTarget(target, parentControl.Controls);
            }
        }

        /// <summary>
        /// Entry point for one incoming window message. It opens the transport container, parses
        /// the payload except for RaiseEvent, updates the idle flags, and processes the data at
        /// once unless queueing is true. The parsed data is returned so that callers can hold it
        /// when queueing.
        /// </summary>
        public object ParseMessage(ref Message message, bool queueing, ref IdleChange change)
        {
            // Prefix for the trace line below.
            const string c_methodName = ClassName + "." + nameof(ParseMessage);

            // LParam is the shared memory handle that OpenTransportContainer reads.
            Diagnostic.TraceInfo($"{c_methodName}: message.LParam is '{message.LParam}'");
            
            // Stays null for unknown message ids, which also skips the processing at the end of
            // the method.
            object customMessageData = null;
            // Sets message.Result as a side effect, so the sender gets a reply value even for
            // message ids nobody handles.
            InvokeTransportContainer transportContainer = OpenTransportContainer(ref message);

            // RaiseEvent payloads are read by the invoke manager below instead. RaiseEventDynamic
            // still goes through ParseMessageWithoutProcessing, which returns a RaiseEvent object
            // for it.
            if (transportContainer.MessageId != IPCTranslatorMessageId.RaiseEvent)
            {
                customMessageData = ParseMessageWithoutProcessing(transportContainer);
            }

            // process based on the message type
            if (transportContainer.MessageId == IPCTranslatorMessageId.ControlCreated)
            {
                // Created messages are processed here whether or not queueing is set. The flag is
                // passed along, so while queueing the new object only goes into the enqueued
                // dictionary. The nullable conversion of the struct always yields a value.
                this.ProcessMessage(customMessageData, queueing, transportContainer as InvokeTransportContainer?, ref change);

                if (!queueing)
                {
                    // Asks the container process to re-read the children only when the tree
                    // changed now, not when the creation was only enqueued.
                    this.mContainer.Process.ResetIdle(IdleChange.ChildrenExists);
                }
            }
            else if (transportContainer.MessageId == IPCTranslatorMessageId.ControlDeleted)
            {
                // Only the idle flag is set here. The actual destruction happens in the
                // ProcessMessage call at the end of the method, and only when not queueing.
                change |= IdleChange.ExistsChanged;

                if (!queueing)
                {
                    // Same idle reset as for a created control, for the same reason.
                    this.mContainer.Process.ResetIdle(IdleChange.ChildrenExists);
                }
            }
            else if (transportContainer.MessageId == IPCTranslatorMessageId.RaiseEvent)
            {
                // The invoke manager reads the payload itself. A null result means no event was
                // produced, and the method returns null at once without touching the idle flags.
                IRaiseEvent raiseEvent = this.InvokeManager.HandleParseRaiseEvent(transportContainer);

                customMessageData = raiseEvent;

                // Returning here also skips the final ProcessMessage call, which could not
                // dispatch a null event.
                if (raiseEvent == null)
                {
                    return customMessageData;
                }

                // set the idle change state based on the event name
                change |= this.GetIdleChange(raiseEvent);
                
                // check if the raise event should mark the container as idle
                if (!queueing && (string.Compare(raiseEvent.EventName, "shown", StringComparison.InvariantCultureIgnoreCase) == 0
                                || string.Compare(raiseEvent.EventName, "hidden", StringComparison.InvariantCultureIgnoreCase) == 0
                                || string.Compare(raiseEvent.EventName, "textchanged", StringComparison.InvariantCultureIgnoreCase) == 0))
                {
                    // Example: a "TextChanged" event received while not queueing adds
                    // ScreenChanged to change through GetIdleChange and also resets idle with None
                    // here. The same event while queueing only sets the flag.
                    this.mContainer.Process.ResetIdle(IdleChange.None);
                }
            }

            // If this message was not queued when it was received, don't process it a second time
            if (transportContainer.MessageId != IPCTranslatorMessageId.ControlCreated && customMessageData != null && !queueing)
            {
                // While queueing, only created messages are acted on above, and everything else is
                // returned unprocessed. For raise events the container always has a value here, so
                // ProcessMessage takes the branch that writes the handled flag back to the
                // payload.
                this.ProcessMessage(customMessageData, false, transportContainer as InvokeTransportContainer?, ref change);
            }

            // Null for unknown message ids or for a RaiseEvent the invoke manager did not parse.
            return customMessageData;
        }

        /// <summary>
        /// Processes a Windows message.
        /// </summary>
        /// <param name="customMessageData">The Virtual Control message data.</param>
        /// <param name="queueing">A value indicating whether the message is being queued (not immediately processed).</param>
        /// <param name="container">The transport container (can be <c>null</c>).</param>
        /// <param name="change">The idle change for the <see cref="IControlContainer"/>.</param>
        /// <exception cref="BaseApplicationException">If a target or interface type could not be found.</exception>
        public void ProcessMessage(object customMessageData, bool queueing, InvokeTransportContainer? container, ref IdleChange change)
        {
            // Created messages are the only kind handled while queueing. Every other kind is
            // ignored when queueing is true, because each else-if below tests !queueing.
            if (customMessageData is VirtualControlCreatedMessage)
            {
                // Any created message, queued or not, marks that the set of existing controls
                // changed.
                change |= IdleChange.ExistsChanged;

                VirtualControlCreatedMessage createdMessage = (VirtualControlCreatedMessage)customMessageData;
                // When queueing, CreateTarget puts the initialised object only into the enqueued
                // dictionary; nothing is subscribed or added to the tree yet.
                if (queueing)
                {
                    this.CreateTarget(createdMessage.Uri, createdMessage.ParentUri, createdMessage.TargetType, createdMessage.VirtualInterfaceType, createdMessage.NativeType, createdMessage.NativeVersion, queueing);
                }
                else
                {
                    // A later non-queued created message for the same URI promotes the object made
                    // while queueing instead of building a second one.
                    VirtualObject enqueuedVirtualObject = this.GetEnqueuedVirtualObject(createdMessage.Uri);
                    if (enqueuedVirtualObject == null)
                    {
                        // No earlier enqueued object exists, so the target is built, subscribed
                        // and added to the tree in one step.
                        this.CreateTarget(createdMessage.Uri, createdMessage.ParentUri, createdMessage.TargetType, createdMessage.VirtualInterfaceType, createdMessage.NativeType, createdMessage.NativeVersion, false);
                    }
                    else
                    {
                        // Checked again under the lock because another thread may have removed the
                        // entry since GetEnqueuedVirtualObject returned.
                        lock (((ICollection)this.mEnqueuedTargetsDictionary).SyncRoot)
                        {
                            if (this.mEnqueuedTargetsDictionary.ContainsKey(createdMessage.Uri))
                            {
                                this.mEnqueuedTargetsDictionary.Remove(createdMessage.Uri);
                            }
                        }

                        // Same order as the non-queued path in CreateTarget: subscribe first, then
                        // add to the tree, which raises OnTargetCreated.
                        enqueuedVirtualObject.SubscribeToEvents();
                        // The parent URI comes from the current message, not from the one that was
                        // queued.
                        this.AddTarget(enqueuedVirtualObject, createdMessage.ParentUri);
                    }
                }
            }
            else if (!queueing && customMessageData is WindowControlCreatedMessage)
            {
                change |= IdleChange.ExistsChanged;

                WindowControlCreatedMessage createdMessage = (WindowControlCreatedMessage)customMessageData;
                // ControlHwnd travels in the payload structure and is converted back to a native
                // handle before the lookup.
                this.CreateWindowTarget(createdMessage.ParentUri, createdMessage.ControlHwnd.ToIntPtr());
            }
            else if (!queueing && customMessageData is VirtualControlReparentedMessage)
            {
                change |= IdleChange.ExistsChanged;

                VirtualControlReparentedMessage reparentedMessage = (VirtualControlReparentedMessage)customMessageData;
                // Moves a live target under a new parent URI; an unknown URI is traced and skipped
                // inside ReparentTarget.
                this.ReparentTarget(reparentedMessage.Uri, reparentedMessage.NewParentUri);
            }
            else if (!queueing && customMessageData is VirtualControlReplacedMessage)
            {
                change |= IdleChange.ExistsChanged;

                var replacedMessage = (VirtualControlReplacedMessage)customMessageData;
                // Re-keys an existing target without destroying it, so its children and
                // subscriptions remain.
                this.ReplaceTarget(replacedMessage.OldUri, replacedMessage.NewUri);
            }
            else if (!queueing && customMessageData is VirtualControlChangedMessage)
            {
                change |= IdleChange.ExistsChanged;

                var changedMessage = (VirtualControlChangedMessage)customMessageData;
                // Rebinds the target to its native control through the matching service.
                this.ChangeTarget(changedMessage.Uri);
            }
            else if (!queueing && customMessageData is VirtualControlDestroyedMessage)
            {
                change |= IdleChange.ExistsChanged;

                VirtualControlDestroyedMessage destroyedMessage = (VirtualControlDestroyedMessage)customMessageData;
                // An unknown URI is ignored silently inside DestroyTarget(IpcUri).
                this.DestroyTarget(destroyedMessage.Uri);
            }
            else if (!queueing && customMessageData is VirtualControlDestroyedAllMessage)
            {
                change |= IdleChange.ExistsChanged;

                VirtualControlDestroyedAllMessage destroyedAllMessage = (VirtualControlDestroyedAllMessage)customMessageData;
                // Every top-level target is destroyed. The handle is only written to the trace.
                this.DestroyTargets(destroyedAllMessage.ContainerHwnd.ToIntPtr());
            }
            else if (!queueing && customMessageData is IRaiseEvent raiseEvent)
            {
                // If we are not currently processing messages, we don't need to marshall the return value
                if (!container.HasValue)
                {
                    // retrieve the target, for virtual controls this will always be a VirtualObject
                    this.InvokeManager.HandleRaiseEvent(raiseEvent);

                    // set the idle change state based on the event
                    change |= this.GetIdleChange(raiseEvent);
                }
                else
                {
                    // marshall the return value back to the remote process
                    InvokeTransportContainer transport = container.Value;
                    // The payload handle of the transport container is opened again, so the return
                    // value goes into the same structure the sender wrote.
                    using (SharedMemory returns = new SharedMemory(transport.PayloadHandle.ToIntPtr()))
                    {
                        // The invoke message is read back before the event runs, so only its
                        // return fields change when it is written out.
                        FastInvokeMessage returnInvokeMessage = (FastInvokeMessage)returns.ReadStructure(typeof(FastInvokeMessage));
                        // Runs the event and records whether it was handled. This branch does not
                        // add an idle change, because ParseMessage already added one for the same
                        // event before calling here.
                        bool handled = this.InvokeManager.HandleRaiseEvent(customMessageData as IRaiseEvent);
                        returnInvokeMessage.SetReturnMessage(handled, typeof(bool));
                        // Writing the structure back is what lets the remote process read the bool
                        // result once its send returns.
                        returns.WriteStructure(returnInvokeMessage);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the intended Transport object for the remote process.
        /// </summary>
        /// <param name="m">The <see cref="Message"/> containing data to unmarshal.</param>
        /// <returns>The transport object.</returns>
        /// <remarks>
        /// <para>
        /// The transport container is integral to the RaltaRix <see cref="IPCProxy"/> infrastructure and
        /// is how the invoke info is passed back and forth between processes.
        /// </para>
        /// </remarks>
        public static InvokeTransportContainer OpenTransportContainer(ref Message m)
        {
            // Reads one InvokeTransportContainer from the shared memory named by LParam. The
            // memory is disposed before the method returns, so only the copied structure is kept,
            // not the mapping.
            InvokeTransportContainer transportContainer;
            using (SharedMemory sharedMemory = new SharedMemory(m.LParam))
            {
                // The structure holds the message id and the payload handle that the parse methods
                // open in turn.
                transportContainer = (InvokeTransportContainer)sharedMemory.ReadStructure(typeof(InvokeTransportContainer));
            }

            // we are handling this call, return success
            m.Result = (IntPtr)43947;

            // The caller gets the container by value; the Message passed by reference carries the
            // result code.
            return transportContainer;
        }


        /// <summary>Parse a Windows message based on its message id.</summary>
        /// <param name="container">The container of the message.</param>
        /// <returns>The resulting message data.</returns>
        public static object ParseMessageWithoutProcessing(InvokeTransportContainer container)
        {
            // Prefix used in the deserialization error trace.
            const string c_methodName = ClassName + "." + nameof(ParseMessageWithoutProcessing);
            // Stays null for unknown message ids, which is how callers see that nothing was
            // parsed.
            object customMessageData = null;

            // Each case opens the payload handle from the container and reads the structure that
            // belongs to that id. Every mapping is disposed before the next case, so only the
            // copied structure outlives the using block.
            switch (container.MessageId)
            {
                // A control was created; the result drives CreateTarget or the promotion of an
                // enqueued object.
                case IPCTranslatorMessageId.ControlCreated:
                    // load the transport container into shared memory
                    using (var createdMemory = new SharedMemory(container.PayloadHandle.ToIntPtr()))
                    {
                        VirtualControlCreatedMessage createdMessage = (VirtualControlCreatedMessage)createdMemory.ReadStructure(typeof(VirtualControlCreatedMessage));
                        customMessageData = createdMessage;
                    }
                    break;
                // ControlDeleted maps to VirtualControlDestroyedMessage, which ProcessMessage
                // turns into DestroyTarget by URI.
                case IPCTranslatorMessageId.ControlDeleted:
                    // load the transport container into shared memory
                    using (var destroyedMemory = new SharedMemory(container.PayloadHandle.ToIntPtr()))
                    {
                        VirtualControlDestroyedMessage destroyedMessage = (VirtualControlDestroyedMessage)destroyedMemory.ReadStructure(typeof(VirtualControlDestroyedMessage));
                        customMessageData = destroyedMessage;
                    }
                    break;
                // ChildrenDestroyed maps to VirtualControlDestroyedAllMessage, which clears every
                // top-level target.
                case IPCTranslatorMessageId.ChildrenDestroyed:
                    // load the transport container into shared memory
                    using (var destroyedAllMemory = new SharedMemory(container.PayloadHandle.ToIntPtr()))
                    {
                        VirtualControlDestroyedAllMessage destroyedAllMessage = (VirtualControlDestroyedAllMessage)destroyedAllMemory.ReadStructure(typeof(VirtualControlDestroyedAllMessage));
                        customMessageData = destroyedAllMessage;
                    }
                    break;
                // Both event kinds end as the same RaiseEvent object and differ only in how the
                // argument JSON is read.
                case IPCTranslatorMessageId.RaiseEvent:
                // For the dynamic kind, ParseMessage still calls this method, so the object built
                // here reaches ProcessMessage.
                case IPCTranslatorMessageId.RaiseEventDynamic:
                    // load the transport container into shared memory
                    using (var sharedMemory = new SharedMemory(container.PayloadHandle.ToIntPtr()))
                    {
                        string eventName = null;
                        IpcUri uri;
                        string jsonArgs = null;
                        object[] inArgs;

                        // The plain kind carries the JSON text directly in its structure.
                        if (container.MessageId == IPCTranslatorMessageId.RaiseEvent)
                        {
                            VirtualControlRaiseEventMessage raiseEventMessage = (VirtualControlRaiseEventMessage)sharedMemory.ReadStructure(typeof(VirtualControlRaiseEventMessage));
                            eventName = raiseEventMessage.EventName;
                            uri = raiseEventMessage.Uri;
                            jsonArgs = raiseEventMessage.JsonArgs;
                        }
                        else
                        {
                            // The dynamic kind has its arguments read through UnmarshalArguments
                            // instead of a plain field.
                            VirtualControlRaiseEventDynamicMessage raiseEventMessage = (VirtualControlRaiseEventDynamicMessage)sharedMemory.ReadStructure(typeof(VirtualControlRaiseEventDynamicMessage));
                            eventName = raiseEventMessage.EventName;
                            uri = raiseEventMessage.Uri;
                            jsonArgs = raiseEventMessage.UnmarshalArguments();
                        }

                        // Convert IRaiseEvent.InArgs from JSON
                        try
                        {
                            // The arguments arrive as a JSON array. Each element becomes an object
                            // and is later converted with ConvertArgsType.Json.
                            inArgs = Newtonsoft.Json.JsonConvert.DeserializeObject<object[]>(jsonArgs);
                        }
                        catch (Exception ex)
                        {
                            // A bad argument string does not drop the event; it is traced and
                            // published, and the event is still raised.
                            Diagnostic.TraceError($"{c_methodName}: Exception deserializing JsonArgs '{jsonArgs}': {ex}");
                            Diagnostic.PublishException(ex);
                            // The event is raised with no arguments when the JSON could not be
                            // read.
                            inArgs = new object[0];
                        }

                        // Arguments are marked as JSON so the invoke manager converts them to the
                        // handler parameter types later.
                        customMessageData = new RaiseEvent(0, uri, eventName)
                        {
                            InArgs = inArgs,
                            ConvertArgsType = ConvertArgsType.Json
                        };
                    }
                    
                    // Falls out of the switch with a RaiseEvent object in customMessageData.
                    break;
                // The reparent message carries the target URI and the URI of its new parent.
                case IPCTranslatorMessageId.ControlReparented:
                    // load the transport container into shared memory
                    using (var reparentedMemory = new SharedMemory(container.PayloadHandle.ToIntPtr()))
                    {
                        VirtualControlReparentedMessage reparentedMessage = (VirtualControlReparentedMessage)reparentedMemory.ReadStructure(typeof(VirtualControlReparentedMessage));
                        customMessageData = reparentedMessage;
                    }
                    break;
                // The replace message carries the old and new URI of a target that keeps its
                // identity.
                case IPCTranslatorMessageId.ControlReplaced:
                    // load the transport container into shared memory
                    using (var replacedMemory = new SharedMemory(container.PayloadHandle.ToIntPtr()))
                    {
                        VirtualControlReplacedMessage replacedMessage = (VirtualControlReplacedMessage)replacedMemory.ReadStructure(typeof(VirtualControlReplacedMessage));
                        customMessageData = replacedMessage;
                    }
                    break;
                // The change message carries only the URI of the target that must be rebound.
                case IPCTranslatorMessageId.ControlChanged:
                    // load the transport container into shared memory
                    using (var changedMemory = new SharedMemory(container.PayloadHandle.ToIntPtr()))
                    {
                        VirtualControlChangedMessage changedMessage = (VirtualControlChangedMessage)changedMemory.ReadStructure(typeof(VirtualControlChangedMessage));
                        customMessageData = changedMessage;
                    }
                    break;
                // Carries the parent URI and native handle of a window that is not a virtual
                // control.
                case IPCTranslatorMessageId.WindowControlCreated:
                    // load the transport container into shared memory
                    using (var windowMemory = new SharedMemory(container.PayloadHandle.ToIntPtr()))
                    {
                        WindowControlCreatedMessage windowMessage = (WindowControlCreatedMessage)windowMemory.ReadStructure(typeof(WindowControlCreatedMessage));
                        customMessageData = windowMessage;
                    }
                    break;
                // Unknown ids are traced, and the method returns null.
                default:
                    Diagnostic.TraceError($"{ClassName}.{nameof(ParseMessageWithoutProcessing)}: Unknown MessageId {container.MessageId} could not be processed");
                    break;
            }

            return customMessageData;
        }

        /// <summary>
        /// Checks whether or not the given native type has a dynamic translator
        /// </summary>
        /// <param name="nativeType"></param>
        /// <param name="nativeVersion"></param>
        /// <returns></returns>
        public Type GetExpressTranslatorTargetType(string nativeType, string nativeVersion)
        {
            // Looks up an express translator target type for a native control type and version.
            // The lookup is tried only when the service exists and the container is an
            // IExpressContainer that supports reflection. Any exception is traced and published
            // rather than thrown, so a failing service cannot stop target creation.
            var expressContainer = this.mContainer as IExpressContainer;
            // Whatever TryGetTargetType writes here is returned. When the result is null,
            // CreateTarget falls back to the target type name from the message.
            Type dynamicExpressTranslatorTargetType = null;

            try
            {
                // The conditions short-circuit in order, so TryGetTargetType runs only after the
                // first three checks pass.
                if (this.mExpressTranslatorService != null 
                    && expressContainer != null 
                    && expressContainer.ReflectionSupported
                    && this.mExpressTranslatorService.TryGetTargetType(expressContainer, nativeType, nativeVersion, out dynamicExpressTranslatorTargetType))
                {
                    // Traced only on success, with the type found and the native type and version
                    // it was found for.
                    string message = $"{ClassName}.{nameof(GetExpressTranslatorTargetType)}() - Found Dynamic Target Type: '{dynamicExpressTranslatorTargetType.FullName}' for Native Type: '{nativeType}' Version: {nativeVersion}";
                    Diagnostic.TraceInfo(TraceCategory.EXPRESS_TRANSLATORS, this.mWindowsAdapter, null, message);
                }
            }
            catch (Exception e)
            {
                // Exceptions from the service are traced and published, and the method returns
                // normally.
                Diagnostic.TraceError(TraceCategory.EXPRESS_TRANSLATORS, $"Error checking for Express Target Type");
                Diagnostic.PublishException(e);
            }

            return dynamicExpressTranslatorTargetType;
        }

        /// <summary>
        /// Points the invoke manager at a window handle supplied by the caller. CreateTarget
        /// compares new handles against mSubstituteInvokeManagerWindowHandle, not against this
        /// value. A later target creation whose container reports a different non-zero handle will
        /// therefore replace the handle set here.
        /// </summary>
        public void ProvideInvokeManagerHwnd(IntPtr hwnd)
        {
            const string c_methodName = ClassName + "." + nameof(ProvideInvokeManagerHwnd);
            // A zero handle is rejected and reported as an ArgumentNullException on hwnd.
            if (hwnd.Equals(IntPtr.Zero))
            {
                throw new ArgumentNullException(nameof(hwnd));
            }

            // Reading InvokeManager in this trace creates the manager if it does not exist yet, so
            // the old handle shown may be the container's own Handle.
            Diagnostic.TraceInfo(TraceCategory.ADAPTERS, this.mWindowsAdapter, null, $"{c_methodName}: Changing InvokeManager window handle from {WindowHelper.HwndToString(this.InvokeManager.WindowHandle)} " +
                                $"to {WindowHelper.HwndToString(hwnd)}");
            // Applies to every proxy built on this manager, because they all share the same
            // instance.
            this.InvokeManager.WindowHandle = hwnd;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Determines the idle change state based on the event.
        /// </summary>
        private IdleChange GetIdleChange(IRaiseEvent raiseEvent)
        {
            // check the event name (short circuit if no event name)
            if (!string.IsNullOrEmpty(raiseEvent.EventName))
            {
                // Upper-casing makes the match case-insensitive. For example, "Hidden" gives
                // ChildrenExists, "textChanged" gives ScreenChanged, and "Click" falls through to
                // None.
                switch (raiseEvent.EventName.ToUpper())
                {
                    case "SHOWN":
                    case "HIDDEN":
                        // request new control collection
                        return IdleChange.ChildrenExists;

                    case "TEXTCHANGED":
                        // request that background screens are reevaluated
                        return IdleChange.ScreenChanged;
                }
            }

            // Also returned for a null or empty event name.
            return IdleChange.None;
        }

        /// <summary>
        /// Gets the <see cref="VirtualObject"/> by the given <see cref="IpcUri"/> uri in the Targets
        /// dictionary.
        /// </summary>
        /// <param name="uri">The URI of the <see cref="VirtualObject"/>.</param>
        /// <returns>The first target which matches the given uri if found; <c>null</c> otherwise.</returns>
        public VirtualObject GetVirtualObject(IpcUri uri)
        {
            // Live targets only. Enqueued objects need GetEnqueuedVirtualObject, and both maps
            // together are checked by GetCreatedOrEnqueuedVirtualObject.
            lock (((ICollection)this.mTargetsDictionary).SyncRoot)
            {
                if (this.mTargetsDictionary.ContainsKey(uri))
                {
                    return this.mTargetsDictionary[uri];
                }
            }

            return null;
        }

        /// <summary>
        /// Looks only at objects made while queueing, which are not yet in the tree.
        /// </summary>
        internal VirtualObject GetEnqueuedVirtualObject(IpcUri uri)
        {
            lock (((ICollection)this.mEnqueuedTargetsDictionary).SyncRoot)
            {
                if (this.mEnqueuedTargetsDictionary.ContainsKey(uri))
                {
                    return this.mEnqueuedTargetsDictionary[uri];
                }
            }

            return null;
        }

        /// <summary>
        /// The live map is checked first, so a URI present in both returns the live object.
        /// </summary>
        private VirtualObject GetCreatedOrEnqueuedVirtualObject(IpcUri uri)
        {
            VirtualObject existingVirtualObject = this.GetVirtualObject(uri);
            if (existingVirtualObject == null)
            {
                existingVirtualObject = this.GetEnqueuedVirtualObject(uri);
            }
            return existingVirtualObject;
        }

        /// <summary>
        /// Creates a <see cref="ITarget"/> for a given window <see cref="IntPtr"/> and adds it
        /// to the tree.
        /// </summary>
        /// <param name="uri">The position for the virtual object.</param>
        /// <param name="parentUri">The uri of the windows parent.</param>
        /// <param name="targetTypeName">The type of the given target, must not be null.</param>
        /// <param name="nativeType">The native control type.</param>
        /// <param name="nativeVersion">The native control version.</param>
        /// <param name="interfaceTypeName">The type name of the interface.</param>
        /// <param name="queueing">When queueing, the control will not use the target container to create an instance of the control.</param>
        private void CreateTarget(IpcUri uri, IpcUri parentUri, string targetTypeName, string interfaceTypeName, string nativeType, string nativeVersion, bool queueing)
        {
            // Builds a VirtualObject from message data, unless the URI already exists as a live or
            // enqueued object. The target type is the express translator type when one is found,
            // otherwise the type named in the message. The object is then created, given its
            // native type and version, and reported to the replacement target manager.
            VirtualObject existingVirtualObject = this.GetCreatedOrEnqueuedVirtualObject(uri);

            // A duplicate URI is only traced; no exception is thrown, and the existing object is
            // kept.
            if (existingVirtualObject == null)
            {
                Diagnostic.TraceInfo(TraceCategory.ADAPTERS, this.mWindowsAdapter, null, $"VirtualControlContainerHelper.CreateTarget ({WindowHelper.HwndToString(this.mContainer.Handle)}): uri={uri}, parentUri={parentUri}, targetTypeName={targetTypeName}, interfaceTypeName={interfaceTypeName}");

                // An express translator type wins over the target type name sent with the message.
                Type dynamicExpressTranslatorTargetType = this.GetExpressTranslatorTargetType(nativeType, nativeVersion);
                if (dynamicExpressTranslatorTargetType == null)
                {
                    // The name from the message is used only when no express translator type
                    // applies.
                    dynamicExpressTranslatorTargetType = this.TypeResolutionService.GetType(targetTypeName);
                    if (dynamicExpressTranslatorTargetType == null)
                    {
                        // Creation stops here, before any object exists, when neither source
                        // yields a type.
                        throw new BaseApplicationException(String.Format("Target type '{0}' could not be found.", targetTypeName));
                    }
                }

                // The overload below returns its VirtualObject or throws, so the cast yields the
                // created object.
                VirtualObject virtualObject = this.CreateTarget(uri, parentUri, dynamicExpressTranslatorTargetType, interfaceTypeName, queueing) as VirtualObject;

                if (virtualObject != null)
                {
                    virtualObject.NativeControlTypeName = nativeType;
                    if (!Version.TryParse(nativeVersion, out Version convertedVersion))
                    {
                        Diagnostic.TraceWarning(TraceCategory.ADAPTERS, this.mWindowsAdapter, null, $"VirtualControlContainerHelper.CreateTarget: Failed to parse native control version: {nativeVersion}");
                        convertedVersion = new Version("1.0.0.0");
                    }

                    virtualObject.NativeControlVersion = convertedVersion;
                    // Runs for queued and immediate creation alike, after the native type and
                    // version are set.
                    this.mWindowsAdapter.ReplacementTargetManager.OnTargetCreated(virtualObject, nativeType);
                }
            }
            else
            {
                bool isEnqueuedVirtualObject = this.GetEnqueuedVirtualObject(uri) != null;
                // The trace tells which map already holds the URI.
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, this.mWindowsAdapter, null, $"VirtualControlContainerHelper.CreateTarget ({WindowHelper.HwndToString(this.mContainer.Handle)}): Virtual object {uri} already in {(isEnqueuedVirtualObject ? "enqueued" : "targets")} dictionary");
            }
        }

        /// <summary>
        /// Create a target with the given characteristics.
        /// </summary>
        /// <param name="uri">The uri for this target.</param>
        /// <param name="parentUri">The URI of the windows parent.</param>
        /// <param name="controlType">The type of the target.</param>
        /// <param name="interfaceTypeName">The type name of the they interface.</param>
        /// <param name="queueing">When queueing, the control will not use the target container to create an instance of the control.</param>
        private ITarget CreateTarget(IpcUri uri, IpcUri parentUri, Type controlType, string interfaceTypeName, bool queueing)
        {
            // Prefix used in the handle-change trace.
            const string c_methodName = ClassName + "." + nameof(CreateTarget);

            // The factory result must be a VirtualObject; any other target type is rejected before
            // any proxy is built.
            VirtualObject target = this.TargetContainer.CreateTarget(controlType) as VirtualObject;

            if (target == null)
            {
                throw new BaseApplicationException("Target was not a VirtualObject.");
            }

            // Several interfaces can be named in one string separated by '|'. For example, "IA|IB"
            // resolves two types and builds two proxies.
            string[] interfaceTypes = interfaceTypeName.Split('|');
            Type[] virtualInterfaceTypes = new Type[interfaceTypes.Length];
            for (int i = 0; i < virtualInterfaceTypes.Length; i++)
            {
                virtualInterfaceTypes[i] = this.TypeResolutionService.GetType(interfaceTypes[i]);
                if (virtualInterfaceTypes[i] == null)
                {
                    // One unresolved name aborts creation, and the message names the whole
                    // original string, not just the name that failed.
                    throw new BaseApplicationException("Interface type '" + interfaceTypeName + "' could not be found.");
                }
            }

            // Lets the container route proxy calls through a different window than its own. A zero
            // result leaves the invoke manager as it is.
            IntPtr windowHandle = this.mContainer.GetInvokeManagerWindowHandle();
            if (windowHandle != IntPtr.Zero)
            {
                // The stored handle is reassigned, traced and applied only when it differs, so
                // repeated creations with the same handle do nothing here.
                if (this.mSubstituteInvokeManagerWindowHandle == IntPtr.Zero || !this.mSubstituteInvokeManagerWindowHandle.Equals(windowHandle))
                {
                    this.mSubstituteInvokeManagerWindowHandle = windowHandle;
                    Diagnostic.TraceInfo(TraceCategory.ADAPTERS, this.mWindowsAdapter, null, $"{c_methodName}: Changing InvokeManager window handle from {WindowHelper.HwndToString(this.InvokeManager.WindowHandle)} " +
                                        $"to {WindowHelper.HwndToString(this.mSubstituteInvokeManagerWindowHandle)}");
                    // All existing proxies share this manager, so they also switch to the new
                    // window.
                    this.InvokeManager.WindowHandle = this.mSubstituteInvokeManagerWindowHandle;
                }
            }

            // One proxy per interface, in the same order as the names in the message.
            object[] virtualInterfacePublicMembers = new object[virtualInterfaceTypes.Length];
            for (int i = 0; i < virtualInterfaceTypes.Length; i++)
            {
                // Each proxy carries the target URI and the shared invoke manager. The last
                // argument is true only when the container's ChildControlGenericEventsSupport is
                // None.
                virtualInterfacePublicMembers[i] = RaltaRixIPCProxy.CreateProxyByType(virtualInterfaceTypes[i], uri, this.InvokeManager, true, this.mContainer.ChildControlGenericEventsSupport == GenericEventsSupport.None);
            }

            // Initialised before it is stored anywhere, so a queued object is complete when it is
            // later promoted.
            target.Initialize(uri, virtualInterfacePublicMembers, this.mContainer);

            // While queueing, the object is only parked; the first object for a URI wins, and a
            // second one is returned but not stored.
            if (queueing)
            {
                lock (((ICollection)this.mEnqueuedTargetsDictionary).SyncRoot)
                {
                    if (!this.mEnqueuedTargetsDictionary.ContainsKey(uri))
                    {
                        this.mEnqueuedTargetsDictionary[uri] = target;
                    }
                }
            }
            else
            {
                // Subscribing before AddTarget means events are wired by the time OnTargetCreated
                // reaches listeners.
                target.SubscribeToEvents();
                this.AddTarget(target, parentUri);
            }

            // Returned even when queueing left it out of the enqueued dictionary.
            return target;
        }

        /// <summary>
        /// Add the target to the dictionary and collection of targets.
        /// </summary>
        /// <param name="target">The target to add.</param>
        /// <param name="parentUri">The id of the parent.</param>
        private void AddTarget(VirtualObject target, IpcUri parentUri)
        {
            // Registers a VirtualObject under its URI, links it to its parent, and raises
            // OnTargetCreated. A duplicate URI disposes the incoming object, and no event is
            // raised.
            Diagnostic.TraceInfo(TraceCategory.ADAPTERS, this.mWindowsAdapter, null, string.Format("VirtualControlContainerHelper.AddTarget ({0}): uri:{1}, parentUri:{2}, target type: {3}", WindowHelper.HwndToString(this.mContainer.Handle), target.Uri, parentUri, target.GetType()));
            // Lets the creation event fire after the lock is released, so handlers do not run
            // while the dictionary lock is held.
            bool isTargetAdded = false;

            // AssociateTargetWithParent calls GetVirtualObject, which takes this same lock again;
            // Monitor locks allow that on the same thread.
            lock (((ICollection)this.mTargetsDictionary).SyncRoot)
            {
                if (!this.mTargetsDictionary.ContainsKey(target.Uri))
                {
                    this.mTargetsDictionary.Add(target.Uri, target);
                    // Done while holding the dictionary lock, so a parent lookup cannot see the
                    // target without its parent link.
                    this.AssociateTargetWithParent(target, parentUri);
                    isTargetAdded = true;
                }
                else
                {
                    Diagnostic.TraceWarning($"VirtualControlContainerHelper.AddTarget: Attempt to add Duplicate Target of uri : {target.Uri} and target type {target.GetType()}. Disposing Duplicate Target");
                    // The incoming object is disposed; the object already keyed under the URI
                    // stays in place.
                    target.Dispose();
                }
            }

            if (isTargetAdded)
            {
                // target.Parent was set by the association above, unless the target went to the
                // orphan list; in that case it keeps whatever Parent it had.
                this.mContainer.OnTargetCreated(new VirtualTargetEventArgs(target, target.Parent));
            }
        }

        /// <summary>
        /// Builds a live target around an interface object supplied by the caller instead of
        /// generated proxies. It is never enqueued, and it is added to the tree at once. The target
        /// type must derive from VirtualObject, and this is checked before the factory is called.
        /// </summary>
        internal VirtualObject CreateTargetFromVirtualInterface(IpcUri uri, IpcUri parentUri, Type targetType, object virtualInterface, string nativeTypeName, string nativeVersion)
        {
            if (!typeof(VirtualObject).IsAssignableFrom(targetType))
            {
                throw new BaseApplicationException(
                    $"Target type is not {nameof(VirtualObject)}.  URI {uri}, target type {targetType}");
            }

            // The factory result is cast directly, after the assignability check above.
            VirtualObject how = (VirtualObject) this.TargetContainer.CreateTarget(targetType);
            if ((object) how == null)
            {
                throw new BaseApplicationException($"Unable to create target for URI {uri}, target type {targetType}");
            }

            // Native type and version are set before Initialize, as in the other creation paths.
            how.NativeControlTypeName = nativeTypeName;

            Version version = new Version(0, 0, 0, 0);
            if (!Version.TryParse(nativeVersion, out version))
            {
                version = new Version(0, 0, 0, 0);
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, this.mWindowsAdapter, null, $"{ClassName}.{nameof(CreateTargetFromVirtualInterface)} ({WindowHelper.HwndToString(this.mContainer.Handle)}: Invalid version string '{nativeVersion}' provided.  Defaulting to {version}");

            }
            how.NativeControlVersion = version;
            // The supplied object becomes the only public-member object of the target.
            how.Initialize(uri, new[] {virtualInterface}, mContainer);
            // This path subscribes with SubscribeToUicEvents rather than SubscribeToEvents.
            how.SubscribeToUicEvents();
            // A duplicate URI makes AddTarget dispose this new object, but the method still
            // returns it.
            this.AddTarget(how, parentUri);
            return how;
        }

        /// <summary>
        /// Create a window wrapper and add and assign it to the tree based on the specified parent <see cref="IpcUri"/>.
        /// </summary>
        /// <param name="parentUri">The URI of the windows parent.</param>
        /// <param name="controlHwnd">The hwnd of the non-RaltaRix control to be created and added to parent.</param>
        private void CreateWindowTarget(IpcUri parentUri, IntPtr controlHwnd)
        {
            // Wraps a native window as an IWindow target under a virtual parent. Windows never
            // enter the orphan list, so an unknown parent leaves the window unparented, and the
            // event reports a null parent.
            Diagnostic.TraceInfo(TraceCategory.ADAPTERS, this.mWindowsAdapter, null, string.Format("VirtualControlContainerHelper.CreateWindowTarget ({0}): parentUri={1}, controlHwnd={2}", WindowHelper.HwndToString(this.mContainer.Handle), parentUri, WindowHelper.HwndToString(controlHwnd)));
            
            // The adapter supplies the window object; a null result is only traced.
            IWindow window = this.WindowsAdapter.GetWindow(controlHwnd);

            if (window != null)
            {
                // Removal is driven by the window's own disposal rather than by a destroy message.
                window.Disposed += this.OnWindowDisposed;
                // Returns the VirtualObject parent, the container for an empty parent URI, or null
                // when the parent URI is unknown.
                ITarget parentTarget = this.AssociateTargetWithParent(window, parentUri);
                // Matching needs a parent that is attached and has a control, and otherwise it is
                // skipped.
                if (parentTarget != null && parentTarget.IsAttached && parentTarget.Control != null)
                {
                    this.MatchingService.MatchTarget(window, parentTarget.Control.Controls);
                }

                // Raised even when the parent is null.
                this.mContainer.OnTargetCreated(new VirtualTargetEventArgs(window, parentTarget));
            }
            else
            {
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, this.mWindowsAdapter, null, string.Format("VirtualControlContainerHelper.CreateWindowTarget: GetWindow returned null for {0}", WindowHelper.HwndToString(controlHwnd)));
            }
        }

        /// <summary>
        /// Undoes CreateWindowTarget when the window is disposed: it removes the window from its
        /// parent and raises OnTargetDestroyed with the parent it had.
        /// </summary>
        private void OnWindowDisposed(object sender, EventArgs args)
        {
            IWindow window = sender as IWindow;

            if (window != null)
            {
                // Returns the VirtualObject parent or the container, and this result becomes the
                // parent in the event.
                ITarget parentTarget = this.RemoveTargetFromParent(window);
                this.mContainer.OnTargetDestroyed(new VirtualTargetEventArgs(window, parentTarget));
            }
            else
            {
                // Reached only if this handler is attached to a sender that is not an IWindow.
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, this.mWindowsAdapter, null, string.Format("VirtualControlContainerHelper.OnWindowDisposed: sender is not IWindow.  Type={0}", sender.GetType()));
            }
        }

        /// <summary>
        /// Unlinks a target from whatever holds it. VirtualObjects use and clear their Parent
        /// property, while other targets use mTargetParentMapping. A target whose parent is not a
        /// VirtualObject is removed from the top-level list. The return value is the VirtualObject
        /// parent, or the container when none was found.
        /// </summary>
        private ITarget RemoveTargetFromParent(ITarget target)
        {
            VirtualObject parent;
            // A VirtualObject whose Parent is the container gives a null parent here and is
            // handled by the top-level list below.
            if (target is VirtualObject virtualObject)
            {
                parent = virtualObject.Parent as VirtualObject;
                ((VirtualObject)target).Parent = null;
            }
            else if (this.mTargetParentMapping.TryGetValue(target, out parent))
            {
                // Only the removal takes the lock; the lookup above it is made before the lock is
                // taken.
                lock (((ICollection)this.mTargetParentMapping).SyncRoot)
                {
                    this.mTargetParentMapping.Remove(target);
                }
            }

            if (parent != null)
            {
                // The parent drops the target from its own children and is returned to the caller.
                parent.RemoveTarget(target);
                return parent;
            }

            // Targets with no VirtualObject parent can only be in the top-level list.
            if (this.mTargets.Contains(target))
            {
                lock (((ICollection)this.mTargets).SyncRoot)
                {
                    this.mTargets.Remove(target);
                }
            }
            // Also returned when the target was not found anywhere.
            return this.mContainer;
        }
        #endregion

        /// <summary>
        /// Links a target to the parent named by parentUri and returns that parent, the container,
        /// or null. A new VirtualObject first adopts any orphans waiting for its URI. An empty
        /// parent URI puts the target at the root. A live or enqueued parent takes the target as a
        /// child. An unknown parent sends a VirtualObject to the root or to the orphan list,
        /// depending on ParentOrphanTargetsToRoot.
        /// </summary>
        private ITarget AssociateTargetWithParent(ITarget target, IpcUri parentUri)
        {
            VirtualObject targetAsVirtualObject = target as VirtualObject;

            // If the target is a VirtualObject then check the list of orphaned targets to see if any
            // orphined targets are waiting for this target and adopt them if so.
            if (targetAsVirtualObject != null)
            {
                // Example: child B with parent URI A arrives before A, so it is stored as orphan B
                // with value A; when A is added, this block finds B, removes it, sets B.Parent to
                // A and calls A.AddTarget(B).
                lock (this.mOrphanedTargetsDictionary)
                {
                    // Create list of current targets that have parent links to the specified target
                    // waiting to be resolved. A list of orphaned targets that have a pending parent
                    // uri of target's URI.
                    List<VirtualObject> orphanedChildren = new List<VirtualObject>();
                    // Matches are collected first because removing keys while enumerating Keys
                    // would throw InvalidOperationException.
                    foreach (VirtualObject orphanedChild in this.mOrphanedTargetsDictionary.Keys)
                    {
                        IpcUri ipcUri = targetAsVirtualObject.Uri;
                        // Compared with Equals, so URIs match by value and not only by reference.
                        if (ipcUri.Equals(this.mOrphanedTargetsDictionary[orphanedChild]))
                        {
                            orphanedChildren.Add(orphanedChild);
                        }
                    }

                    // Resolve parent/child targets links for all orphans targets having this target
                    // uri as their parent uri, removing the orphaned target's entry in the
                    // mOrphanedTargetsDictionary.
                    foreach (VirtualObject orphanedTarget in orphanedChildren)
                    {
                        Diagnostic.TraceInfo(TraceCategory.ADAPTERS, this.mWindowsAdapter, null, $"{ClassName}.{nameof(AssociateTargetWithParent)}: Parent ({targetAsVirtualObject.Uri}) for orphan {orphanedTarget.Uri} has been created.  Connecting orphan target with parent");
                        // Removed before linking, so each orphan is adopted only once.
                        this.mOrphanedTargetsDictionary.Remove(orphanedTarget);
                        orphanedTarget.Parent = targetAsVirtualObject;
                        // The adopted orphans are added without raising any event here, since
                        // OnTargetCreated already ran when each orphan was added.
                        targetAsVirtualObject.AddTarget(orphanedTarget);
                    }
                }
            }

            // Use the parentUri to retrieve the parent from the collection of targets
            if (parentUri.IsEmpty)
            {
                // Only VirtualObjects get the container as Parent; other root targets are tracked
                // in mTargets alone.
                if (target is VirtualObject)
                {
                    ((VirtualObject)target).Parent = this.mContainer;
                }

                // No duplicate check is made; a target associated twice at the root appears twice
                // in the list.
                this.mTargets.Add(target);
                // The empty-URI case never searches the dictionaries.
                return this.mContainer;
            }

            // The live map is searched before the enqueued one.
            var parent = this.GetVirtualObject(parentUri);
            // check the enqueued dictionary for the parent object
            if (parent == null)
            {
                // A child can attach to a parent that is still enqueued, so it joins a subtree
                // that is not yet in the tree.
                parent = this.GetEnqueuedVirtualObject(parentUri);
                if (parent != null)
                {
                    Diagnostic.TraceInfo(TraceCategory.ADAPTERS, mWindowsAdapter, null,
                        $"{ClassName}.{nameof(AssociateTargetWithParent)}: Parent ({parentUri}) for control {targetAsVirtualObject?.Uri.ToString() ?? target.Name} is in enqueued list");
                }
            }

            // If the parent is found then assign that parent back to the target and add it
            // to the collection of the parent's targets.
            if (parent != null)
            {
                // VirtualObjects carry the parent themselves; other targets need the mapping so
                // RemoveTargetFromParent can find the parent later.
                if (targetAsVirtualObject != null)
                {
                    targetAsVirtualObject.Parent = parent;
                }
                else
                {
                    lock (((ICollection)this.mTargetParentMapping).SyncRoot)
                    {
                        // Dictionary.Add throws ArgumentException if the target is already in the
                        // map.
                        this.mTargetParentMapping.Add(target, parent);
                    }
                }
                // The parent keeps its own child list, which DestroyTarget walks to destroy
                // descendants.
                parent.AddTarget(target);
                return parent;
            }


            // Assuming we cannot properly resolve the parent at this time setup the control/window to
            // have the VirtualObjectContainer as its parent.
            if (target is VirtualObject asVirtualObject)
            {
                // With this container flag set, unknown parents are never waited for, and the
                // target is placed at the root.
                if (this.mContainer.ParentOrphanTargetsToRoot)
                {
                    Diagnostic.TraceWarning(TraceCategory.ADAPTERS, this.mWindowsAdapter, null, $"{ClassName}.{nameof(AssociateTargetWithParent)}: Parent target with URI {parentUri} not found for virtual target {asVirtualObject.Uri}.  Target's parent will be the VirtualControlContainer");

                    asVirtualObject.Parent = this.mContainer;
                    this.mTargets.Add(target);
                    return this.mContainer;
                }
                // A target already waiting keeps its first recorded parent URI, and the new URI is
                // not stored.
                if (!this.mOrphanedTargetsDictionary.ContainsKey(asVirtualObject))
                {
                    Diagnostic.TraceInfo(TraceCategory.ADAPTERS, this.mWindowsAdapter, null, $"{ClassName}.{nameof(AssociateTargetWithParent)}: Parent target with URI {parentUri} not found for virtual target {asVirtualObject.Uri}.  Adding target to the orphan list");
                    lock (this.mOrphanedTargetsDictionary)
                    {
                        // Waits until a target whose URI equals parentUri is associated and adopts
                        // it in the loop above.
                        this.mOrphanedTargetsDictionary.Add(asVirtualObject, parentUri);
                    }
                }
            }

            // Returned for an orphan VirtualObject and for any non-VirtualObject target whose
            // parent is unknown.
            return null;
        }
        
        /// <summary>
        /// Moves a live target under a new parent by unlinking it and then linking it again. The
        /// target then gets OnReparented. An unknown target URI is traced and skipped. An unknown
        /// new parent sends the target to the root or to the orphan list, depending on
        /// ParentOrphanTargetsToRoot.
        /// </summary>
        private void ReparentTarget(IpcUri uri, IpcUri parentUri)
        {
            Diagnostic.TraceInfo(TraceCategory.ADAPTERS, this.mWindowsAdapter, null, $"VirtualControlContainerHelper.ReparentTarget ({WindowHelper.HwndToString(this.mContainer.Handle)}): uri={uri}, parentUri={parentUri}");

            // Retrieve the target from the dictionary
            VirtualObject target = this.GetVirtualObject(uri);

            // Enqueued objects are not found here, so reparenting applies only to targets already
            // in the tree.
            if (target == null)
            {
                Diagnostic.TraceWarning(TraceCategory.ADAPTERS, this.mWindowsAdapter, null, $"VirtualControlContainerHelper.ReparentTarget: target {uri} not found - skipping reparenting");
                return;
            }

            // This associate function call overrides controls link to its parent
            // Removing the target from its current parent
            this.RemoveTargetFromParent(target);
            // Orphans waiting for this target's URI are adopted again by this call, though
            // normally none remain after its first association.
            this.AssociateTargetWithParent(target, parentUri);
            // Runs after the new link exists, even when the target was only placed on the orphan
            // list.
            target.OnReparented();
        }

        /// <summary>
        /// Clears the whole tree. Each top-level VirtualObject is destroyed with its descendants,
        /// and top-level targets of other types are only unlinked.
        /// </summary>
        public void DestroyTargets()
        {
            lock (((ICollection)this.mTargetsDictionary).SyncRoot)
            {
                // Copy targets to separate array so collection can be modified whilst enumerating
                ITarget[] targets = this.mTargets.ToArray();
                // The snapshot is needed because DestroyTarget and RemoveTargetFromParent both
                // remove entries from mTargets during the loop.
                foreach (var aliasTarget in targets)
                {
                    if (aliasTarget is VirtualObject)
                    {
                        // Destroys the subtree and raises OnTargetDestroyed for each VirtualObject
                        // in it.
                        this.DestroyTarget((VirtualObject)aliasTarget);
                    }
                    else
                    {
                        // Non-VirtualObject roots are only unlinked; no destroyed event is raised
                        // for them here.
                        this.RemoveTargetFromParent(aliasTarget);
                    }
                }
            }
        }

        /// <summary>
        /// Handles a destroy message by URI. A URI that is not live, including one that is only
        /// enqueued, returns without any trace.
        /// </summary>
        private void DestroyTarget(IpcUri uri)
        {
            // Retrieve the object from the dictionary
            VirtualObject target = this.GetVirtualObject(uri);

            // Return if target was not found
            if (target == null)
            {
                // Message order can leave a destroy message with no matching target; this return
                // makes such a message do nothing.
                return;
            }

            Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, this.mWindowsAdapter, null, $"VirtualObjectContainerHelper.DestroyTarget(IpcUri): target {uri} destroyed");
            // The overload takes the locks and recurses through the children.
            this.DestroyTarget(target);
        }

        /// <summary>
        /// Behaves like DestroyTargets(); the window handle in the message is only written to the
        /// trace and does not select which targets are destroyed.
        /// </summary>
        private void DestroyTargets(IntPtr containerHwnd)
        {
            Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, this.mWindowsAdapter, null, $"VirtualObjectContainerHelper.DestroyTargets(IntPtr): Container {containerHwnd.ToString()} children destroyed");
            // Holding the dictionary lock across the loop keeps lookups from seeing a
            // half-destroyed tree.
            lock (((ICollection)this.mTargetsDictionary).SyncRoot)
            {
                // Copy targets to separate array so collection can be modified whilst enumerating
                ITarget[] targets = this.mTargets.ToArray();
                // Iterates a snapshot for the same reason as DestroyTargets.
                foreach (var aliasTarget in targets)
                {
                    if (aliasTarget is VirtualObject)
                    {
                        this.DestroyTarget((VirtualObject)aliasTarget);
                    }
                    else
                    {
                        // Other targets are unlinked without disposal.
                        this.RemoveTargetFromParent(aliasTarget);
                    }
                }
            }
        }

        /// <summary>
        /// Removes a given <see cref="VirtualObject"/> from the relevant collections.
        /// </summary>
        /// <param name="target">The <see cref="VirtualObject"/> to destroy.</param>
        public void DestroyTarget(VirtualObject target)
        {
            // Removes a VirtualObject from the orphan list, the URI dictionary and its parent. The
            // method then detaches its control, destroys its VirtualObject children depth-first,
            // clears Parent and disposes it. Locks are taken in the order dictionary, target,
            // orphan map. The destroyed event is raised last, outside the locks, with the parent
            // the target had on entry.
            const string c_methodName = ClassName + "." + nameof(DestroyTarget);
            // Prefix used in the detach error trace below.
            Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, this.mWindowsAdapter, null, $"{c_methodName} (VirtualObject): target {target.Uri}");

            // preserve the parent for the event
            ITarget parentTarget = target.Parent;

            // destroy the target
            lock (((ICollection)this.mTargetsDictionary).SyncRoot)
            {
                // The child recursion takes the dictionary lock again on the same thread, which
                // Monitor allows, and then each child's own SyncRoot.
                lock (target.SyncRoot)
                {
                    // Remove the target from the collection of orphans if the target has been destroyed
                    lock (this.mOrphanedTargetsDictionary)
                    {
                        // A destroyed orphan must leave the list, or it would later be adopted by
                        // a newly created parent.
                        if (this.mOrphanedTargetsDictionary.ContainsKey(target))
                        {
                            this.mOrphanedTargetsDictionary.Remove(target);
                        }
                    }

                    // Find the target with given URI in the Targets collection and remove it from the dictionary
                    this.mTargetsDictionary.Remove(target.Uri);

                    // Remove the target from its parent
                     if (target.Parent is VirtualObject parent)
                    {
                        // A parent that is not a VirtualObject, such as the container, means the
                        // target is top-level, so it is removed from mTargets instead.
                        parent.RemoveTarget(target);
                    }
                    else
                    {
                        lock (((ICollection)this.mTargets).SyncRoot)
                        {
                            this.mTargets.Remove(target);
                        }
                    }

                    // Detach failures are traced and published so that the children, Parent and
                    // Dispose steps below still run.
                    if (target.Control != null)
                    {
                        try
                        {
                            target.Control.Detach();
                        }
                        catch (Exception e)
                        {
                            Diagnostic.TraceError(TraceCategory.ADAPTERS, WindowsAdapter, null, c_methodName + ": Exception while detaching control.  Continuing to destroy target");
                            Diagnostic.PublishException(TraceCategory.ADAPTERS, e);
                        }
                    }

                    // recurse down and destroy all of the children of this target to ensure that
                    // all unmanaged resources are cleaned up
                    ITarget[] children = target.GetTargets().ToArray();
                    // The children are copied first because each recursive call runs
                    // parent.RemoveTarget and changes this collection.
                    foreach (ITarget child in children)
                    {
                        // Only VirtualObject children are destroyed here; window children are not
                        // touched by this loop.
                        if (child is VirtualObject virtualObjChild)
                        {
                            this.DestroyTarget(virtualObjChild);
                        }
                    }

                    // Cleared before Dispose; the parent captured on entry is still used for the
                    // event.
                    target.Parent = null;
                    // dispose of the target
                    target.Dispose();
                }
            }

            // Raised once per destroyed object, children first, because each recursive call raises
            // its own event before returning.
            this.mContainer.OnTargetDestroyed(new VirtualTargetEventArgs(target, parentTarget));
        }
        /// <summary>
        /// Creates a target or returns an existing one.
        /// </summary>
        /// <param name="uri">The URI of the target.</param>
        /// <param name="parentUri">The URI of this the windows parent.</param>
        /// <param name="targetTypeName">The target type name.</param>
        /// <param name="virtualInterfaceTypeName">The virtual interface type name.</param>
        /// <param name="nativeTypeName">The native control type name.</param>
        /// <param name="nativeVersion">The native control version.</param>
        /// <param name="wasCreated">
        /// Receives a flag indicating if the target had to be created.
        /// </param>
        /// <returns>The <see cref="VirtualObject"/>.</returns>
        /// <exception cref="BaseApplicationException">
        /// If the target could not be created.
        /// </exception>
        internal VirtualObject GetOrCreateVirtualTarget(IpcUri uri, IpcUri parentUri, string targetTypeName,
            string virtualInterfaceTypeName, string nativeTypeName, string nativeVersion, out bool wasCreated)
        {
            // Returns the live target for a URI, or builds one with a single proxy for the named
            // interface. The target type must derive from VirtualObject. The new target is added
            // to the tree at once, and is never enqueued.
            const string c_methodInfo = ClassName + "." + nameof(GetOrCreateVirtualTarget);
            Diagnostic.TraceInfo(TraceCategory.ADAPTERS, this.mWindowsAdapter, null,
                $"{c_methodInfo}: target URI={uri}, parent URI={parentUri}, targetType={targetTypeName}");

            // Assumed true and cleared only on the early return for an existing target.
            wasCreated = true;
            // Only the live map is checked; an enqueued object with this URI is not returned and a
            // new one is created.
            VirtualObject existingTarget = this.GetVirtualObject(uri);
            if (existingTarget != null)
            {
                Diagnostic.TraceInfo(TraceCategory.ADAPTERS, this.mWindowsAdapter, null, c_methodInfo + ": Target already found, no need to create new one");
                wasCreated = false;
                return existingTarget;
            }
            // Unlike CreateTarget, this path does not split the name on '|'.
            Type interfaceType = this.TypeResolutionService.GetType(virtualInterfaceTypeName);
            Type targetType = this.TypeResolutionService.GetType(targetTypeName);
            // An unresolved target type name gives a null Type. IsAssignableFrom(null) returns
            // false, so the method throws here instead of failing later.
            if (!typeof(VirtualObject).IsAssignableFrom(targetType))
            {
                throw new BaseApplicationException(
                    $"Target type is not {nameof(VirtualObject)}.  URI {uri}, target type {targetType}");
            }
            // The cast is made on the factory result directly, after the assignability check.
            VirtualObject newTarget = (VirtualObject)this.TargetContainer.CreateTarget(targetType);
            if ((object)newTarget == null)
            {
                throw new BaseApplicationException($"Unable to create target for URI {uri}, target type {targetType}");
            }
            newTarget.NativeControlTypeName = nativeTypeName;
            Version version = new Version(0, 0, 0, 0);
            // The result of TryParse is ignored. On failure it sets version to null, and the next
            // line turns null into 0.0.0.0.
            Version.TryParse(nativeVersion, out version);
            newTarget.NativeControlVersion = version ?? new Version(0, 0, 0, 0);
            // Same proxy construction as CreateTarget, using the shared invoke manager and the
            // container's generic events setting.
            object proxy = RaltaRixIPCProxy.CreateProxyByType(interfaceType, uri, this.InvokeManager, true, this.mContainer.ChildControlGenericEventsSupport == GenericEventsSupport.None);
            newTarget.Initialize(uri, new object[1] { proxy }, (IVirtualControlContainer)this.mContainer);
            Diagnostic.TraceInfo(TraceCategory.ADAPTERS, mWindowsAdapter, null, c_methodInfo + ": New target created, adding to collections");
            // If another thread added the same URI in the meantime, AddTarget disposes this new
            // object, while the method still returns it with wasCreated true.
            this.AddTarget(newTarget, parentUri);
            return newTarget;
        }
    }
}
