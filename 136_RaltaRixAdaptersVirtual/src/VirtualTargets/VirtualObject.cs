using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Torrovio.Remoting;
using RaltaRix.Adapters.Windows;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using Torrovio.Xray;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix.Services;
using Torrovio.RaltaRix.Models.Application;

namespace RaltaRix.Adapters.Virtual.VirtualTargets
{
    /// <summary>
    /// Base class for all virtual objects.
    /// </summary>
    /// <remarks>Not all virtual objects are controls.  Some virtual objects may be sub-components of controls.</remarks>
    /// <!--IPC:True-->
    public abstract class VirtualObject : Target, ITargetProvider, IVirtualObject
    {
        private const string ClassName = "VirtualObject";

        #region Protected Members

        /// <summary>
        /// Target's Parent.
        /// </summary>
        protected ITarget mParent;

        /// <summary>
        /// Target's URI 
        /// </summary>
        protected IpcUri mUri;

        /// <summary>
        /// Virtual control container
        /// </summary>
        protected IVirtualControlContainer mVirtualControlContainer;

        ///<summary>
        ///  Object_Id structure used by the proxy to access a virtual object.
        ///</summary>
        protected ObjectUri mObjectId;

        ///<summary>
        /// Target's Windows Adapter instance. 
        ///</summary>
        private IWindowsAdapter mAdapter = null;

        #endregion

        /// <summary>
        /// Subscribes this object to the events of its virtual implementation.
        /// </summary>
        public abstract void SubscribeToEvents();

        /// <summary>
        /// Gets the class name of the virtual implementation.
        /// </summary>
        public abstract string VirtualClassName { get; }

        /// <summary>
        /// Gets the target cache data provider from the adapter's service container.
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        protected ITargetCacheDataProvider TargetCacheDataProvider
        {
            get
            {
                return ((IDesignComponent)Adapter).ServiceContainer.GetService<ITargetCacheDataProvider>(true);
            }
        }

        /// <summary>
        /// Occurs when a child target is added to this object.
        /// </summary>
        public event TargetAddedRemovedDelegate ChildTargetAdded;

        /// <summary>
        /// Occurs when a child target is removed from this object.
        /// </summary>
        public event TargetAddedRemovedDelegate ChildTargetRemoved;

        /// <summary>
        /// Adapters call this method to set up the target.  This method is called immediately
        /// after the target is created.
        /// </summary>
        /// <param name="uri">Uri for this target.</param>
        /// <param name="virtualControls">The virtual controls associated with this target.</param>
        /// <param name="container">The virtual control container that serves as the window of this TorrovioRULES session.</param>
        public virtual void Initialize(
            IpcUri uri,
            object[] virtualControls,
            IVirtualControlContainer container)
        {
            mUri = uri;
            mObjectId = new ObjectUri(uri.ObjectId);
            mVirtualControlContainer = container;
        }

        /// <summary>
        /// Virtual objects may subscribe to events provided by the virtual Uic implementation.  It is not
        /// required to implement this method.
        /// </summary>
        public virtual void SubscribeToUicEvents()
        {
        }

        /// <summary>
        /// Gets the ipc URI for this object.
        /// </summary>
        [Description("Identifier that uniquely identifies this control.")]
        public IpcUri Uri
        {
            [DebuggerStepThrough]
            get { return mUri; }
        }

        /// <summary>
        /// Gets this target's adapter instance.  
        /// </summary>
        /// <remarks>
        /// Every target is associated with an adapter
        /// instance of a particular type.  This method resolves that instance on behalf of this target.
        /// </remarks>
        /// <returns>Target's Windows Adapter instance.</returns>
        ///<exception cref="ServiceNotAvailableException">If the adapter for this target is
        /// not available from the site.</exception>
        public virtual IWindowsAdapter Adapter
        {
            get 
            {
                if (mAdapter != null)
                    return mAdapter;

                // Get the proper Windows Adapter
                mAdapter = Site.GetService(typeof(IWindowsAdapter)) as IWindowsAdapter;

                if (mAdapter == null)
                {
                    throw new ServiceNotAvailableException(typeof(IWindowsAdapter));
                }
                return mAdapter;
            }
        }

