/*
 * Acts as the single per-AppDomain broker between the container and the .NET application. It is
 * created once through GetBroker, which sets up profiler and shared-memory interop and the virtual
 * broker base from the ini path. After that it hands window and method notifications to the
 * framework brokers it holds. Object ids come from an object collection manager, and IpcUri values
 * are built from process, broker, translator and object ids. Objects held by controls are
 * reference-counted so they can be removed when the last control lets go, and Xray requests are
 * forwarded to XrayMain and the ghost list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

using Newtonsoft.Json;

using RaltaRix.Translators;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Utils.Extensions;
using RaltaRix.Virtual.Interfaces;

using Torrovio.Interop;
using Torrovio.Remoting;
using Torrovio.Remoting.ExpressTranslators;
using Torrovio.Xray;
using Torrovio.Xray.DataLoaders;
using Torrovio.Xray.DotNet;

using TraceSource = Torrovio.Interop.TraceSource;
using TraceLevel = Torrovio.Interop.TraceLevel;

namespace Torrovio.Brokers.Platform.DotNet
{
    /// <summary>
    /// The platform broker for .NET applications.
    /// </summary>
    public class BrokerMain : CVirtualBroker, IPlatformBroker, IFrameworkEvents
    {
        #region Member Constants

        /// <summary>
        /// Used as the prefix of trace message ids so log lines can be traced back to this class.
        /// </summary>
        private const string ClassName = "BrokerMain";

        /// <summary>
        /// Key read from the advanced configuration JSON by SetupDpiAwareness; when the key is
        /// absent, the DPI call is skipped.
        /// </summary>
        private const string DPI_AWARENESS_KEY = "DpiAwareness";

        #endregion // Member Constants

        #region Singleton
        /// <summary>
        /// Guards sInstance in both GetBroker and Instance, so concurrent callers never build two
        /// brokers.
        /// </summary>
        private static readonly object sLock = new();
        /// <summary>
        /// Stays null until the first GetBroker call; nothing in this class resets it afterwards.
        /// </summary>
        private static BrokerMain sInstance = null;

        /// <summary>
        /// Gets the Platform Broker for this dynamically loaded client.  Uses a singleton pattern.
        /// </summary>
        /// <param name="hResponseWindow">Response window to send/post messages to the Container.</param>
        /// <param name="pfnRegisterHandler">Function pointer to an invoke handler operator in the Container.</param>
        /// <param name="iniPath">the ini path.</param>
        public static IFrameworkEvents GetBroker(int hResponseWindow, long pfnRegisterHandler, string iniPath)
        {
            // Construction and Initialize both run inside the lock, so no other caller can receive
            // an instance whose framework brokers are not yet initialized.
            lock (sLock)
            {
                if (sInstance == null)
                {
                    // Only the first call's window, handler pointer and ini path are used;
                    // arguments of every later call are ignored.
                    sInstance = new BrokerMain(hResponseWindow, pfnRegisterHandler, iniPath);

                    // Runs after the constructor has subscribed to FrameworkBrokerCreated, so any
                    // framework broker created during initialization already triggers translator
                    // loading.
                    sInstance.Initialize();
                }

                // Every call after the first returns this same instance.
                return sInstance;
            }
        }

        /// <summary>
        /// Gets the current instance of the platform broker.
        /// </summary>
        public static IPlatformBroker Instance
        {
            get
            {
                // Instance never creates the broker, because creation needs the response window,
                // handler pointer and ini path that only GetBroker receives.
                lock (sLock)
                {
                    if (sInstance == null)
                    {
                        throw new InvalidOperationException("Call GetBroker to create the broker before calling this property");
                    }

                    return sInstance;
                }
            }
        }
        #endregion // Singleton

        #region Member Variables

        /// <summary>
        /// Assigned in SetupVirtualBroker and handed to the base Initialize; all object id lookups
        /// in this class go through it, so it must exist before any id is requested.
        /// </summary>
        private ObjectCollectionManager mObjectCollectionManager = null;

        /// <summary>
        /// Holds the per-UI-framework brokers that window, method and untrack calls are routed to.
        /// </summary>
        private readonly FrameworkBrokers mFrameworkBrokers = new FrameworkBrokers();

        /// <summary>
        /// Manages the translators for the supported object types.
        /// </summary>
        private readonly TranslatorManager mTranslatorManager;

        /// <summary>
        /// List of tracked references to objects created by translators.  Objects are deleted when reference count reaches 0.
        /// </summary>
        private readonly Dictionary<ulong, ObjectRefInfo> mObjectRefMap = new Dictionary<ulong, ObjectRefInfo>();

        /// <summary>
        /// Map of controls and the references they hold.  Used for cleanup when a control is destroyed.
        /// </summary>
        private readonly Dictionary<ulong, HashSet<ulong>> mControlToObjectRefMap = new Dictionary<ulong, HashSet<ulong>>();

        /// <summary>
        /// Map of Control Object IDs to their containing Form's hwnd
        /// </summary>
        private readonly ControlHwndMap mControlHwndMap = new ControlHwndMap();

        #endregion // Member Variables

        #region Constructors

        /// <summary>
        /// The constructor for BrokerMain class
        /// </summary>
        /// <param name="hResponseWindow">the Scout response window</param>
        /// <param name="pfnRegisterHandler">the function pointer to register (broker) handler to scoutcore</param>
        /// <param name="iniPath">the ini path</param>
        private BrokerMain(int hResponseWindow, long pfnRegisterHandler, string iniPath)
        {
            // The AppDomain id becomes the broker id, so brokers in different AppDomains of one
            // process produce distinct IpcUri values.
            BrokerId = (ulong)AppDomain.CurrentDomain.Id;

            // Profiler and shared-memory interop are initialized from the ini path before the
            // virtual broker is set up.
            ProfilerInterop.Initialize(iniPath);

            SharedMemoryInterop.Initialize(iniPath);

            // Runs before the translator manager is built, so the object collection manager
            // already exists when translators start asking for ids.
            SetupVirtualBroker(hResponseWindow, pfnRegisterHandler, iniPath);

            // The translator manager receives this broker; its translators are loaded later, in
            // OnFrameworkBrokerCreated.
            mTranslatorManager = new TranslatorManager(this);

            // Each framework broker creation triggers a translator load through
            // OnFrameworkBrokerCreated.
            mFrameworkBrokers.FrameworkBrokerCreated += OnFrameworkBrokerCreated;
        }

        #endregion // Constructors

        #region P/Invoke

        /// <summary>
        /// Win32 DPI API; it returns an HRESULT, where zero means success.
        /// </summary>
        [DllImport("shcore.dll")]
        public static extern uint SetProcessDpiAwareness(int dpiAwareness);

        #endregion // P/Invoke

        /// <summary>
        /// Called once by GetBroker right after construction, inside the singleton lock.
        /// </summary>
        internal void Initialize()
        {
            mFrameworkBrokers.Initialize(this);
        }

        /// <inheritdoc />
        public bool WindowCreatedNotification(IntPtr hwnd, bool beforeAdapter)
        {
            string methodId = "BrokerMain.WindowCreatedNotification";

            if (!beforeAdapter)
            {
                // We only care about windows before any framework recognizes them, so that we have a
                // chance to synthesize ghosts before the adapter code runs.
                return false;
            }

            // The window class name is used both to choose the framework broker and in trace text;
            // without it the window cannot be classified, so false is returned.
            string controlClassName = Utilities.GetClassName(hwnd);
            if (string.IsNullOrEmpty(controlClassName))
            {
                ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Warning, methodId + " Unable to get class name for " + Utilities.HwndToString(hwnd));
                return false;
            }

            string controlDescription = Utilities.HwndToString(hwnd) + " [" + controlClassName + "]";
            ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Verbose, methodId + " " + controlDescription);

            // The framework broker is picked from the hwnd together with its class name, and its
            // own result is passed back to the caller.
            var frameworkBroker = mFrameworkBrokers.GetFrameworkBrokerForWindow(hwnd, controlClassName);

            if (frameworkBroker != null)
            {
                return frameworkBroker.WindowCreatedNotification(hwnd, beforeAdapter);
            }

            // Returns false when no framework broker claims the window.
            ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Error, methodId + ": Unable to find framework broker for " + controlDescription);

            return false;
        }

        /// <inheritdoc cref="CDotNetBroker.WindowDestroyedNotification(IntPtr)"/>
        public bool WindowDestroyedNotification(IntPtr hwnd)
        {
            string eventId = $"{ClassName}.{nameof(WindowDestroyedNotification)}";
            ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Info, $"{eventId}: hwnd={hwnd:X}");

            // There is only one framework broker (dynamic), so just get that one.
            DotNetUiFramework uiFramework = DotNetUiFramework.WinForms;
            // The hwnd plays no part in the lookup; the WinForms broker is always asked to handle
            // the destroyed window.
            IFrameworkBroker frameworkBroker = mFrameworkBrokers.GetFrameworkBroker(uiFramework);

            if (frameworkBroker != null)
            {
                return frameworkBroker.WindowDestroyedNotification(hwnd);
            }

            ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Error, $"Unable to find {nameof(IFrameworkBroker)} for {uiFramework}");

            return false;
        }

        /// <inheritdoc />
        public void MethodCalledNotification(DotNetUiFramework uiFramework, DotNetMethod method)
        {
            string translatorId = "BrokerMain.MethodCalledNotification";

            // Routing follows the framework given by the caller, not the method itself.
            var frameworkBroker = mFrameworkBrokers.GetFrameworkBroker(uiFramework);

            if (frameworkBroker != null)
            {
                frameworkBroker.MethodCalledNotification(uiFramework, method);
                return;
            }

            // With no return value, a missing framework broker is only traced and the notification
            // is dropped.
            ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Error, $"Unable to find {nameof(IFrameworkBroker)} for {uiFramework}");
        }

        #region IBroker<CVirtualBroker>

        /// <summary>
        /// Exposes the shared maps and managers through the broker interface; VirtualBroker returns
        /// this because BrokerMain is itself the CVirtualBroker.
        /// </summary>
        public IControlHwndMap ControlHwndMap => mControlHwndMap;
        public CVirtualBroker VirtualBroker => this;
        public ITranslatorManager TranslatorManager => mTranslatorManager;

        #region BaseBroker methods

        /// <inheritdoc />
        public bool IsTopLevelWindowTracked(IntPtr hwnd)
        {
            // mLock also guards mTopLevelHwndMap in GetInstanceFromHwnd; ContainsValue scans every
            // value.
            lock (mLock)
            {
                // Linear search is expensive for large number of tracked windows.
                // If performance becomes an issue, then create a reverse map.
                return mTopLevelHwndMap.ContainsValue(hwnd);
            }
        }

        /// <inheritdoc />
        public IpcUri GetUriFromObject(object o)
        {
            // Passing true gives an untracked object an id; that id is kept even when no
            // translator is found and IpcUri.Empty is returned.
            ulong objectId = GetIdFromObject(o, true);

            ulong processId = ProcessId;

            CVirtualControlTranslator translator = GetTranslator(o);

            if (translator != null)
            {
                ulong translatorId = GetTranslatorId(translator);

                // IpcUri parts are ordered process, broker, translator, object, the same order
                // GetThrowEvent and RemoveObject use.
                return new IpcUri(processId, BrokerId, translatorId, objectId);
            }

            return IpcUri.Empty;
        }

        /// <inheritdoc />
        public ulong GetIdFromObject(object o, bool addIfNotTracked)
        {
            // Zero is the result for an object that is not tracked when addIfNotTracked is false;
            // callers such as DereferenceControlObjects treat zero as no id.
            ulong objectId = 0;

            // When addIfNotTracked is false, ContainsObject gates the call, so GetObjectId is
            // reached only for objects already in the collection.
            if (addIfNotTracked || ContainsObject(o))
            {
                objectId = GetObjectId(o);
            }

            return objectId;
        }

        /// <summary>
        /// Fires a TorrovioIdChanged event to the client.
        /// </summary>
        /// <param name="control">The control object.</param>
        /// <param name="newTorrovioId">The new torrovio id.</param>
        public void ThrowTorrovioIdChangedEvent(object control, int newTorrovioId)
        {
            // The name must match the event interface registered for the object, since
            // GetThrowEvent looks the interface up by this string.
            const string eventName = "TorrovioIdChanged";

            string callingMethod = $"{ClassName}.{nameof(ThrowTorrovioIdChangedEvent)} {BrokerDescription}";

            try
            {
                // The single-argument overload only looks up existing objects, so an untracked
                // control yields its missing id and, through the hwnd check, no event.
                ulong objectId = this.GetIdFromObject(control);

                IntPtr hwnd = GetTopLevelHwndForObject(objectId);

                // Without a tracked top-level window, the event is dropped silently.
                if (hwnd == IntPtr.Zero)
                {
                    return;
                }

                IEventCollection eventCollection = mInvokeManagementService.EventCollection();

                // The event is also skipped when the invoke service has no event collection.
                if (eventCollection == null)
                {
                    return;
                }

                IThrowEvent throwEvent = GetThrowEvent(objectId, eventName);
                if (throwEvent != null)
                {
                    // The new id is the single argument of the raised event.
                    throwEvent.ThrowEvent(newTorrovioId);
                }
            }
            catch (Exception e)
            {
                // Any failure while raising the event is traced and swallowed, so callers never
                // see an exception from here.
                ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Error, callingMethod + ": Exception while attempting to raise " + eventName);
                ScoutInterop.TraceException(TraceSource.Broker, e);
            }
        }

        /// <inheritdoc />
        public bool GetPropertyValue(object o, string propertyName, out object propertyValue)
        {
            string callingMethod = $"{ClassName}.{nameof(GetPropertyValue)} {BrokerDescription}";

            propertyValue = null;

            // Go through all properties in the type
            IEnumerable<PropertyInfo> result = o.GetType().GetProperties(BindingFlags.Public |
                                                                          BindingFlags.NonPublic |
                                                                          BindingFlags.Instance |
                                                                          BindingFlags.FlattenHierarchy).Where(x => x.Name == propertyName);

            // The search covers public and non-public instance properties; private properties
            // declared on base classes are not returned by GetProperties, so those names report
            // false.
            if (result.Count() == 0)
            {
                return false;
            }

            // When several properties share the name, for example one hidden with new, the first
            // one reflection returns is used.
            PropertyInfo info = result.ElementAt(0);

            if (info == null)
            {
                return false;
            }

            try
            {
                // Passing null index arguments reads a plain property; getter exceptions and
                // indexed properties that need arguments land in the catch below.
                propertyValue = info.GetValue(o, null);
            }
            catch (Exception e)
            {
                ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Warning, $"{callingMethod}: Exception while getting property value for {o.GetType()}.{propertyName}");
                ScoutInterop.TraceException(TraceSource.Broker, e);
                return false;
            }

            // True means the getter ran, even when the value it returned is null.
            return true;
        }

        /// <inheritdoc />
        public IFrameworkBroker GetFrameworkBroker(DotNetUiFramework framework)
        {
            return mFrameworkBrokers.GetFrameworkBroker(framework);
        }

        #endregion // BaseBroker methods

        #region IObjectTranslator

        /// <inheritdoc />
        public override bool Supports(object o)
        {
            // Support and translator lookup are both delegated to the translator manager.
            return mTranslatorManager.Supports(o);
        }

        /// <inheritdoc />
        public override CVirtualControlTranslator GetTranslator(object o)
        {
            return mTranslatorManager.GetTranslator(o);
        }

        /// <inheritdoc />
        public override int GetTorrovioId(object o)
        {
            // Torrovio ids come from XrayMain, not from the object collection.
            return XrayMain.GetTorrovioId(o);
        }


        /// <inheritdoc />
        public override object GetObject(ObjectUri uri)
        {
            // Only the id part of the uri is used for the lookup.
            return GetObjectFromId(uri.Id);
        }


        /// <inheritdoc />
        public override ulong GetObjectId(object o)
        {
            // Through the object collection manager; the GetIdFromObject overload below only looks
            // up existing objects.
            return mObjectCollectionManager.GetObjectId(o);
        }


        /// <inheritdoc />
        public override object GetObjectFromId(ulong id)
        {
            return mObjectCollectionManager.GetObject(id);
        }


        /// <inheritdoc />
        public override ulong GetIdFromObject(object o)
        {
            return mObjectCollectionManager.GetIdFromExistingObject(o);
        }


        /// <inheritdoc />
        public override void RemoveObject(object o)
        {
            // This overload always sends the destroyed notification.
            RemoveObject(o, true);
        }


        /// <inheritdoc />
        public override void RemoveObject(object o, bool sendDestroyedNotification)
        {
            string callingMethod = $"{ClassName}.{nameof(RemoveObject)} {BrokerDescription}";

            // Objects not in the collection are ignored, which makes repeated removal harmless.
            if (ContainsObject(o))
            {
                // The id is read first because every later step keys on it, and the object
                // collection entry is removed last.
                ulong objectId = GetObjectId(o);

                // this has to happen before removing the object from the object collection
                bool untracked = mFrameworkBrokers.UntrackControl(o);

                // A control that no framework broker untracked is still removed; this is only
                // traced.
                if (!untracked)
                {
                    ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Warning, $"{callingMethod}: Object with id 0x{objectId} was not untracked by any framework brokers");
                }

                // Without a translator, the unsubscribe, the notification and the hwnd map cleanup
                // are all skipped, but the object still leaves the collection.
                CVirtualControlTranslator translator = GetTranslator(o);

                if (translator != null)
                {
                    // Events are unsubscribed before the destroyed notification goes out.
                    translator.UnSubscribeToEvents(o);
                    ulong translatorId = GetTranslatorId(translator);

                    IpcUri uri = new IpcUri(ProcessId, BrokerId, translatorId, objectId);

                    if (sendDestroyedNotification)
                    {
                        // If we were mapped, use the parent HWND mapping
                        IntPtr parentHwnd;
                        // A mapping made by AssociateControlWithHwnd takes priority over the
                        // top-level lookup.
                        if (mControlHwndMap.Contains(objectId))
                        {
                            parentHwnd = mControlHwndMap.GetHwnd(objectId);
                        }
                        else
                        {
                            // Else, the control should be a top-level control, check if we're tracking its parent
                            parentHwnd = GetTopLevelHwndForObject(objectId);
                        }

                        if (parentHwnd != IntPtr.Zero)
                        {
                            // The notification is addressed to the parent window found above.
                            SendControlDestroyedNotification(parentHwnd, uri);
                        }
                        else
                        {
                            ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Warning, $"{callingMethod}: Control with type {o.GetType()} and uri={uri} did not report a top level window.  Cannot send ControlDestroyed message");
                            // With no window to address, the control's translator map entry is
                            // removed directly instead.
                            RemoveControlFromTranslatorMap(uri);
                        }
                    }
                    else
                    {
                        // When no notification is wanted, only the translator map entry is
                        // cleared.
                        RemoveControlFromTranslatorMap(uri);
                    }

                    // Remove Hwnd mapping
                    if (mControlHwndMap.Contains(objectId))
                    {
                        // The hwnd mapping is dropped after the notification step has used it.
                        mControlHwndMap.Remove(objectId);
                        ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Verbose, $"{callingMethod}: Removed Form mapping for Control with type {o.GetType()} and uri={uri}.");
                    }
                    else
                    {
                        ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Warning, $"{callingMethod}: Control with type {o.GetType()} and uri={uri} did not have a Form mapping.");
                    }
                }

                // The final step; the earlier steps need the object still in the collection to
                // resolve its id and translator.
                mObjectCollectionManager.RemoveObject(o);
            }
        }

        /// <inheritdoc />
        public override void ReferenceObject(ulong controlId, ulong handle)
        {
            string callingMethod = $"{ClassName}.{nameof(ReferenceObject)} {BrokerDescription}";
            ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Verbose, $"{callingMethod}: ControlId=0x{controlId:X} Handle={Utilities.HwndToString(new IntPtr((int)handle))}");

            // Lock order is mControlToObjectRefMap first, then mObjectRefMap, in both
            // ReferenceObject and DereferenceObject; keeping that order in both prevents the two
            // from deadlocking each other.
            lock (mControlToObjectRefMap)
            {
                // A control's handle set is created on its first reference.
                if (!mControlToObjectRefMap.TryGetValue(controlId, out HashSet<ulong> controlObjectIds))
                {
                    controlObjectIds = new HashSet<ulong>();
                    mControlToObjectRefMap.Add(controlId, controlObjectIds);
                }

                // The set holds each handle once per control however often it is referenced; the
                // counts live in ObjectRefInfo.
                controlObjectIds.Add(handle);

                ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Verbose, $"{callingMethod}: Add ObjectRef for ControlId=0x{controlId:X} Handle={Utilities.HwndToString(new IntPtr((int)handle))} {nameof(controlObjectIds)}.Count={controlObjectIds.Count}");

                // If you need to modify both dictionaries, lock that dictionary as well.
                lock (mObjectRefMap)
                {
                    if (!mObjectRefMap.TryGetValue(handle, out ObjectRefInfo objectRef))
                    {
                        // The first reference to a handle from any control creates its
                        // ObjectRefInfo.
                        objectRef = new ObjectRefInfo(handle);
                        mObjectRefMap.Add(handle, objectRef);
                    }

                    // Keeping track of control id helps when we have multiple controls using the same object
                    ulong referenceCount = objectRef.AddReference(controlId);
                    ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Verbose, $"{callingMethod}: ReferenceCount incremented.  refCount={referenceCount} ControlId=0x{controlId:X} Handle={Utilities.HwndToString(new IntPtr((int)handle))}");
                }
            }
        }

        /// <inheritdoc />
        public override void DereferenceObject(ulong controlId, ulong handle)
        {
            string callingMethod = $"{ClassName}.{nameof(DereferenceObject)} {BrokerDescription}";
            ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Verbose, $"{callingMethod}: ControlId=0x{controlId:X} Handle={Utilities.HwndToString(new IntPtr((int)handle))}");

            // Same lock order as ReferenceObject.
            lock (mControlToObjectRefMap)
            {
                // Both flags start false, so an unknown handle is still dropped from the control's
                // set, while nothing is removed from mObjectRefMap.
                bool stillReferencedByControl = false;
                bool noLongerReferenced = false;

                // If you need to modify both dictionaries, lock that dictionary as well.
                lock (mObjectRefMap)
                {
                    if (mObjectRefMap.TryGetValue(handle, out ObjectRefInfo objectRef))
                    {
                        // Keep track of controlId so only this control's reference is removed
                        ulong referenceCount = objectRef.RemoveReference(controlId);

                        // Continuing the example, after A's first dereference A still counts once
                        // for H, so H stays in A's set; after the second, A's count is zero and H
                        // leaves A's set.
                        stillReferencedByControl = (objectRef.GetReferenceCount(controlId)) != 0;

                        // H stays referenced while B still holds it; only after B also lets go
                        // does IsReferenced become false.
                        noLongerReferenced = !objectRef.IsReferenced;

                        ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Verbose, $"{callingMethod}: ReferenceCount decremented refCount={referenceCount} ControlId=0x{controlId:X} Handle={Utilities.HwndToString(new IntPtr((int)handle))}");
                    }
                }

                if (!stillReferencedByControl
                    && mControlToObjectRefMap.TryGetValue(controlId, out HashSet<ulong> controlObjectIds))
                {
                    controlObjectIds.Remove(handle);

                    ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Verbose, $"{callingMethod}: Object no longer referenced by control.  "
                                                                            + $"ControlId=0x{controlId:X} Handle={Utilities.HwndToString(new IntPtr((int)handle))} {nameof(controlObjectIds)}.Count={controlObjectIds.Count}");
                }

                // The handle doubles as an object id in the collection, which is why it is looked
                // up with GetObjectFromId.
                if (noLongerReferenced)
                {
                    // The ref entry is removed before the object, so the handle is never counted
                    // again.
                    mObjectRefMap.Remove(handle);

                    object obj = GetObjectFromId(handle);

                    if (obj != null)
                    {
                        // Do not allow brokers to destroy UI controls; they are owned by the application.
                        if (IsUiControl(obj))
                        {
                            ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Info, $"{callingMethod}: Not destroying UI control: {obj}");
                        }
                        else
                        {
                            // The single-argument RemoveObject also sends the destroyed
                            // notification.
                            RemoveObject(obj);
                        }

                        ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Verbose, $"{callingMethod}: Object no longer referenced by any control. "
                                                                                + $"Removed from {nameof(mObjectRefMap)}. {nameof(mObjectRefMap)}.Count={mObjectRefMap.Count} "
                                                                                + $"ControlId=0x{controlId:X} Handle={Utilities.HwndToString(new IntPtr((int)handle))}");
                    }
                    else
                    {
                        // The ref entry is still removed when the object has already left the
                        // collection.
                        ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Warning, $"{callingMethod}: Object already cleaned up. Handle=" + Utilities.HwndToString(new IntPtr((int)handle)));
                    }
                }
            }
        }

        /// <inheritdoc />
        public override void DereferenceControlObjects(object control)
        {
            string callingMethod = $"{ClassName}.{nameof(DereferenceControlObjects)} {BrokerDescription}";

            // The id is looked up only for an existing object; an untracked control yields zero.
            ulong controlId = GetIdFromObject(control);

            ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Verbose, $"{callingMethod}: ControlId=0x{controlId:X}");

            // controlId is unsigned, so this returns only for zero.
            if (controlId <= 0)
            {
                return;
            }

            // DereferenceObject takes this same lock again on this thread, which C# lock allows
            // because it is reentrant.
            lock (mControlToObjectRefMap)
            {
                if (mControlToObjectRefMap.TryGetValue(controlId, out HashSet<ulong> controlObjectIds))
                {
                    // Iterates over a copy because DereferenceObject removes handles from this set
                    // during the loop, and changing a HashSet while enumerating it throws.
                    foreach (ulong handle in controlObjectIds.ToList())
                    {
                        // This will call RemoveObject if it's the last reference.
                        DereferenceObject(controlId, handle);
                    }

                    // The control's entry is dropped once each of its handles has been
                    // dereferenced a single time.
                    mControlToObjectRefMap.Remove(controlId);

                    ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Verbose, $"{callingMethod}: Removed from {nameof(mControlToObjectRefMap)}. {nameof(mControlToObjectRefMap)}.Count={mControlToObjectRefMap.Count} ControlId=0x{controlId:X}");
                }
            }
        }

        /// <inheritdoc />
        public override string GetDotNetAsyncMethod(string translatorName)
        {
            // Always returns an empty string, since this broker does not support that
            // configuration.
            ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Warning, "GetDotNetAsyncMethod: AdvancedConfig not supported with Xray");

            return string.Empty;
        }

        /// <inheritdoc />
        public override IntPtr GetTopLevelHwndForObject(ulong objectId)
        {
            // Top-level window lookup is delegated to the framework brokers.
            return mFrameworkBrokers.GetTopLevelHwndForObject(objectId);
        }

        #endregion

        #region ICVirtualBroker

        /// <inheritdoc />
        public override string GetAncestorTypeNames(ref ObjectUri uri, string typeName)
        {
            string callingMethod = $"{ClassName}.{nameof(GetAncestorTypeNames)} {BrokerDescription}";

            // If no type name, return true, that we support reflection.
            if (string.IsNullOrEmpty(typeName))
            {
                // An empty type name works as a probe and returns the reflection-supported marker
                // instead of a list.
                return ExpressContainerConsts.REFLECTION_SUPPORTED;
            }

            ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Verbose, $"{callingMethod}: ObjectUri={uri} typeName={typeName}");

            List<string> ancestorTypeNames = new List<string>();

            // When the type cannot be resolved, the list stays empty and the result is an empty
            // JSON array.
            Type type = BaseDotNetTranslator.ResolveType(typeName, false);

            if (type != null)
            {
                // Only ancestors are added, not the type itself; for C derived from B derived from
                // object, the list holds B then System.Object, and the loop stops at System.Object
                // because its base type is null.
                while (type.BaseType != null)
                {
                    ancestorTypeNames.Add(type.BaseType.GetTypeResolutionFriendlyName());

                    type = type.BaseType;
                }
            }

            // The ancestor names are returned as a JSON array of strings, nearest ancestor first.
            return JsonConvert.SerializeObject(ancestorTypeNames);
        }

        /// <inheritdoc />
        public override void XrayApplyChangeSet(ref ObjectUri o, string serializedChangeSet)
        {
            // The change set arrives as JSON and is deserialized before any ghost is touched.
            XrayChangeSet xrayChangeSet = JsonConvert.DeserializeObject<XrayChangeSet>(serializedChangeSet);

            // Framework services come from the parent of the first ghost found, whether it appears
            // in the removals or in the changes; they stay null when no ghost is found.
            IFrameworkServices frameworkServices = null;

            // Removals are applied before attribute changes.
            foreach (int torrovioId in xrayChangeSet.RemovedGhostTorrovioIds)
            {
                Ghost ghost = GhostList.GetGhost(torrovioId);
                if (ghost != null)
                {
                    if (frameworkServices == null)
                    {
                        frameworkServices = ghost.Parent?.FrameworkServices;
                    }

                    GhostList.RemoveGhost(ghost, true);
                }
            }

            // For each changed ghost the listed attributes are removed and its parent's type is
            // marked dirty.
            foreach (GhostChange ghostChange in xrayChangeSet.GhostChanges)
            {
                Ghost ghost = GhostList.GetGhost(ghostChange.TorrovioId);
                if (ghost != null)
                {
                    if (frameworkServices == null)
                    {
                        frameworkServices = ghost.Parent?.FrameworkServices;
                    }

                    ghost.RemoveAttributes(ghostChange.AttributeNamesToRemove);

                    if (ghost.Parent != null)
                    {
                        ControlIdentificationEngine.AddDirtyType(ghost.Parent, ghost.Parent.SupportedTypeName);
                    }
                }
            }

            // The type attribute dictionary is reloaded only on request, and the callback then
            // updates the dirty types marked above.
            if (xrayChangeSet.ReloadTad)
            {
                var loader = new LayeredFileDataLoader<TypeAttributeDictionary>(XrayMain.XrayMaster.XrayContentService);
                UnifiedTypeAttributeDictionary.ReloadFrameworkTad(
                    frameworkServices,
                    loader,
                    XrayMain.XrayMaster.TypeAttributeDictionaryFile,
                    () => ControlIdentificationEngine.UpdateDirtyTypes(frameworkServices));
            }

            // The ghost database is saved after every change set, including one that changed
            // nothing.
            XrayMain.SaveGhostDatabase();
        }

        /// <inheritdoc />
        public override string XrayGetStatistics(ref ObjectUri o)
        {
            Statistics stats = XrayMain.Statistics;

            // Statistics are returned as JSON.
            return JsonConvert.SerializeObject(stats);
        }

        /// <inheritdoc />
        public override string XrayGetMasterFileName(ref ObjectUri o)
        {
            // Null when no Xray master is loaded.
            return XrayMain.XrayMaster?.FileName;
        }

        /// <inheritdoc />
        public override bool XrayGetEnabled(ref ObjectUri o)
        {
            return XrayConfig.Enabled;
        }

        /// <inheritdoc />
        public override void XraySaveDatabase(ref ObjectUri o)
        {
            XrayMain.SaveGhostDatabase();
        }

        /// <inheritdoc />
        public override void XraySaveDatabaseWithChecksum(ref ObjectUri o, string adapterId, string checksum)
        {
            XrayMain.SaveGhostDatabase(adapterId, checksum);
        }

        /// <inheritdoc />
        public override void RaiseXrayEvent(string eventType, string eventDetails, string eventLevel)
        {
            // Raised as an event named XrayEvent carrying type, details and level.
            ThrowEvent("XrayEvent", eventType, eventDetails, eventLevel);
        }

        /// <inheritdoc />
        public override int XrayGetFormTorrovioId(ref ObjectUri o, int hwnd)
        {
            // The hwnd is matched against the top-level window map.
            object obj = GetInstanceFromHwnd(hwnd);

            if (obj != null)
            {
                return XrayMain.GetTorrovioId(obj);
            }

            // InvalidId when no tracked top-level object has this window.
            return TorrovioIdGenerator.InvalidId;
        }

        /// <inheritdoc />
        public override string XrayGetGuid(ref ObjectUri o)
        {
            return XrayMain.XrayMaster?.XrayGuid ?? string.Empty;
        }

        /// <inheritdoc />
        public override bool XrayIsClone(ref ObjectUri o)
        {
            // Stays false when either the object or its ghost is missing.
            bool isClone = false;

            object obj = GetObjectFromId(o.Id);

            if (obj != null)
            {
                Ghost ghost = XrayMain.GetGhost(obj);
                if (ghost != null)
                {
                    isClone = ghost.IsClone;
                }
            }

            return isClone;
        }

        /// <inheritdoc />
        public override void XraySetTimeLastMatched(ref ObjectUri o, string timeLastMatched)
        {
            object obj = GetObjectFromId(o.Id);

            if (obj != null)
            {
                Ghost ghost = XrayMain.GetGhost(obj);
                if (ghost != null)
                {
                    // The timestamp is stored exactly as received, with no parsing.
                    ghost.LatestMatchTimestamp = timeLastMatched;
                }
            }
        }

        /// <inheritdoc />
        /// <remarks>
        /// This method associates the Control with the top-level Form from which the control was seen.
        /// </remarks>
        public override void AssociateControlWithHwnd(IpcUri uri, IntPtr parentHwnd)
        {
            string callingMethod = $"{ClassName}.{nameof(AssociateControlWithHwnd)} {BrokerDescription}";

            // Both branches differ only in trace level; AddOrUpdate below always overwrites an
            // existing mapping.
            if (!mControlHwndMap.Contains(uri.ObjectId))
            {
                ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Verbose, $"{callingMethod}: Mapping control uri={uri} to parent {Utilities.HwndToString(parentHwnd)}");
            }
            else
            {
                ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Info, $"{callingMethod}: Control uri={uri} already mapped to parent {Utilities.HwndToString(parentHwnd)}. Updating the mapping");
            }

            // Keyed by object id; RemoveObject reads this mapping to address the destroyed
            // notification and then removes it.
            mControlHwndMap.AddOrUpdate(uri.ObjectId, parentHwnd);
        }

        #endregion // ICVirtualBroker

        #endregion // IBroker<CVirtualBroker>

        #region Methods

        /// <summary>
        /// Checks to see if the input object is a C# UI Control.  If you are targeting a different framework,
        /// then this method needs to be updated.
        /// </summary>
        /// <param name="obj">The object to check</param>
        /// <returns>Is the object a known C# UI Control?</returns>
        private bool IsUiControl(object obj)
        {
            // A null object is never treated as a UI control.
            if (obj == null)
            {
                return false;
            }

            var objectType = obj.GetType();

            // WinForms:  System.Windows.Forms.Control
            var winFormsBaseType = TryGetType("System.Windows.Forms.Control", "System.Windows.Forms");
            // IsAssignableFrom also matches subclasses; if the WinForms assembly is not loaded,
            // the type is null and nothing counts as a WinForms control.
            if (winFormsBaseType != null && winFormsBaseType.IsAssignableFrom(objectType))
            {
                return true;
            }

            // WPF: System.Windows.DependencyObject
            var wpfBaseType = TryGetType("System.Windows.DependencyObject", "WindowsBase");
            // The WPF check works the same way, against DependencyObject from WindowsBase.
            if (wpfBaseType != null && wpfBaseType.IsAssignableFrom(objectType))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Tries to get a <see cref="Type"/> from the first loaded assembly with the specified assembly name.
        /// </summary>
        /// <param name="typeName">The name of the type to get.</param>
        /// <param name="assemblyName">The name of the assembly that contains the type.</param>
        /// <returns>The type found or <see langword="null"/> if the type could not be found in an assembly with the specified name.</returns>
        private Type TryGetType(string typeName, string assemblyName)
        {
            // Empty arguments are rejected with an exception rather than a null result.
            if (string.IsNullOrEmpty(typeName) || string.IsNullOrEmpty(assemblyName))
            {
                throw new ArgumentException($"{nameof(BrokerMain)}.{nameof(TryGetType)}: Invalid arg");
            }

            // Get the first assembly matching the assembly name, if found.
            var assembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetName().Name.Equals(assemblyName, StringComparison.OrdinalIgnoreCase));
            // Only assemblies already loaded are searched, matched by simple name without regard
            // to case; nothing is loaded here, so an absent assembly gives null.
            if (assembly == null)
            {
                return null;
            }

            // Get the type in the assembly using the type name, throwOnError is false.
            return assembly.GetType(typeName);
        }

        /// <summary>
        /// Find an instance in the top-level instance list using hwnd.
        /// </summary>
        private object GetInstanceFromHwnd(int hwnd)
        {
            // Linear scan under mLock; the first entry whose window, truncated to int, equals hwnd
            // wins.
            lock (mLock)
            {
                foreach (var entry in mTopLevelHwndMap)
                {
                    if ((int)entry.Value == hwnd)
                    {
                        return GetObjectFromId(entry.Key);
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Returns a formatted string describing the broker.
        /// Useful for debugging.
        /// </summary>
        private string BrokerDescription => $"(B={BrokerId})";

        /// <summary>
        /// Builds the object collection manager, runs the base initialization, then applies DPI
        /// awareness if configured.
        /// </summary>
        private void SetupVirtualBroker(int hResponseWindow, long pfnRegisterHandler, string iniPath)
        {
            string callingMethod = $"{ClassName}.{nameof(SetupVirtualBroker)} {BrokerDescription}";

            // mInitialized comes from the base class; once set, the whole setup is skipped.
            if (mInitialized)
            {
                return;
            }

            // The manager is created with the broker id and must exist before the base Initialize
            // receives it.
            mObjectCollectionManager = new ObjectCollectionManager(BrokerId);
            base.Initialize(hResponseWindow, pfnRegisterHandler, iniPath, mObjectCollectionManager);

            // Try setting Dpi Awareness if AdvanceConfiguration is available
            if (global::Translators.DotNet.Common.AdvancedConfigurationHelper.GetAdvancedConfigJson(mResponseWindow, out string json))
            {
                // DPI awareness is applied only when the advanced configuration JSON can be read
                // through the response window.
                SetupDpiAwareness(json);
            }

            ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Info, $"{callingMethod}: AppDomain: FriendlyName: {AppDomain.CurrentDomain.FriendlyName}, "
                                                                       + $"Id: {AppDomain.CurrentDomain.Id}, IsDefault: {AppDomain.CurrentDomain.IsDefaultAppDomain()}, "
                                                                       + $"Response Window: {base.HwndToString(new IntPtr(hResponseWindow))}");
        }

        /// <summary>
        /// Apply the AdvancedConfiguration and set the Process-scope DPI_awareness for the client.
        /// Uses <see cref="Translators.DotNet.Common.AdvancedConfigurationHelper"/> to read the DpiAwareness value
        /// from the AdvancedConfiguration.  If it's available, call the Windows API <see cref="SetProcessDpiAwareness(int)"/>
        /// to set the DPI_awareness for the process.
        /// </summary>
        /// <remarks>DPI_awareness is configured at the Process level, so this has to happen before the
        /// process sets it itself.</remarks>
        /// <param name="json">The AdvancedConfiguration json.</param>
        private void SetupDpiAwareness(string json)
        {
            // A missing or non-integer DpiAwareness value skips the call entirely.
            if (!global::Translators.DotNet.Common.AdvancedConfigurationHelper.ParseIntConfiguration(
                    json, DPI_AWARENESS_KEY, out int dpiAwareness))
            {
                ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Info,
                $"{nameof(BrokerMain)}.{nameof(SetupDpiAwareness)}: AdvancedConfiguration did not have a value for DpiAwareness, skipping call to set dpi awareness.");
                return;
            }

            try
            {
                // The configured integer is passed to the API unchanged.
                var result = SetProcessDpiAwareness(dpiAwareness);

                // A nonzero HRESULT is only traced; startup continues either way.
                if (result != 0)
                {
                    ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Warning,
                        $"{ClassName}.{nameof(SetupDpiAwareness)}: Setting the DpiAwareness may have failed; see result for more info, HRESULT={result}");
                }
            }
            catch (Exception e)
            {
                // Exceptions from the P/Invoke, such as a missing shcore.dll, are traced and not
                // rethrown.
                ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Error,
                    $"{nameof(BrokerMain)}.{nameof(SetupDpiAwareness)}: Exception while trying to set the DpiAwareness for the process.");
                ScoutInterop.TraceException(TraceSource.Broker, e);
            }
        }

        #region Events

        /// <summary>
        /// Builds the object's IpcUri with its translator id and asks the event collection for an
        /// event interface by name.
        /// </summary>
        private IThrowEvent GetThrowEvent(ulong objectId, string eventName)
        {
            ulong brokerId = BrokerId;
            ulong processId = ProcessId;
            ulong translatorId = GetTranslatorIdForObject(objectId);

            IpcUri uri = new IpcUri(processId, brokerId, translatorId, objectId);

            IThrowEvent throwEvent = null;

            // Returns null when no invoke management service exists.
            if (mInvokeManagementService == null)
            {
                return throwEvent;
            }

            IEventCollection eventCollection = mInvokeManagementService.EventCollection();

            if (eventCollection != null)
            {
                // An interface that is not an IThrowEvent also leaves the result null.
                if (eventCollection.GetEventInterface(uri, eventName) is IThrowEvent throwEventInterface)
                    throwEvent = throwEventInterface;
            }

            return throwEvent;
        }

        #endregion // Events

        /// <summary>
        /// The argument is not used; every framework broker creation triggers a full translator
        /// load.
        /// </summary>
        private void OnFrameworkBrokerCreated(IFrameworkBroker frameworkBroker)
        {
            mTranslatorManager.LoadTranslators();
        }

        #region Express support

        /// <summary>
        /// error starts true and turns false only after the conversion succeeds.
        /// </summary>
        private T ReadAdapterProperty<T>(AdapterRequestMessage.ItemName itemName, out bool error)
        {
            const string callingMethod = ClassName + ".ReadAdapterProperty";
            error = true;

            // Sends the request through the response window and gets back a shared memory handle,
            // or zero on failure.
            IntPtr hSharedMemory = AdapterMessageHelper.SendAdapterRequest(AdapterRequestMessage.RequestType.AdapterProperty, itemName, mResponseWindow);

            if (hSharedMemory == IntPtr.Zero)
            {
                ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Error, $"{callingMethod}: AdapterRequestMessage did not return a SharedMemory handle for Adapter Property: {itemName}");
                return default;
            }

            // The using block disposes the shared memory once the value has been read.
            using (var sharedMemory = new Memory.SharedMemory(hSharedMemory, true))
            {
                string valueString = sharedMemory.ReadStringUnicode();

                // For example, with T as int, the string "42" becomes 42; text that cannot be
                // converted throws, and the exception leaves the method with error still true.
                T valueResult = (T)Convert.ChangeType(valueString, typeof(T));
                error = false;

                return valueResult;
            }
        }

        private void SetupExpressNativeTypes()
        {
            const string callingMethod = ClassName + ".SetupExpressNativeTypes";

            // The newline-separated list of type names is read as an adapter property.
            string expressTypes = ReadAdapterProperty<string>(AdapterRequestMessage.ItemName.ExpressNativeTypes, out bool error);

            if (error)
            {
                ScoutInterop.Trace(TraceSource.Broker, TraceLevel.Error, $"{callingMethod}: Error reading ExpressNativeTypes");
                return;
            }

            // The list is cleared only after a successful read, so a failed read keeps the
            // previous contents.
            mExpressNativeTypes.Clear();

            // Splits on each newline character separately, so "A\r\nB" gives "A", "" and "B"; the
            // empty piece is skipped below.
            string[] typeNames = expressTypes.Split(Environment.NewLine.ToCharArray());
            foreach (string typeName in typeNames)
            {
                // Surrounding whitespace is trimmed, and blank entries are skipped.
                string trimmedTypeName = typeName.Trim();
                if (string.IsNullOrEmpty(trimmedTypeName))
                {
                    continue;
                }

                mExpressNativeTypes.Add(trimmedTypeName);
            }
        }

        #endregion

        #endregion // Methods
    }
}
