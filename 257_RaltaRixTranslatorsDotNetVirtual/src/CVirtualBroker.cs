/*
 * Brokers calls between remote callers and the virtual control translators in this process, and
 * tells a response window when virtual controls are created, reparented or destroyed. Initialize
 * must run first: it starts the Scout, shared memory, IPC and remoting layers from one INI path,
 * stores the response window, and creates the WindowsMessageInvokeManagementService that later
 * hands invokes and event subscriptions back to this object through IInvokeNotification. Each
 * incoming invoke is dispatched by reflection, either to the broker itself or to a translator
 * looked up by ID in mTranslators. The object-to-translator map and the top-level window maps are
 * shared state guarded by mLock, while object lookup and Xray operations are abstract and supplied
 * by subclasses.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Text;
using RaltaRix.Utils;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;
using Torrovio.Memory;
using Torrovio.Remoting;
using Torrovio.Remoting.InvokeStructs;
using Torrovio.Xray;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Adapters.Virtual.VirtualInterop;
using TraceLevel = Torrovio.Interop.TraceLevel;
using TraceSource = Torrovio.Interop.TraceSource;

namespace RaltaRix.Translators.DotNet.Virtual
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    public abstract partial class CVirtualBroker : IVirtualBroker, IInvokeNotification, IInvokeSupport, ITranslatorTypes, IDotNetBroker
    {
        #region Private static fields
        /// <summary>
        /// Used as the prefix of the method name in AddTranslator's trace messages.
        /// </summary>
        private const string ClassName = "CVirtualBroker"; // Name of class cVirtualBroker
        /// <summary>
        /// All three Send*Notification methods send this fixed ID, not the registered
        /// mWM_OS_IPC_INVOKE value.
        /// </summary>
        private const int InvokeMessageId = 0x8007; // WM_APP + 7, sent to the response window
        #endregion

        /// <summary>
        /// Only writes a trace line, so the broker has no response window, services or object
        /// collection until Initialize is called.
        /// </summary>
        public CVirtualBroker()
        {
            System.Diagnostics.Trace.WriteLine("CVirtualBroker.Constructor");
        }
        #region Properties

        #region Protected Fields

        /// <summary>
        /// Zero until Initialize; every Send*Notification method sends to this window, with the
        /// container window as wParam.
        /// </summary>
        protected IntPtr mResponseWindow = (IntPtr)0; // Virtual Broker's response window
        protected IntPtr mRegisterHandler = (IntPtr)0; // Address of registration method
        protected String mIniPath; // Full path to the INI file
        protected IntPtr mTranslatorModule; // Handle to the module containing the virtual translator
        protected WindowsMessageInvokeManagementService mInvokeManagementService = null; // Invoke Management Service
        /// <summary>
        /// Stays 0 until Initialize registers the message name, so the WM_OS_IPC_INVOKE property
        /// reads 0 before then.
        /// </summary>
        protected uint mWM_OS_IPC_INVOKE = 0;   // WM_OS_IPC_Invoke window message
        /// <summary>
        /// Set only at the end of Initialize, after every service it creates exists, so a repeated
        /// call returns at once and changes nothing, even if its arguments differ.
        /// </summary>
        protected bool mInitialized = false // Allow Initialize() to be called only once
            ;    // Whether the broker is initialized
        /// <summary>
        /// Supplied by Initialize; ContainsObject and ObjectsCount call it directly and so need
        /// Initialize to have run.
        /// </summary>
        protected IObjectCollectionManager mObjectCollection = null; // Repository of control-level objects
        protected List<IpcUri> mMatchedControls = null; // List of matched controls
        
        /// <summary>
        /// Readonly only protects the reference: the property hands out this same list, so callers
        /// can add or remove entries.
        /// </summary>
        protected readonly List<string> mExpressNativeTypes = new List<string>();

        // Translator ID to the translator
        protected SortedDictionary<ulong, CVirtualControlTranslator> mTranslators = new SortedDictionary<ulong, CVirtualControlTranslator>();

        // Top Level Virtual Object ID to Hwnd Map
        protected Dictionary<ulong, IntPtr> mTopLevelHwndMap = new Dictionary<ulong, IntPtr>();

        // Virtual control ID to its Translator
        protected Dictionary<ulong, ulong> mTranslatorMap = new Dictionary<ulong, ulong>();

        // Map of Top-Level Windows to Virtual Window Handles
        protected System.Collections.Generic.SortedDictionary<IntPtr /*NativeHwnd*/, IntPtr /*VirtualHWND*/> mTopLevelWindows = new System.Collections.Generic.SortedDictionary<IntPtr /*NativeHwnd*/, IntPtr /*VirtualHWND*/>();

        // List of native Win32 controls already subscribed to events. Cached to prevent duplicate event subscriptions.
        protected System.Collections.Generic.SortedDictionary<IntPtr /*Hwnd*/, IntPtr /*Subscription Proc Address*/> mWin32ControlsAlreadySubscribedToEvents = new System.Collections.Generic.SortedDictionary<IntPtr /*Hwnd*/, IntPtr /*Subscription Proc Address*/>();

        // Map events that are subscribed on a per control basis
        protected Dictionary<string, List<IpcUri>> mEventToControlsMap = new Dictionary<string, List<IpcUri>>();
        /// <summary>
        /// Maps a virtual control's object ID to its translator ID. SendControlCreatedNotification
        /// adds entries and RemoveControlFromTranslatorMap removes them, both under mLock, and
        /// GetTranslatorIdForObject reads it.
        /// </summary>
        protected Dictionary<IpcUri, List<string>> mControlToEventsMap = new Dictionary<IpcUri, List<string>>();

        // Shared unique ID generator
        protected ulong mTranslatorId = 1;

        // Lock used to prevent concurrent access to broker dictionaries
        protected object mLock = new object();
        
        #endregion

        #region Public Properties
        /// <summary>
        /// Path to the INI path
        /// </summary>
        public String IniPath
        {
            // Null until Initialize stores the path.
            [DebuggerStepThrough]
            get { return mIniPath; }
        }

        /// <summary>
        /// The native types this broker can support
        /// </summary>
        public List<string> ExpressNativeTypes
        {
            // Returns the live list, not a copy.
            [DebuggerStepThrough]
            get { return mExpressNativeTypes; }
        }

        /// <summary>
        /// Registered window message ID for this broker's invoke messages
        /// </summary>
        public uint WM_OS_IPC_INVOKE
        {
            // The ID Initialize registered for the "WM_OS_IPC_INVOKE" name; 0 before Initialize.
            [DebuggerStepThrough]
            get { return mWM_OS_IPC_INVOKE; }
        }

        /// <summary>
        /// The invoke management service of this broker
        /// </summary>
        public IInvokeManagementService InvokeManagementService
        {
            [DebuggerStepThrough]
            get
            {
                // Null before Initialize; GetInvokeManagementService returns the same instance.
                return mInvokeManagementService;
            }
        }

        /// <summary>
        /// Unique ID for this broker instance
        /// </summary>
        public ulong BrokerId
        {
            [DebuggerStepThrough]
            get { return mBrokerId; }
            // Nothing in this class assigns it, so it stays 0 until a caller sets it; it appears
            // only in trace and exception text here.
            set { mBrokerId = value; }
        }
        protected ulong mBrokerId = 0;

        /// <summary>
        /// Queried from the operating system on every read rather than cached.
        /// </summary>
        public ulong ProcessId
        {
            [DebuggerStepThrough]
            get { return (ulong)Kernel.GetCurrentProcessId(); }
        }

        /// <summary>
        /// Each read hands out the current counter value and advances it, so the counter starting
        /// at 1 gives IDs 1, 2, 3, and so on. Reading the property only to inspect it still
        /// consumes an ID.
        /// </summary>
        public ulong NextTranslatorId
        {
            [DebuggerStepThrough]
            get {return mTranslatorId++;}
        }

        /// <summary>
        /// The registration method address passed to Initialize, stored as an IntPtr; zero before
        /// Initialize.
        /// </summary>
        public IntPtr RegisterHandler
        {
            [DebuggerStepThrough]
            get { return mRegisterHandler; }
        }

        /// <summary>
        /// The same handle the Send*Notification methods post to; zero before Initialize.
        /// </summary>
        public IntPtr ReponseWindowHandle
        {
            [DebuggerStepThrough]
            get { return mResponseWindow; }
        }

        #endregion

        #endregion

        #region Public Methods
        
        #region Initialization Methods
        /// <summary>
        /// Initialization routine
        /// </summary>
        /// <param name="hResponseWindow">Handle to the Virtual Control's message target window</param>
        /// <param name="pfnRegisterHandler">Address of the registration method</param>
        /// <param name="iniPath">Path to RaltaRix Scout ini file</param>
        /// <param name="objectCollectionManager">Repository of control-level objects</param>
        public virtual void Initialize(Int32 hResponseWindow, Int64 pfnRegisterHandler, String iniPath, IObjectCollectionManager objectCollectionManager)
        {
            // A second call leaves the first call's window, paths and services in place.
            if (mInitialized)
                return;

            // The handle and address are formatted in hex for the trace; hResponseWindow is a
            // 32-bit value and pfnRegisterHandler a 64-bit one.
            Trace.WriteLine(String.Format("CVirtualBroker.Initialize: hResponseWindow=0x{0:X}, pfnRegisterHandler=0x{1:X}, iniPath={2}", hResponseWindow, pfnRegisterHandler, iniPath));

            // Initialize the RaltaRix Scout engine
            ScoutInterop.Initialize(iniPath);
            // Every interop layer is started with the same INI path before any state is stored,
            // and all of them run before the Send* methods create SharedMemory objects.
            SharedMemory.Initialize(iniPath);
            IpcInterop.Initialize(iniPath);
            ScoutRemotingInterop.Initialize(iniPath);

            // The 32-bit and 64-bit arguments are widened into IntPtr handles for the Win32 calls
            // made later.
            mResponseWindow = new IntPtr(hResponseWindow);
            mRegisterHandler = new IntPtr(pfnRegisterHandler);
            mIniPath = iniPath; 
            mObjectCollection = objectCollectionManager;

            // Dynamically register to receive window messages from the Core that have the name "WM_OS_IPC_INVOKE"
            mTranslatorModule = IntPtr.Zero;
            // RegisterWindowMessage returns the same ID to every process that registers the same
            // string, so the broker and the Core agree on the message number without hard-coding
            // it.
            mWM_OS_IPC_INVOKE = (UInt32)User.RegisterWindowMessage("WM_OS_IPC_INVOKE");
            // Must come after mResponseWindow is assigned, because the service is built around
            // that window and is handed this broker to call back into.
            mInvokeManagementService = new WindowsMessageInvokeManagementService(this.mResponseWindow, this); ;
            // Set last, so an exception thrown by any step above leaves the flag false and a later
            // call retries the whole setup.
            mInitialized = true;
        }
        #endregion

        #region Translator methods

        /// <summary>
        /// Add a new Translator to the collection
        /// </summary>
        public void AddTranslator(CVirtualControlTranslator translator)
        {
            // Used only to prefix the trace messages below; pid is read but not used.
            const string methodName = ClassName + ".AddTranslator";
            UInt64 pid = (UInt64)Kernel.GetCurrentProcessId();

            UInt64 translatorKey;
            // Adding the same instance twice logs the existing ID and returns, so each translator
            // instance holds one ID and a duplicate add uses no counter value.
            if (TranslatorExists(translator, out translatorKey))
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, methodName + " (B=" + BrokerId + "): Translator " + translator.GetType().ToString() + " already exists, ID=0x" + translatorKey.ToString("X"));
                return; // Translator already in the collection
            }

            // Assign a translator ID
            UInt64 id = NextTranslatorId;
            // For the first translator added, NextTranslatorId returns 1 and this traces "ID=0x1";
            // the next new translator gets 0x2.
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, methodName + " (B=" + BrokerId + "): Adding translator " + translator.GetType().ToString() + " with ID=0x" + id.ToString("X"));
            // mTranslators is sorted by ID, and that ID is what incoming URIs carry as
            // TranslatorId for InvokeReceived to find the translator.
            mTranslators.Add(id, translator);
        }

        /// <summary>
        /// Gets the translator with the given ID, or null if the broker does not have it
        /// </summary>
        /// <param name="id">ID of the translator</param>
        public CVirtualControlTranslator GetTranslator(ulong id)
        {
            // Returns null for an unknown ID instead of throwing; InvokeReceived passes that
            // result on as the invoke target.
            CVirtualControlTranslator result = null;

            if (mTranslators.ContainsKey(id))
                result = mTranslators[id];

            return result;
        }

        /// <summary>
        /// Gets whether the virtual Translator exists in the collection
        /// </summary>
        /// <param name="key">An out parameter get back the key of the translator in the collection</param>
        /// <param name="translator">Translator to search for</param>
        private bool TranslatorExists(CVirtualControlTranslator translator, out UInt64 key)
        {
            // MaxValue is what the out key holds when no match is found; callers should rely on
            // the bool result instead.
            key = UInt64.MaxValue;
            // A linear scan comparing each stored translator with ==, so lookup cost grows with
            // the number of translators.
            foreach (KeyValuePair<UInt64, CVirtualControlTranslator> pair in mTranslators)
            {
                if (pair.Value == translator)
                {
                    key = pair.Key;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the translator ID for the virtual Translator. By definition, a call to this method
        /// assumes that the passed translator is already in the collection
        /// </summary>
        public UInt64 GetTranslatorId(CVirtualControlTranslator translator)
        {
            // Unlike GetTranslator, an unknown translator raises ArgumentException naming the
            // translator's full type name.
            UInt64 id;
            if (TranslatorExists(translator, out id))
                return id;
            else
               throw new ArgumentException("Broker:" + this.BrokerId + ": Translator " + translator.GetType().FullName + " is not in dictionary");
        }
        #endregion

        #region Object Collection

        /// <summary>
        /// Delegates to the collection given to Initialize.
        /// </summary>
        public bool ContainsObject(System.Object o)
        {
            return mObjectCollection.ContainsObject(o);
        }

        /// <summary>
        /// Object identity, lifetime and Xray operations are left to subclasses; AdapterNotified
        /// relies on GetIdFromObject, and SendControlDestroyedNotification only clears translator
        /// and proxy state, not the object collection.
        /// </summary>
        public abstract int GetTorrovioId(System.Object o);

        public abstract System.Object GetObject(ObjectUri uri);
        
        public abstract ulong GetObjectId(System.Object o);

        public abstract System.Object GetObjectFromId(ulong id);

        public abstract ulong GetIdFromObject(System.Object o);

        public abstract void RemoveObject(System.Object o);

        public abstract void RemoveObject(System.Object o, bool sendDestroyedNotification);

        public abstract void ReferenceObject(ulong controlId, ulong handle);

        public abstract void DereferenceObject(ulong controlId, ulong handle);

        public abstract void DereferenceControlObjects(Object control);

        public abstract string GetAncestorTypeNames(ref ObjectUri o, string typeName);

        public abstract void XrayApplyChangeSet(ref ObjectUri o, string serializedChangeSet);

        public abstract string XrayGetStatistics(ref ObjectUri o);

        public abstract string XrayGetMasterFileName(ref ObjectUri o);

        public abstract Boolean XrayGetEnabled(ref ObjectUri o);

        public abstract void XraySaveDatabase(ref ObjectUri o);

        public abstract void XraySaveDatabaseWithChecksum(ref ObjectUri o, string adapterId, string checksum);

        public abstract int XrayGetFormTorrovioId(ref ObjectUri o, int hwnd);

        public abstract string XrayGetGuid(ref ObjectUri o);

        public abstract Boolean XrayIsClone(ref ObjectUri o);

        public abstract void XraySetTimeLastMatched(ref ObjectUri o, string timeLastMatched);

        public abstract void RaiseXrayEvent(string eventName, string eventDetails, string eventLevel);

        /// <summary>
        /// Number of objects in the collection
        /// </summary>
        public int ObjectsCount
        {
            // Reads the count of the collection given to Initialize.
            [DebuggerStepThrough]
            get { return mObjectCollection.Count; }
        }

        /// <summary>
        /// Associate a control uri with a top-level hwnd
        /// </summary>
        public abstract void AssociateControlWithHwnd(IpcUri uri, IntPtr parentHwnd);
        #endregion

        #region CVirtual virtual methods

        /// <summary>
        /// Create an extender window for a virtual control
        /// </summary>
        /// <param name="hwnd">The hwnd of the processed virtual control</param>
        /// <param name="beforeAdapter">Whether this call is before SA_MATCHED</param>
        public virtual Boolean CreateExtenderWindow(IntPtr hwnd, Boolean beforeAdapter)
        {
            // Default implementations report success or "nothing found" without doing any work;
            // subclasses override them for their control framework.
            return true;
        }

        public virtual Boolean DestroyWindow(IntPtr hwnd)
        {
            return true;
        }

        public virtual Boolean Detach(IntPtr hwnd)
        {
            return true;
        }

        /// <summary>
        /// Not virtual, and does nothing; InvokeReceived calls it for every invoke aimed at a
        /// translator, before the translator is looked up.
        /// </summary>
        public void HandleMatchingUpdates(FastInvokeMethod fastInvokeMethod)
        {
            return;
        }

        public virtual Boolean IsEventSubscribed(string eventName, IpcUri ipcUri)
        {
            return false;
        }

        /// <summary>
        /// Get the list of controls subscribed to this event
        /// </summary>
        /// <param name="eventName">Name of event</param>
        /// <param name="subscribedControls">List of Controls subscribed to this event</param>
        /// <returns>Number of events subscribed</returns>
        public virtual int GetControlsSubscribedToEvent(string eventName, ref List<IpcUri> subscribedControls)
        {
            // The base version leaves subscribedControls untouched and reports zero.
            return 0;
        }

        public virtual Boolean IsControlMatched(IpcUri pIpcUri)
        {
            return false;
        }


        /// <summary>
        /// Get the list of actively matched controls
        /// </summary>
        /// <param name="subscribedControls">List of matched Controls</param>
        /// <returns>Number of controls matched</returns>
        public virtual int GetMatchedControls(ref List<IpcUri> subscribedControls)
        {
            // The base version leaves the list untouched and reports zero matched controls.
            return 0;
        }

        public virtual UInt32 ValidateUri(IpcUri ipcUri)
        {
            // Returns 0 for every URI in the base version.
            return 0;
        }
        
        /// <summary>
        /// Checks the native-to-virtual top-level window map under mLock, so the answer is a
        /// snapshot that another thread can change right after the lock is released.
        /// </summary>
        public virtual Boolean IsVirtualWindow(IntPtr hWnd)
        {
            bool result = false;
            lock (mLock)
            {
                result = mTopLevelWindows.ContainsKey(hWnd);
            }
            return result;
        }

        /// <summary>
        /// Checks only mTopLevelHwndMap, so this is true for object IDs registered with
        /// AddTopLevelWindow and false for child controls, even if they are in mTranslatorMap.
        /// </summary>
        public virtual bool IsVirtualControl(ulong objectId)
        {
            bool result = false;
            lock (mLock)
            {
                result = mTopLevelHwndMap.ContainsKey(objectId);
            }
            return result;
        }

        /// <summary>
        /// Gets the top-level virtual object Id to native Hwnd map
        /// </summary>
        public virtual Dictionary<ulong, IntPtr> TopLevelHwndMapCopy
        {
            // The copy is taken under mLock so callers can iterate it without holding the lock;
            // later AddTopLevelWindow or RemoveTopLevelWindow calls do not show up in a copy
            // already returned.
            get 
            {
                Dictionary<ulong, IntPtr> copy;
                lock (mLock)
                {
                    copy = new Dictionary<ulong, IntPtr>(this.mTopLevelHwndMap);
                }

                return copy;
            }
        }

        /// <summary>
        /// Record a new top level window in the top level hwnd map
        /// </summary>
        /// <param name="topLevelWindowObjectId"></param>
        /// <param name="hwnd"></param>
        public virtual void AddTopLevelWindow(UInt64 topLevelWindowObjectId, IntPtr hwnd)
        {
            lock (mLock)
            {
                // The indexer overwrites, so registering the same object ID again replaces its
                // previous hwnd instead of throwing.
                mTopLevelHwndMap[topLevelWindowObjectId] = hwnd;
            }
        }

        /// <summary>
        /// Removes a top level virtual control from the top level hwnd map.
        /// </summary>
        /// <param name="topLevelWindowObjectId">Virtual Id of the top level window to remove.</param>
        public virtual void RemoveTopLevelWindow(UInt64 topLevelWindowObjectId)
        {
            lock (mLock)
            {
                // Removing an ID that is not present does nothing.
                mTopLevelHwndMap.Remove(topLevelWindowObjectId);
            }
        }

        private void DestroyVirtualWindow(IntPtr hVirtualWnd)
        {
            // Private and empty.
            return;
        }

        public UInt64 GetTranslatorIdForObject(UInt64 objectId)
        {
            // Object ID 0 is answered at once with 0, without taking the lock.
            if (objectId == 0)
                 return 0;
            
            // 0 is the "not mapped" result; IDs issued by NextTranslatorId start at 1, and
            // AdapterNotified treats any nonzero value as mapped.
            UInt64 translatorId = 0;
            lock (mLock)
            {
                if (mTranslatorMap.ContainsKey(objectId))
                {
                    translatorId = mTranslatorMap[objectId];
                }
            }

            return translatorId;
        } // GetTranslatorIdForObject

        private void ReplaceObjectInMaps(UInt64 oldObjId, UInt64 newObjId)
        {
            // Private and empty.
            return;
        }

        /// <summary>
        /// Perform the following actions:
        /// <list type="bullet">
        /// <item>Add the child control to the collection of virtual controls</item>
        /// <item>Send a message to the virtual control's container window giving it the unique ID for the new control</item>
        /// </list>
        /// </summary>
        /// <param name="containerWindow">Window sending the message (handle to the virtual control's container window)</param>
        /// <param name="uri">The Torrovio IPC URI for the control and the process it is in.</param>
        /// <param name="parentUri">The Torrovio IPC URI for the parent control and the process it is in.</param>
        /// <param name="virtualInterfaceTypeName">The type name of the virtual interface</param>
        /// <param name="targetTypeName">The type name of the target</param>
        /// <param name="nativeTypeName">The type name of the virtual control</param>
        /// <param name="nativeVersion">The version of the virtual control</param>
        public void SendControlCreatedNotification(IntPtr containerWindow, IpcUri uri, IpcUri parentUri, String virtualInterfaceTypeName, String targetTypeName, String nativeTypeName, String nativeVersion)
        {
            // Without a container window nothing is recorded and no message is sent, so the
            // control never enters mTranslatorMap.
            if (containerWindow == IntPtr.Zero)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "CVirtualBroker.SendControlCreatedNotification(B=" + this.BrokerId + "): Unable to send ControlCreated message for control uri=" + uri + " - container window is NULL");
                return;
            }

            // Add the object to the translator ID mapper
            lock (mLock)
            {
                try
                {
                    // The first registration of an object ID wins: a repeat with a different
                    // TranslatorId keeps the old mapping and still sends the message below.
                    if (mTranslatorMap.ContainsKey(uri.ObjectId) == false)
                    {
                        mTranslatorMap.Add(uri.ObjectId, uri.TranslatorId);
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "CVirtualBroker.SendControlCreatedNotification(B=" + this.BrokerId + "): Added control uri=" + uri + " to translator map");
                    }
                }
                catch (Exception ex)
                {
                    // An error while updating the map is only traced, so the notification is still
                    // sent.
                    ScoutInterop.TraceException(TraceSource.Framework, ex);
                }
            }

            // Construct a container to transport the message
            VirtualControlCreatedMessage createControlMessage = new VirtualControlCreatedMessage();

            // The container handle travels twice: inside the message body here and as wParam of
            // SendMessage below.
            IpcHandle ipcContainerWindow = new IpcHandle(containerWindow);
            createControlMessage.ContainerHwnd = ipcContainerWindow;

            createControlMessage.Uri = uri;
            createControlMessage.ParentUri = parentUri;
            createControlMessage.TargetType = targetTypeName;
            createControlMessage.VirtualInterfaceType = virtualInterfaceTypeName;
            createControlMessage.NativeType = nativeTypeName;
            createControlMessage.NativeVersion = nativeVersion;

            // The message goes in two layers: the body in one shared memory block, then a
            // transport container holding that block's handle and the ControlCreated ID in a
            // second block whose handle is passed as lParam.
            SharedMemory msgMem = new SharedMemory(createControlMessage);
            InvokeTransportContainer invokeMessage = new InvokeTransportContainer(msgMem.Handle, IPCTranslatorMessageId.ControlCreated);
            SharedMemory invokeMem = new SharedMemory(invokeMessage);

            // SendMessage is synchronous and returns only after the response window has handled
            // the message, which is why both shared memory blocks can be freed right afterwards;
            // retval is not inspected.
            IntPtr retval = User.SendMessage(mResponseWindow, InvokeMessageId, containerWindow, invokeMem.Handle);
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "CVirtualBroker.SendControlCreatedNotification(B=" + this.BrokerId + "): Sent ControlCreated message for control uri=" + uri + ","
                             + " parent uri=" + parentUri
                             + " to virtual control container " + this.HwndToString(containerWindow));

            // The outer transport block is freed first, then the body block it points to.
            invokeMem.DeallocateAll();
            msgMem.DeallocateAll();
        }

        /// <summary>
        /// Perform the following actions:
        /// <list type="bullet">
        /// <item>Sends a message to the container telling the VirtualControlContainer that a virtual control has been reparented</item>
        /// </list>
        /// </summary>
        public void SendControlReparentedNotification(IntPtr containerWindow, IpcUri controlUri, IpcUri parentUri)
        {
            // A zero container window skips the message entirely, with an Info trace.
            if (containerWindow == IntPtr.Zero)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "CVirtualBroker.SendControlReparentedNotification(B=" + this.BrokerId + "): Unable to send ControlReparented message for control uri=" + controlUri + " - container window is NULL");
                return;
            }

            // Unlike the create and destroy messages, this message carries no container hwnd in
            // its body; the container goes only as wParam.
            VirtualControlReparentedMessage reparentControlMessage = new VirtualControlReparentedMessage();
            reparentControlMessage.Uri = controlUri;
            reparentControlMessage.NewParentUri = parentUri;

            // Same two-layer shared memory layout as ControlCreated, tagged ControlReparented.
            SharedMemory msgMem = new SharedMemory(reparentControlMessage);
            InvokeTransportContainer invokeMessage = new InvokeTransportContainer(msgMem.Handle, IPCTranslatorMessageId.ControlReparented);
            SharedMemory invokeMem = new SharedMemory(invokeMessage);

            // Synchronous send, so the receiver has finished reading both blocks before they are
            // freed below.
            IntPtr retval = User.SendMessage(mResponseWindow, InvokeMessageId, containerWindow, invokeMem.Handle);
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "CVirtualBroker.SendControlReparentedNotification(B=" + this.BrokerId + "): Send ControlReparented message for control uri=" + controlUri + ", "
                + "parent uri=" + parentUri + " to virtual control container " + this.HwndToString(containerWindow));

            // Freed outer first, then inner, as in the other notifications.
            invokeMem.DeallocateAll();
            msgMem.DeallocateAll();
        }

        /// <summary>
        /// Send notification to the container window, notifying it that a virtual control has been destroyed
        /// </summary>
        /// <param name="containerWindow">Window sending the message (handle to the virtual control's container window)</param>
        /// <param name="uri">The Torrovio IPC URI for the control and the process it is in.</param>
        public void SendControlDestroyedNotification(IntPtr containerWindow, IpcUri uri)
        {
            // A zero container window returns before any cleanup, so the map entry, event proxies
            // and proxy registration for the URI all stay in place.
            if (containerWindow == IntPtr.Zero)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "CVirtualBroker.SendControlDestroyedNotification(B=" + this.BrokerId + "): Unable to send ControlDestroyed message for control uri=" + uri + " - container window is NULL");
                return;
            }

            // Local state is cleared before the container is told, so no further invokes for the
            // control find a translator mapping.
            RemoveControlFromTranslatorMap(uri);

            // Remove all proxies in events collection, just in case control was alive
            mInvokeManagementService.EventCollection().RemoveAllProxies(uri);

            // Cause the uri to be unregistered with the proxy registry
            mInvokeManagementService.UnregisterProxy(uri);

            // Construct a remoting container to transport the message
            VirtualControlDestroyedMessage destroyControlMessage = new VirtualControlDestroyedMessage();

            IpcHandle ipcContainerWindow = new IpcHandle(containerWindow);
            destroyControlMessage.ContainerHwnd = ipcContainerWindow;

            destroyControlMessage.Uri = uri;

            // Same two-layer layout, tagged ControlDeleted.
            SharedMemory msgMem = new SharedMemory(destroyControlMessage);
            InvokeTransportContainer invokeMessage = new InvokeTransportContainer(msgMem.Handle, IPCTranslatorMessageId.ControlDeleted);
            SharedMemory invokeMem = new SharedMemory(invokeMessage);

            // Synchronous, so freeing the blocks afterwards does not race the receiver.
            IntPtr retval = User.SendMessage(mResponseWindow, InvokeMessageId, containerWindow, invokeMem.Handle);
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "CVirtualBroker.SendControlDestroyedNotification(B=" + this.BrokerId + "): Sent ControlDestroyed message for control uri=" + uri + " to virtual control container " + this.HwndToString(containerWindow));

            // Outer block freed before inner, matching the other Send* methods.
            invokeMem.DeallocateAll();
            msgMem.DeallocateAll();
        }

        public void RemoveControlFromTranslatorMap(IpcUri uri)
        {
            // Only the URI's ObjectId is used; its TranslatorId is ignored.
            RemoveControlFromTranslatorMap(uri.ObjectId);
        }

        public void RemoveControlFromTranslatorMap(UInt64 objectId)
        {
            // Remove the object to the translator ID mapper
            lock (mLock)
            {
                try
                {
                    // Removing an ID that is not mapped is a silent no-op, so this can be called
                    // more than once for the same control.
                    if (mTranslatorMap.ContainsKey(objectId))
                    {
                        mTranslatorMap.Remove(objectId);
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "CVirtualBroker.RemoveControlFromTranslatorMap(B=" + this.BrokerId + "): Removed control objectId=" + objectId + " from translator map");
                    }
                }
                catch (Exception ex)
                {
                    // Errors are traced and swallowed so callers such as
                    // SendControlDestroyedNotification continue their cleanup.
                    ScoutInterop.TraceException(TraceSource.Framework, ex);
                }
            }
        }

        /// <summary>
        /// Fire a event on the Virtual Control in the access process space
        /// </summary>
        public void ThrowEvent(string eventName, string eventArg0, string eventArg1, string eventArg2)
        {
            // Every failure, including a missing handler, is swallowed and traced at Info level,
            // so the caller never learns whether the event was delivered.
            try
            {
                IEventCollection eventCollection = this.mInvokeManagementService.EventCollection();

                if (eventCollection != null)
                {
                    // Only the handler registered for the broker URI and this event name receives
                    // the event; with no subscriber the call does nothing.
                    IThrowEvent throwEvent = this.GetThrowEvent(eventName);
                    if (throwEvent != null)
                        throwEvent.ThrowEvent(eventArg0, eventArg1, eventArg2);
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, string.Format("ThrowEvent - Exception {0} for event {1}", ex.Message, eventName));
            }
        }

        private IThrowEvent GetThrowEvent(string eventName)
        {
            // Event proxies for broker-level events are stored under the broker URI built from a
            // zero handle, which is the key used for the lookup below.
            IpcUri systemUri = IpcUri.GetUriForBroker(IntPtr.Zero);
            IThrowEvent throwEvent = null;
            // Returns null before Initialize has created the invoke management service.
            if (this.mInvokeManagementService == null)
                return throwEvent;

            IEventCollection eventCollection = this.mInvokeManagementService.EventCollection();

            if (eventCollection != null)
            {
                // The stored interface is cast with as, so an entry that is not an IThrowEvent
                // gives null instead of throwing.
                IThrowEvent firstThrowEvent = eventCollection.GetEventInterface(systemUri, eventName) as IThrowEvent;
                if (firstThrowEvent != null)
                    throwEvent = firstThrowEvent;
            }

            return throwEvent;
        }

        /// <summary>
        /// Convert an HWND to a string for use in ScoutInterop.Trace() calls
        /// </summary>
        protected String HwndToString(IntPtr hwnd)
        {
            // Formats the handle as eight hex digits, e.g. a handle of 0x1A2B prints as
            // "HWND:00001A2B".
            return String.Format("HWND:{0:X8}", hwnd.ToInt32());
        }

        #endregion 

        #region IVirtualBroker Members

        public virtual String GetTypeString(ref ObjectUri o)
        {
            // The object URI's Id is reinterpreted as a native window handle for the Win32 call.
            IntPtr hwnd = new IntPtr((long)o.Id);
            StringBuilder result = new StringBuilder(256);
            // The buffer holds 256 characters and 255 is passed as the limit; a return of 0 means
            // the call failed, and that yields an empty string rather than an exception.
            if (User.GetClassName(hwnd, result, 255) == 0)
            {
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, "CVirtualBroker.GetTypeString: GetClassName failed for " + this.HwndToString(hwnd));
                return String.Empty;
            }
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, "CVirtualBroker.GetTypeString: GetClassName returned '" + result + "' for " + this.HwndToString(hwnd));            
            return result.ToString();
        }

        /// <summary>
        /// Returns the window class name, not the window text.
        /// </summary>
        public virtual string GetWindowName(ref ObjectUri o)
        {
            return GetTypeString(ref o);
        }

        /// <summary>
        /// The base version has no model and returns an empty string for any control.
        /// </summary>
        public virtual String GetControlModel(ref ObjectUri o, ulong handle, String topLevelContainerName)
        {
            return String.Empty;
        }

        #endregion

        #region IVirtualBroker Events

        #region XrayEvent Delegate
        /// <summary>
        /// Neither event is raised in this class.
        /// </summary>
        public event XrayBrokerEventDelegate XrayEvent;
        #endregion

        #region XrayFrameworkDetected Delegate
        public event XrayFrameworkDetectedDelegate XrayFrameworkDetected;
        #endregion

        #endregion

        #endregion

        #region IInvokeNotification

        /// <summary>
        /// Any failure, from lookup through unmarshaling to the target's own exception, is caught
        /// below and sent back as the reply instead of being thrown to the transport.
        /// </summary>
        public void InvokeReceived(ref FastInvokeMethod fastInvokeMethod)
        {
            try
            {
                Object target = null;
                // Broker URIs dispatch to this object's own public methods; all others go to the
                // translator whose ID the URI carries.
                if (fastInvokeMethod.Uri.IsBrokerUri)
                {
                    target = this;
                }
                else
                {
                    this.HandleMatchingUpdates(fastInvokeMethod);
                    // GetTranslator returns null for an unknown ID, and the GetType call below
                    // then throws, which the catch turns into an error reply.
                    target = GetTranslator(fastInvokeMethod.Uri.TranslatorId);
                }

                MethodInfo methodInfo = null;
                // Overloads are told apart only by name and argument count, and the first match
                // wins; GetMethods returns methods in no guaranteed order, so two overloads with
                // equal arity cannot be targeted reliably.
                MethodInfo[] allMethods = target.GetType().GetMethods();
                foreach (MethodInfo methodCheck in allMethods)
                {
                    ParameterInfo[] parametersCheck = methodCheck.GetParameters();
                    if (methodCheck.Name == fastInvokeMethod.Name && fastInvokeMethod.ArgsLength == parametersCheck.Length)
                    {
                        methodInfo = methodCheck;
                        break;
                    }
                }
                if (methodInfo == null)
                    throw new Exception("Broker:" + this.BrokerId + ": Could not find target method " + fastInvokeMethod.Name);

                ParameterInfo[] parameters = methodInfo.GetParameters();

                if (fastInvokeMethod.ArgsLength != parameters.Length)
                    throw new Exception("Broker:" + this.BrokerId + ": fastInvokeMethod Parameter count different " + fastInvokeMethod.ArgsLength + " " + parameters.Length);

                object[] pArgs = null;
                if (fastInvokeMethod.ArgsLength > 0)
                {
                    pArgs = new object[fastInvokeMethod.ArgsLength];
                    for (int i = 0; i < fastInvokeMethod.ArgsLength; i++)
                    {
                        object unmarshaledArg = null;
                        IPC_VARIANT arg = fastInvokeMethod.Args[i];

                        // Records and arrays need the declared parameter type to be rebuilt, so
                        // they are unmarshaled against the matched method's signature; other
                        // values are read directly from the variant.
                        if (arg.IsRecord)
                        {
                            ParameterInfo pi = parameters[i];
                            unmarshaledArg = arg.GetRecord(pi.ParameterType);
                        }
                        else if (arg.IsArray)
                        {
                            ParameterInfo pi = parameters[i];
                            // Arrays also get the invoke management service, which the
                            // unmarshaling can use when array elements must be resolved across the
                            // process boundary.
                            unmarshaledArg = arg.GetArray(pi.ParameterType, this.mInvokeManagementService, null);
                        }
                        else
                        {
                            unmarshaledArg = arg.GetValue(true);
                        }

                        pArgs[i] = unmarshaledArg;
                    }
                }
                else
                {
                    // A zero-argument call gets an empty array.
                    pArgs = new object[0];
                }

                // The return value is sent back with the method's declared return type, so a void
                // method sends null typed as System.Void.
                object retValue = methodInfo.Invoke(target, pArgs);
                fastInvokeMethod.mFastInvokeMessage.SetReturnMessage(retValue, methodInfo.ReturnType, new object[0]);
            }
            catch (Exception e)
            {
                // MethodInfo.Invoke wraps exceptions thrown by the target in a
                // TargetInvocationException; the caught exception passes through GetRealException
                // before it is traced and returned as the reply.
                e = RaltaRix.Utils.Extensions.ExceptionExtension.GetRealException(e);
                ScoutInterop.TraceException(TraceSource.Framework, e);
                fastInvokeMethod.mFastInvokeMessage.SetReturnMessage(e);
            }
        }

        public void EventSubscriptionReceived(ref FastAddEventHandler eventSubscriptionNotice)
        {
            // Each subscription gets a new proxy that forwards the named event back to the
            // subscriber's URI; it is stored under that URI and event name, the same key
            // GetThrowEvent later looks up.
            IThrowEvent proxy = RaltaRixIPCEventProxy.CreateProxy<IThrowEvent>(eventSubscriptionNotice.Uri, this.mInvokeManagementService, true, eventSubscriptionNotice.EventName);
            this.mInvokeManagementService.EventCollection().UpdateEventCollection(eventSubscriptionNotice.Uri, eventSubscriptionNotice.EventName, proxy);
            eventSubscriptionNotice.mFastInvokeMessage.SetReturnMessage(true, typeof(bool), new object[0]);
        }

        public void EventUnsubscriptionReceived(ref FastRemoveEventHandler eventUnsubscriptionNotice)
        {
            // Replies true whether or not a proxy was stored for that URI and event.
            this.mInvokeManagementService.EventCollection().RemoveEventProxy(eventUnsubscriptionNotice.Uri, eventUnsubscriptionNotice.EventName);
            eventUnsubscriptionNotice.mFastInvokeMessage.SetReturnMessage(true, typeof(bool), new object[0]);
        }

        #endregion

        #region IInvokeSupport

        public IInvokeManagementService GetInvokeManagementService()
        {
            return mInvokeManagementService;
        }

        #endregion
        #region CVirtual virtual methods

        /// <summary>
        /// Base defaults: no object is supported and no translator or type names are provided, so
        /// subclasses must override these to take part in matching.
        /// </summary>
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
        
        /// <summary>
        /// True only for a control that SendControlCreatedNotification recorded and that has not
        /// since been removed from the translator map; null gives false without any lookup.
        /// </summary>
        public virtual bool AdapterNotified(object control)
        {
            if (control == null)
                return false;

            // An ID of 0 from GetIdFromObject makes GetTranslatorIdForObject return 0, so such a
            // control counts as not notified.
            ulong id = GetIdFromObject(control);
            if (GetTranslatorIdForObject(id) != 0L)
            {
                return true;
            }
            return false;
        }

        #endregion
        #region IVirtualBroker Members

        /// <summary>
        /// Same as GetTypeString: the native type is the window class name.
        /// </summary>
        public string GetNativeType(ref ObjectUri o)
        {
            return GetTypeString(ref o);
        }

        public string GetNativeVersion(ref ObjectUri o)
        {
            // Always the same fixed version string, whatever the control.
            return "0.0.0.0";
        }

        #endregion

        public abstract string GetDotNetAsyncMethod(string translatorName);
    }
}