        /// <summary>
        /// Gets the target that this control is a child of.
        /// </summary>
        [Description("Gets the target that this control is a child of.")]
        [ReadOnly(true)]
        public virtual ITarget Parent
        {
            [DebuggerStepThrough]
            get { return mParent; }
            [DebuggerStepThrough]
            set { mParent = value; }
        }
        /// <summary>
        /// Gets this Windows target's parent target.
        /// </summary>
        /// <remarks>the parent target of this target.</remarks>
        public override ITarget ParentTarget
        {
            get { return Parent; }
        }

        /// <summary>
        /// Re-opens this target.  
        /// </summary>
        public virtual void Replace(IpcUri newUri)
        {
            mUri = newUri;
            mObjectId = new ObjectUri(newUri.ObjectId);
        }

        /// <summary>
        /// Gets whether this control is a child control, or is otherwise a gaggle of child controls.
        /// </summary>
        /// <remarks>
        /// <para>Child controls are usually hidden in the VirtualScreen Designer for cleanliness purposes -
        /// what you see on screen should be fairly similar to what is shown by designer.  Child controls
        /// will show up as children of a virtual control, but are not drawn explicitly.</para>
        /// <para>Return true from this method to tell the designer to proceed as usual, or false if you wish to
        /// hide this virtual from the designer.</para>
        /// <para>For instance, Datagrid returns false for this method but when the user adds one of their own
        /// controls and defines the datagrid as its parent, it will show up without issue, but the rest of the datagrid
        /// will not be shown for cleanliness in the VirtualScreen Designer.</para>
        /// <para>In these cases you are expected to override the Controls property of your control for
        /// the designer to extrapolate the child tree from. </para>
        /// </remarks>
        /// <returns>True for showing in designer, false to hide</returns>
        public virtual bool IncludeInDesignerTab()
        {
            return true;
        }

        /// <summary>
        /// Returns an arbitrary property value.  Not all translators may support this operation.
        /// </summary>
        /// <exception cref="NotImplementedException">Optional, not required.</exception>
        public virtual object GetPropertyValue(string propertyName)
        {
            throw new NotImplementedException("This translator does not support dynamic property access");
        }

