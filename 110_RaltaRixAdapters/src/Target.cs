/*
 * Abstract base component for targets. It records the control a target is attached to and raises
 * Attached, Detached, Initialized and Reparented through the component's event list. It also
 * passes interrogation and control-creation queries on to subscribers of its delegate events. Host
 * services are fetched lazily from the component site and cached, and an exception is thrown when
 * one is missing. A relative offset is answered by the parent Target, which creates a
 * RelativePositionManager for itself on first use. Most descriptive properties return empty
 * defaults for subclasses to override.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using RaltaRix.Diagnostics;
using RaltaRix.ApplicationFramework;
using RaltaRix.TypeManagement;
using RaltaRix.Design;
using RaltaRix.Automation;
using RaltaRix.Services;
using System.Windows.Forms.Design;
using System.Threading;
using Torrovio.Exceptions;
using RaltaRix.Utils.Extensions;
using System.Threading.Tasks;

namespace RaltaRix.Adapters
{
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    [ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
    public abstract class Target : Component, ITarget
    {
        #region Private Members

        public const string SUSPEND_INTERROGATION_REMATCHING_TITLE = "Rematching in Progress";
        IControl mControl;
        bool mIsAttached;
        bool mIsDisposed;
        ITargetContainer mTargetContainer;
        IMatchingService mMatchingService;
        INotificationService mNotificationService;
        ITypeResolutionService mTypeResolutionService;
        IExtendedTypeResolutionService mExtendedTypeResolutionService;
        IExtendedUIService mUIService;
        ILogicalContainer mLogicalContainer;
        /// <summary>
        /// Created on the first GetChildRelativeOffset call and kept; while CreateInstance rejects
        /// this target it stays null, so creation is tried again on later calls.
        /// </summary>
        RelativePositionManager mRelativePositionManager;
        /// <summary>
        /// Dispose locks this object; it is exposed through SyncRoot.
        /// </summary>
        private readonly object mSyncRoot = new Object();
        /// <summary>
        /// Created unowned; SingleControlCollectionEnumerator holds it while attaching this target,
        /// and as a Mutex it must be released by the thread that acquired it.
        /// </summary>
        private Mutex mMutex = new Mutex(false);
        /// <summary>
        /// Filled on the first read of UniqueId.
        /// </summary>
        private string mUniqueId;

        #endregion

        /// <summary>
        /// GetRelativeOffset asks this parent for the offset; a null parent gives -1.
        /// </summary>
        public abstract ITarget ParentTarget { get; }

        #region Static Members

        /// <summary>
        /// Distinct keys into Component.Events; each custom event accessor below stores its
        /// handlers under one of them.
        /// </summary>
        static readonly object InitializedEvent = new object();
        static readonly object ReparentedEvent = new object();
        static readonly object AttachedEvent = new object();
        static readonly object DetachedEvent = new object();

        #endregion

        #region Events

        /// <summary>
        /// Raised when the interrogation dialog is to be shown.
        /// </summary>
        public event InterrogationDialogEventHandler InterrogationDialogEvent;

        /// <summary>
        /// Fires events to suspend interrogation.
        /// </summary>
        public event SuspendInterrogationHandler SuspendInterrogationEvent;

        /// <summary>
        /// Raised to query whether control creation is in progress.
        /// </summary>
        public event CheckCreatingControlsEventHandler CheckCreatingControlsEvent;

        #endregion



        #region Public Properties

        /// <summary>
        /// Gets the mutex that guards this target.
        /// </summary>
        [Browsable(false)]
        public Mutex TargetLock
        {
            get
            {
                return mMutex;
            }
        }

        [Browsable(false)]
        public virtual bool IsDisposed
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return mIsDisposed;
            }
        }

        [Browsable(false)]
        public bool IsCreatingControls
        {
            // Gives false when nobody subscribed; with several subscribers the null-conditional
            // call returns the last handler's result.
            get
            {
                // fires the CheckCreatingControlsEvent
                return CheckCreatingControlsEvent?.Invoke(EventArgs.Empty) ?? false;
            }
        }

        /// <summary>
        /// Read-only address to type of generic events supported by this target.
        /// Returns AutomationEvents by default.
        /// </summary>
        [Browsable(false)]
        public virtual GenericEventsSupport GenericEventsSupport
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return GenericEventsSupport.AutomationEvents;
            }
        }

        /// <summary>
        /// Gets an object that can be used to synchronize access to the <see cref="TargetContainer"/>
        /// </summary>
        [Browsable(false)]
        public object SyncRoot
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return mSyncRoot;
            }
        }
        /// <summary>
        /// Gets the target container in which this target exists.
        /// </summary>
        [Browsable(false)]
        public virtual ITargetContainer TargetContainer
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // Resolved once and cached; a missing service throws BaseApplicationException
                // instead of returning null, and Site is read directly, so the component must be
                // sited first.
                if (mTargetContainer == null)
                {
                    mTargetContainer = Site.GetService(typeof(ITargetContainer)) as ITargetContainer;
                    if (mTargetContainer == null)
                    {
                        throw new BaseApplicationException("Could not retrieve ITargetContainer.");
                    }
                }
                return mTargetContainer;
            }
        }

        [Browsable(false)]
        public string UniqueId
        {
            get
            {
                // The id is "TargetId_" followed by a new GUID and stays the same for the life of
                // the instance.
                if (mUniqueId == null)
                {
                    this.mUniqueId = $"TargetId_{Guid.NewGuid().ToString()}";
                }
                return this.mUniqueId;
            }
        }

        /// <summary>
        /// Gets the matching service (default implementation)
        /// </summary>
        protected virtual IMatchingService MatchingService
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // Same lazy, cached lookup as TargetContainer, also reading Site directly.
                if (mMatchingService == null)
                {
                    mMatchingService = Site.GetService(typeof(IMatchingService)) as IMatchingService;
                    if (mMatchingService == null)
                    {
                        throw new BaseApplicationException("Could not retrieve IMatchingService.");
                    }
                }
                return mMatchingService;
            }
        }

        protected virtual INotificationService NotificationService
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                // Uses Component.GetService, which returns null when there is no site, so an
                // unsited target ends up at the exception below.
                if (mNotificationService == null)
                {
                    mNotificationService = GetService(typeof(INotificationService)) as INotificationService;
                    if (mNotificationService == null)
                    {
                        throw new BaseApplicationException("Could not retrieve INotificationService.");
                    }
                }
                return mNotificationService;
            }
        }

        protected virtual ITypeResolutionService TypeResolutionService
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                if (mTypeResolutionService == null)
                {
                    // Same lazy lookup through Component.GetService, throwing when nothing is
                    // registered.
                    mTypeResolutionService = GetService(typeof(ITypeResolutionService)) as ITypeResolutionService;
                    if (mTypeResolutionService == null)
                    {
                        throw new BaseApplicationException("Could not retrieve ITypeResolutionService.");
                    }
                }
                return mTypeResolutionService;
            }
        }

        protected virtual IExtendedUIService ExtendedUIService
        {
            get
            {
                if (mUIService == null)
                {
                    // Asks for the IUIService registration and requires that object to also
                    // implement IExtendedUIService; otherwise ServiceNotAvailableException is
                    // thrown.
                    mUIService = Site.GetService(typeof(IUIService)) as IExtendedUIService;
                    if (mUIService == null)
                    {
                        throw new ServiceNotAvailableException(typeof(IExtendedUIService));
                    }
                }
                return mUIService;
            }
        }

        /// <summary>
        /// The control to which this target is attached.
        /// </summary>
        [Browsable(false)]
        public virtual IControl Control
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return mControl;
            }
        }

        [Description("Gets whether the target has been attached to a control.")]
        public virtual bool IsAttached
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                return mIsAttached;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Attaches the target to a control.
        /// </summary>
        /// <param name="control">The control to be attached to.</param>
        public virtual void Attach(IControl control)
        {
            // Control and flag are set before Attached fires, so handlers see the new control and
            // IsAttached as true.
            this.mControl = control;
            this.mIsAttached = true;
            this.FireEvent(AttachedEvent, EventArgs.Empty);
        }

        /// <summary>
        /// Detaches the target from the control.
        /// </summary>
        public virtual void Detach()
        {
            // Cleared before Detached fires, so handlers already see no control.
            this.mControl = null;
            this.mIsAttached = false;
            this.FireEvent(DetachedEvent, EventArgs.Empty);
        }

        /// <summary>
        /// Fires the InterrogationDialogEvent.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="caption"></param>
        public void ShowInterrogationDialog(string message, string caption)
        {
            // Handlers run on a thread-pool task and this method returns at once; an exception
            // from a handler stays inside that task.
            Task.Run(() =>
            {
                this.InterrogationDialogEvent?.Invoke(new InterrogationDialogEventArgs(message, caption));
            });
        }

        /// <summary>
        /// Raises the corresponding events that suspends interrogation depending on args.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="allowInterrogation"></param>
        /// <param name="allowSuspendDelay"></param>
        /// <returns></returns>
        public ISuspendResumer SuspendInterrogation(string title, bool allowInterrogation, bool allowSuspendDelay)
        {
            // Returns null when nothing subscribed, so callers must check before using the
            // resumer.
            return SuspendInterrogationEvent?.Invoke(new SuspendInterrogationEventArgs(title, allowInterrogation, allowSuspendDelay));
        }
        /// <summary>
        /// Returns the window handle associated with this target
        /// or <c>IntPtr.Zero</c>.
        /// </summary>
        /// <returns>The window handle or <c>IntPtr.Zero</c>.</returns>
        public virtual nint GetHandle()
        {
            // The base target has no window; subclasses that own one override this.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources
        /// </summary>
        /// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // Managed disposal clears the control and the cached matching service and sets the
            // disposed flag under SyncRoot, so it is serialized with other code that locks
            // SyncRoot.
            if (disposing)
            {
                lock (SyncRoot)
                {
                    mControl = null;
                    mMatchingService = null;
                    mIsDisposed = true;
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }

        #endregion

        #region ITarget Overrides

        /// <summary>
        /// Assigns an ID to a control.
        /// </summary>
        [Description("Gets the ID of the control that is assigned in its application.")]
        [DisplayName("(Id)")]
        public virtual string Id
        {
            // Empty default, like the other descriptive properties below; subclasses override the
            // ones their control supports.
            get { return String.Empty; }
        }

        /// <summary>
        /// Gets the target that logically contains this target.
        /// </summary>
        [ReadOnly(true)]
        [Description("Gets the target that logically contains this target.")]
        public virtual ILogicalContainer LogicalContainer
        {
            get
            {
                // A container set explicitly wins; otherwise the parent chain is followed until a
                // parent is an ILogicalContainer, or null is reached at the top.
                if (mLogicalContainer != null)
                    return mLogicalContainer;

                ITarget parent = this.ParentTarget;
                if (parent == null)
                    return null;

                // if my container is a logical container then this is it
                if (parent is ILogicalContainer)
                    return (ILogicalContainer)parent;

                // if it is not my container then recurse
                return parent.LogicalContainer;
            }
            set
            {
                mLogicalContainer = value;
            }
        }

        /// <summary>
        /// Gets the name of the control as given by its developer.
        /// </summary>
        [Browsable(false), ReadOnly(true)]
        [Description("Gets the name that was assigned to the control by its developer.")]
        public virtual string Name
        {
            get { return String.Empty; }
            set
            {
            }
        }

        /// <summary>
        /// Gets the native name of the target.
        /// </summary>
        [Description("Gets the native name of the class/type for this target.")]
        public virtual string NativeTypeName
        {
            // Full name of the runtime type; GetMetadataName falls back to it last.
            get { return this.GetType().ToString(); }
        }

        /// <summary>
        /// Gets a unique identifier used to match the target to the control.
        /// </summary>
        [Description("Gets the identifier that uniquely identifies this target.  This will be unique throughout the lifetime of the target, but may change between creations of the target.")]
        public virtual string ObjectId
        {
            get { return String.Empty; }
        }

        public virtual string ProcessObjectId
        {
            get { return String.Empty; }
        }

        public virtual string RootProcessObjectId
        {
            get { return String.Empty; }
        }

        public virtual string RootWindowObjectId
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// Gets or sets the text of the target.
        /// </summary>
        [Description("Gets or sets the text of this target.")]
        public virtual string Text
        {
            get { return String.Empty; }
            set
            {
            }
        }

        /// <summary>
        /// Returns true if X-ray is enabled in the config for this Target.
        /// </summary>
        [Browsable(false)]
        [Description("Returns true if X-ray is enabled in the config for this Target.")]
        public virtual bool XrayInUse
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the TorrovioId of this target.
        /// </summary>
        [Description("Gets or sets the TorrovioId of this target.")]
        public virtual int TorrovioId
        {
            get { return 0; }
        }

        [Description("Gets the X-ray guid of this target.")]
        public virtual string XrayGuid
        {
            get { return string.Empty; }
            set
            {
            }
        }

        /// <summary>
        /// Returns true if this target is an X-ray clone target
        /// </summary>
        public virtual bool IsXrayClone
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets or sets the value of the target.
        /// </summary>
        [Description("Gets or sets the value of this target.")]
        public virtual string Value
        {
            get { return String.Empty; }
            set
            {
            }
        }

        /// <summary>
        /// Gets the amount of duration a control should be displayed to meet processing SLAs
        /// </summary>
        [Description("Gets the focus duration of this target.")]
        public virtual long Duration
        {
            get { return 0; }
        }

        public int GetRelativeOffset(out int targetCount, IControl control)
        {
            // Starts as -1, the same value as RelativePositionManager.InvalidOffset.
            int retVal = -1;
            targetCount = 0;
            // Only a parent deriving from Target can answer, because GetChildRelativeOffset is
            // private to Target; any other parent gives -1 and a count of 0.
            if (this.ParentTarget != null &&
                (this.ParentTarget is Target))
            {
                retVal = (this.ParentTarget as Target).GetChildRelativeOffset(this, control, out targetCount);
            }
            return retVal;
        }

        /// <summary>
        /// Runs on the parent with the asking child.
        /// </summary>
        private int GetChildRelativeOffset(ITarget child,
            IControl control,
            out int targetCount)
        {
            int retVal = -1;
            targetCount = 0;
            // CreateInstance gives null unless this target is both an ITargetProvider and an
            // IBasicControlTarget, and then -1 is returned.
            if (this.mRelativePositionManager == null)
            {
                this.mRelativePositionManager = RelativePositionManager.CreateInstance(this, control);
            }
            if (this.mRelativePositionManager != null)
            {
                retVal = this.mRelativePositionManager.GetRelativeOffset(child, control, out targetCount);
            }
            return retVal;
        }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Core)]
        public virtual void AddControlMetadata(Torrovio.RaltaRix.Models.Application.ControlModel controlModel)
        {
            ArgumentNullException.ThrowIfNull(controlModel);

            // The handle is IntPtr.Zero unless a subclass overrides GetHandle.
            controlModel.Metadata["WindowHandle"] = this.GetHandle();

            // Get a usable name for the metadata
            string name = GetMetadataName();
            controlModel.Metadata["Name"] = name;
            // ControlId receives the same text as the Name metadata.
            controlModel.ControlId = name;
        }


        #endregion

        #region IComparable Members

        /// <summary>
        /// Specifies that we return 0.  By default you can modify this method to return
        /// an ordering for your control.
        /// </summary>
        /// <param name="obj">An object to compare with this instance.</param>
        /// <returns>A value that indicates the relative order of the objects being compared.</returns>
        public virtual int CompareTo(object obj)
        {
            // By default all targets compare as equal.
            return 0;
        }

        #endregion

        #region Events Stuff

        protected virtual void AddEventHandler(object key, Delegate handler)
        {
            // Handlers are stored in Component.Events under the static key objects, which
            // FireEvent reads.
            this.Events.AddHandler(key, handler);
        }

        protected virtual void RemoveEventHandler(object key, Delegate handler)
        {
            this.Events.RemoveHandler(key, handler);
        }

        protected bool IsEventHandlerRegister(object key)
        {
            // True when at least one handler is registered under the key.
            Delegate d = this.Events[key];
            return (d != null);
        }

        public virtual void FireEvent(object key, EventArgs args)
        {
            Delegate handler = this.Events[key];
            if (handler != null)
            {
                // DynamicInvoke calls every handler in the chain with this target and args through
                // reflection, so an exception from a handler arrives wrapped in
                // TargetInvocationException.
                handler.DynamicInvoke(this, args);
            }
        }

        protected virtual void OnInitialized(EventArgs args)
        {
            this.FireEvent(InitializedEvent, args);
        }

        public virtual void OnReparented()
        {
            this.FireEvent(ReparentedEvent, EventArgs.Empty);
        }

        /// <summary>
        /// Returns the context menu items of this target; none by default.
        /// </summary>
        public virtual string[] GetContextMenuItems()
        {
            // Returns a new empty array, never null.
            return new string[0];
        }

        #endregion

        /// <summary>
        /// Custom accessors keep subscribers in the component event list, so FireEvent can find
        /// them by key.
        /// </summary>
        public event EventHandler Initialized
        {
            add { this.AddEventHandler(InitializedEvent, value); }
            remove { this.RemoveEventHandler(InitializedEvent, value); }
        }

        public event EventHandler Reparented
        {
            add { this.AddEventHandler(ReparentedEvent, value); }
            remove { this.RemoveEventHandler(ReparentedEvent, value); }
        }

        public event EventHandler Attached
        {
            add { this.AddEventHandler(AttachedEvent, value); }
            remove { this.RemoveEventHandler(AttachedEvent, value); }
        }

        public event EventHandler Detached
        {
            add { this.AddEventHandler(DetachedEvent, value); }
            remove { this.RemoveEventHandler(DetachedEvent, value); }
        }

        protected IExtendedTypeResolutionService ExtendedTypeResolutionService
        {
            get
            {
                if (mExtendedTypeResolutionService == null)
                {
                    // Same lazy, cached lookup from Site, throwing ServiceNotAvailableException
                    // when the service is missing.
                    mExtendedTypeResolutionService = Site.GetService(typeof(IExtendedTypeResolutionService)) as IExtendedTypeResolutionService;
                    if (mExtendedTypeResolutionService == null)
                    {
                        throw new ServiceNotAvailableException(typeof(IExtendedTypeResolutionService));
                    }
                }
                return mExtendedTypeResolutionService;
            }
        }

        /// <summary>
        /// Name wins when non-empty, Text and Value are skipped if blank or whitespace, and
        /// NativeTypeName is the last fallback; e.g. empty Name, Text " " and Value "OK" give "OK".
        /// </summary>
        private string GetMetadataName()
        {
            string name = null;
            if (!String.IsNullOrEmpty(this.Name))
            {
                name = this.Name;
            }
            else if (!String.IsNullOrWhiteSpace(this.Text))
            {
                name = this.Text;
            }
            else if (!String.IsNullOrWhiteSpace(this.Value))
            {
                name = this.Value;
            }
            else
            {
                name = this.NativeTypeName;
            }
            return name;
        }

        /// <summary>
        /// Gives the target the opportunity to subscribe to
        /// the generic events it supports.
        /// </summary>
        public virtual void InitializeGenericEvents()
        {

        }
    }
}
