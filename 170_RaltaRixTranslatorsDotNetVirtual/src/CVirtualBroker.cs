/*
 * Serves as an abstract broker that registers control translators under numeric ids and tracks
 * which object ids belong to which translator. It sends created, reparented and destroyed notices
 * for virtual controls to a response window through shared memory, and dispatches incoming
 * fast-invoke calls by reflection to itself or to a translator. Initialize must run first, because
 * it sets up the interop layers, the registered invoke message and the invoke management service
 * that the notice, event and invoke methods depend on. Derived classes supply object identity and
 * lookup through the abstract members. mLock guards the object, translator and window maps.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torrovio.Interop;
using Torrovio.Memory;
using Torrovio.Remoting;
using Torrovio.Remoting.InvokeStructs;
using RaltaRix.Interop.External;
using RaltaRix.Utils;
using RaltaRix.Virtual.Interfaces;
using Trace = System.Diagnostics.Trace;

namespace RaltaRix.Translators.DotNet.Virtual
{
    public abstract class CVirtualBroker : IVirtualBroker, IInvokeNotification, IInvokeSupport, ITranslatorTypes, IDotNetBroker
    {
        /// <summary>
        /// Window that every notice is sent to with SendMessage; Initialize widens it from the int
        /// handle it is given.
        /// </summary>
        protected nint mResponseWindow;
        /// <summary>
        /// Raw pointer value handed to Initialize and exposed through RegisterHandler; this class
        /// only stores it.
        /// </summary>
        protected nint mRegisterHandler;
        protected string mIniPath;
        protected nint mTranslatorModule;
        protected WindowsMessageInvokeManagementService mInvokeManagementService;
        protected uint mWM_OS_IPC_INVOKE;
        protected bool mInitialized;
        protected ObjectCollectionManager objectManager;
        protected List<IpcUri> mMatchedControls;
        protected readonly List<string> mExpressNativeTypes = new();

        /// <summary>
        /// Registered translators keyed by the id NextTranslatorId handed out; an instance appears
        /// at most once, because AddTranslator checks by reference first.
        /// </summary>
        protected SortedDictionary<ulong, CVirtualControlTranslator> mTranslators
            = new SortedDictionary<ulong, CVirtualControlTranslator>();

        /// <summary>
        /// Keys are object ids that IsVirtualControl reports as virtual controls; read under mLock.
        /// </summary>
        protected Dictionary<ulong, nint> mTopLevelHwndMap = new Dictionary<ulong, nint>();
        /// <summary>
        /// Object id to translator id; SendControlCreatedNotification adds to it, and
        /// SendControlDestroyedNotification removes from it through RemoveControlFromTranslatorMap.
        /// AdapterNotified reads it as the sign that a control was announced.
        /// </summary>
        protected Dictionary<ulong, ulong> mTranslatorMap = new Dictionary<ulong, ulong>();
        /// <summary>
        /// Keys are window handles that IsVirtualWindow reports as virtual windows; read under
        /// mLock.
        /// </summary>
        protected SortedDictionary<nint, nint> mTopLevelWindows = new SortedDictionary<nint, nint>();

        protected SortedDictionary<nint, nint> mWin32ControlsAlreadySubscribedToEvents =
            new SortedDictionary<nint, nint>();

        protected Dictionary<string, List<IpcUri>> mEventToControlsMap = new Dictionary<string, List<IpcUri>>();
        protected Dictionary<IpcUri, List<string>> mControlToEventsMap = new Dictionary<IpcUri, List<string>>();
        /// <summary>
        /// Starts at 1, so a real translator id is never 0, and GetTranslatorIdForObject can use 0
        /// to mean no mapping.
        /// </summary>
        protected ulong mTranslatorId = 1;
        protected ulong mBrokerId;
        /// <summary>
        /// Single lock shared by mTranslatorMap, mTopLevelHwndMap and mTopLevelWindows.
        /// </summary>
        protected object mLock = new object();
        
        public event XrayBrokerEventDelegate XrayEvent;
        public event XrayFrameworkDetectedDelegate XrayFrameworkDetected;

        public CVirtualBroker()
        {
            Trace.WriteLine("CVirtualBroker.Constructor");
        }

        public abstract object GetObject(ObjectUri uri);
        public abstract ulong GetObjectId(object o);
        public abstract object GetObjectFromId(ulong id);
        public abstract ulong GetIdFromObject(object o);
        public abstract void RemoveObject(object o);
        public abstract void ReferenceObject(ulong controlId, ulong handle);
        public abstract void DereferenceObject(ulong controlId, ulong handle);
        public abstract void DereferenceControlObjects(object control);
        public abstract string GetAncestorTypeNames(ref ObjectUri o, string typeName);
        public abstract void AssociateControlWithHwnd(IpcUri uri, nint parentHwnd);
        public abstract void RemoveObject(object o, bool sendDestroyedNotification);
        public abstract string GetDotNetAsyncMethod(string translatorName);

        public IEnumerable<string> ExpressNativeTypes => mExpressNativeTypes;

        public uint WM_OS_IPC_INVOKE
        {
            get { return mWM_OS_IPC_INVOKE; }
        }

        public IInvokeManagementService InvokeManagementService
        {
            get { return mInvokeManagementService; }
        }

        public ulong BrokerId
        {
            get { return mBrokerId; }
            set { mBrokerId = value; }
        }

        /// <summary>
        /// Asked of the OS on every read rather than cached.
        /// </summary>
        public ulong ProcessId { get { return (ulong)Windows.Kernel.GetCurrentProcessId(); } }

        public ulong NextTranslatorId
        {
            // Post-increment hands out the current value and then advances it, so the first read
            // gives 1, the next 2, and so on.
            get { return (mTranslatorId)++; }
        }

        public nint RegisterHandler
        {
            get { return mRegisterHandler; }
        }

        /// <summary>
        /// Runs only once per instance; later calls return at once and keep the first handles and
        /// ini path. The interop layers are set up from the same ini path before any handle or
        /// service is created.
        /// </summary>
        public virtual void Initialize(int hResponseWindow, long pfnRegisterHandler, string iniPath)
        {
            if (mInitialized) return;

            Trace.WriteLine(
                $"CVirtualBroker.Initialize: hResponseWindow=0x{hResponseWindow:X}, pfnRegisterHandler=0x{pfnRegisterHandler:X}, iniPath={iniPath}");

            ScoutInterop.Initialize(iniPath);
            SharedMemory.Initialize(iniPath);
            IpcInterop.Initialize(iniPath);
            ScoutRemotingInterop.Initialize(iniPath);

            // The int window handle and long function pointer are widened to nint for the Windows
            // calls and for the invoke service.
            mResponseWindow = new nint(hResponseWindow);
            mRegisterHandler = new nint(pfnRegisterHandler);
            mIniPath = iniPath;
            mTranslatorModule = nint.Zero;
            // RegisterWindowMessage returns the same id for the same string in every process, so
            // both sides of the IPC agree on the invoke message number without hard-coding it.
            mWM_OS_IPC_INVOKE = (uint)Windows.User.RegisterWindowMessage("WM_OS_IPC_INVOKE");
            // Built last, because it needs the response window stored just above and this broker
            // as its invoke callback.
            mInvokeManagementService = new WindowsMessageInvokeManagementService(mResponseWindow, this);

            mInitialized = true;
        }

        /// <summary>
        /// Registering the same instance twice keeps its first key and adds nothing. A new instance
        /// takes the next id. The uri, with instance id ulong.MaxValue, is built only for the trace
        /// line and is not returned.
        /// </summary>
        public void AddTranslator(CVirtualControlTranslator translator)
        {
            IpcUri uri;
            var processId = (ulong)Windows.Kernel.GetCurrentProcessId();
            ulong key;
            if (TranslatorExists(translator, out key))
            {
                uri = new IpcUri(processId, BrokerId, key, ulong.MaxValue);
                ScoutInterop.Trace(
                    TraceSource.Broker, TraceLevel.Verbose,
                    $"CVirtualBroker.AddTranslator(B={BrokerId}): Type: {translator.GetType()} already exists, uri={uri}");
            }
            else
            {
                var id = NextTranslatorId;
                uri = new IpcUri(processId, BrokerId, id, ulong.MaxValue);

                ScoutInterop.Trace(
                    TraceSource.Broker, TraceLevel.Info,
                    $"CVirtualBroker.AddTranslator(B={BrokerId}): Adding Type: {translator.GetType()}, uri={uri}");

                mTranslators.Add(id, translator);
            }
        }

        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public CVirtualControlTranslator GetTranslator(ulong id)
        {
            CVirtualControlTranslator translator = null;
            if (mTranslators.ContainsKey(id))
            {
                translator = mTranslators[id];
            }

            return translator;
        }

        /// <summary>
        /// Linear scan comparing by reference, so two equal but distinct translators get separate
        /// ids. On a miss, key is left at ulong.MaxValue.
        /// </summary>
        private bool TranslatorExists(CVirtualControlTranslator translator, out ulong key)
        {
            key = unchecked((ulong)-1);
            foreach (var item in mTranslators)
            {
                if (ReferenceEquals(item.Value, translator))
                {
                    key = item.Key;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unlike GetTranslator, a missing translator is an error here: an ArgumentException names
        /// the broker and the translator type.
        /// </summary>
        public ulong GetTranslatorId(CVirtualControlTranslator translator)
        {
            ulong id;
            if (TranslatorExists(translator, out id))
            {
                return id;
            }

            throw new ArgumentException($"Broker:{BrokerId}: Translator {translator.GetType().FullName} is not in dictionary");
        }

        public bool ContainsObject(object o)
        {
            return objectManager.ContainsObject(o);
        }

        public int ObjectsCount
        {
            get { return objectManager.Count; }
        }

        /// <summary>
        /// These window hooks report success and do nothing in the base; derived brokers override
        /// them when they need real behaviour.
        /// </summary>
        public virtual bool CreateExtenderWindow(nint hwnd, bool beforeAdapter)
        {
            return true;
        }

        public virtual bool DestroyWindow(nint hwnd)
        {
            return true;
        }

        public virtual bool Detach(nint hwnd)
        {
            return true;
        }


        public void HandleMatchingUpdates(FastInvokeMethod fastInvokeMethod)
        {
        }


        /// <summary>
        /// Subscription and match queries default to none, false or 0 and leave the ref lists
        /// untouched.
        /// </summary>
        public virtual bool IsEventSubscribed(string eventName, IpcUri ipcUri)
        {
            return false;
        }

        public virtual int GetControlsSubscribedToEvent(string eventName, ref List<IpcUri> subscribedControls)
        {
            return 0;
        }

        public virtual bool IsControlMatched(IpcUri pIpcUri)
        {
            return false;
        }

        public virtual int GetMatchedControls(ref List<IpcUri> subscribedControls)
        {
            return 0;
        }

        public virtual uint ValidateUri(IpcUri ipcUri)
        {
            return 0;
        }

        /// <summary>
        /// Reads under mLock, because the window and control maps are changed under the same lock.
        /// </summary>
        public virtual bool IsVirtualWindow(nint hWnd)
        {
            bool ret;
            lock (mLock)
            {
                ret = mTopLevelWindows.ContainsKey(hWnd);
            }
            return ret;
        }

        public virtual bool IsVirtualControl(ulong objectId)
        {
            bool ret;
            lock (mLock)
            {
                ret = mTopLevelHwndMap.ContainsKey(objectId);
            }
            return ret;
        }

        private void DestroyVirtualWindow(nint hVirtualWnd)
        {
           
        }

        /// <summary>
        /// Object id 0 is answered with 0 without taking the lock. An unmapped id also yields 0, so
        /// callers cannot tell the two cases apart.
        /// </summary>
        private ulong GetTranslatorIdForObject(ulong objectId)
        {
            if (objectId == 0)
            {
                return 0;
            }

            ulong id = 0;
            lock (mLock)
            {
                if (mTranslatorMap.ContainsKey(objectId))
                {
                    id = mTranslatorMap[objectId];
                }
            }

            return id;
        }

        private void ReplaceObjectInMaps(ulong oldObjId, ulong newObjId)
        {
          
        }


        /// <summary>
        /// Formats the handle as eight hex digits, for example 0x1A2B gives "HWND:00001A2B".
        /// </summary>
        protected string HwndToString(nint hwnd)
        {
            return string.Format("HWND:{0:X8}", hwnd.ToInt32());
        }

        /// <summary>
        /// With a null container the method only traces, and no map entry is added. Otherwise it
        /// records the object's translator (the first mapping for an object id wins), then sends
        /// the created notice synchronously to the response window.
        /// </summary>
        public void SendControlCreatedNotification(nint containerWindow, IpcUri uri, IpcUri parentUri,
            string virtualInterfaceTypeName,
            string targetTypeName, string nativeTypeName, string nativeVersion)
        {
            if (containerWindow == IntPtr.Zero)
            {
                ScoutInterop.Trace(
                    TraceSource.Broker, TraceLevel.Verbose,
                    $"CVirtualBroker.SendControlCreatedNotification(B={BrokerId}): Unable to send ControlCreated message for control uri={uri} - container window is NULL");
            }
            else
            {
                lock (mLock)
                {
                    try
                    {
                        // The ContainsKey check keeps a repeated notice for the same object from
                        // throwing on Add, and leaves the original translator id in place.
                        if (!mTranslatorMap.ContainsKey(uri.ObjectId))
                        {
                            mTranslatorMap.Add(uri.ObjectId, uri.TranslatorId);
                            ScoutInterop.Trace(
                                TraceSource.Broker, TraceLevel.Info,
                                $"CVirtualBroker.SendControlCreatedNotification(B={BrokerId}): Added control uri={uri} to translator map");
                        }
                    }
                    catch (Exception exception)
                    {
                        ScoutInterop.TraceException(TraceSource.Broker, exception);
                    }
                }

                VirtualControlCreatedMessage message = new VirtualControlCreatedMessage();
                message.ContainerHwnd = new IpcHandle(containerWindow);
                message.Uri = uri;
                message.ParentUri = parentUri;
                message.TargetType = targetTypeName;
                message.VirtualInterfaceType = virtualInterfaceTypeName;
                message.NativeType = nativeTypeName;
                message.NativeVersion = nativeVersion;

                // Two layers go into shared memory: the message itself, then a transport container
                // holding that memory's handle plus a message id, so the receiver can tell what
                // kind of payload the handle refers to.
                var messageMemory = new SharedMemory(message);
                var container = new InvokeTransportContainer(messageMemory.Handle,
                    IPCTranslatorMessageId.IPCTranslatorMessageId_VirtualControlCreated);
                var containerMemory = new SharedMemory(container);
                // Fixed message number 0x8007; the container window is wParam and the container
                // memory handle is lParam.
                Windows.User.SendMessage(mResponseWindow, 0x8007, containerWindow,
                    containerMemory.Handle);
                ScoutInterop.Trace(
                    TraceSource.Broker, TraceLevel.Info,
                    $"CVirtualBroker.SendControlCreatedNotification(B={BrokerId}): Sent ControlCreated message for control uri={uri}," +
                    $" parent uri={parentUri} to virtual control container {HwndToString(containerWindow)}");
                // Freeing right after the call works because SendMessage does not return until the
                // receiving window has handled the message.
                containerMemory.DeallocateAll();
                messageMemory.DeallocateAll();
            }
        }

        /// <summary>
        /// Unlike the created and destroyed notices, this one changes no maps and puts no container
        /// handle in the message, only the control and its new parent.
        /// </summary>
        public void SendControlReparentedNotification(nint containerWindow, IpcUri controlUri, IpcUri parentUri)
        {
            if (containerWindow == IntPtr.Zero)
            {
                ScoutInterop.Trace(
                    TraceSource.Broker, TraceLevel.Verbose,
                    $"CVirtualBroker.SendControlReparentedNotification(B={BrokerId}): Unable to send ControlReparented message for control uri={controlUri} - container window is NULL");
            }
            else
            {
                VirtualControlReparentedMessage reparentedMessage = new VirtualControlReparentedMessage();
                reparentedMessage.Uri = controlUri;
                reparentedMessage.NewParentUri = parentUri;
                var messageMemory = new SharedMemory(reparentedMessage);
                var container = new InvokeTransportContainer(messageMemory.Handle,
                    IPCTranslatorMessageId.IPCTranslatorMessageId_VirtualControlReparented);
                var containerMemory = new SharedMemory(container);
                Windows.User.SendMessage(mResponseWindow, 0x8007, containerWindow,
                    containerMemory.Handle);
                ScoutInterop.Trace(
                    TraceSource.Broker, TraceLevel.Warning,
                    $"CVirtualBroker.SendControlReparentedNotification(B={BrokerId}): Send ControlReparented message for control uri={controlUri}, " +
                    $"parent uri={parentUri} to virtual control container {HwndToString(containerWindow)}");
                containerMemory.DeallocateAll();
                messageMemory.DeallocateAll();
            }
        }

        /// <summary>
        /// Cleanup happens only when a container window is given: with a null container, the
        /// translator mapping, event proxies and proxy registration all remain. Otherwise they are
        /// cleared before the destroyed notice is sent.
        /// </summary>
        public void SendControlDestroyedNotification(nint containerWindow, IpcUri uri)
        {
            if (containerWindow == IntPtr.Zero)
            {
                ScoutInterop.Trace(
                    TraceSource.Broker, TraceLevel.Verbose,
                    $"CVirtualBroker.SendControlDestroyedNotification(B={BrokerId}): Unable to send ControlDestroyed message for control uri={uri} - container window is NULL");
            }
            else
            {
                RemoveControlFromTranslatorMap(uri);
                // All event proxies for the uri are dropped before the proxy itself is
                // unregistered.
                mInvokeManagementService.EventCollection().RemoveAllProxies(uri);
                mInvokeManagementService.UnregisterProxy(uri);
                VirtualControlDestroyedMessage message;
                message = new VirtualControlDestroyedMessage();
                IpcHandle ipcHandle = new IpcHandle(containerWindow);
                message.ContainerHwnd = ipcHandle;
                message.Uri = uri;
                SharedMemory messageMemory = new SharedMemory(message);
                InvokeTransportContainer container = new InvokeTransportContainer(messageMemory.Handle,
                    IPCTranslatorMessageId.IPCTranslatorMessageId_VirtualControlDestroyed);
                SharedMemory containerMemory = new SharedMemory(container);
                Windows.User.SendMessage(mResponseWindow, 0x8007, containerWindow,
                    containerMemory.Handle);
                ScoutInterop.Trace(
                    TraceSource.Broker, TraceLevel.Info,
                    $"CVirtualBroker.SendControlDestroyedNotification(B={BrokerId}): Sent ControlDestroyed message for control uri={uri} to virtual control container {HwndToString(containerWindow)}");
                containerMemory.DeallocateAll();
                messageMemory.DeallocateAll();
            }
        }

        /// <summary>
        /// A uri with no mapping is a no-op; any exception is traced and swallowed rather than
        /// passed to the caller.
        /// </summary>
        protected void RemoveControlFromTranslatorMap(IpcUri uri)
        {
            lock (mLock)
            {
                try
                {
                    if (mTranslatorMap.ContainsKey(uri.ObjectId))
                    {
                        mTranslatorMap.Remove(uri.ObjectId);
                        ScoutInterop.Trace(
                            TraceSource.Broker, TraceLevel.Info,
                            $"CVirtualBroker.RemoveControlFromTranslatorMap(B={BrokerId}): Removed control uri={uri} from translator map");
                    }
                }
                catch (Exception exception)
                {
                    ScoutInterop.TraceException(TraceSource.Broker, exception);
                }
            }
        }

        /// <summary>
        /// Treats the object uri's Id as a window handle and returns its Win32 class name, or an
        /// empty string when GetClassName returns 0.
        /// </summary>
        public virtual string GetTypeString(ref ObjectUri o)
        {
            var hwnd = new nint((long)o.Id);
            // Buffer of 256 characters, while GetClassName is allowed 255, which leaves room for
            // the terminator.
            var className = new StringBuilder(256);
            if (Windows.User.GetClassName(hwnd, className, 255) == 0)
            {
                ScoutInterop.Trace(
                    TraceSource.Broker, TraceLevel.Verbose,
                    "CVirtualBroker.GetTypeString: GetClassName failed for " + HwndToString(hwnd));
                return string.Empty;
            }
            else
            {
                ScoutInterop.Trace(
                    TraceSource.Broker, TraceLevel.Info,
                    $"CVirtualBroker.GetTypeString: GetClassName returned '{className}' for {HwndToString(hwnd)}");
                return className.ToString();
            }
        }

        public virtual string GetWindowName(ref ObjectUri o)
        {
            // By default just return the type string for this hwnd
            return GetTypeString(ref o);
        }
        /// <summary>
        /// The base has no control model, so it returns an empty string.
        /// </summary>
        public virtual string GetControlModel(ref ObjectUri o, ulong handle, string topLevelContainerName)
        {
            return string.Empty;
        }

        /// <summary>
        /// Xray members in the base do nothing and return neutral values: 0, false or an empty
        /// string.
        /// </summary>
        public void XrayApplyChangeSet(ref ObjectUri o, string serializedChangeSet)
        {
        }

        public int XrayGetFormTorrovioId(ref ObjectUri o, int hwnd)
        {
            return 0;
        }

        public string XrayGetGuid(ref ObjectUri o)
        {
            return string.Empty;
        }

        public bool XrayIsClone(ref ObjectUri o)
        {
            return false;
        }

        public string XrayGetStatistics(ref ObjectUri o)
        {
            return string.Empty;
        }

        public string XrayGetMasterFileName(ref ObjectUri o)
        {
            return string.Empty;
        }

        public bool XrayGetEnabled(ref ObjectUri o)
        {
            return false;
        }

        public void XraySaveDatabase(ref ObjectUri o)
        {
        }

        public void XraySaveDatabaseWithChecksum(ref ObjectUri o, string adapterId, string checksum)
        {
        }

        public void XraySetTimeLastMatched(ref ObjectUri o, string timeLastMatched)
        {
        }

        /// <summary>
        /// The target is this broker for a broker uri, otherwise the translator named by the uri's
        /// TranslatorId. The method is the first public one whose name and parameter count match,
        /// so among same-count overloads whichever GetMethods lists first is used. Results and
        /// failures both go back through the message's SetReturnMessage, so no exception leaves
        /// this method.
        /// </summary>
        public void InvokeReceived(ref FastInvokeMethod fastInvokeMethod)
        {
            try
            {
                object target = null;
                if (fastInvokeMethod.Uri.IsBrokerUri)
                {
                    target = this;
                }
                else
                {
                    // Matching updates are handled only for translator calls, before the
                    // translator is looked up.
                    HandleMatchingUpdates(fastInvokeMethod);
                    target = GetTranslator(fastInvokeMethod.Uri.TranslatorId);
                }

                MethodInfo m = null;
                MethodInfo[] mis = target.GetType().GetMethods();
                foreach (var mi in mis)
                {
                    var pis = mi.GetParameters();
                    if (mi.Name == fastInvokeMethod.Name && fastInvokeMethod.ArgsLength == pis.Length)
                    {
                        m = mi;
                        break;
                    }
                }

                if (m == null)
                {
                    throw new Exception($"Broker:{BrokerId}: Could not find target method {fastInvokeMethod.Name}");
                }

                ParameterInfo[] pinfos = m.GetParameters();
                if (fastInvokeMethod.ArgsLength != pinfos.Length)
                {
                    throw new Exception(
                        $"Broker:{BrokerId}: fastInvokeMethod Parameter count different {fastInvokeMethod.ArgsLength} {pinfos.Length}");
                }

                object[] parameters = null;
                if (fastInvokeMethod.ArgsLength > 0)
                {
                    parameters = new object[fastInvokeMethod.ArgsLength];

                    for (int i = 0; i < fastInvokeMethod.ArgsLength; i++)
                    {
                        object o = null;
                        IPC_VARIANT ipcVariant = fastInvokeMethod.Args[i];
                        // Records and arrays need the declared parameter type to be rebuilt; any
                        // other variant converts to its plain value without it.
                        if (ipcVariant.IsRecord)
                        {
                            ParameterInfo pi = pinfos[i];
                            o = ipcVariant.GetRecord(pi.ParameterType);
                        }
                        else if (ipcVariant.IsArray)
                        {
                            ParameterInfo pi = pinfos[i];
                            // Array elements are rebuilt with the invoke management service passed
                            // in.
                            o = ipcVariant.GetArray(pi.ParameterType, mInvokeManagementService, null);
                        }
                        else
                        {
                            o = ipcVariant.GetValue(true);
                        }

                        parameters[i] = o;
                    }
                }
                else
                {
                    // A call with no arguments gets an empty array rather than null.
                    parameters = new object[0];
                }

                object result = m.Invoke(target, parameters);
                // The declared return type goes with the result, so a void method's null result
                // can be encoded by type.
                fastInvokeMethod.mFastInvokeMessage.SetReturnMessage(result, m.ReturnType);
            }
            catch (Exception ex)
            {
                // Reflection wraps exceptions thrown by the target, so the exception passes
                // through ExceptionHelper.GetRealException first; what it returns is what gets
                // traced and sent back as the error reply.
                ex = ExceptionHelper.GetRealException(ex);
                ScoutInterop.TraceException(TraceSource.Broker, ex);
                fastInvokeMethod.mFastInvokeMessage.SetReturnMessage(ex);
            }
        }

        /// <summary>
        /// Creates an IThrowEvent proxy for the subscriber's uri and event name, stores it in the
        /// event collection so raised events reach the subscriber, and always replies true.
        /// </summary>
        public void EventSubscriptionReceived(ref FastAddEventHandler eventSubscriptionNotice)
        {
            IThrowEvent instance = RaltaRixIPCEventProxy.CreateProxy<IThrowEvent>(eventSubscriptionNotice.Uri,
                mInvokeManagementService, true, eventSubscriptionNotice.EventName);
            mInvokeManagementService.EventCollection().UpdateEventCollection(eventSubscriptionNotice.Uri,
                eventSubscriptionNotice.EventName, instance);
            eventSubscriptionNotice.mFastInvokeMessage.SetReturnMessage(true, typeof(bool));
        }

        /// <summary>
        /// Removes the proxy for that uri and event name and always replies true.
        /// </summary>
        public void EventUnsubscriptionReceived(ref FastRemoveEventHandler eventUnsubscriptionNotice)
        {
            mInvokeManagementService.EventCollection()
                .RemoveEventProxy(eventUnsubscriptionNotice.Uri, eventUnsubscriptionNotice.EventName);
            eventUnsubscriptionNotice.mFastInvokeMessage.SetReturnMessage(true, typeof(bool));
        }

        public IInvokeManagementService GetInvokeManagementService()
        {
            return mInvokeManagementService;
        }

        public virtual bool Supports(object o)
        {
            return false;
        }

        public virtual CVirtualControlTranslator GetTranslator(object o)
        {
            return null;
        }

        public virtual string VirtualInterfaceTypeName(object o)
        {
            return string.Empty;
        }

        public virtual string TargetTypeName(object o)
        {
            return string.Empty;
        }


        public string GetNativeType(ref ObjectUri o)
        {
            return GetTypeString(ref o);
        }

        public string GetNativeVersion(ref ObjectUri o)
        {
            return "0.0.0.0";
        }

        /// <summary>
        /// True only when the control's object id maps to a nonzero translator id, which holds from
        /// its created notice until its destroyed notice. A null control gives false before any
        /// lookup.
        /// </summary>
        public virtual bool AdapterNotified(object control)
        {
            if (control is null)
            {
                return false;
            }
            ulong objectId = GetIdFromObject(control);
            ulong id = GetTranslatorIdForObject(objectId);

            if (id != 0)
            {
                return true;
            }

            return false;
        }
    }
}
