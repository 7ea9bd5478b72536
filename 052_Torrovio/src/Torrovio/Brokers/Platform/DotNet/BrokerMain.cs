/*
 * Acts as the .NET broker for one AppDomain. It is a lazily created singleton that passes native
 * window notifications and method notifications on to framework brokers, picked by window class or
 * by UI framework. It gives managed objects ids and IPC URIs through an object collection manager.
 * When a control references other objects by id, two lock-guarded maps count those references per
 * control, so an object leaves the collection once no control holds it, unless it is a WinForms or
 * WPF object. It also serves Xray requests on ghosts, the type attribute dictionary and the ghost
 * database. GetBroker must run before Instance is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using RaltaRix.Translators;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Utils.Extensions;
using Torrovio.Interop;
using Torrovio.Memory;
using Torrovio.Remoting;
using Torrovio.Remoting.ExpressTranslators;
using Torrovio.Xray;
using Torrovio.Xray.DataLoaders;
using Torrovio.Xray.DotNet;
using Translators.DotNet.Common;

namespace Torrovio.Brokers.Platform.DotNet
{
    /// <summary>
    /// Combines the virtual broker base with the platform broker and framework-event roles. Object
    /// ids, URIs and translators come from the base class, its collection manager and the
    /// translator manager.
    /// </summary>
    public class BrokerMain : CVirtualBroker, IPlatformBroker, IFrameworkEvents
    {
        /// <summary>
        /// Native Windows call that takes a process DPI awareness level and returns an HRESULT as a
        /// uint, where 0 means S_OK. Only SetupDpiAwareness calls it.
        /// </summary>
        [DllImport("shcore.dll")]
        public static extern uint SetProcessDpiAwareness(int dpiAwareness);

        #region Static Methods

        /// <summary>
        /// Only the first call uses its arguments; every later call returns the existing broker
        /// unchanged, whatever arguments it passes.
        /// </summary>
        public static IFrameworkEvents GetBroker(int hResponseWindow, long pfnRegisterHandler, string iniPath)
        {
            lock (sLock)
            {
                if (sInstance == null)
                {
                    // sInstance is assigned before Initialize runs. Monitor locks are re-entrant,
                    // so a GetBroker call made on the same thread during Initialize gets this
                    // broker back instead of building a second one.
                    var broker = new BrokerMain(hResponseWindow, pfnRegisterHandler, iniPath);
                    sInstance = broker;
                    broker.Initialize();
                }

                return sInstance;
            }
        }

        /// <summary>
        /// Throws InvalidOperationException until GetBroker has created the broker. It never
        /// creates one itself.
        /// </summary>
        public static IPlatformBroker Instance
        {
            get
            {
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

        #endregion

        #region Constructor

        /// <summary>
        /// The order matters. BrokerId must be set first because BrokerDescription and the
        /// ObjectCollectionManager created in SetupVirtualBroker both read it. The translator
        /// manager needs the base setup to be done. The FrameworkBrokerCreated handler is attached
        /// here so it is in place before Initialize creates any framework brokers.
        /// </summary>
        private BrokerMain(int hResponseWindow, long pfnRegisterHandler, string iniPath)
        {
            // BrokerId is the AppDomain id, so URIs built by this broker name the AppDomain the
            // object lives in.
            BrokerId = (ulong)AppDomain.CurrentDomain.Id;
            ProfilerInterop.Initialize(iniPath);
            SharedMemoryInterop.Initialize(iniPath);
            SetupVirtualBroker(hResponseWindow, pfnRegisterHandler, iniPath);
            mTranslatorManager = new TranslatorManager(this);
            mFrameworkBrokers.FrameworkBrokerCreated += new FrameworkBrokers.FrameworkBrokerCreatedDelegate(OnFrameworkBrokerCreated);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates the framework brokers. Each creation fires FrameworkBrokerCreated, which reloads
        /// the translators through OnFrameworkBrokerCreated.
        /// </summary>
        internal void Initialize()
        {
            mFrameworkBrokers.Initialize(this);
        }

        /// <summary>
        /// Handles only the notification sent before the adapter (beforeAdapter true); the later
        /// notification always returns false. The result is whatever the framework broker matched
        /// by window class returns, or false when the class name is unreadable or no broker
        /// matches.
        /// </summary>
        public bool WindowCreatedNotification(IntPtr hwnd, bool beforeAdapter)
        {
            const string METHOD = "BrokerMain.WindowCreatedNotification";

            if (!beforeAdapter)
            {
                return false;
            }

            var className = Utilities.GetClassName(hwnd);
            if (string.IsNullOrEmpty(className))
            {
                ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceWarning,
                        METHOD + " Unable to get class name for " + Utilities.HwndToString(hwnd));
                return false;
            }

            var hwndInfo = Utilities.HwndToString(hwnd) + " [" + className + "]";
            ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceLow, METHOD + " " + hwndInfo);
            var frameworkBroker = mFrameworkBrokers.GetFrameworkBrokerForWindow(hwnd, className);
            if (frameworkBroker != null)
            {
                return frameworkBroker.WindowCreatedNotification(hwnd, beforeAdapter);
            }

            ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceHighest,
                    METHOD + ": Unable to find framework broker for " + hwndInfo);

            return false;
        }

        public bool WindowDestroyedNotification(IntPtr hwnd)
        {
            const string METHOD = "BrokerMain.WindowDestroyedNotification";

            ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceMedium,
                string.Format("{0}: hwnd={1:X}", METHOD, hwnd));

            // Always use the WinForms broker
            var frameworkType = DotNetUiFramework.PureWinForms;
            // The destroyed window's class is not looked up here, so only the PureWinForms broker
            // receives destroy notifications through this method. If that broker does not exist,
            // the result is false.
            var frameworkBroker = mFrameworkBrokers.GetFrameworkBroker(frameworkType);
            if (frameworkBroker != null)
            {
                return frameworkBroker.WindowDestroyedNotification(hwnd);
            }

            ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceHighest,
                string.Format("Unable to find {0} for {1}", nameof(IFrameworkBroker), frameworkType));
            return false;
        }

        /// <summary>
        /// Hands the call to the broker registered for uiFramework. If none is registered, the call
        /// is only traced and dropped.
        /// </summary>
        public void MethodCalledNotification(DotNetUiFramework uiFramework, DotNetMethod method)
        {
            const string METHOD = "BrokerMain.MethodCalledNotification";

            var frameworkBroker = mFrameworkBrokers.GetFrameworkBroker(uiFramework);
            if (frameworkBroker != null)
            {
                frameworkBroker.MethodCalledNotification(uiFramework, method);
                return;
            }
            ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceHighest,
                string.Format("Unable to find {0} for {1}", nameof(IFrameworkBroker), uiFramework));
        }

        public IControlHwndMap ControlHwndMap => mControlHwndMap;

        #endregion

        #region Public Properties

        public CVirtualBroker VirtualBroker => this;

        public ITranslatorManager TranslatorManager => mTranslatorManager;

        #endregion

        #region IPlatformBroker Interface

        /// <summary>
        /// Searches the values of the top-level map, which hold window handles, under mLock. The
        /// cost grows with the number of tracked windows.
        /// </summary>
        public bool IsTopLevelWindowTracked(IntPtr hwnd)
        {
            lock (mLock)
            {
                return mTopLevelHwndMap.ContainsValue(hwnd);
            }
        }

        /// <summary>
        /// addIfNotTracked is true, so the object gets an id even when it has no translator. In
        /// that case the method still returns IpcUri.Empty.
        /// </summary>
        public IpcUri GetUriFromObject(object o)
        {
            var id = GetIdFromObject(o, true);
            var processId = ProcessId;
            var translator = GetTranslator(o);
            if (translator != null)
            {
                var translatorId = GetTranslatorId(translator);
                return new IpcUri(processId, BrokerId, translatorId, id);
            }
            return IpcUri.Empty;
        }

        /// <summary>
        /// Returns 0 for an object that is not tracked when adding is not allowed. Callers such as
        /// DereferenceControlObjects treat 0 as "not tracked".
        /// </summary>
        public ulong GetIdFromObject(object o, bool addIfNotTracked)
        {
            ulong id = 0;
            if (addIfNotTracked || ContainsObject(o))
            {
                id = GetObjectId(o);
            }
            return id;
        }

        /// <summary>
        /// The event is raised only when the control is already tracked and has a top-level window.
        /// Any exception is traced and swallowed, so callers never see it.
        /// </summary>
        public void ThrowTorrovioIdChangedEvent(object control, int newTorrovioId)
        {
            var METHOD = "BrokerMain.ThrowTorrovioIdChangedEvent " + BrokerDescription;
            const string EventName = "TorrovioIdChanged";

            try
            {
                // The single-argument overload only looks up existing objects. An untracked
                // control gets id 0, which has no top-level window, so no event is raised.
                var controlId = GetIdFromObject(control);

                if (GetTopLevelHwndForObject(controlId) != IntPtr.Zero)
                {
                    // only create event collection if we are going to throw the event
                    var eventCollection = mInvokeManagementService.EventCollection();
                    if (eventCollection != null)
                    {
                        var thrower = GetThrowEvent(controlId, EventName);
                        thrower?.ThrowEvent(newTorrovioId);
                    }
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceHighest,
                        METHOD + ": Exception while attempting to raise " + EventName);
                ScoutInterop.TraceException(TraceSource.eRoutingTarget6, ex);
            }
        }

        /// <summary>
        /// Reads a property by name through reflection, public or not. It returns false when the
        /// property does not exist or the getter throws, and propertyValue stays null in that case.
        /// A null o throws outside the try block.
        /// </summary>
        public bool GetPropertyValue(object o, string propertyName, out object propertyValue)
        {
            var METHOD = "BrokerMain.GetPropertyValue " + BrokerDescription;

            propertyValue = null;
            // Properties are filtered by name from GetProperties instead of calling
            // GetProperty(name). GetProperty throws an AmbiguousMatchException when a derived
            // class hides a property of the same name; here the first match reflection returns is
            // used.
            var adapterPropertyInfos = 
                from x in o.GetType().GetProperties(
                            BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy)
                where x.Name == propertyName
                select x;

            if (adapterPropertyInfos.Count() == 0)
            {
               return false;
            }

            var adapterPropertyInfo = adapterPropertyInfos.ElementAt(0);
            if (adapterPropertyInfo == null)
            {
               return false;
            }
            try
            {
               // An indexer found under this name throws here because no index arguments are
               // passed. The exception is caught and the method returns false.
               propertyValue = adapterPropertyInfo.GetValue(o, null);
            }
            catch (Exception ex)
            {
                ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceWarning,
                    string.Format("{0}: Exception while getting property value for {1}.{2}", METHOD, o.GetType(), propertyName));
                ScoutInterop.TraceException(TraceSource.eRoutingTarget6, ex);
	            return false;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Lets callers reach a framework broker directly; the result is null when no broker is
        /// registered for that framework.
        /// </summary>
        public IFrameworkBroker GetFrameworkBroker(DotNetUiFramework framework)
        {
            return mFrameworkBrokers.GetFrameworkBroker(framework);
        }

        #region CVirtualBroker Abstract Methods

        /// <summary>
        /// Support and translator lookup are both answered by the translator manager, which is
        /// reloaded each time a framework broker is created.
        /// </summary>
        public override bool Supports(object o)
        {
            return mTranslatorManager.Supports(o);
        }

        public override CVirtualControlTranslator GetTranslator(object o)
        {
            return mTranslatorManager.GetTranslator(o);
        }

        public override int GetTorrovioId(object o)
        {
            return XrayMain.GetTorrovioId(o);
        }

        #region Object Collection

        /// <summary>
        /// Only the Id part of the URI is used; process, broker and translator parts are not
        /// checked.
        /// </summary>
        public override object GetObject(RaltaRix.Virtual.Interfaces.ObjectUri uri)
        {
            return GetObjectFromId(uri.Id);
        }

        /// <summary>
        /// This is the call GetIdFromObject(o, true) uses when it may add an object.
        /// GetIdFromObject(o), further down, only looks up objects that are already in the
        /// collection.
        /// </summary>
        public override ulong GetObjectId(object o)
        {
            return mObjectCollectionManager.GetObjectId(o);
        }

        public override object GetObjectFromId(ulong id)
        {
            return mObjectCollectionManager.GetObject(id);
        }

        public override ulong GetIdFromObject(object o)
        {
            return mObjectCollectionManager.GetIdFromExistingObject(o);
        }

        public override void RemoveObject(object o)
        {
            RemoveObject(o, true);
        }

        /// <summary>
        /// The steps run in a fixed order: untrack from the framework brokers, unsubscribe the
        /// translator, notify or clear the translator map, drop the hwnd mapping, and only then
        /// remove the object from the collection. The id and the top-level window lookups must
        /// still resolve while the URI and the notification are built.
        /// </summary>
        public override void RemoveObject(object o, bool sendDestroyedNotification)
        {
            var METHOD = "BrokerMain.RemoveObject " + BrokerDescription;

            if (ContainsObject(o))
            {
                var id = GetObjectId(o);

                // Remove any window handles tied to this control
                if (!mFrameworkBrokers.UntrackControl(o))
                {
                    ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceWarning,
                        string.Format("{0}: Object with id 0x{1} was not untracked by any framework brokers", METHOD, id));
                }

                var translator = GetTranslator(o);
                if (translator != null)
                {
                    translator.UnSubscribeToEvents(o);
                    var translatorId = GetTranslatorId(translator);
                    var uri = new IpcUri(ProcessId, BrokerId, translatorId, id);

                    if (sendDestroyedNotification)
                    {
                        // A hwnd stored by AssociateControlWithHwnd wins over the top-level
                        // lookup. This covers controls that bind to a parent hwnd themselves
                        // instead of through handle creation.
                        var hwnd = IntPtr.Zero;
                        // Check if an unchecked control already destroyed its handle
                        if (mControlHwndMap.Contains(id))
                        {
                            hwnd = mControlHwndMap.GetHwnd(id);
                        }
                        else
                        {
                            hwnd = GetTopLevelHwndForObject(id);
                        }

                        if (hwnd != IntPtr.Zero)
                        {
                            SendControlDestroyedNotification(hwnd, uri);
                        }
                        else
                        {
                            ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceWarning,
                                string.Format("{0}: Control with type {1} and uri={2} did not report a top level window.  Cannot send ControlDestroyed message",
                                    METHOD, o.GetType(), uri));
                            // With no window to send the destroyed message to, the URI is removed
                            // from the translator map directly, so the entry is cleared either
                            // way.
                            RemoveControlFromTranslatorMap(uri);
                        }
                    }
                    else
                    {
                        RemoveControlFromTranslatorMap(uri);

                    }

                    if (mControlHwndMap.Contains(id))
                    {
                        mControlHwndMap.Remove(id);
                        ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceLow,
                            string.Format("{0}: Removed Form mapping for Control with type {1} and uri={2}.", METHOD, o.GetType(), uri));
                    }
                    else
                    {
                        ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceWarning,
                            string.Format("{0}: Control with type {1} and uri={2} did not have a Form mapping.", METHOD, o.GetType(), uri));
                    }
                }
                mObjectCollectionManager.RemoveObject(o);
            }
        }

        /// <summary>
        /// handle is an object id in this broker's collection; DereferenceObject resolves it with
        /// GetObjectFromId. It is cast to int only for tracing. mControlToObjectRefMap is always
        /// locked before mObjectRefMap, and DereferenceObject keeps the same order.
        /// </summary>
        public override void ReferenceObject(ulong controlId, ulong handle)
        {
            var METHOD = "BrokerMain.ReferenceObject " + BrokerDescription;
            ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceLow,
                string.Format("{0}: ControlId=0x{1:X} Handle={2}", METHOD, controlId, Utilities.HwndToString(new IntPtr((int)handle))));

            lock (mControlToObjectRefMap)
            {
                // Add the cross reference between control and object
                HashSet<ulong> controlObjectIds;
                // mControlToObjectRefMap records which objects a control references, keyed by
                // control id. Adding an object that is already in the set leaves it unchanged, so
                // the per-control count below is what tracks repeated references.
                if (!mControlToObjectRefMap.TryGetValue(controlId, out controlObjectIds))
                {
                    controlObjectIds = new HashSet<ulong>();
                    mControlToObjectRefMap.Add(controlId, controlObjectIds);
                }
                controlObjectIds.Add(handle);
                // Increment reference counter for control
                ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceLow,
                    string.Format("{0}: Add ObjectRef for ControlId=0x{1:X} Handle={2} {3}.Count={4}",
                        METHOD, controlId, Utilities.HwndToString(new IntPtr((int)handle)),
                        nameof(controlObjectIds), controlObjectIds.Count));

                lock (mObjectRefMap)
                {
                    ObjectRefInfo objRefInfo;
                    // Example: control 5 references object 9 twice. The set for control 5 is {9},
                    // and the ObjectRefInfo for 9 holds {5:2}.
                    if (!mObjectRefMap.TryGetValue(handle, out objRefInfo))
                    {
                        objRefInfo = new ObjectRefInfo(handle);
                        mObjectRefMap.Add(handle, objRefInfo);
                    }
                    var refCount = objRefInfo.AddReference(controlId);
                    ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceLow,
                        string.Format("{0}: ReferenceCount incremented.  refCount={1} ControlId=0x{2:X} Handle={3}",
                            METHOD, refCount, controlId, Utilities.HwndToString(new IntPtr((int)handle))));
                }
            }
        }

        /// <summary>
        /// Continuing the example: the first call for control 5 and object 9 leaves {5:1}, so
        /// nothing else changes. The second call removes control 5, drops 9 from control 5's set,
        /// removes the entry for 9, and removes the object from the collection. A handle with no
        /// entry does nothing.
        /// </summary>
        public override void DereferenceObject(ulong controlId, ulong handle)
        {
            var METHOD = "BrokerMain.DereferenceObject " + BrokerDescription;
            ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceLow,
                string.Format("{0}: ControlId=0x{1:X} Handle={2}", METHOD, controlId, Utilities.HwndToString(new IntPtr((int)handle))));

            lock (mControlToObjectRefMap)
            {
                var controlHasOrphanedRef = false;
                var objectHasOrphanedRef = false;
                lock (mObjectRefMap)
                {
                    ObjectRefInfo objRefInfo;
                    if (mObjectRefMap.TryGetValue(handle, out objRefInfo))
                    {
                        var refCount = objRefInfo.RemoveReference(controlId);
                        // The control counts as orphaned only when its count for this object
                        // reaches 0. The object counts as orphaned only when no control holds it.
                        controlHasOrphanedRef = (objRefInfo.GetReferenceCount(controlId) == 0);
                        objectHasOrphanedRef = !objRefInfo.IsReferenced;
                        ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceLow,
                            string.Format("{0}: ReferenceCount decremented refCount={1} ControlId=0x{2:X} Handle={3}",
                                METHOD, refCount, controlId, Utilities.HwndToString(new IntPtr((int)handle))));
                    }
                }

                // Remove the cross reference between control and object
                HashSet<ulong> controlObjectIds;
                if (controlHasOrphanedRef && mControlToObjectRefMap.TryGetValue(controlId, out controlObjectIds))
                {
                    controlObjectIds.Remove(handle);
                    ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceLow,
                        METHOD + ": Object no longer referenced by control.  " +
                            String.Format("ControlId=0x{0:X} Handle={1} {2}.Count={3}", 
                            controlId, Utilities.HwndToString(new IntPtr((int)handle)),
                            nameof(controlObjectIds), controlObjectIds.Count));
                }

                if (objectHasOrphanedRef)
                {
                    mObjectRefMap.Remove(handle);
                    var control = GetObjectFromId(handle);
                    if (control != null)
                    {
                        // WinForms controls and WPF dependency objects stay in the collection;
                        // only their reference entry is dropped here.
                        if (IsUiControl(control))
                        {
                            ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceMedium,
                                string.Format("{0}: Not destroying UI control: {1}", METHOD, control));
                        }
                        else
                        {
                            RemoveObject(control);
                        }
                        ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceLow,
                            METHOD + ": Object no longer referenced by any control. " + 
                                String.Format("Removed from {0}. {1}.Count={2} ",
                                    nameof(mObjectRefMap), nameof(mObjectRefMap), mObjectRefMap.Count) +
                                String.Format("ControlId=0x{0:X} Handle={1}", controlId, Utilities.HwndToString(new IntPtr((int)handle))));
                    }
                    else
                    {
                        ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceWarning, 
                            METHOD + ": Object already cleaned up. Handle=" + Utilities.HwndToString(new IntPtr((int)handle)));
                    }
                }
            }
        }

        /// <summary>
        /// Releases every object the control references, then forgets the control. An untracked
        /// control has id 0 and returns early.
        /// </summary>
        public override void DereferenceControlObjects(Object control)
        {
            var METHOD = "BrokerMain.DereferenceControlObjects " + BrokerDescription;

            var controlId = GetIdFromObject(control);
            ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceLow,
                string.Format("{0}: ControlId=0x{1:X}", METHOD, controlId));
            if (controlId <= 0)
            {
                return;
            }

            lock (mControlToObjectRefMap)
            {
                // Loop through the cross reference between control and object
                HashSet<ulong> controlObjectIds;
                if (mControlToObjectRefMap.TryGetValue(controlId, out controlObjectIds))
                {
                    // The set is copied because DereferenceObject removes entries from it, and
                    // changing a HashSet while enumerating it throws. The nested locks are taken
                    // again on the same thread, which Monitor allows.
                    foreach (var handle in controlObjectIds.ToList())
                    {
                        DereferenceObject(controlId, handle);
                    }
                    // Remove the cross reference between control and object
                    mControlToObjectRefMap.Remove(controlId);
                    ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceLow,
                        METHOD + ": Removed from mControlToObjectRefMap. " + 
                            String.Format("{0}.Count={1} ControlId=0x{2:X}",
                            nameof(mControlToObjectRefMap), mControlToObjectRefMap.Count, controlId));
                }
            }
        }

        /// <summary>
        /// Always returns an empty string after tracing a warning.
        /// </summary>
        public override string GetDotNetAsyncMethod(string translatorName)
        {
            ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceWarning,
                "GetDotNetAsyncMethod: AdvancedConfig not supported with Xray");
            return String.Empty;
        }

        #endregion

        /// <summary>
        /// The framework brokers answer this. IntPtr.Zero is the "no window" result that
        /// ThrowTorrovioIdChangedEvent and RemoveObject test against.
        /// </summary>
        public override IntPtr GetTopLevelHwndForObject(ulong objectId)
        {
            return mFrameworkBrokers.GetTopLevelHwndForObject(objectId);
        }

        /// <summary>
        /// An empty typeName returns the REFLECTION_SUPPORTED constant instead of a list. Otherwise
        /// the result is a JSON array of base type names, nearest first, for example a WinForms
        /// Button gives ButtonBase, Control, Component, MarshalByRefObject, Object. A type that
        /// cannot be resolved gives an empty array.
        /// </summary>
        public override string GetAncestorTypeNames(ref RaltaRix.Virtual.Interfaces.ObjectUri uri, string typeName)
        {
            var Method = "BrokerMain.GetAncestorTypeNames " + BrokerDescription;
            if(String.IsNullOrEmpty(typeName))
                return ExpressContainerConsts.REFLECTION_SUPPORTED;

            ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceLow,
                String.Format("{0}: ObjectUri={1} typeName={2}", Method, uri, typeName));

            var ancestorNames = new List<string>();
            var type = BaseDotNetTranslator.ResolveType(typeName,false);
            if(type != null)
            {
                var baseType = type.BaseType;
                while(baseType != null)
                {
                    ancestorNames.Add(baseType.GetTypeResolutionFriendlyName());
                    baseType = baseType.BaseType;
                }
            }
            return JsonConvert.SerializeObject(ancestorNames);
        }

        /// <summary>
        /// Applies a change set in this order: remove ghosts, remove attributes and mark the
        /// parents' types dirty, optionally reload the type attribute dictionary, then save the
        /// ghost database. The save runs even when nothing changed. dirtyFrameworkSrvcs stays null
        /// when none of the listed ghosts still exists.
        /// </summary>
        public override void XrayApplyChangeSet(ref RaltaRix.Virtual.Interfaces.ObjectUri o, string serializedChangeSet)
        {
            var changeSet = JsonConvert.DeserializeObject<XrayChangeSet>(serializedChangeSet);

            // Either removing or adding attributes might affect existing ghosts, so we can't know for certain
            // which framework has been modified.  That's ok, though, since we don't make any decisions based
            // on the dirty state.  Just mark *all* frameworks as dirty.  The returned dirty framework server
            // is exactly the same in either case.
            IFrameworkServices dirtyFrameworkSrvcs = null;

            // Remove any ghosts whose controls are no longer in Scripter monitored applications.
            foreach(var pid in changeSet.RemovedGhostTorrovioIds)
            {
                var ghost = GhostList.GetGhost(pid);
                // The request to remove a ghost may have arrived just before the ghost 
                // was naturally removed due to a control being destroyed in the application.
                if(ghost != null)
                {
                    // Get *one* of the framework services, to return as the dirty framework.
                    if(dirtyFrameworkSrvcs == null)
                    {
                        dirtyFrameworkSrvcs = ghost.Parent?.FrameworkServices;
                    }
                    GhostList.RemoveGhost(ghost, true);
                }
            }

            foreach(var ghostChange in changeSet.GhostChanges)
            {
                var ghost = GhostList.GetGhost(ghostChange.TorrovioId);
                // The request to remove attributes may have arrived just before the ghost 
                // was naturally removed due to a control being destroyed in the application.
                if(ghost != null)
                {
                    // Get *one* of the framework services, to return as the dirty framework.
                    if(dirtyFrameworkSrvcs == null)
                    {
                        dirtyFrameworkSrvcs = ghost.Parent?.FrameworkServices;
                    }
                    ghost.RemoveAttributes(ghostChange.AttributeNamesToRemove);
                    if(ghost.Parent != null)
                    {
                        // Each ghost with a parent marks that parent's supported type dirty. The
                        // reload callback further down passes dirty types to UpdateDirtyTypes.
                        ControlIdentificationEngine.AddDirtyType(ghost.Parent, ghost.Parent.SupportedTypeName);
                    }
                }
            }

            // Reload the tad file and iterate over all clone attributes in the ghost list.
            if(changeSet.ReloadTad)
            {
                // The dictionary is reloaded through the Xray content service. UpdateDirtyTypes
                // runs as the completion callback, so dirty types are handled after the new
                // dictionary is in place.
                var loader = new LayeredFileDataLoader<TypeAttributeDictionary>(XrayMain.XrayMaster.XrayContentService);
                UnifiedTypeAttributeDictionary.ReloadFrameworkTad(dirtyFrameworkSrvcs, loader, 
                    XrayMain.XrayMaster.TypeAttributeDictionaryFile, 
                    () => { ControlIdentificationEngine.UpdateDirtyTypes(dirtyFrameworkSrvcs); } );
            }
            XrayMain.SaveGhostDatabase();
        }

        /// <summary>
        /// Serializes the current Xray statistics to JSON as they are at the moment of the call.
        /// </summary>
        public override string XrayGetStatistics(ref RaltaRix.Virtual.Interfaces.ObjectUri o)
        {
            var stats = XrayMain.Statistics;
            return JsonConvert.SerializeObject(stats);
        }

        public override string XrayGetMasterFileName(ref RaltaRix.Virtual.Interfaces.ObjectUri o)
        {
            // Returns null when there is no Xray master.
            return XrayMain.XrayMaster?.FileName;
        }

        public override bool XrayGetEnabled(ref RaltaRix.Virtual.Interfaces.ObjectUri o)
        {
            return XrayConfig.Enabled;
        }

        public override void XraySaveDatabase(ref RaltaRix.Virtual.Interfaces.ObjectUri o)
        {
            XrayMain.SaveGhostDatabase();
        }

        public override void XraySaveDatabaseWithChecksum(ref RaltaRix.Virtual.Interfaces.ObjectUri o, string adapterId, string checksum)
        {
            XrayMain.SaveGhostDatabase(adapterId, checksum);
        }

        /// <summary>
        /// Raises a single XrayEvent carrying the three strings as its arguments.
        /// </summary>
        public override void RaiseXrayEvent(string eventType, string eventDetails, string eventLevel)
        {
            const string EVENT_NAME = "XrayEvent";
            ThrowEvent(EVENT_NAME, eventType, eventDetails, eventLevel);
        }

        /// <summary>
        /// Finds the form through the top-level window map. InvalidId comes back when no tracked
        /// top-level window has this hwnd.
        /// </summary>
        public override int XrayGetFormTorrovioId(ref RaltaRix.Virtual.Interfaces.ObjectUri o, int hwnd)
        {
            var form = GetInstanceFromHwnd(hwnd);
            if(form != null)
            {
                return XrayMain.GetTorrovioId(form);
            }
            return TorrovioIdGenerator.InvalidId;
        }

        public override string XrayGetGuid(ref RaltaRix.Virtual.Interfaces.ObjectUri o)
        {
            return XrayMain.XrayMaster?.XrayGuid ?? String.Empty;
        }

        /// <summary>
        /// Returns false when the id resolves to no object or the object has no ghost.
        /// </summary>
        public override bool XrayIsClone(ref RaltaRix.Virtual.Interfaces.ObjectUri o)
        {
            var isClone = false; // Prevents null control id from breaking the code.
            var obj = GetObjectFromId(o.Id);
            if (obj != null)
            {
                var ghost = XrayMain.GetGhost(obj);
                if (ghost != null)
                {
                    isClone = ghost.IsClone;
                }
            }
            return isClone;
        }

        /// <summary>
        /// The timestamp is stored as the string it arrives as. Nothing happens when the object or
        /// its ghost is missing.
        /// </summary>
        public override void XraySetTimeLastMatched(ref RaltaRix.Virtual.Interfaces.ObjectUri o, string timeLastMatched)
        {
            var obj = GetObjectFromId(o.Id);
            if (obj != null)
            {
                var ghost = XrayMain.GetGhost(obj);
                if (ghost != null)
                {
                    ghost.LatestMatchTimestamp = timeLastMatched;
                }
            }
        }

        /// <summary>
        /// Maps a control to the window handle of its parent, adding or updating the mapping.
        /// </summary>
        public override void AssociateControlWithHwnd(IpcUri uri, IntPtr parentHwnd)
        {
            // The mapping is keyed by the URI's object id. RemoveObject reads it to pick the hwnd
            // for the destroyed message and then deletes it.
            var METHOD = "BrokerMain.AssociateControlWithHwnd " + BrokerDescription;
            if(!mControlHwndMap.Contains(uri.ObjectId))
            {
                ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceLow,
                    String.Format("{0}: Mapping control uri={1} to parent {2}",
                        METHOD, uri, Utilities.HwndToString(parentHwnd)));
            }
            else
            {
                ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceMedium,
                    String.Format("{0}: Control uri={1} already mapped to parent {2}. Updating the mapping",
                        METHOD, uri, Utilities.HwndToString(parentHwnd)));
            }
            
            // Replaces any earlier parent for the same id, so only the latest association counts.
            mControlHwndMap.AddOrUpdate(uri.ObjectId, parentHwnd);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Types are looked up by name in the assemblies already loaded, so the broker needs no
        /// compile-time reference to WinForms or WPF. When an assembly is not loaded, its type is
        /// null and that check fails. Every call scans the loaded assemblies again.
        /// </summary>
        private bool IsUiControl(object obj)
        {
            if (obj == null)
                return false;

            var type = obj.GetType();

            // WinForms
            var winFormsControlType = TryGetType("System.Windows.Forms.Control", "System.Windows.Forms");
            if (winFormsControlType?.IsAssignableFrom(type) == true)
                return true;

            // WPF
            var wpfControlType = TryGetType("System.Windows.DependencyObject", "WindowsBase");
            if(wpfControlType?.IsAssignableFrom(type) == true)
                return true;

            return false;
        }

        /// <summary>
        /// Assembly simple names are compared without regard to case, and the first loaded match
        /// wins. Returns null when the assembly is not loaded or does not define the type. Empty
        /// arguments throw ArgumentException.
        /// </summary>
        private Type TryGetType(string typeName, string assemblyName)
        {
            if (string.IsNullOrEmpty(typeName) || string.IsNullOrEmpty(assemblyName))
                throw new ArgumentException("BrokerMain.TryGetType: Invalid arg");

            var sysAssembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetName().Name.Equals(assemblyName, StringComparison.OrdinalIgnoreCase));

            return sysAssembly?.GetType(typeName);
        }

        /// <summary>
        /// Keys of the top-level map are object ids and values are window handles, so this reverse
        /// lookup is a linear scan under mLock.
        /// </summary>
        private object GetInstanceFromHwnd(int hwnd)
        {
            lock (mLock)
            {
                foreach (var kvp in mTopLevelHwndMap)
                {
                    if ((int)kvp.Value == hwnd)
                    {
                        return GetObjectFromId(kvp.Key);
                    }
                }
                return null;
            }
        }

        #endregion

        #region Private Properties

        /// <summary>
        /// Added to trace messages, for example "(B=1)" for AppDomain id 1.
        /// </summary>
        private string BrokerDescription => $"(B={BrokerId})";

        /// <summary>
        /// Used by controls that do not raise "OnHandleCreated" and associate themselves
        /// with a hwnd -- this allows us to ensure the framework is registered correctly.
        /// </summary>
        private readonly ControlHwndMap mControlHwndMap = new ControlHwndMap();

        #endregion

        #region Private Methods - SetupVirtualBroker

        /// <summary>
        /// Returns early once mInitialized is set. The collection manager is created before
        /// base.Initialize because the base receives it as an argument. DPI awareness is set only
        /// when the advanced configuration JSON can be obtained.
        /// </summary>
        private void SetupVirtualBroker(int hResponseWindow, long pfnRegisterHandler, string iniPath)
        {
            var METHOD = "BrokerMain.SetupVirtualBroker " + BrokerDescription;

            if (mInitialized)
            {
                return; // already performed setup work
            }

            mObjectCollectionManager = new ObjectCollectionManager(BrokerId);
            base.Initialize(hResponseWindow, pfnRegisterHandler, iniPath, mObjectCollectionManager);

            if (AdvancedConfigurationHelper.GetAdvancedConfigJson(mResponseWindow, out var config))
            {
                SetupDpiAwareness(config);
            }

            ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceMedium, METHOD +
                ": AppDomain: FriendlyName: " + AppDomain.CurrentDomain.FriendlyName + ", " +
                $"Id: {AppDomain.CurrentDomain.Id}, IsDefault: {AppDomain.CurrentDomain.IsDefaultAppDomain()}, " +
                "Response Window: " + HwndToString(new IntPtr(hResponseWindow)));
        }

        /// <summary>
        /// Does nothing when the DpiAwareness key is missing. A non-zero HRESULT is only traced,
        /// for example when awareness was already set for the process, and so is any exception,
        /// such as shcore.dll failing to load. Startup continues in every case.
        /// </summary>
        private void SetupDpiAwareness(string json)
        {
            if (!AdvancedConfigurationHelper.ParseIntConfiguration(json, DPI_AWARENESS_KEY, out var dpiAwareness))
            {
                ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceMedium,
                    $"{nameof(BrokerMain)}.{nameof(SetupDpiAwareness)}: AdvancedConfiguration did not have a value for " +
                    "DpiAwareness, skipping call to set dpi awareness.");
                return;
            }

            try
            {
                var retValue = SetProcessDpiAwareness(dpiAwareness);
                if(retValue != 0)
                {
                    // https://docs.microsoft.com/en-us/windows/win32/hidpi/setprocessdpiawareness
                    // "If the function fails, it returns an HRESULT error code:
                    // E_INVALIDARG - DPI awareness is an invalid value."
                    // "If the function succeeds, it returns S_OK to indicate that the DPI awareness has been set properly,
                    // or returns one of the following HRESULT error codes:
                    // E_ACCESSDENIED - The DPI awareness is already set, either by calling this API previously or through the application (readonly) manifest."
                    ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceWarning,
                        $"{ClassName}.{nameof(SetupDpiAwareness)}: Setting the DpiAwareness may have failed; " +
                        $"see result for more info, HRESULT={retValue}");
                }
            }
            catch(Exception ex)
            {
                ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceHighest,
                    $"{nameof(BrokerMain)}.{nameof(SetupDpiAwareness)}: Exception while trying to set the DpiAwareness for the process.");
                ScoutInterop.TraceException(TraceSource.eRoutingTarget6, ex);
            }
        }

        #endregion

        /// <summary>
        /// Builds the URI from this broker's process and broker ids and the object's translator.
        /// Returns null when there is no invoke service or event collection, or when the event
        /// interface is not an IThrowEvent.
        /// </summary>
        private IThrowEvent GetThrowEvent(ulong objectId, string eventName)
        {
            var brokerId = BrokerId;
            var procId = ProcessId;
            var translatorId = GetTranslatorIdForObject(objectId);
            var uri = new IpcUri(procId, brokerId, translatorId, objectId);

            IThrowEvent thrower = null;
            if (mInvokeManagementService == null) return thrower;

            var eventCollection = mInvokeManagementService.EventCollection();
            if (eventCollection != null)
            {
                if (eventCollection.GetEventInterface(uri, eventName) is IThrowEvent throwEvent)
                {
                    thrower = throwEvent;
                }
            }

            return thrower;
        }

        /// <summary>
        /// Translators are reloaded every time a framework broker is created, so types supported by
        /// that framework become available.
        /// </summary>
        private void OnFrameworkBrokerCreated(IFrameworkBroker frameworkBroker)
        {
            mTranslatorManager.LoadTranslators();
        }

        /// <summary>
        /// error stays true on every path except success. An unconvertible string makes ChangeType
        /// throw out of this method. Example: T int and the value "42" gives 42.
        /// </summary>
        private T ReadAdapterProperty<T>(AdapterRequestMessage.ItemName itemName, out bool error)
        {
            const string METHOD = "BrokerMain.ReadAdapterProperty";
            error = true;
            var handle = AdapterMessageHelper.SendAdapterRequest(AdapterRequestMessage.RequestType.eReadProperty, itemName, mResponseWindow);
            if (handle == IntPtr.Zero)
            {
                ScoutInterop.Trace(TraceSource.eRoutingTarget6, TraceLevel.eTraceHighest,
                    string.Format("{0}: AdapterRequestMessage did not return a SharedMemory handle for Adapter Property: {1}",
                        METHOD, itemName));
                return default(T);
            }
            using (var sharedMemory = new SharedMemory(handle, true))
            {
                var readValue = sharedMemory.ReadStringUnicode();
                var result = (T)Convert.ChangeType(readValue, typeof(T));
                error = false;
                return result;
            }
        }

        /// <summary>
        /// A read error leaves the existing list unchanged. On success the list is cleared and
        /// rebuilt, so repeated calls replace it instead of adding to it.
        /// </summary>
        private void SetupExpressNativeTypes()
        {
            const string METHOD = "BrokerMain.SetupExpressNativeTypes";
            var nativeTypes = ReadAdapterProperty<string>(AdapterRequestMessage.ItemName.eExpressNativeTypes, out var error);
            if (error)
            {
                ScoutInterop.Trace(
                    TraceSource.eRoutingTarget6,
                    TraceLevel.eTraceHighest, $"{METHOD}: Error reading ExpressNativeTypes");
                return;
            }

            mExpressNativeTypes.Clear();
            // Splitting on each newline character turns "A\r\nB" into "A", "", "B". Empty and
            // whitespace-only pieces are skipped, leaving A and B.
            foreach (var nativeType in nativeTypes.Split(Environment.NewLine.ToCharArray())) {
                var typeName = nativeType.Trim();
                if (!String.IsNullOrEmpty(typeName))
                    mExpressNativeTypes.Add(typeName);
            }
        }

        #region Private Fields

        /// <summary>
        /// Owns the framework brokers. The constructor subscribes to its creation event, and
        /// Initialize fills it.
        /// </summary>
        private readonly FrameworkBrokers mFrameworkBrokers = new FrameworkBrokers();

        /// <summary>
        /// Not readonly because SetupVirtualBroker assigns it; the constructor calls that method
        /// before anything reads this field.
        /// </summary>
        private ObjectCollectionManager mObjectCollectionManager;
        private readonly TranslatorManager mTranslatorManager;

        #endregion

        #region Private Static Fields

        private const string ClassName = nameof(BrokerMain);
        private const string DPI_AWARENESS_KEY = "DpiAwareness";

        /// <summary>
        /// Per-object reference counts, one count for each control id that references the object. A
        /// control is removed as soon as its count reaches 0, so IsReferenced means at least one
        /// control still holds the object.
        /// </summary>
        private class ObjectRefInfo
        {
            public ObjectRefInfo(ulong objectId)
            {
                mObjectId = objectId;
            }

            /// <summary>
            /// A missing control reads as 0 from TryGetValue, so its first reference stores 1.
            /// </summary>
            public ulong AddReference(ulong ctrlId)
            {
                lock (this)
                {
                    ulong refCount;
                    mCtrlIdRefCountMap.TryGetValue(ctrlId, out refCount);
                    refCount += 1;
                    mCtrlIdRefCountMap[ctrlId] = refCount;
                    return refCount;
                }
            }

            /// <summary>
            /// Returns 0 and changes nothing when the control holds no reference. Otherwise it
            /// decrements the count and removes the control's entry when the count reaches 0.
            /// </summary>
            public ulong RemoveReference(ulong ctrlId)
            {
                lock (this)
                {
                    ulong refCount;
                    if (mCtrlIdRefCountMap.TryGetValue(ctrlId, out refCount))
                    {
                        refCount -= 1;
                        if (refCount <= 0)
                        {
                            mCtrlIdRefCountMap.Remove(ctrlId);
                            refCount = 0;
                        }
                        else
                        {
                            mCtrlIdRefCountMap[ctrlId] = refCount;
                        }
                    }
                    return refCount;
                }
            }

            public ulong GetReferenceCount(ulong ctrlId)
            {
                lock (this)
                {
                    ulong refCount;
                    mCtrlIdRefCountMap.TryGetValue(ctrlId, out refCount);
                    return refCount;
                }
            }

            public bool IsReferenced
            {
                get
                {
                    return (mCtrlIdRefCountMap.Count > 0);
                }
            }

            private readonly ulong mObjectId;
            private readonly Dictionary<ulong, ulong> mCtrlIdRefCountMap = new Dictionary<ulong, ulong>(); 
        }

        /// <summary>
        /// Maps an object id to its per-control reference counts. The entry is removed once the
        /// object is no longer referenced.
        /// </summary>
        private readonly Dictionary<ulong, ObjectRefInfo> mObjectRefMap = new Dictionary<ulong, ObjectRefInfo>();
        /// <summary>
        /// Maps a control id to the set of object ids it references. DereferenceObject and
        /// DereferenceControlObjects both remove from it.
        /// </summary>
        private readonly Dictionary<ulong, HashSet<ulong>> mControlToObjectRefMap = new Dictionary<ulong, HashSet<ulong>>();

        /// <summary>
        /// Static state, so there is one broker per AppDomain, matching the AppDomain-based
        /// BrokerId.
        /// </summary>
        private static readonly object sLock = new object();
        private static BrokerMain sInstance;

        #endregion
    }
}