        /// <summary>
        /// Adds a target to this object.
        /// </summary>
        public void AddTarget(ITarget target)
        {
            if (target == null)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, Adapter, null, "VirtualObject.AddTarget: target parameter is null.  Skipping add operation");
                return;
            }
            bool sendNotification = false;
            lock (mTargets)
            {
                if (!mTargets.Contains(target))
                {
                    sendNotification = true;
                    mTargets.Add(target);
                }
            }
            if (sendNotification)
            {
                // Fire the event
                ChildTargetAdded?.Invoke(target);
            }
        }

        /// <summary>
        /// Removes a target from this object.
        /// </summary>
        public void RemoveTarget(ITarget target)
        {
            if (target == null)
            {
                Diagnostic.TraceError(
                    TraceCategory.ADAPTERS,
                    Adapter,
                    null,
                     "VirtualObject.RemoveTarget: target parameter is null.  Skipping remove operation");
                return;
            }
            bool sendNotification = false;
            lock (mTargets)
            {
                if (mTargets.Contains(target))
                {
                    sendNotification = true;
                    mTargets.Remove(target);
                }
            }

            if (sendNotification)
            {
                // Fire the event
                ChildTargetRemoved?.Invoke(target);
            }
        }


        /// <summary>
        /// Gets the collection of object targets under this target's scope.
        /// </summary>
        /// <returns>Virtual Object targets.</returns>
        public virtual ICollection GetTargets(IControl control)
        {
            return GetTargets();
        }

        /// <summary>
        /// Gets the collection of virtual object targets under this target's scope for the give IControl.
        /// </summary>
        /// <param name="control"></param>
        /// <param name="warning">Optional, not required. Defaults to null, in which case no warning is available</param>
        /// <returns></returns>
        public virtual ICollection GetTargets(IControl control, out GetTargetsWarning warning)
        {
            warning = null;
            return GetTargets(control);
        }

        /// <summary>
        /// This method may be called if the specfic IControl that requested the targets that this method
        /// will return is not yet available.
        /// </summary>
        public List<ITarget> GetTargets()
        {
            lock (mTargets)
            {
                // thread safety - see https://docs.microsoft.com/en-us/troubleshoot/developer/visualstudio/csharp/language-compilers/thread-safe-iteration-for-dictionarytkey-tvalue
                return new List<ITarget>(mTargets);
            }
        }

        public override void AddControlMetadata(ControlModel controlModel)
        {
            if (controlModel == null) throw new ArgumentNullException(nameof(controlModel));
            base.AddControlMetadata(controlModel);
            controlModel.Metadata["Id"] = Uri.ToString();
        }

        /// <summary>
        /// Gets the virtual control container
        /// </summary>
        [Browsable(false)]
        public IVirtualControlContainer VirtualControlContainer
        {
            get
            {
                return mVirtualControlContainer;
            }
        }

        /// <summary>
        /// Returns the synchronize invoke provided by the virtual control container.
        /// </summary>
        protected ISynchronizeInvoke SynchronizeInvoke
        {
            get
            {
                return VirtualControlContainer.SynchronizeInvoke;
            }
        }

        /// <summary>
        /// Gets the process this target belongs to.
        /// </summary>
        [Description("Gets the process this target belongs to.")]
        [ReadOnly(true)]
        protected IWindowsProcess Process
        {
            get { return VirtualControlContainer.Process; }
        }

        /// <summary>
        /// Gets the list of events that this control has subscribed to.
        /// </summary>
        protected List<object> SubscribedEvents
        {
            get
            {
                return mSubscribedEvents;
            }
        }

        public string NativeControlTypeName { get; set; }

        public Version NativeControlVersion { get; set; }
        #region Object Overrides

        /// <summary>
        /// Returns a textual representation of this object.
        /// </summary>
        /// <remarks>This value gets sent to the trace listener, and is used
        /// by Diagnostic.TraceVerbose calls to identify the source of a trace message.</remarks>
        public override string ToString()
        {
            return string.Format("{0}[{1}]", GetType().Name, mUri);
        }

        #endregion

        /// <summary>
        /// Subscribes to the container's target-created notification.
        /// </summary>
        protected override void OnInitialized(EventArgs args)
        {
            VirtualControlContainer.TargetCreated += HandleTargetCreatedEvent;
        }

        // the form on which this control is hosted.  for controls within other controls,
        // it's the root form that returns the root form.
        /// <summary>
        /// Returns the form to which this control is hosted, or if this control is a
        /// child of another control (such as a datagrid), returns the toplevel form.
        /// </summary>
        public virtual IWindow TopLevelForm
        {
            get
            {
                return VirtualControlContainer;
            }
        }

        /// <summary>
        /// Checks whether this control is a child of a TorrovioMatch control id-inhertited
        /// (such as MicroGrid), or not (such as a Textbox on MicroGrid).  
        /// In null cases returns false.
        /// </summary>
        /// <param name="control"></param>
        /// <returns>True if the given control is a child of a TorrovioMatch id-inherited control
        /// (such as MicroGrid), otherwise false.  Also returns false if in error cases such as
        /// we don't have the virtual designer available to check against.</returns>
        public virtual bool IsChildOfCloneControl(IControl control)
        {
            if (control.Parent != null)
            {
                MatchControl mcontrol = control.Parent as MatchControl;
                if (mcontrol.UseKeys)
                {
                    // clone control, so this target is apparently the child of a clone
                    return true;
                }
                return IsChildOfCloneControl(control.Parent);
            }

            // not a child of a clone control
            return false;
        }

        /// <summary>
        /// Column separator line will fail with teh default highlighting style.  
        /// This makes it possible to 
        /// tell this target that it needs to use a different container for highlighting.
        /// </summary>
        public virtual IControlHighlightingTopLevel AlternateHighlightingContainer { get; set; }
        private void HandleTargetCreatedEvent(object sender, GeneralVirtualTargetEventArgs args)
        {
            // check here whether this control is ready to be initialized
            // doing it here is required so that we know the virtual values for subset controls
            // are loaded properly.  this helps fix TorrovioMatch subset support, specifically lable based
            // controls, but perhaps other issues too.
            if ((args != null) &&
                args.Target is ITarget &&
                object.ReferenceEquals(args.Target, this))
            {
                base.OnInitialized(EventArgs.Empty);
                VirtualControlContainer.TargetCreated -= HandleTargetCreatedEvent;
            }
        }

        protected static GenericEventsSupport GetGenericEventsSupport(object virtualInterface)
        {
            return virtualInterface != null && RaltaRixIPCProxy.ControlSupportsDirectGenericEvents(virtualInterface)
                ? GenericEventsSupport.Direct 
                : GenericEventsSupport.Virtual;
        }

        private readonly List<object> mSubscribedEvents = new List<object>();

        /// <summary>
        /// Child targets of this object.
        /// </summary>
        protected List<ITarget> mTargets = new List<ITarget>();
    }
}
