/*
 * Presents a remote UI container, reached through an IPC broker proxy, as a window target and
 * keeps track of the virtual child targets created for it. Initialize must run before anything
 * else. It derives the IPC uri from the window handle, builds the container helper, and creates
 * the broker proxy. Nearly every other member then calls that proxy with an ObjectUri built from
 * the uri's object id. Initialize also sets up Xray Vision, either by registering a design-time
 * database save callback or by subscribing to broker trace events, and Dispose undoes both. The
 * express members serialize their arguments to JSON, forward them to the broker against a remote
 * handle, and deserialize the JSON reply into ReturnInfo, while child targets are looked up or
 * created through the helper.
 */
using RaltaRix.Adapters.ExpressTranslators;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.Targets;
using RaltaRix.Adapters.Xray;
using RaltaRix.Diagnostics;
using RaltaRix.Services;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using RaltaRix.Virtual;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Exceptions;
using Torrovio.RaltaRix.Models.Application;
using Torrovio.Remoting;
using Torrovio.Remoting.ExpressTranslators;
using Torrovio.Remoting.InvokeStructs;
using Torrovio.Xray;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Virtual
{
    /// <summary>
    /// Virtual control container target type
    /// </summary>
    public abstract class VirtualControlContainer : RaltaRix.Adapters.Windows.Targets.Form, IVirtualControlContainer, IWindow, IExpressTarget, IExpressContainer, IExpressVirtualControlTarget
    {
        /// <summary>
        /// Used as the prefix of trace messages; because it is a nameof constant, it stays the same
        /// even when a subclass emits the message.
        /// </summary>
        private const string ClassName = nameof(VirtualControlContainer);

        /// <summary>
        /// Set by SubscribeToXrayEvents and cleared by Dispose only after a successful removal, so
        /// the broker handler is attached at most once and is detached only if it was attached.
        /// </summary>
        private bool mSubscribedToXrayEvents;
        /// <summary>
        /// Has three states. Null means not asked yet. True means the last broker reply was a
        /// dynamic id, so the broker is asked again on the next read. False means TorrovioId skips
        /// the broker and returns 0.
        /// </summary>
        private bool? mTorrovioIdValid;
        /// <summary>
        /// Null until XrayGuid first calls the broker. It becomes true after a call that returns
        /// and false after any failure; once false, the broker is not asked again.
        /// </summary>
        private bool? mXrayGuidSupported;
        /// <summary>
        /// The process name lowercased with its extension removed, for example "Host.EXE" becomes
        /// "host". It is the key for registering and unregistering the Xray database save callback,
        /// so both calls must see the same value.
        /// </summary>
        private string? mProcessNameLowerCaseNoExtension;
        /// <summary>
        /// Created in Initialize before the proxy, because the proxy is built with the helper's
        /// InvokeManager. It holds the tracked and enqueued virtual targets that the lookup methods
        /// below search.
        /// </summary>
        protected VirtualControlContainerHelper mContainerHelper;
        /// <summary>
        /// Proxy for the interface returned by GetInterfaceType. It stays null until Initialize
        /// reaches the proxy creation step.
        /// </summary>
        protected RaltaRix.Virtual.Interfaces.IVirtualBroker mBroker;
        protected bool mIsDisposing;
        /// <summary>
        /// Derived from the container's window handle in Initialize. Its ObjectId is wrapped in a
        /// fresh ObjectUri for almost every broker call and also serves as the handle of the
        /// container's own remote object.
        /// </summary>
        protected IpcUri mUri;
        /// <summary>
        /// Recorded from Initialize. The value None also makes the proxy be created with its final
        /// flag set to true.
        /// </summary>
        protected GenericEventsSupport mChildControlGenericEventsSupport;
        /// <summary>
        /// Assigned as the last statement of Initialize, so it stays false if any earlier step
        /// throws.
        /// </summary>
        protected bool mApplicationInitialized;

        /// <summary>
        /// Gets Name
        /// </summary>
        [Browsable(true)]
        public override string Name
        {
            get
            {
                // Read from the broker on every access with no caching, so each use, including
                // inside trace messages, costs an IPC round trip.
                RaltaRix.Virtual.Interfaces.ObjectUri objectUri = new RaltaRix.Virtual.Interfaces.ObjectUri(mUri.ObjectId);
                return mBroker.GetWindowName(ref objectUri);
            }
        }
        
        /// <summary>
        /// Represents the method that will handle the Disposing event of an object.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">A System.EventArgs that contains the event data.</param>
        public delegate void DisposingDelegate(object sender, EventArgs args);

        /// <summary>
        /// Occurs when the window is destroyed.
        /// </summary>
        public event DisposingDelegate? Disposing;

        /// <summary>
        /// Occurs when a control or window target is first created to recognize it
        /// </summary>
        public new virtual event GeneralVirtualTargetEventHandler? TargetCreated
        {
            // Handlers are stored in the base keyed event list under the static key object, and
            // OnTargetCreated raises them through FireEvent with the same key.
            add => AddEventHandler(TARGET_CREATED_EVENT, value);
            remove => RemoveEventHandler(TARGET_CREATED_EVENT, value);
        }

        /// <summary>
        /// Occurs when a control or window target is destroyed to remove it from recognition
        /// </summary>
        public new virtual event GeneralVirtualTargetEventHandler? TargetDestroyed
        {
            // Uses the same keyed storage as TargetCreated and is raised by OnTargetDestroyed.
            add => AddEventHandler(TARGET_DESTROYED_EVENT, value);
            remove => RemoveEventHandler(TARGET_DESTROYED_EVENT, value);
        }

        /// <summary>
        /// Explicit IWindow event that forwards to the base Activated event, so subscribers going
        /// through the interface and subscribers going through the class share one handler list.
        /// </summary>
        event EventHandler IWindow.Activated
        {
            add { base.Activated += value; }
            remove { base.Activated -= value; }
        }

        /// <summary>
        /// Static, so a single lock is shared by every container instance. Here it only guards the
        /// Xray event unsubscription in Dispose.
        /// </summary>
        private static object sLock = new object();
        /// <summary>
        /// Used only for their identity as keys in the keyed event list. Being static, they are the
        /// same objects for every instance and subclass.
        /// </summary>
        protected static readonly object TARGET_CREATED_EVENT = new object();
        protected static readonly object TARGET_DESTROYED_EVENT = new object();
        protected static readonly List<string> mRegisteredDesignerSaveProcesses = new List<string>();

        /// <summary>
        /// Invokes the remote broker to save the Xray database.
        /// </summary>
        /// <param name="adapterId">Injector id (unique name) of adapter.</param>
        /// <param name="checksum">The checksum for the xray database.</param>
        /// <returns>Returns true if successful, otherwise false.</returns>
        private bool SaveInjectedSideXrayDb(string adapterId, string checksum)
        {
            // Passed to XrayChecksumManager as a callback. Any exception is turned into a false
            // return, so the manager gets a result instead of an exception.
            try
            {
                // This request sends object id 0 rather than the container's own mUri.ObjectId.
                RaltaRix.Virtual.Interfaces.ObjectUri uri = new RaltaRix.Virtual.Interfaces.ObjectUri(0);
                VirtualBroker.XraySaveDatabaseWithChecksum(ref uri, adapterId, checksum);
                return true;
            }
            catch (Exception ex)
            {
                // The failure is traced and published before false is returned.
                Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, Adapter, null, Name + " failed to save XrayDb using virtual broker.");
                Diagnostic.PublishException(ex);
                return false;
            }
        }

        /// <summary>
        /// Gets the VirtualBroker.
        /// </summary>
        public RaltaRix.Virtual.Interfaces.IVirtualBroker VirtualBroker
        {
            // Returns the proxy field directly, so it is null until Initialize has created the
            // proxy.
            get { return mBroker; }
        }

        /// <summary>
        /// Gets the TorrovioId for this control.
        /// </summary>
        [Description("Gets the TorrovioId for this control.")]
        public override int TorrovioId
        {
            get
            {
                // Stays 0 whenever the broker is skipped or throws.
                int result = 0;

                // The broker is reached only on the first read and after a previous read returned
                // a valid id. Once an invalid id or a failure has been seen, every later read
                // returns 0 without an IPC call.
                if (!mTorrovioIdValid.HasValue || mTorrovioIdValid.Value)
                {
                    // Marks the id invalid while the broker call is in progress, so a read that
                    // re-enters this getter during that call skips the broker.
                    if (!mTorrovioIdValid.HasValue) mTorrovioIdValid = false;

                    try
                    {
                        ObjectUri objectUri = new ObjectUri(mUri.ObjectId);
                        // The window handle is sent as an int together with the container's object
                        // uri.
                        result = mBroker.XrayGetFormTorrovioId(ref objectUri, (int)Handle);
                    }
                    catch
                    {
                        // Any exception is swallowed after tracing, and result stays 0.
                        Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, Adapter, null, $@"{ClassName}.{nameof(TorrovioId)}: Not implemented for {Name}.  Returning {TorrovioIdGenerator.InvalidId}");
                    }
                }

                // Recomputed after every attempt. A result below
                // TorrovioIdGenerator.MinimumDynamicId, including the 0 left by a failure, turns
                // off further broker calls for this instance.
                mTorrovioIdValid = result >= TorrovioIdGenerator.MinimumDynamicId;
                return result;
            }
        }

        /// <summary>
        /// Gets the X-ray guid of this target.
        /// </summary>
        [Description("Gets the X-ray guid of this target.")]
        public override string XrayGuid
        {
            get
            {
                string result = string.Empty;

                // Once the lookup is marked unsupported, this returns the empty string without
                // calling the broker.
                if (mXrayGuidSupported == false) return result;

                try
                {
                    ObjectUri objectUri = new ObjectUri(mUri.ObjectId);
                    result = mBroker.XrayGetGuid(ref objectUri);
                    // Set only after the broker call returns, so a call that throws never marks
                    // the lookup as supported.
                    mXrayGuidSupported = true;
                }
                catch
                {
                    Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, Adapter, null, $@"{ClassName}.{nameof(XrayGuid)}: Not implemented for {Name}.  Returning empty string");
                    // A single failure disables the lookup for the rest of this instance's life.
                    mXrayGuidSupported = false;
                }

                return result;
            }
        }

        /// <summary>
        /// Determines if target is window or xray clone.
        /// </summary>
        public override bool IsXrayClone
        {
            get
            {
                bool result = false;

                // When Xray Vision is disabled on the adapter, the broker is never asked and the
                // result is false.
                if (Adapter.EnableXrayVision)
                {
                    try
                    {
                        ObjectUri objectUri = new ObjectUri(mUri.ObjectId);
                        result = mBroker.XrayIsClone(ref objectUri);
                    }
                    catch
                    {
                        // Failures are traced and give false.
                        Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, Adapter, null, $@"{ClassName}.{nameof(IsXrayClone)}: Not implemented for {Name}.  Returning false");
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Boolean to indicate if this virtual control container contains any web controls.
        /// Adapters must override to return true if applicable.
        /// This boolean is used by the custom message handler to determine if GetMessage or
        /// PeekMessage will cause excessive CPU usage due to too many messages on the thread.
        /// </summary>
        public virtual bool ContainsWebControls => false;

        /// <summary>
        /// Initalizes the container and ensures that the targets collection loaded
        /// </summary>
        /// <param name="hwnd">the window handle</param>
        /// <param name="broker">the broker</param>
        /// <param name="brokerInvokeManager">broker invoke manager</param>
        /// <param name="childControlGenericEventsSupport">Child Control Generic Events Support</param>
        [MemberVisibility(MemberVisibilityLevel.SubclassSupport)]
        public virtual void Initialize(IntPtr hwnd, IVirtualBroker broker, WindowsMessageInvokeManagementService brokerInvokeManager, GenericEventsSupport childControlGenericEventsSupport = GenericEventsSupport.Standard)
        {
            // Base initialization runs first, so the handle-based members of the base window
            // target are ready for the steps below, such as Process.
            base.Initialize(hwnd);
            // The broker uri depends only on the window handle.
            mUri = IpcUri.GetUriForBroker(hwnd);
            // Must exist before the proxy is created, because the proxy takes the helper's
            // InvokeManager.
            mContainerHelper = new VirtualControlContainerHelper(this);
            mChildControlGenericEventsSupport = childControlGenericEventsSupport;
            // Null when either Process or its Name is null.
            mProcessNameLowerCaseNoExtension = Process?.Name?.ToLower();
            // Null or whitespace values are left unchanged. Otherwise the extension is stripped,
            // for example "host.exe" becomes "host".
            if (!string.IsNullOrWhiteSpace(mProcessNameLowerCaseNoExtension))
                mProcessNameLowerCaseNoExtension = Path.GetFileNameWithoutExtension(mProcessNameLowerCaseNoExtension);

            // Subclasses may return a derived broker interface. The type is checked before the
            // proxy is built, so no proxy is created for an interface that does not derive from
            // IVirtualBroker.
            var brokerInterfaceType = GetInterfaceType();
            // make sure interface inherits from IVirtual broker
            if (!typeof(IVirtualBroker).IsAssignableFrom(brokerInterfaceType))
                throw new BaseApplicationException(string.Format("Interface {0} must inherit from IVirtualBroker", brokerInterfaceType.Name));

            // create the proxy
            mBroker = (IVirtualBroker)RaltaRixIPCProxy.CreateProxyByType(
                brokerInterfaceType,
                mUri,
                mContainerHelper.InvokeManager,
                true,
                mChildControlGenericEventsSupport == GenericEventsSupport.None);

            // Built here for the XrayGetEnabled query below.
            ObjectUri uri = new ObjectUri(mUri.ObjectId);
            // Initialize Xray Vision
            if (Adapter.EnableXrayVision)
            {
                // The || short-circuits, so the broker is not asked whether Xray is enabled when
                // ContainsWebControls is already true.
                if (ContainsWebControls || mBroker.XrayGetEnabled(ref uri))   // Initialize Xray Vision only if the Virtual Control Container contains web controls or the broker has it enabled.
                {
                    // At design time, Xray setup uses the master file rather than runtime events.
                    if (Adapter.InDesign)
                    {
                        // Design time Xray Vision initialization that doesn't rely on the broker being alive so can be called before the application is initialized.
                        InitializeDesignTimeXray();
                    }
                    else
                    {
                        // At run time, only containers without web controls subscribe to the
                        // broker's Xray trace events. Containers with web controls get no
                        // subscription here.
                        if (!ContainsWebControls)
                            SubscribeToXrayEvents();
                    }
                }
            }

            // Reached only when every step above has completed without throwing.
            mApplicationInitialized = true;
        }

        /// <summary>
        /// Sets up design time Xray Vision for the virtual control container.
        /// </summary>
        protected virtual void InitializeDesignTimeXray()
        {
            // Used as the prefix of the trace messages below.
            string methodName = "VirtualControlContainer.InitializeDesignTimeXray";
            Diagnostic.TraceInfo(TraceCategory.ADAPTERS, Adapter, null, "Beginning X-ray Vision design time initialization for " + Process.Name);
            // Registered before the EnableXrayVision check, so the save callback is in place even
            // when this method returns early. Dispose and OnProcessStopping remove it under the
            // same process name key.
            XrayChecksumManager.RegisterIpcXrayDbSave(Adapter, mProcessNameLowerCaseNoExtension, SaveInjectedSideXrayDb);
            if (!Adapter.EnableXrayVision)
            {
                Diagnostic.TraceInfo(TraceCategory.ADAPTERS, Adapter, null,
                    methodName + ": Xray vision is not enabled, skipping Xray design time initialization for virtual control container " + Name + ".");
                return;
            }
            // Provides the content bridge that XrayMaster.Open uses to read the master file.
            var xrayContentBridge = Adapter.ServiceContainer.GetService<IProjectXrayContentBridgeService>(true);
            RaltaRix.Virtual.Interfaces.ObjectUri objectUri = new RaltaRix.Virtual.Interfaces.ObjectUri(mUri.ObjectId);
            
            // The broker reports which Xray master file belongs to this container.
            var xrayFilePath = mBroker.XrayGetMasterFileName(ref objectUri);
            
            var xray = Torrovio.Xray.XrayMaster.Open(xrayContentBridge, xrayFilePath, false);
            // A null result means the file could not be opened. The path is traced and the method
            // ends without adding a master name.
            if (xray == null)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, Adapter, null,
                    methodName + ": Failed to open xray file on virtual control container " + Name + $", Xray file path: {xrayFilePath}");
                return;
            }

            // The master name is the file name without its extension, for example a path ending in
            // "Main.xray" gives "Main". The designer is notified only when AddXrayMasterName
            // returns true.
            if (Adapter.AddXrayMasterName(Path.GetFileNameWithoutExtension(xray.FileName)))
            {
                // Runs through SafeInvokeHelper.InvokeControl. Exceptions raised inside the
                // delegate are caught and published there, so they do not reach Initialize.
                SafeInvokeHelper.InvokeControl.Invoke(new Action(() =>
                {
                    try
                    {
                        // Reporting a change to the adapter's XrayMasterNames property through
                        // IComponentChangeService marks the adapter as modified for the designer.
                        // Null is passed for both the old and new values.
                        IComponentChangeService componentChangeService = Adapter.ServiceContainer.GetService<IComponentChangeService>(true);
                        // The property is looked up by name. If it is absent, the descriptor is
                        // null and the change is reported for the component as a whole.
                        PropertyDescriptor? propertyDescriptor = TypeDescriptor.GetProperties(Adapter)["XrayMasterNames"];
                        componentChangeService.OnComponentChanged(Adapter, propertyDescriptor, null, null);
                    }
                    catch (Exception ex)
                    {
                        Diagnostic.TraceError(TraceCategory.ADAPTERS, Adapter, null, methodName + ": Failed to mark adapter as modified after registering X-ray guid.");
                        Diagnostic.PublishException(ex);
                    }
                }));
            }
        }

        /// <summary>
        /// Gets the interface type
        /// </summary>        
        /// <returns>the interface type</returns>       
        protected virtual Type GetInterfaceType()
        {
            // Overrides must return a type assignable to IVirtualBroker, or Initialize throws
            // BaseApplicationException before any proxy is created.
            return typeof(IVirtualBroker);
        }

        /// <summary>
        /// The container acts as its own custom message handler; its ParseMessage and
        /// ProcessDequeuedMessage forward to the helper.
        /// </summary>
        protected override ICustomMessageHandler? GetCustomMessageHandler()
        {
            return this;
        }

        /// <summary>
        /// Gets all targets that were instantiated
        /// </summary>
        /// <returns></returns>
        [MemberVisibility(MemberVisibilityLevel.SubclassSupport)]
        public override ICollection GetTargets(IControl? control)
        {
            // Collects the helper's virtual targets followed by the base window targets.
            ArrayList result = new ArrayList();

            //since the targets collection contains all different kinds of targets we won't add them right away.
            //since virtual object can technically have the native window (the main windfow)
            //as one of it's children. 
            //so if we ask for this controls logical children we will only collect the virtual objects
            foreach (ITarget? target in mContainerHelper.Targets)  //the virtual object themselves (not the native window or controls)
            {
                // Virtual targets always come first in the result.
                result.Add(target);
            }
            //this brings the native window and it's children in the collection
            result.AddRange(base.GetTargets(control));
            // The base targets are appended after the virtual ones, with no duplicate filtering.
            return result;
        }

        /// <summary>
        /// Closes the container
        /// </summary>
        /// <param name="disposing">true to release managed resources</param>
        protected override void Dispose(bool disposing)
        {
            // Used as the prefix of the unsubscription warning.
            string methodName = ClassName + ".Dispose";
            if (disposing)
            {
                // Disposing observers run first, while the child targets and the broker
                // subscription are still live.
                FireDisposing();

                // dispose all targets
                if (mContainerHelper != null)
                    mContainerHelper.DestroyTargets();

                // Removes the save callback registered at design time. The only check here is
                // EnableXrayVision.
                if (Adapter.EnableXrayVision)
                    StopAutomaticXrayDbSaving();

                // The static lock serializes this unsubscription across all container instances.
                lock (sLock)
                {
                    if (mSubscribedToXrayEvents)
                    {
                        try
                        {
                            mBroker.XrayEvent -= OnXrayBrokerEvent;
                            // The flag is cleared only when removal succeeds. If removal throws,
                            // it stays true and a warning is traced.
                            mSubscribedToXrayEvents = false;
                        }
                        catch
                        {
                            Diagnostic.TraceWarning(TraceCategory.MATCHING, methodName + ": Failed to unsubscribe from XrayEvent");
                        }
                    }
                }
            }
            // The base dispose runs in every case, including when disposing is false.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wraps the Target and Parent of the helper's event args in GeneralVirtualTargetEventArgs
        /// and raises it to handlers added through TargetCreated.
        /// </summary>
        public virtual void OnTargetCreated(VirtualTargetEventArgs args)
        {
            GeneralVirtualTargetEventArgs newArgs = new GeneralVirtualTargetEventArgs(args.Target, args.Parent);
            FireEvent(TARGET_CREATED_EVENT, newArgs);
        }

        /// <summary>
        /// Same conversion as OnTargetCreated, raised to handlers added through TargetDestroyed.
        /// </summary>
        public virtual void OnTargetDestroyed(VirtualTargetEventArgs args)
        {
            GeneralVirtualTargetEventArgs newArgs = new GeneralVirtualTargetEventArgs(args.Target, args.Parent);
            FireEvent(TARGET_DESTROYED_EVENT, newArgs);
        }

        /// <summary>
        /// Fires disposing
        /// </summary>
        private void FireDisposing()
        {
            // notify observer
            Disposing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sets up xray event subscription with virtual broker
        /// </summary>
        private void SubscribeToXrayEvents()
        {
            // Does nothing when already subscribed or when the proxy is null, so repeated calls
            // attach the handler only once.
            if (!mSubscribedToXrayEvents && mBroker != null)
            {
                mBroker.XrayEvent += OnXrayBrokerEvent;
                mSubscribedToXrayEvents = true;
                Diagnostic.TraceInfo(TraceCategory.ADAPTERS, Adapter, null, "Subscribing to X-ray Vision events for " + Process.Name);
            }
        }

        /// <summary>
        /// Forwards event and event details from virtual/targets from virtual broker.
        /// </summary>
        private void OnXrayBrokerEvent(string eventType, string eventDetails, string eventLevel)
        {
            string methodName = "OnXrayBrokerEvent";
            // Enum.TryParse accepts TraceLevel member names as well as numeric strings. For
            // example, "Warning" traces the event at Warning level in the XRAY category.
            if (Enum.TryParse(eventLevel, out TraceLevel level))
            {
                // The traced text is formed as "eventType: eventDetails".
                Diagnostic.Trace(level, TraceCategory.XRAY, Adapter, eventType + ": " + eventDetails);
            }
            else
            {
                // A level that cannot be parsed, such as an empty string, is reported as an error,
                // and the event text itself is not traced.
                Diagnostic.TraceError(TraceCategory.XRAY, Adapter, null, methodName + ": Failed to parse trace level " + eventLevel);
            }
        }

        /// <summary>
        /// Stop watching for build events in order to update the Xray Db.
        /// </summary>
        private void StopAutomaticXrayDbSaving()
        {
            // Must pass the same process name key and the same callback that
            // InitializeDesignTimeXray registered.
            XrayChecksumManager.UnregisterIpcXrayDbSave(Adapter, mProcessNameLowerCaseNoExtension, SaveInjectedSideXrayDb);
        }

        /// <summary>
        /// Raise exception from Adapter level.
        /// </summary>
        /// <param name="ex">Exception.</param>
        private void RaiseExceptionInternal(Exception ex)
        {
            // The exception is dropped when the adapter is null, not running, or stopping.
            if (Adapter != null && Adapter.IsRunning && !Adapter.IsStopping)
            {
                // Unwraps nested reflection wrappers. For example,
                // TargetInvocationException(TargetInvocationException(InvalidOperationException))
                // yields the InvalidOperationException.
                while (ex is TargetInvocationException)
                {
                    // there's no need to send TargetInvocationException to users
                    // so we extract the real exception
                    // if it's inner exception is null, 
                    // we just use the TargetInvocationException thrown by CLR;
                    if (ex.InnerException == null)
                    {
                        // A wrapper with no inner exception is kept and reported as it is.
                        break;
                    }
                    ex = ex.InnerException;
                }
                // The adapter is passed as both the sender and the owner of the exception.
                Adapter.RaiseException(Adapter, ex);
            }
        }

        /// <summary>
        /// Gets the virtual target given the expected parameters
        /// </summary>
        /// <param name="uri">the unique ID that helps identifying the target (usually the pointer address)</param>
        /// <param name="parentUri">the unique ID of the parent target</param>
        /// <param name="targetTypeName">the target name</param>
        /// <param name="virtualInterfaceTypeName">the virtual interface</param>
        /// <param name="nativeTypeName">the native control</param>
        /// <param name="nativeVersion">the version for the native control</param>
        /// <param name="wasCreated">out if the target was created</param>
        /// <returns>a target</returns>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.SubclassSupport)]
        public virtual ITarget GetVirtualTarget(IpcUri uri, IpcUri parentUri, string targetTypeName, string virtualInterfaceTypeName, string nativeTypeName, string nativeVersion, out bool wasCreated)
        {
            // The helper returns an existing target or creates one, and wasCreated tells the
            // caller which happened.
            ITarget result = ContainerHelper.GetOrCreateVirtualTarget(uri, parentUri, targetTypeName, virtualInterfaceTypeName, nativeTypeName, nativeVersion, out wasCreated);
            return result;
        }

        /// <summary>
        /// Gets the list of targets controlled by this container
        /// </summary>
        [Browsable(false)]
        public virtual IList<ITarget> VirtualTargets => mContainerHelper.Targets;

        /// <summary>
        /// Gets a virtual target
        /// </summary>
        /// <param name="uri">the ipc uri of the object</param>
        /// <param name="isEnqueued">true if the object came from the enqueued list (was not being tracked)</param>
        /// <returns>the target with the expected uri</returns>
        [Browsable(false)]
        public virtual ITarget GetVirtualTarget(IpcUri uri, out bool isEnqueued)
        {
            // Stays false unless the target is found only in the enqueued list.
            isEnqueued = false;
            // Tracked targets are searched before enqueued ones, so a target present in both is
            // reported as not enqueued.
            ITarget result = ContainerHelper.GetVirtualObject(uri);
            if (result == null)
            {
                result = ContainerHelper.GetEnqueuedVirtualObject(uri); // notice the fallback to look for enqueued as well
                if (result != null)
                    isEnqueued = true;
            }
            // Returns null when neither list holds the uri.
            return result;
        }

        /// <summary>
        /// Gets the virtual target for a loca virtual interface
        /// </summary>
        /// <param name="localVirtualInterface">the actual virtual interface proxy connected to the remote object</param>
        /// <param name="metadata">the virtual interface metadata</param>
        /// <returns>the resulting target</returns>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.SubclassSupport)]
        public ITarget? GetVirtualTargetForLocalVirtualInterface(object localVirtualInterface, IVirtualInterfaceMetadata metadata)
        {
            // Null inputs return null without creating a target.
            if (localVirtualInterface == null || metadata == null)
            {
                return null;
            }

            // The target type is resolved from the metadata's type name through
            // TypeResolutionService.
            Type targetType = TypeResolutionService.GetType(metadata.VirtualTargetTypeName);

            // Always creates a new target through the helper; the tracked and enqueued lists are
            // not searched first.
            ITarget target = ContainerHelper.CreateTargetFromVirtualInterface(metadata.Uri, metadata.ParentUri, targetType, localVirtualInterface, metadata.NativeTypeName, metadata.NativeVersion);

            // update metadata for future reference
            metadata.Target = target;

            return target;
        }

        /// <summary>
        /// Gets the virtual target from the virtual interface
        /// </summary>
        /// <param name="virtualInterface">the virtual interface</param>
        /// <param name="getProcessedTargetOnly">If true, only return the target if it was in the list of processed targets.
        /// If false, return the target that was in the list of unprocessed targets (if it was unprocessed), or the processed target
        /// (if it was previously processed).</param>
        /// <returns>the associated virtual target</returns>
        [Browsable(false)]
        public virtual ITarget? GetVirtualTargetForVirtualInterface(object virtualInterface, bool getProcessedTargetOnly = false)
        {
            // A null interface returns null before any proxy inspection.
            if (virtualInterface == null) return null;

            // The uri and parent uri are read from the proxy object itself.
            IpcUri uri = RaltaRixIPCProxy.GetUri(virtualInterface);
            IpcUri parentUri = RaltaRixIPCProxy.GetParentUri(virtualInterface);

            bool isEnqueued;
            // Reuses the lookup above, so isEnqueued shows which list matched.
            ITarget? result = GetVirtualTarget(uri, out isEnqueued);

            if (getProcessedTargetOnly)
            {
                // if the control was enqueued, skip it because we're only looking to get the processed control.
                if (isEnqueued) result = null;
            }
            else
            {   // the caller wants the version of the target that was unprocessed in the list of unprocessed targets, 
                // OR the processed version if it was not in the unprocessed list.
                if (result == null)
                {
                    // Reached only when no existing target was found and unprocessed targets are
                    // allowed. The type associated with the proxy is required, and its absence
                    // throws.
                    Type targetType = RaltaRixIPCProxy.GetAssociatedVirtualTargetType(virtualInterface);
                    if (targetType == null)
                        throw new BaseApplicationException(string.Format("Could not find associated target type from interface {0}", virtualInterface));
                    string nativeTypeName = RaltaRixIPCProxy.GetNativeTypeName(virtualInterface);
                    string nativeVersion = RaltaRixIPCProxy.GetNativeVersion(virtualInterface);

                    // An express translator type registered for the native type name and version
                    // replaces the associated type when the helper returns one.
                    Type expressType = ContainerHelper.GetExpressTranslatorTargetType(nativeTypeName, nativeVersion);
                    if (expressType != null)
                        targetType = expressType;

                    // The new target is built from the proxy's own uri, parent uri and native
                    // details.
                    result = ContainerHelper.CreateTargetFromVirtualInterface(uri, parentUri, targetType, virtualInterface, nativeTypeName, nativeVersion);
                }
            }
            return result;
        }

        /// <summary>
        /// reports any exception 
        /// </summary>
        /// <param name="ex">the exception</param>
        public void RaiseException(Exception ex)
        {
            // With a process, the exception goes to the process. Without one, it goes through
            // RaiseExceptionUtils with RaiseExceptionInternal as the callback.
            if (!NoProcess)
            {
                Process?.RaiseException(ex);
            }
            else
            {
                RaiseExceptionUtils.RaiseException(Adapter, ex, RaiseExceptionInternal);
            }
        }

        /// <summary>
        /// Destryos a virtual target
        /// </summary>
        /// <param name="target"></param>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.SubclassSupport)]
        public void DestroyVirtualTarget(VirtualTargets.VirtualObject target)
        {
            // A null target is ignored.
            if (target != null)
                ContainerHelper.DestroyTarget(target);
        }

        #region IpcMessageInvokeManager implementation
        /// <summary>
        /// Gets the sync object, the process only if not disconnected but self
        /// </summary>
        public virtual ISynchronizeInvoke? SynchronizeInvoke
        {
            get
            {
                // Null when the container has no process; otherwise the process object serves as
                // the invoke synchronizer.
                return NoProcess ? null : Process;
            }
        }

        /// <summary>
        /// The container window handle.
        /// </summary>
        /// <returns>Handle to container host.</returns>
        public virtual IntPtr GetInvokeManagerWindowHandle()
        {
            // Returns IntPtr.Zero here; subclasses override it to supply a host handle.
            return IntPtr.Zero;
        }
        #endregion

        /// <summary>
        /// Gets the model for a control
        /// </summary>
        /// <returns>the resulting model</returns>
        public string GetControlModel()
        {
            // Used as the prefix of the error trace.
            string methodName = ClassName + ".GetControlModel";
            try
            {
                ObjectUri objectUri = new ObjectUri(mUri.ObjectId);
                // Sends the window handle as ulong and the process name along with the container
                // uri.
                return mBroker.GetControlModel(ref objectUri, (ulong)Handle, Process.Name);
            }
            catch (Exception ex)
            {
                string errorMsg = "Error calling GetControlModel for " + Name;
                Diagnostic.TraceError(TraceCategory.ADAPTERS, Adapter, null,
                    $"{methodName}: {ex.GetType()} {errorMsg} ");
                // The caller receives an ApplicationException carrying only the message. The
                // original exception's type appears in the trace, but it is not attached as the
                // inner exception.
                throw new ApplicationException(errorMsg);
            }
        }

        /// <summary>
        /// Gets the native window's name
        /// </summary>
        [DisplayName("(NativeWindowName)")]
        public string NativeWindowName
        {
            get
            {
                // Makes the same broker query as Name, again without caching.
                RaltaRix.Virtual.Interfaces.ObjectUri objectUri = new RaltaRix.Virtual.Interfaces.ObjectUri(mUri.ObjectId);
                return mBroker.GetWindowName(ref objectUri);
            }
        }

        /// <summary>
        /// Gets whether this container can support child controls with GenericEventsSupport.None
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.SubclassSupport)]
        public virtual GenericEventsSupport ChildControlGenericEventsSupport => mChildControlGenericEventsSupport;

        /// <summary>
        /// Gets whether this target is ok with being parented to the root container or not, by default Virtual container targets are
        /// ok with that working because they all try to trigger on the same Procss which is then expected to know how to find the container
        /// that is actually connected to it.
        /// </summary>
        public virtual bool ParentOrphanTargetsToRoot => true;

        /// <summary>
        /// Gets the helper here
        /// </summary>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.SubclassSupport)]
        public VirtualControlContainerHelper ContainerHelper => mContainerHelper;

        /// <summary>
        /// Hands the message straight to the helper with queueing false. The IdleChange it produces
        /// is local and discarded.
        /// </summary>
        public void ProcessMessage(object virtualControlMessage)
        {
            IdleChange change = IdleChange.None;
            mContainerHelper.ProcessMessage(virtualControlMessage, false, null, ref change);
        }

        /// <summary>
        /// The helper parses the window message and decides the returned message data and any idle
        /// change.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.SubclassSupport)]
        public virtual object ParseMessage(ref Message message, bool queueing, ref IdleChange change)
        {
            return mContainerHelper.ParseMessage(ref message, queueing, ref change);
        }

        /// <summary>
        /// Processed the same way as ProcessMessage, except that the caller's IdleChange is
        /// updated.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.SubclassSupport)]
        public virtual void ProcessDequeuedMessage(object messageData, ref IdleChange change)
        {
            mContainerHelper.ProcessMessage(messageData, false, null, ref change);
        }

        /// <summary>
        /// The target argument is ignored and the container's own rectangle is returned; subclasses
        /// can override per target.
        /// </summary>
        public virtual Rectangle GetScreenRectangle(ITarget target)
        {
            return ScreenRectangle;
        }

        /// <summary>
        /// Ignores the target and reports the container's own visibility.
        /// </summary>
        public virtual bool GetVisible(ITarget target)
        {
            return Visible;
        }

        /// <summary>
        /// Ignores the target and returns the container's own handle.
        /// </summary>
        public virtual IntPtr GetHandle(ITarget target)
        {
            return Handle;
        }

        /// <summary>
        /// Returns false without sending any keys; subclasses can override.
        /// </summary>
        public virtual bool SendKeysForControl(VirtualTargets.VirtualControl control, string keys, bool focus)
        {
            return false;
        }

        public override void AddControlMetadata(ControlModel controlModel)
        {
            // Throws before the base call can touch a null model.
            if (controlModel == null) throw new ArgumentNullException(nameof(controlModel));
            base.AddControlMetadata(controlModel);
            // Written after the base call, so the container's Text is the last value stored under
            // "Name".
            controlModel.Metadata["Name"] = this.Text;
        }

        /// <summary>
        /// Gets the implementations URI which is it's IPCURI
        /// </summary>
        [Description("Identifier that uniquely identifies this control.")]
        public virtual IpcUri Uri
        {
            [System.Diagnostics.DebuggerStepThrough]
            get { return mUri; }
        }

        /// <summary>
        /// Gets the value of the specified property.
        /// </summary>
        /// <param name="handle">The remote object handle.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>Return of type ReturnInfo.</returns>
        public virtual ReturnInfo GetProperty(ulong handle, string propertyName)
        {
            // Every express call below follows the same sequence: trace, build an ObjectUri from
            // the container id, call the broker with the remote handle, trace again, then
            // deserialize the JSON reply.
            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                nameof(VirtualControlContainer) + $".{nameof(GetProperty)}()" + " - Invoking Uri: " + mUri + " Property: " + propertyName + " Handle: " + handle);
            ObjectUri objectUri = new ObjectUri(mUri.ObjectId);
            // Broker exceptions propagate unchanged, and in that case the second trace is not
            // written.
            string objectInfoJson = mBroker.GetProperty(ref objectUri, handle, propertyName);
            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                nameof(VirtualControlContainer) + $".{nameof(GetProperty)}()" + " - Invoked Uri: " + mUri + " Property: " + propertyName + " Handle: " + handle);

            // Newtonsoft returns null for the JSON text "null", so callers may receive a null
            // ReturnInfo.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<ReturnInfo>(objectInfoJson);
        }

        /// <summary>
        /// Gets the value of the specified property.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <returns>Return of type ReturnInfo.</returns>
        public virtual ReturnInfo GetStaticProperty(string typeName, string propertyName)
        {
            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                nameof(VirtualControlContainer) + $".{nameof(GetStaticProperty)}()" + " - Invoking Uri: " + mUri + " TypeName: " + typeName + " Property: " + propertyName);
            ObjectUri objectUri = new ObjectUri(mUri.ObjectId);
            // Static members are addressed by type name instead of a remote handle.
            string objectInfoJson = mBroker.GetStaticProperty(ref objectUri, typeName, propertyName);
            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                nameof(VirtualControlContainer) + $".{nameof(GetStaticProperty)}()" + " - Invoked Uri: " + mUri + " TypeName: " + typeName + " Property: " + propertyName);

            return Newtonsoft.Json.JsonConvert.DeserializeObject<ReturnInfo>(objectInfoJson);
        }

        /// <summary>
        /// Sets the value of a property.
        /// </summary>
        /// <param name="handle">The remote object handle.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="objectInfo">Data to set.</param>
        /// <returns>Return of type ReturnInfo.</returns>
        public virtual ReturnInfo SetProperty(ulong handle, string propertyName, ObjectInfo objectInfo)
        {
            // The value is serialized before any tracing, so serialization errors surface before
            // the broker is called.
            var objectInfoJson = Newtonsoft.Json.JsonConvert.SerializeObject(objectInfo);
            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                nameof(VirtualControlContainer) + $".{nameof(SetProperty)}()" + " - Invoking Uri: " + mUri + " Property: " + propertyName + " Handle: " + handle);
            ObjectUri objectUri = new ObjectUri(mUri.ObjectId);
            // The broker receives the serialized ObjectInfo and replies with serialized
            // ReturnInfo.
            string returnInfoJson = mBroker.SetProperty(ref objectUri, handle, propertyName, objectInfoJson);
            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                nameof(VirtualControlContainer) + $".{nameof(SetProperty)}()" + " - Invoked Uri: " + mUri + " Property: " + propertyName + " Handle: " + handle);

            return Newtonsoft.Json.JsonConvert.DeserializeObject<ReturnInfo>(returnInfoJson);
        }

        /// <summary>
        /// Sets the value of a property.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="objectInfo">Data to set.</param>
        /// <returns>Return of type ReturnInfo.</returns>
        public virtual ReturnInfo SetStaticProperty(string typeName, string propertyName, ObjectInfo objectInfo)
        {
            var objectInfoJson = Newtonsoft.Json.JsonConvert.SerializeObject(objectInfo);
            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                nameof(VirtualControlContainer) + $".{nameof(SetStaticProperty)}()" + " - Invoking Uri: " + mUri + " TypeName: " + typeName + " Property: " + propertyName);
            ObjectUri objectUri = new ObjectUri(mUri.ObjectId);
            string returnInfoJson = mBroker.SetStaticProperty(ref objectUri, typeName, propertyName, objectInfoJson);
            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                nameof(VirtualControlContainer) + $".{nameof(SetStaticProperty)}()" + " - Invoked Uri: " + mUri + " TypeName: " + typeName + " Property: " + propertyName);

            return Newtonsoft.Json.JsonConvert.DeserializeObject<ReturnInfo>(returnInfoJson);
        }

        /// <summary>
        /// Invokes the specified method.
        /// </summary>
        /// <param name="handle">The remote object handle.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="objectInfoParams">Parameters of the method.</param>
        /// <returns>Return of type ReturnInfo.</returns>
        public virtual ReturnInfo InvokeMethod(ulong handle, string methodName, IEnumerable<ObjectInfo> objectInfoParams)
        {
            // The parameters are sent as a JSON array, so two parameters become an array of two
            // ObjectInfo objects, and none becomes "[]".
            var objectJson = Newtonsoft.Json.JsonConvert.SerializeObject(objectInfoParams);
            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                nameof(VirtualControlContainer) + $".{nameof(InvokeMethod)}()" + " - Invoking Uri: " + mUri + " Method: " + methodName + " Handle: " + handle);
            ObjectUri objectUri = new ObjectUri(mUri.ObjectId);
            string returnInfoJson = mBroker.InvokeMethod(ref objectUri, handle, methodName, objectJson);
            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                nameof(VirtualControlContainer) + $".{nameof(InvokeMethod)}()" + " - Invoked Uri: " + mUri + " Method: " + methodName + " Handle: " + handle);

            return Newtonsoft.Json.JsonConvert.DeserializeObject<ReturnInfo>(returnInfoJson);
        }

        /// <summary>
        /// Invokes the specified static method.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="objectInfoParams">Parameters of the method.</param>
        /// <returns>Return of type ReturnInfo.</returns>
        public virtual ReturnInfo InvokeStaticMethod(string typeName, string methodName, IEnumerable<ObjectInfo> objectInfoParams)
        {
            // Same array encoding as InvokeMethod, with a type name in place of the handle.
            var objectJson = Newtonsoft.Json.JsonConvert.SerializeObject(objectInfoParams);
            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                nameof(VirtualControlContainer) + $".{nameof(InvokeStaticMethod)}()" + " - Invoking Uri: " + mUri + " TypeName: " + typeName + " Method: " + methodName);
            ObjectUri objectUri = new ObjectUri(mUri.ObjectId);
            string returnInfoJson = mBroker.InvokeStaticMethod(ref objectUri, typeName, methodName, objectJson);
            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                nameof(VirtualControlContainer) + $".{nameof(InvokeStaticMethod)}()" + " - Invoked Uri: " + mUri + " TypeName: " + typeName + " Method: " + methodName);

            return Newtonsoft.Json.JsonConvert.DeserializeObject<ReturnInfo>(returnInfoJson);
        }

        /// <summary>
        /// Creates a remote instance
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="objectInfoParams">Parameters of the method.</param>
        /// <returns>Return of type ReturnInfo.</returns>
        public virtual ReturnInfo CreateRemoteInstance(string typeName, IEnumerable<ObjectInfo> objectInfoParams)
        {
            // The constructor arguments are serialized as a JSON array before the remote instance
            // is created.
            var objectJson = Newtonsoft.Json.JsonConvert.SerializeObject(objectInfoParams);
            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                nameof(VirtualControlContainer) + $".{nameof(InvokeMethod)}()" + " - Creating Uri: " + mUri + " Type: " + typeName);
            ObjectUri objectUri = new ObjectUri(mUri.ObjectId);
            string returnInfoJson = mBroker.CreateRemoteInstance(ref objectUri, typeName, objectJson);
            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                nameof(VirtualControlContainer) + $".{nameof(InvokeMethod)}()" + " - Created Uri: " + mUri + " Type: " + typeName);

            return Newtonsoft.Json.JsonConvert.DeserializeObject<ReturnInfo>(returnInfoJson);
        }

        /// <summary>
        /// Reads an indexer on the remote object, sending the index arguments as a JSON array.
        /// </summary>
        public virtual ReturnInfo GetIndexValue(ulong handle, IEnumerable<ObjectInfo> objectInfoParams)
        {
            var objectJson = Newtonsoft.Json.JsonConvert.SerializeObject(objectInfoParams);
            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                nameof(VirtualControlContainer) + $".{nameof(GetIndexValue)}()" + " - Invoking Uri: " + mUri + " Handle: " + handle);
            ObjectUri objectUri = new ObjectUri(mUri.ObjectId);
            string returnInfoJson = mBroker.GetIndexValue(ref objectUri, handle, objectJson);
            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                nameof(VirtualControlContainer) + $".{nameof(GetIndexValue)}()" + " - Invoked Uri: " + mUri + " Handle: " + handle);

            return Newtonsoft.Json.JsonConvert.DeserializeObject<ReturnInfo>(returnInfoJson);
        }

        /// <summary>
        /// Subscribes to event.
        /// </summary>
        /// <param name="handle">The remote object handle.</param>
        /// <param name="eventName">Name of the event.</param>
        public virtual void SubscribeToEvent(ulong handle, string eventName)
        {
            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                nameof(VirtualControlContainer) + $".{nameof(SubscribeToEvent)}()" + " - Subscribing Event: " + eventName + " Uri: " + mUri + " Handle: " + handle);
            ObjectUri objectUri = new ObjectUri(mUri.ObjectId);
            // Asks the broker to subscribe the remote object's named event; failures propagate to
            // the caller.
            mBroker.SubscribeToEvent(ref objectUri, handle, eventName);
            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                nameof(VirtualControlContainer) + $".{nameof(SubscribeToEvent)}()" + " - Subscribed Event: " + eventName + " Uri: " + mUri + " Handle: " + handle);
        }

        /// <summary>
        /// Unsubscribes from event.
        /// </summary>
        /// <param name="handle">The remote object handle.</param>
        /// <param name="eventName">Name of the event.</param>
        public virtual void UnsubscribeFromEvent(ulong handle, string eventName)
        {
            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                nameof(VirtualControlContainer) + $".{nameof(UnsubscribeFromEvent)}()" + " - Unsubscribing Event: " + eventName + " Uri: " + mUri + " Handle: " + handle);
            ObjectUri objectUri = new ObjectUri(mUri.ObjectId);
            mBroker.UnsubscribeFromEvent(ref objectUri, handle, eventName);
            Diagnostic.TraceVerbose(TraceCategory.EXPRESS_TRANSLATORS,
                nameof(VirtualControlContainer) + $".{nameof(UnsubscribeFromEvent)}()" + " - Unsubscribed Event: " + eventName + " Uri: " + mUri + " Handle: " + handle);
        }

        /// <summary>
        /// Disposes the object.
        /// The object is decremented once by calling a method called DereferenceObject.
        /// If there are no more references to the object with a specific handle,
        /// the object will be removed by calling the Dispose method on the object.
        /// </summary>
        /// <param name="handle">The remote object handle.</param>
        public virtual void DisposeObject(ulong handle)
        {
            ObjectUri objectUri = new ObjectUri(mUri.ObjectId);
            // The broker decrements the reference count for the handle rather than disposing it
            // directly.
            mBroker.DereferenceObject(ref objectUri, handle);
        }
        #region IExpressContainer

        /// <summary>
        /// Initializes the specified target.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <exception cref="System.ArgumentNullException">target</exception>
        /// <exception cref="System.ApplicationException">target is expected to be of type VirtualControlContainer</exception>
        public virtual void Initialize(IExpressTarget target)
        {
            if (target is null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            // Only VirtualControlContainer instances are accepted; other express targets throw
            // ApplicationException.
            VirtualControlContainer? container = target as VirtualControlContainer;
            if (container is null)
            {
                throw new ApplicationException("target is expected to be of type " + nameof(VirtualControlContainer));
            }

            // Hands the checked container to the Initialize overload that accepts it, then takes
            // over that container's Parent.
            Initialize(container);
            Parent = container.Parent;
        }

        /// <summary>
        /// Gets the express container.
        /// </summary>
        /// <value>The express container.</value>
        public virtual IExpressContainer ExpressContainer
        {
            // The container serves as its own express container.
            get { return this; }
        }

        /// <summary>
        /// Gets or sets the name of the native control type.
        /// </summary>
        /// <value>The name of the native control type.</value>
        public virtual string NativeControlTypeName
        {
            get
            {
                // Fetched from the broker on every read.
                ObjectUri objectUri = new ObjectUri(mUri.ObjectId);
                return mBroker.GetNativeType(ref objectUri);
            }
            // Assignments are discarded, so the value always comes from the broker.
            set
            {
                // ignore set
            }
        }

        /// <summary>
        /// Gets or sets the native control version.
        /// </summary>
        /// <value>The native control version.</value>
        public virtual Version NativeControlVersion
        {
            get
            {
                ObjectUri objectUri = new ObjectUri(mUri.ObjectId);
                // For example, "4.8.1" becomes Version 4.8.1. Text that Version cannot parse
                // throws, and a null reply throws ArgumentNullException.
                var nativeVersionString = mBroker.GetNativeVersion(ref objectUri);
                return new Version(nativeVersionString);
            }
            // Assignments are discarded; the version always comes from the broker.
            set
            {
                // ignore set
            }
        }

        /// <summary>
        /// Event raised when a dynamic event is fired.
        /// </summary>
        public virtual event EventHandler<ExpressEventArgs>? DynamicEventFired;

        /// <summary>
        /// Gets the ancestor type names.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <returns>A list containing currentType, all its ancestors'' type names or null.</returns>
        public virtual IEnumerable<string>? GetAncestorTypeNames(string typeName)
        {
            ObjectUri objectUri = new ObjectUri(mUri.ObjectId);
            string? resultJson = "";
            try
            {
                resultJson = mBroker.GetAncestorTypeNames(ref objectUri, typeName);
            }
            catch (Exception ex)
            {
                Diagnostic.TraceWarning(
                    TraceCategory.ADAPTERS, "VirtualControlContainer.GetAncestorTypeNames: Failed to retrieve ancestor type names due to the following exception." + ex);
                // Broker failures give null rather than an exception, after a warning trace.
                return null;
            }
            // The reply is a JSON array of type names.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(resultJson);
        }

        /// <summary>
        /// Gets a value indicating whether the current value of property ReflectionSupported is supported or not.
        /// </summary>
        /// <value>The value of <see cref="IExpressContainer.ReflectionSupported" />.</value>
        public virtual bool ReflectionSupported
        {
            get
            {
                // Evaluated once per instance. The result, including the false set after an
                // exception, is cached from then on.
                if (!mSupportsReflectionEvaluated)
                {
                    try
                    {
                        RaltaRix.Virtual.Interfaces.ObjectUri objectUri = new RaltaRix.Virtual.Interfaces.ObjectUri(mUri.ObjectId);
                        // Sends an empty type name and compares the reply with
                        // ExpressContainerConsts.REFLECTION_SUPPORTED; any other reply means
                        // false.
                        mSupportsReflection = mBroker.GetAncestorTypeNames(ref objectUri, string.Empty) == ExpressContainerConsts.REFLECTION_SUPPORTED;
                    }
                    catch
                    {
                        mSupportsReflection = false;
                    }
                    mSupportsReflectionEvaluated = true;
                }
                return mSupportsReflection;
            }
        }

        /// <summary>
        /// The scoped container id provided to scoed containers that are created at runtime to give them some uniqueness
        /// </summary>
        public string? ScopedContainerId => Adapter?.UniqueId.ToString();
        /// <summary>
        /// Lets ReflectionSupported ask the broker only once.
        /// </summary>
        private bool mSupportsReflectionEvaluated;
        /// <summary>
        /// The cached answer that ReflectionSupported returns once evaluated.
        /// </summary>
        private bool mSupportsReflection;

        /// <summary>
        /// Indicates if this container is the base container or not
        /// </summary>
        public virtual bool IsBaseControl => GetType() == typeof(VirtualControlContainer);

        /// <summary>
        /// Gets the defined name of the target base type we expect to use for these kinds of object
        /// </summary>
        public string ExpressTargetBaseType => "RaltaRix.ExpressTranslators.ExpressTargetContainerBase, RaltaRix.ExpressTranslators";

        /// <summary>
        /// Gets the assembly name for where the actual express targets are created for this technology
        /// </summary>
        public string ExpressTargetTypesAssembly => "RaltaRix.Adapters";

        /// <summary>
        /// Gets the main target type
        /// </summary>
        public virtual Type ExpressTargetBaseInterfaceType => typeof(IControlTarget);

        /// <summary>
        /// Gets the list of members for this container
        /// </summary>
        /// <param name="properties">include properties</param>
        /// <param name="methods">include methods</param>
        /// <param name="events">include events</param>
        /// <returns>the type prototype (above)</returns>
        public virtual RaltaRix.CrossPlatform.Prototypes.TypePrototypeSlim? GetMembers(bool properties, bool methods, bool events)
        {
            RaltaRix.Virtual.Interfaces.ObjectUri objectUri = new RaltaRix.Virtual.Interfaces.ObjectUri(mUri.ObjectId);
            var responseJson = mBroker.GetMembersJson(ref objectUri, properties, methods, events);
            return Newtonsoft.Json.JsonConvert.DeserializeObject<RaltaRix.CrossPlatform.Prototypes.TypePrototypeSlim>(responseJson);
        }

        /// <summary>
        /// Gets the list of members for this container
        /// </summary>
        /// <param name="typeName"></param>
        /// <param name="properties">include properties</param>
        /// <param name="methods">include methods</param>
        /// <param name="events">include events</param>
        /// <returns>the type prototype (above)</returns>
        public virtual RaltaRix.CrossPlatform.Prototypes.TypePrototypeSlim? GetMembers(string typeName, bool properties, bool methods, bool events)
        {
            RaltaRix.Virtual.Interfaces.ObjectUri objectUri = new RaltaRix.Virtual.Interfaces.ObjectUri(mUri.ObjectId);
            var responseJson = mBroker.GetMembersJsonByType(ref objectUri, typeName, properties, methods, events);
            return Newtonsoft.Json.JsonConvert.DeserializeObject<RaltaRix.CrossPlatform.Prototypes.TypePrototypeSlim>(responseJson);

        }

        /// <summary>
        /// Gets the triger object and the represented event infos by subscribing to the service event
        /// </summary>
        /// <param name="name">the name of the event that was subscribed to</param>
        /// <param name="instance">the trigger object instance</param>
        /// <param name="eventInfo">the event info to public ally bind to</param>
        public virtual void GetInitialServicingEvent(string name, out object? instance, out EventInfo? eventInfo, string source)
        {
            // Locking on the dictionary serializes lookup and creation, so each name gets exactly
            // one trigger.
            lock (mTriggerFromOutputName)
            {
                RaltaRix.Automation.DynamicEventTrigger? trigger;
                // Keys use the default case-sensitive string comparer, so names that differ only
                // by case get separate triggers.
                if (!mTriggerFromOutputName.TryGetValue(name, out trigger))
                {
                    // Created on the first request for a name and reused on later ones.
                    trigger = new RaltaRix.Automation.DynamicEventTrigger(this);
                    mTriggerFromOutputName.Add(name, trigger);
                }
                // this is the object we attach to when a consumer does something that invokes this particular servicing event
                instance = trigger!;
                // always binds ot fired, but the event trigger name we associate as 'name' from above
                eventInfo = typeof(RaltaRix.Automation.DynamicEventTrigger).GetEvent(nameof(RaltaRix.Automation.DynamicEventTrigger.Fired));
                // tell the underlying container/target os to subscribe to this named event
                SubscribeToEvent(name);
            }
        }

        /// <summary>
        /// Maps event names to their DynamicEventTriggers; entries are added by
        /// GetInitialServicingEvent.
        /// </summary>
        protected readonly Dictionary<string, RaltaRix.Automation.DynamicEventTrigger> mTriggerFromOutputName = new Dictionary<string, RaltaRix.Automation.DynamicEventTrigger>();

        /// <summary>
        /// The target should handle getting the property value
        /// </summary>
        /// <param name="propertyName">The name of the property to fetch.</param>
        /// <returns>
        /// value
        /// </returns>
        public virtual object? SimpleGetProperty(string propertyName)
        {
            // Uses the container's own object id as the handle, so the property is read on the
            // container's remote object.
            var returnInfo = GetProperty(mUri.ObjectId, propertyName);
            // The reply passes through ReturnInfo.Validate before it is converted to a plain
            // object.
            var objectInfo = ReturnInfo.Validate(returnInfo);

            // return the value as the actual object.
            return ObjectInfoHelper.ConvertToActualObject(objectInfo);
        }

        /// <summary>
        /// the target should handle setting the property value
        /// </summary>
        /// <param name="propertyName">The name of the property to set.</param>
        /// <param name="propertyValue">The value to set the property to.</param>
        public virtual void SimpleSetProperty(string propertyName, object? propertyValue)
        {
            // The value is wrapped by CreateObjectInfo and set on the container's own remote
            // object.
            SetProperty(mUri.ObjectId, propertyName, ObjectInfoHelper.CreateObjectInfo(propertyValue!));
        }

        /// <summary>
        /// the target should handle calling into native code and returning the value
        /// </summary>
        /// <param name="methodName">The name of the method to be invoked.</param>
        /// <param name="parameters">The parameters to be passed to the method.</param>
        /// <returns>
        /// value
        /// </returns>
        public virtual object? SimpleInvokeMethod(string methodName, params object?[]? parameters)
        {
            // Starts empty, so a call with no arguments still sends a list.
            List<ObjectInfo> objectInfoParams = new List<ObjectInfo>();

            // Null or empty parameters leave the list empty, which is sent to the broker as "[]".
            if (parameters != null && parameters.Length > 0)
            {
                foreach (var param in parameters)
                {
                    objectInfoParams.Add(ObjectInfoHelper.CreateObjectInfo(param!));
                }
            }

            // Invoked on the container's own object id, then validated and converted like
            // SimpleGetProperty.
            var returnInfo = InvokeMethod(mUri.ObjectId, methodName, objectInfoParams);
            var objectInfo = ReturnInfo.Validate(returnInfo);

            // return the value as the actual object.
            return ObjectInfoHelper.ConvertToActualObject(objectInfo);
        }

        /// <summary>
        /// The target should handle subscribing to the event in the remote code and proxy the event back to the connected explorer
        /// </summary>
        /// <param name="eventName">The name of the event to subscribe to.</param>
        public virtual void SubscribeToEvent(string eventName)
        {
            // Subscribes on the container's own remote object; GetInitialServicingEvent calls this
            // each time a trigger is requested.
            SubscribeToEvent(mUri.ObjectId, eventName);
        }

        /// <summary>
        /// The target should handle unsubscribing to the event in the remote code
        /// </summary>
        /// <param name="eventName">The name of the event to unsubscribe from.</param>
        public virtual void UnsubscribeFromEvent(string eventName)
        {
            // Unsubscribes on the container's own remote object.
            UnsubscribeFromEvent(mUri.ObjectId, eventName);
        }

        /// <summary>
        /// Triggered when the agent process stops.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.SubclassSupport)]
        public void OnProcessStopping()
        {
            // Clear Xray Vision records for virtual target
            if (((Component)Adapter).Site.DesignMode && Adapter.EnableXrayVision)
            {
                // Only in design mode with Xray Vision enabled: the broker saves the database for
                // this container.
                ObjectUri uri = new ObjectUri(mUri.ObjectId);
                mBroker.XraySaveDatabase(ref uri);
                // The save callback is unregistered after the final save, using the same process
                // name key it was registered with.
                StopAutomaticXrayDbSaving();
            }
        }
        #endregion // IExpressContainer
    }
}
