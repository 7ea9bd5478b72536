/*
 * Exposes WinForms and WPF user interface objects in this app domain as virtual controls. It
 * announces their creation, reparenting and destruction to the container windows that host them.
 * Initialize reads configuration, builds the idle timers, hooks window events and loads the
 * translators, and only then publishes the instance that the static callbacks reach through
 * Global. New windows arrive through CreateExtenderWindow, and WPF root visuals arrive through
 * WinEventProc. Both feed recursive creation walks that record id-to-hwnd maps, which the removal
 * paths (RemoveObject, OnUnloaded, DestroyWindow) later undo. When an idle timer is configured,
 * creation is deferred to a queue or a rescan that runs on a fresh thread and is marshalled back
 * to each control's UI thread. A separate pair of maps counts which objects each virtual control
 * holds references to.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using RaltaRix.Utils.Extensions;
using Torrovio.Interop;
using Torrovio.Memory;
using Torrovio.Remoting;
using Torrovio.Remoting.ExpressTranslators;
using RaltaRix.Common.Utils;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Virtual.Interfaces;
using Translators.DotNet.Common;
using FormCollection = System.Windows.Forms.FormCollection;
using IpcUri=Torrovio.Remoting.IpcUri;
using Trace=System.Diagnostics.Trace;
using Control = System.Windows.Forms.Control;
using TabControl = System.Windows.Controls.TabControl;
using TreeView = System.Windows.Controls.TreeView;
using ListView = System.Windows.Controls.ListView;
using ListBox = System.Windows.Controls.ListBox;
using ComboBox = System.Windows.Controls.ComboBox;
using Label = System.Windows.Controls.Label;
using RadioButton = System.Windows.Controls.RadioButton;
using CheckBox = System.Windows.Controls.CheckBox;
using ContextMenu = System.Windows.Controls.ContextMenu;
using MenuItem = System.Windows.Controls.MenuItem;

namespace RaltaRix.Translators.DotNet
{
    /// <summary>
    /// Entry point from VirtualAccessComponent
    /// VAC calls virtually all methods from the worker thread
    /// IPC methods are first handled by OSVAC and callbacks are ran on the worker thread.
    /// EHT notifications from OSVAC API for C# are also ran on the worker thread.
    /// OSVAC API for C# automatically marshals any method calls in the other direction over to the worker thread.
    /// Automation API methods are normally called from the automation proxy thread.
    /// Automation API use the dynamic library for native types which invokes via IPC to VirtualBroker.
    /// The automation proxy thread will reenter this DLL as a result and then callbacks will occur on the automation proxy thread.
    /// VAC ensures that only one PR/automation thread can invoke at any one time.
    /// VAC does not marshal IPC method calls between PR and automation.
    /// </summary>
	public class DotNetVirtualBroker: CVirtualBroker
    {
        #region Private Structures

        /// <summary>
        /// Per-object reference bookkeeping, keyed by the id of each virtual control that refers to
        /// the object. Every member locks the one dictionary, so counts stay consistent when
        /// several threads reference or dereference the same object.
        /// </summary>
        public class ObjectRefInfo
        {
            #region Properties

            public ulong ObjectId { get; }
            /// <summary>
            /// True while any control still holds a count. An entry is deleted as soon as its count
            /// would reach zero, so a nonzero entry count means a real reference.
            /// </summary>
            public bool IsReferenced
            {
                get
                {
                    lock(mRefCountFromControlId)
                    {
                        return mRefCountFromControlId.Count > 0;
                    }
                }
            }

            #endregion Properties

            #region Data Members

            /// <summary>
            /// Maps a virtual control id to how many times that control has referenced this object.
            /// Zero counts are never stored: RemoveReference deletes the entry instead.
            /// </summary>
            private readonly Dictionary<ulong, ulong> mRefCountFromControlId = new Dictionary<ulong, ulong>();

            #endregion Data Members

            #region Public Methods

            public ObjectRefInfo(ulong objectId)
            {
                ObjectId = objectId;
            }

            /// <summary>
            /// Increments the count for the control, or inserts it at 1 on first use, and returns
            /// the new value. For example, two calls with control 7 return 1 and then 2.
            /// </summary>
            public ulong AddReference(ulong virtualControlId)
            {
                ulong refCount;
                lock(mRefCountFromControlId)
                {
                    if(mRefCountFromControlId.TryGetValue(virtualControlId, out refCount))
                    {
                        refCount++;
                        mRefCountFromControlId[virtualControlId] = refCount;
                    }
                    else
                    {
                        refCount = 1;
                        mRefCountFromControlId.Add(virtualControlId, refCount);
                    }
                }

                return refCount;
            }

            /// <summary>
            /// Decrements the control's count and returns what is left. A count of 1 removes the
            /// entry and returns 0. An unknown control id changes nothing and also returns 0,
            /// because TryGetValue leaves refCount at its default.
            /// </summary>
            public ulong RemoveReference(ulong virtualControlId)
            {
                ulong refCount;
                lock (mRefCountFromControlId)
                {
                    if (mRefCountFromControlId.TryGetValue(virtualControlId, out refCount))
                    {
                        // Example: a count of 3 becomes 2 and is stored; a count of 1 takes the
                        // else branch and the entry disappears.
                        if(refCount > 1)
                        {
                            refCount--;
                            mRefCountFromControlId[virtualControlId] = refCount;
                        }
                        else
                        {
                            refCount = 0;
                            mRefCountFromControlId.Remove(virtualControlId);
                        }
                    }
                }

                return refCount;
            }

            /// <summary>
            /// Reports 0 for a control that has never referenced this object or has fully released
            /// it.
            /// </summary>
            public ulong GetReferenceCount(ulong virtualControlId)
            {
                lock (mRefCountFromControlId)
                {
                    ulong refCount;
                    if(mRefCountFromControlId.TryGetValue(virtualControlId, out refCount))
                        return refCount;

                    return 0;
                }
            }

            /// <summary>
            /// Drops the control's entry whatever its count, so IsReferenced may turn false in one
            /// step.
            /// </summary>
            public void FreeAllReferences(ulong virtualControlId)
            {
                lock (mRefCountFromControlId)
                {
                    mRefCountFromControlId.Remove(virtualControlId);
                }
            }

            #endregion Public Methods
        }

        /// <summary>
        /// Records, for a WinForms control hosted inside a WPF WindowsFormsHost, the WPF window
        /// handle that acts as its container and the URI of the WPF element it should appear under.
        /// GetParentUri and GetHwndFromVirtualContainer read these values in place of the WinForms
        /// parent chain.
        /// </summary>
        private class HostedWinFormsInfo
        {
            #region Properties

            internal IntPtr Hwnd
            {
                get;
            }

            internal IpcUri ParentUri
            {
                get;
            }

            #endregion Properties

            #region Constructors

            internal HostedWinFormsInfo(IntPtr hwnd, IpcUri parentUri)
            {
                Hwnd = hwnd;
                ParentUri = parentUri;
            }

            #endregion Constructors
        }

        #endregion Private Structures

        #region Constants

        /// <summary>
        /// Compared against the lowercased full type name of a control's parent in GetParentUri, to
        /// detect the adapter that sits between a hosted WinForms child and its WPF host.
        /// </summary>
        private const string WIN_FORMS_ADAPTER = "system.windows.forms.integration.winformsadapter";

        /// <summary>
        /// Upper bound, in milliseconds, applied as MaximumIdleTimeout to both WPF idle timers.
        /// </summary>
        private const int MAX_WPF_IDLE_TIMEOUT = 2000;        
        /// <summary>
        /// Advanced-configuration key for the WinForms idle timeout. A missing or nonpositive value
        /// leaves WinForms creation synchronous.
        /// </summary>
        private const string WINFORMS_IDLE_TIMEOUT_KEY = "WinFormsIdleTimeout";
        /// <summary>
        /// Advanced-configuration key for the WinForms timer's maximum idle timeout. It is
        /// validated against the idle timeout in SetupWinFormsIdleTimer.
        /// </summary>
        private const string MAX_WINFORMS_IDLE_TIMEOUT_KEY = "WinFormsMaxIdleTimeout";
        /// <summary>
        /// Floor for the WinForms maximum idle timeout, in milliseconds, when the configured value
        /// is missing or not larger than the idle timeout.
        /// </summary>
        private const int MAX_WINFORMS_IDLE_TIMEOUT_DEFAULT = 2000;
        /// <summary>
        /// Window class names starting with this prefix are treated as WPF windows by DestroyWindow
        /// and CreateExtenderWindow.
        /// </summary>
        private const string PREFIX_WPF_WINDOW = "HwndWrapper[";
        /// <summary>
        /// Advanced-configuration key whose integer value is passed unchanged to
        /// SetProcessDpiAwareness.
        /// </summary>
        private const string DPI_AWARENESS_KEY = "DpiAwareness";

        #region Dot Net Async Config Constants

        /// <summary>
        /// Advanced-configuration key whose value must be exactly one "translatorName;methodName"
        /// pair.
        /// </summary>
        private const string DOTNET_ASYNC_CALLS = "DotNetAsyncCalls";

        // 'protected' so that CustomVirtualBroker can access.
        protected Dictionary<string, string> mDotNetAsyncCalls;

        #endregion Dot Net Async Config Constants

        #endregion Constants

        #region Private variables

        /// <summary>
        /// Static re-entry guards for the three idle-processing paths. Each is set before a scan
        /// and cleared in a finally block, and a timer firing that finds its flag set re-arms the
        /// timer instead of scanning concurrently.
        /// </summary>
        private static bool mProcessingQueuedControls = false;

        // Keep track of when we are processing WPFControls
        private static bool mProcessingWPFControls = false;

        // Keep track when we are processing ElementHostControls
        private static bool mProcessingElementHostControls = false;
        // Reference to the global instance of the broker.  There may only be one instance of the
        // broker in a single app domain
        private static volatile DotNetVirtualBroker sInstance = null;

        /// <summary>
        /// Raw registration-function pointer passed to Initialize, kept as an IntPtr.
        /// </summary>
        private static IntPtr sRegisterHandler = IntPtr.Zero;
        
        /// <summary>
        /// Handle returned by SetWinEventHook in Initialize.
        /// </summary>
        private IntPtr mHook = IntPtr.Zero;
        /// <summary>
        /// Held in a static field so the delegate handed to native code stays reachable while the
        /// hook exists. A delegate that was only referenced locally could be collected while
        /// Windows still calls it.
        /// </summary>
        private static WinEventDelegate sProcDelegate = WinEventProc;
        private TranslatorManager mTranslatorManager;
        /// <summary>
        /// Created lazily by GetHostedWinFormsMap. While it is null or empty, UsingHostedWinForms
        /// is false and the hosted-WinForms lookups are skipped.
        /// </summary>
        private Dictionary<ulong, HostedWinFormsInfo> mHostedWinFormsHwndMap;
        /// <summary>
        /// Null unless the adapter supplied a positive WPF idle timeout. Without it, every layout
        /// update rescans the WPF trees immediately.
        /// </summary>
        private IdleTimer mWpfIdleTimer;
        /// <summary>
        /// WPF idle timeout in milliseconds, as read from the adapter. It stays 0 when the timer is
        /// not used.
        /// </summary>
        private int WPF_IDLE_TIMEOUT;
        /// <summary>
        /// Second WPF timer with the same settings, dedicated to WPF content inside ElementHost
        /// controls so its rescans are tracked separately.
        /// </summary>
        private IdleTimer mElementHostWpfIdleTimer;
        /// <summary>
        /// Null when no positive WinForms idle timeout is configured. In that case
        /// CreateOrEnqueueWinFormsVirtualControls creates controls synchronously instead of
        /// queueing them.
        /// </summary>
        private IdleTimer mWinFormsIdleTimer;
        private int WINFORMS_IDLE_TIMEOUT;
        private int MAX_WINFORMS_IDLE_TIMEOUT;
        /// <summary>
        /// Pending WinForms controls awaiting creation. The queue also serves as its own lock
        /// object. It is only allocated together with the WinForms timer.
        /// </summary>
        private Queue<Control> mWinFormsControlQueue;
        /// <summary>
        /// Raw advanced-configuration JSON fetched in Initialize and parsed by the Setup methods.
        /// </summary>
        private string mJsonStr;

        #endregion Private variables

        #region Protected variables

        /// <summary>
        /// Object handle to its per-control reference counts. This map and the next are kept in
        /// step by ReferenceObject and DereferenceObject, which always lock mControlToObjectRefMap
        /// before mObjectRefMap.
        /// </summary>
        protected readonly Dictionary<ulong, ObjectRefInfo> mObjectRefMap = new Dictionary<ulong, ObjectRefInfo>();
        /// <summary>
        /// Virtual control id to the set of object handles that control references.
        /// DereferenceControlObjects uses it to release everything one control holds.
        /// </summary>
        protected readonly Dictionary<ulong, HashSet<ulong>> mControlToObjectRefMap = new Dictionary<ulong, HashSet<ulong>>();
        // Maps element host control ids to the top-level Windows handle
        // This will be the parent handle for the WPF child controls within the element host
        protected Dictionary<ulong, IntPtr> mElementHostHwndMap = new Dictionary<ulong, IntPtr>();
        // Maps the control's id to the first parent's window handle.  The control may or may not actually be
        // a child of this window.
        protected Dictionary<ulong, IntPtr> mControlHwndMap = new Dictionary<ulong, IntPtr>();

        #endregion Protected variables

        #region Properties

        /// <summary>
        /// Map sizes exposed so callers can check that reference bookkeeping returns to zero.
        /// </summary>
        public int ControlToObjectRefMapCount => mControlToObjectRefMap.Count;
        public int ObjectRefMapCount => mObjectRefMap.Count;

        /// <summary>
        /// Determines if objectId maps to controlId with the expected refCount
        /// </summary>
        /// <param name="objectId">ObjectId</param>
        /// <param name="controlId">Control that references object</param>
        /// <param name="numRef">Expected number of references</param>
        /// <returns></returns>
        public bool AssertObjRefInfo(ulong objectId, ulong controlId, ulong numRef)
        {
            // Indexes the dictionary directly, so an objectId that was never referenced throws
            // KeyNotFoundException instead of returning false.
            return mObjectRefMap[objectId].GetReferenceCount(controlId) == numRef;
        }

        #endregion Properties

        #region Constructors

        public DotNetVirtualBroker()
        {
            // Only traces. All real setup is deferred to Initialize.
            Trace.WriteLine("DotNetBroker instance created");
        }

        #endregion Constructors

        #region Public Methods
        
        /// <summary>
        /// Returns the Async method that user wishes to be invoked asynchronously on automation thread,
        /// or String.Empty if user has not specified an async method for this control.
        /// This method is used to define the Async method, this way user has the option to
        /// specify their own method to invoke.
        /// </summary>
        /// <param name="translatorName"></param>
        /// <returns></returns>
        public override string GetDotNetAsyncMethod(string translatorName)
        {
            // mDotNetAsyncCalls stays null unless SetupAsyncCalls parsed a valid pair, so an
            // unconfigured broker always answers empty.
            if(mDotNetAsyncCalls == null)
                return string.Empty;

            // The lookup uses the dictionary's default ordinal comparer, so the translator name
            // must match the configured key exactly, including case.
            if(mDotNetAsyncCalls.TryGetValue(translatorName, out string method))
                return method;

            return string.Empty;
        }

        /// <summary>
        /// Returns the Base Type names from <paramref name="typeName"/> as a JSON string.
        /// This method is used to set a JSON array in the Native Type.
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="typeName"></param>
        /// <returns></returns>
        public override string GetAncestorTypeNames(ref ObjectUri uri, string typeName)
        {
            string functionName = "DotNetVirtualBroker.GetAncestorTypeNames";
            // An empty or null typeName returns the REFLECTION_SUPPORTED constant rather than a
            // JSON array.
            if(string.IsNullOrEmpty(typeName))
                return ExpressContainerConsts.REFLECTION_SUPPORTED;

            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE, $"{functionName}() ENTER - ObjectUri: {uri} typeName: {typeName}");
            
            // Find the type represented by typeName
            Type type;
            // A resolution failure is traced and treated as an unknown type, so the caller
            // receives an empty JSON array "[]" rather than an exception.
            try
            {
                type = BaseDotNetTranslator.ResolveType(typeName, false);
            }
            catch(Exception e)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.ERROR, $"{functionName}: Failed to resolve typeName: {typeName}");
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.ERROR, $"{e}");
                ScoutInterop.TraceException(TraceSource.RAW, e);
                type = null;
            }

            // Iterate up type hierarchy adding base types to a resulting list that can be returned 
            List<string> baseTypeNames = new List<string>();
            // Walks BaseType until System.Object, nearest base first. For a WinForms Button this
            // yields ButtonBase, Control, Component, MarshalByRefObject and Object, each in the
            // form produced by GetTypeResolutionFriendlyName.
            if (type != null)
            {
                while (type.BaseType != null)
                {
                    baseTypeNames.Add(type.BaseType.GetTypeResolutionFriendlyName());
                    type = type.BaseType;
                }
            }

            // The list is serialized as a JSON array of strings.
            return Newtonsoft.Json.JsonConvert.SerializeObject(baseTypeNames);
        }

        /// <summary>
        /// Sets the broker up once per app domain. A second call returns immediately once sInstance
        /// is set. The order matters: base initialization first, then configuration and timers,
        /// then the event hook and translators, and only after those the publication of Global.
        /// </summary>
        public override void Initialize(int hResponseWindow, long pfnRegisterHandler, string iniPath)
        {
            if(sInstance != null)
                return;

            base.Initialize(hResponseWindow, pfnRegisterHandler, iniPath);

            // Using the app domain id as the broker id keeps URIs from brokers in different app
            // domains of one process distinct.
            BrokerId = (ulong)AppDomain.CurrentDomain.Id;

            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"DotNetBroker.Initialize(B={BrokerId}): AppDomain: FriendlyName: {AppDomain.CurrentDomain.FriendlyName}, " +
                $"Id: {AppDomain.CurrentDomain.Id}, IsDefault: {AppDomain.CurrentDomain.IsDefaultAppDomain()}, " +
                $"Response Window: {HwndToString(new IntPtr(hResponseWindow))}");

            sRegisterHandler = new IntPtr(pfnRegisterHandler);

            // Module handle of this assembly, passed to SetWinEventHook alongside the callback.
            IntPtr hInstance = Marshal.GetHINSTANCE(typeof(DotNetVirtualBroker).Module);

            // Read Advanced Config Values
            if(AdvancedConfigurationHelper.GetAdvancedConfigJson(mResponseWindow, out mJsonStr))
            {
                // The three configuration-driven setups run only when the advanced-configuration
                // JSON was read. Otherwise the DPI setting is left alone, WinForms creation stays
                // synchronous and no async calls are registered.
                SetupDpiAwareness();

                SetupWinFormsIdleTimer();

                SetupAsyncCalls();
            }
            else
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.ERROR, "DotNetBroker.Initialize: "+
                    "Failed to read the AdvancedConfiguration property. DotNet config settings will not be used.");
            }

            // The WPF timer and the native type list come from adapter requests, not the JSON, so
            // they are set up even when the configuration read failed.
            SetupWpfIdleTimer();

            SetupExpressNativeTypes();

            // Subscribes to the single event code given as both minimum and maximum, for every
            // process and thread (0, 0). Out-of-context delivery means WinEventProc runs on the
            // thread that set the hook rather than inside the source thread.
            mHook = SetWinEventHook(EVENT_OBJECT_VISUAL_CHANGED, EVENT_OBJECT_VISUAL_CHANGED,
                hInstance, sProcDelegate, 0, 0, WINEVENT_OUTOFCONTEXT);
            // Translators must be loaded before anything calls Supports or GetTranslator, which
            // forward to this manager.
            mTranslatorManager = new TranslatorManager(this, mIniPath, mInvokeManagementService);
            mTranslatorManager.LoadTranslators();

            // Publishing the instance is what lets the static callbacks WinEventProc and
            // sTranslatorMessageProcEx start acting. Until here they see null and return.
            sInstance = this;

            // The object manager is scoped to this broker's id and backs every id lookup below.
            objectManager = new Virtual.ObjectCollectionManager(BrokerId);
        }

        /// <summary>
        /// Calls SetProcessDpiAwareness only when the configuration carries an integer
        /// DpiAwareness. A nonzero HRESULT is traced as a warning, and any exception from the
        /// native call, such as a failure to load shcore.dll, is caught and traced.
        /// </summary>
        private void SetupDpiAwareness()
        {
            int dpiAwareness;
            if (!AdvancedConfigurationHelper.ParseIntConfiguration(mJsonStr, DPI_AWARENESS_KEY, out dpiAwareness))
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                    "DotNetVirtualBroker.SetupDpiAwareness: AdvancedConfiguration did not have a value for DpiAwareness, skipping call to set dpi awareness.");
                return;
            }

            try
            {
                uint result = SetProcessDpiAwareness(dpiAwareness);
                if (result != 0)
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING,
                        $"{nameof(DotNetVirtualBroker)}.{nameof(SetupDpiAwareness)}: Setting the DpiAwareness may have failed; see result for more info, HRESULT={result}");
                }
            }
            catch (Exception err)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.ERROR,
                    "DotNetVirtualBroker.SetupDpiAwareness: Exception while trying to set the DpiAwareness for the process.");
                ScoutInterop.TraceException(TraceSource.RAW, err);
            }
        }

        /// <summary>
        /// Enables deferred WinForms creation only for a positive WinFormsIdleTimeout. It then
        /// picks the maximum idle timeout. Examples: idle 3000 with no maximum gives Max(2000,
        /// 3000) = 3000; idle 500 with maximum 400 gives 2000; idle 500 with maximum 5000 gives
        /// 5000.
        /// </summary>
        private void SetupWinFormsIdleTimer()
        {
            int idleTimeout;
            if (!AdvancedConfigurationHelper.ParseIntConfiguration(mJsonStr, WINFORMS_IDLE_TIMEOUT_KEY, out idleTimeout))
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                    "DotNetVirtualBroker.SetupWinFormsIdleTimer: AdvancedConfiguration did not have a value for WinFormsIdleTimeout, the WinForms IdleTimer will not be used");
                return;
            }

            // Zero or negative disables the timer the same way a missing key does, leaving
            // mWinFormsIdleTimer null.
            if (idleTimeout <= 0)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                    $"{nameof(DotNetVirtualBroker)}.{nameof(SetupWinFormsIdleTimer)}: AdvancedConfiguration contained {idleTimeout} for {WINFORMS_IDLE_TIMEOUT_KEY}, " +
                    "the WinForms IdleTimer will not be used");
                return;
            }

            WINFORMS_IDLE_TIMEOUT = idleTimeout;
            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                $"{nameof(DotNetVirtualBroker)}.{nameof(SetupWinFormsIdleTimer)}: AdvancedConfiguration contained {WINFORMS_IDLE_TIMEOUT} for {WINFORMS_IDLE_TIMEOUT_KEY}");

            // The queue exists only when the timer will exist, which is why
            // CreateOrEnqueueWinFormsVirtualControls tests the timer before touching the queue.
            mWinFormsControlQueue = new Queue<Control>();

            int maxIdleTimeout;
            if (!AdvancedConfigurationHelper.ParseIntConfiguration(mJsonStr, MAX_WINFORMS_IDLE_TIMEOUT_KEY, out maxIdleTimeout))
            {
                MAX_WINFORMS_IDLE_TIMEOUT = Math.Max(MAX_WINFORMS_IDLE_TIMEOUT_DEFAULT, WINFORMS_IDLE_TIMEOUT);
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING,
                    "DotNetVirtualBroker.SetupWinFormsIdleTimer: AdvancedConfiguration did not contain a value for WinFormsMaxIdleTimeout, " +
                    $"using {MAX_WINFORMS_IDLE_TIMEOUT_DEFAULT} milli seconds");
            }
            else if (maxIdleTimeout <= WINFORMS_IDLE_TIMEOUT)
            {
                MAX_WINFORMS_IDLE_TIMEOUT = Math.Max(MAX_WINFORMS_IDLE_TIMEOUT_DEFAULT, WINFORMS_IDLE_TIMEOUT);
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING,
                    $"{nameof(DotNetVirtualBroker)}.{nameof(SetupWinFormsIdleTimer)}: AdvancedConfiguration contained {maxIdleTimeout} for {MAX_WINFORMS_IDLE_TIMEOUT_KEY} " +
                    $"which is less than {WINFORMS_IDLE_TIMEOUT_KEY}, using {MAX_WINFORMS_IDLE_TIMEOUT} milli seconds");
            }
            else
            {
                MAX_WINFORMS_IDLE_TIMEOUT = maxIdleTimeout;
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                    $"{nameof(DotNetVirtualBroker)}.{nameof(SetupWinFormsIdleTimer)}: AdvancedConfiguration contained {MAX_WINFORMS_IDLE_TIMEOUT} for {MAX_WINFORMS_IDLE_TIMEOUT_KEY}");
            }

            // Idle firings run WinFormsIdleTimerElapsedEventHandler, which drains the queue on a
            // new thread.
            mWinFormsIdleTimer = new IdleTimer(WINFORMS_IDLE_TIMEOUT);
            mWinFormsIdleTimer.Idle += WinFormsIdleTimerElapsedEventHandler;
            mWinFormsIdleTimer.MaximumIdleTimeout = new TimeSpan(0, 0, 0, 0, MAX_WINFORMS_IDLE_TIMEOUT);
        }

        /// <summary>
        /// Reads one "key;value" pair. For example "SomeTranslator;BeginCall" stores key
        /// SomeTranslator with value BeginCall. Input with no semicolon or with more than one, such
        /// as "a;b;c", is rejected and leaves mDotNetAsyncCalls null.
        /// </summary>
        private void SetupAsyncCalls()
        {
            string asyncCalls;
            if (!AdvancedConfigurationHelper.ParseStringConfiguration(mJsonStr, DOTNET_ASYNC_CALLS, out asyncCalls))
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                    "DotNetVirtualBroker.SetupAsyncCalls: Not using AdvancedConfig: DotNetAsyncCalls");
                return;
            }

            string[] keyValue = asyncCalls.Split(';');
            if (keyValue.Length != 2)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.ERROR,
                    "DotNetVirtualBroker.SetupAsyncCalls: AdvancedConfig: DotNetAsyncCalls has an invalid value '" + asyncCalls + "'");
                return;
            }

            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                "DotNetVirtualBroker.SetupAsyncCalls: Saving key='" + keyValue[0] + "' and value='" + keyValue[1] + "'");
            // A fresh dictionary holding only the single parsed pair.
            mDotNetAsyncCalls = new Dictionary<string, string>();
            mDotNetAsyncCalls.Add(keyValue[0], keyValue[1]);
        }

        /// <summary>
        /// Replaces the native type set with the adapter's newline-separated list. Splitting on the
        /// individual CR and LF characters turns each CRLF into an empty entry, which the
        /// trim-and-skip step discards. On a read error the existing set is left untouched.
        /// </summary>
        private void SetupExpressNativeTypes()
        {
            bool error;
            string nativeTypes = ReadAdapterProperty<string>(AdapterRequestMessage.ItemName.ExpressNativeTypes, out error);
            if (error)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.ERROR,
                    "DotNetVirtualBroker.SetupExpressNativeTypes - Error reading ExpressNativeTypes");
                return;
            }

            // Cleared only after a successful read, so a failed request never empties the set.
            mExpressNativeTypes.Clear();
            foreach (string line in nativeTypes.Split(Environment.NewLine.ToCharArray()))
            {
                string typeName = line.Trim();
                if (!string.IsNullOrEmpty(typeName))
                {
                    mExpressNativeTypes.Add(typeName);
                }
            }
        }

        /// <summary>
        /// Reads the WPF idle timeout from the adapter. On error or a nonpositive value it returns
        /// early, leaving both WPF timers null and layout-driven scans immediate.
        /// </summary>
        private void SetupWpfIdleTimer()
        {
            bool error;
            int idleTimeout = ReadAdapterProperty<int>(AdapterRequestMessage.ItemName.WpfIdleTimeout, out error);
            if (error)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.ERROR,
                    "DotNetVirtualBroker.SetupWpfIdleTimer - Error reading WpfIdleTimeout.  WpfIdleTimeout will not be changed");
                return;
            }

            if (idleTimeout <= 0)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                    "DotNetVirtualBroker.SetupWpfIdleTimer - AdapterRequestMessage returned 0 for 'WPFIdleTimeout', the IdleTimer will not be used");
                return;
            }

            WPF_IDLE_TIMEOUT = idleTimeout;
            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                $"{nameof(DotNetVirtualBroker)}.{nameof(SetupWpfIdleTimer)} - AdapterRequestMessage returned {WPF_IDLE_TIMEOUT} for 'WPFIdleTimeout'. " +
                $"The max IdleTimeout is {MAX_WPF_IDLE_TIMEOUT}");

            // Timer for top-level WPF windows, driven by OnLayoutUpdated.
            mWpfIdleTimer = new IdleTimer(WPF_IDLE_TIMEOUT);
            mWpfIdleTimer.Idle += WpfIdleTimerElapsedEventHandler;
            mWpfIdleTimer.MaximumIdleTimeout = new TimeSpan(0, 0, 0, 0, MAX_WPF_IDLE_TIMEOUT);

            // Separate timer for WPF content inside ElementHost controls, driven by
            // OnElementHostLayoutUpdated, with the same timeout and cap.
            mElementHostWpfIdleTimer = new IdleTimer(WPF_IDLE_TIMEOUT);
            mElementHostWpfIdleTimer.Idle += ElementHostWpfIdleTimerElapsedEventHandler;
            mElementHostWpfIdleTimer.MaximumIdleTimeout = new TimeSpan(0, 0, 0, 0, MAX_WPF_IDLE_TIMEOUT);
        }

        /// <summary>
        /// Asks the adapter behind the response window for one property. The reply arrives as a
        /// shared-memory handle holding a Unicode string, which is converted to T. Example: "1500"
        /// becomes the int 1500. error is cleared only after conversion succeeds, so a missing
        /// handle returns default(T) with error true.
        /// </summary>
        private T ReadAdapterProperty<T>(AdapterRequestMessage.ItemName itemName, out bool error)
        {
            error = true;
            IntPtr sharedMemoryHandle = AdapterMessageHelper.SendAdapterRequest(AdapterRequestMessage.RequestType.Get, itemName, mResponseWindow);
            if (sharedMemoryHandle == IntPtr.Zero)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.ERROR,
                    $"DotNetVirtualBroker.ReadAdapterProperty - AdapterRequestMessage did not return a SharedMemory handle for Adapter Property: {itemName}");
                return default(T);
            }

            using (SharedMemory sharedMemory = new SharedMemory(sharedMemoryHandle, true))
            {
                string value = sharedMemory.ReadStringUnicode();
                // Convert.ChangeType throws on text that does not parse as T, and that exception
                // leaves this method with error still true.
                T result = (T)Convert.ChangeType(value, typeof(T));
                error = false;
                return result;
            }
        }

        /// <summary>
        /// Handles destruction of a top-level WPF window that this broker registered. Returning
        /// false means the window is not one of ours, and the existing comments tie that to the
        /// destroyed event not being generated. Cleanup is delegated to OnUnloaded on the root
        /// visual.
        /// </summary>
        public override bool DestroyWindow(IntPtr hwnd)
        {
            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, "DotNetBroker.DestroyWindow: " + 
                    HwndToString(hwnd));

            // verify that the hwnd is mapped to a top level window for us
            if (!mTopLevelHwndMap.ContainsValue(hwnd))
            {
                // not ours - return false so it doesn't generate the destroyed event
                return false;
            }

            // get the class name
            StringBuilder sbClassName = new StringBuilder(256);
            // GetClassName returns 0 on failure. The 256-character buffer is given a limit of 255.
            if (User.GetClassName(hwnd, sbClassName, 255) == 0)
            {
                // failed to get class name, bail now
                return (false);
            }

            // verify that the class name is "HwndWrapper[...]" which is what
            // WPF uses for its top-level windows
            if (!sbClassName.ToString().StartsWith(PREFIX_WPF_WINDOW))
            {
                // not a top-level WPF window, so it didn't generate the destroyed event
                return false;
            }

            // look thru our hwnd map for the hwnd that we're being passed so that we can notify
            // the adapter so that it can destroy the virtual control
            ulong controlId = mTopLevelHwndMap.FirstOrDefault(x => x.Value == hwnd).Key;

            ScoutInterop.Trace(TraceSource.SCREENSCRAPING, TraceLevel.VERBOSE, $"DotNetBroker.DestroyWindow: id = {controlId}");

            // get the actual top-level control so we can clean it
            object o = GetObjectFromId(controlId);
            if (o == null)
            {
                return false;
            }

            // Only WPF roots are cleaned here. A registered Form that reaches this point returns
            // false.
            if (!(o is Visual rootVisual))
            {
                return false;
            }

            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"DotNetBroker.DestroyWindow: rootVisual = {rootVisual}");

            // found good hwnd and object - clean up
            OnUnloaded(rootVisual, null);

            return true;
        }

        /// <summary>
        /// Runs for each new window. Only the call made before the adapter (beforeAdapter true)
        /// does any work. WPF container windows and top-level forms are registered for IPC invoke
        /// messages. Other WinForms windows either get virtual controls now or get handlers that
        /// create them later. The return value is true only when a registration or an immediate
        /// creation happened.
        /// </summary>
        public override bool CreateExtenderWindow(IntPtr hwnd, bool beforeAdapter)
        {
            if (!beforeAdapter)
                return false;
            
            // get the class name
            var sbClassName = new StringBuilder(256);
            if (User.GetClassName(hwnd, sbClassName, 255) == 0)
            {
                // failed to get class name, bail now
                return false;
            }

            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE, $"DotNetBroker.CreateExtenderWindow(B={BrokerId}" +
                               $"): Window: {HwndToString(hwnd)}, className: {sbClassName}");

            if (sbClassName.ToString().StartsWith(PREFIX_WPF_WINDOW))
            {
                // WPF creates an empty top-level window to hold all controls in this appdomain.
                // That window's HwndSource fires the HwndSourceFactoryDelegateEvent after the 
                // HwndWrapper[...] class has been registered but before the window has been created.
                // Because it really isn't a top-level window - it's simply a container for all of
                // the child controls, we just create virtual controls for all hwnds created by WPF
                // and let them be child controls of this container.
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, "DotNetBroker.CreateExtenderWindow: WPF container window created.  " +
                    HwndToString(hwnd));

                // Registration routes WM_OS_IPC_INVOKE messages arriving at this window to
                // sTranslatorMessageProcEx.
                if (!HandlerRegistration.RegisterHandlers(mRegisterHandler, hwnd, mWM_OS_IPC_INVOKE,
                    sTranslatorMessageProcExDelegate, NotifyTimingFlags.Parent))
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.ERROR, 
                        "DotNetBroker.CreateExtenderWindow: RegisterHandlers failed for WPF container window " +
                        HwndToString(hwnd));
                    return false;
                }

                return true;
            }

            // WinForms window classes are recognised by this prefix. Control.FromHandle then maps
            // the hwnd back to its managed control, or to null when no control owns it.
            if (sbClassName.ToString().StartsWith("WindowsForms"))
            {
                // WindowsForms
                Control winFormsControl = Control.FromHandle(hwnd);

                if (winFormsControl == null)
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                        $"DotNetBroker.CreateExtenderWindow: Window with class name {sbClassName} does not have an associated .NET control. {HwndToString(hwnd)}");
                    return false;
                }

                // The hwnd exists but the control does not yet report a handle, which happens
                // while its handle is still being created. Such windows are ignored here and
                // picked up through later events.
                if (!winFormsControl.IsHandleCreated)
                {
                    // Skip the 'forced' handle creation of Controls
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING, 
                        $"DotNetBroker.CreateExtenderWindow: Control of type {winFormsControl.GetType()}, {HwndToString(hwnd)} is in a 'forced' handle creation. Skipping processing");
                    return false;
                }

                if (winFormsControl is System.Windows.Forms.Form)
                {
                    var form = winFormsControl as System.Windows.Forms.Form;
                    // A top-level form becomes a container window, not a virtual control itself.
                    // It is recorded in the top-level map immediately if visible, or from
                    // OnFormShown once shown.
                    if (form.TopLevel)
                    {
                        // ok, set a trace event handler and wait for it to become visible so we
                        // can tell whether it should be torn off or not

                        ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, 
                            $"DotNetBroker.CreateExtenderWindow: Potential top-level form created.  Type:{form.GetType()}, {HwndToString(hwnd)}");

                        if (!HandlerRegistration.RegisterHandlers(mRegisterHandler, hwnd, mWM_OS_IPC_INVOKE,
                            sTranslatorMessageProcExDelegate, NotifyTimingFlags.Parent))
                        {
                            ScoutInterop.Trace(TraceSource.RAW,TraceLevel.ERROR, 
                                $"DotNetBroker.CreateExtenderWindow: RegisterHandlers failed for form {form.GetType()}, {HwndToString(hwnd)}");
                            return false;
                        }

                        ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, 
                            "DotNetBroker.CreateExtenderWindow: Form registered for WM_OS_IPC_INVOKE messages");

                        if (form.Visible)
                        {
                            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, 
                                "DotNetBroker.CreateExtenderWindow: Form is visible and will be added to list of approved top level forms");

                            AddTopLevelHwnd(hwnd, winFormsControl);
                        }
                        else
                        {
                            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, 
                                "DotNetBroker.CreateExtenderWindow: Form is not visible and will be added to list of approved top level forms when shown");

                            // Once the form is visible, check if controls were created and create them if not
                            form.Shown += OnFormShown;
                        }

                        return true;
                    }
                    else if (form.IsMdiChild)
                    {
                        ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, 
                            $"DotNetBroker.CreateExtenderWindow: MDI child form created.  Type:{form.GetType()}, {HwndToString(hwnd)}");

                        // For Generate Events to work correctly, the virtual control for the Form needs to be present
                        // We do not add the Form to the list of 'approved top level' Forms, because it is not a top level form
                        WinFormCreate result = CreateOrEnqueueWinFormsVirtualControls(winFormsControl);
                        // An MDI child needs its own virtual control. Children are only walked
                        // when the form itself was created or queued, so no child is processed
                        // before its parent.
                        if (IsCreatedOrEnqueued(result))
                        {
                            if (winFormsControl.HasChildren)
                            {
                                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                                    $"DotNetBroker.CreateExtenderWindow: Need to create children of {winFormsControl.GetType()} with ID 0x{GetIdFromObject(winFormsControl):X}");
                                CreateChildrenOfWinFormsVirtualControls(winFormsControl.Controls);
                            }
                        }

                        // A queued result returns false here, because the virtual control has not
                        // been created yet.
                        return WasNewlyCreated(result);
                    }
                }
                else if (!winFormsControl.Visible)
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE, 
                        $"DotNetBroker.CreateExtenderWindow: Child control, type:{winFormsControl.GetType()}, {HwndToString(hwnd)} is not yet visible.  " +
                        "Created message will be sent when it becomes visible");
                    winFormsControl.VisibleChanged += OnControlVisibleChanged;
                    return false;
                }

                // A child that already resolves to a container form can be created at once.
                if (GetVirtualContainer(winFormsControl) != null)
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE, 
                        $"DotNetBroker.CreateExtenderWindow: Child control created.  Type:{winFormsControl.GetType()}, {HwndToString(hwnd)}");

                    return WasNewlyCreated(CreateOrEnqueueWinFormsVirtualControls(winFormsControl));
                }

                // A parentless control is watched for its first ParentChanged.
                // OnControlAddedToForm creates it only if the new parent is a Form.
                if (winFormsControl.Parent == null)
                {
                    // Child control does not have a parent yet
                    // It may be added to a Form later, we need to check when the parent changes
                    winFormsControl.ParentChanged += OnControlAddedToForm;
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                        $"DotNetBroker.CreateExtenderWindow: Added ParentChanged handler to {winFormsControl.GetType()}, {HwndToString(hwnd)}");
                }
                else
                {
                    // If child doesn't have parent form then skip.  The translator will create control creation notification
                    // later when it adds control to form.  Controls are always added to a form because we set 
                    // top level containers in Visual Basic, and VB does not allow top level containers to be parented
                    // to any other container
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING,
                        $"DotNetBroker.CreateExtenderWindow: Child control does not have an associated VirtualContainer and will be skipped.  " +
                        $"Type:{winFormsControl.GetType()}, {HwndToString(hwnd)}");
                }
            }

            return false;
        }

        /// <summary>
        /// Without a WinForms timer the control is created synchronously and the real result
        /// returned. With a timer the control is queued under the queue lock, the timer is enabled
        /// or updated, and ENQUEUED is returned. ProcessQueuedControls later performs the creation.
        /// </summary>
        private WinFormCreate CreateOrEnqueueWinFormsVirtualControls(Control control)
        {
            if (mWinFormsIdleTimer == null)
            {
                return CreateWinFormsVirtualControls(control);
            }

            lock (mWinFormsControlQueue)
            {
                mWinFormsControlQueue.Enqueue(control);
            }
            UpdateWinFormsIdleTimer();
            return WinFormCreate.ENQUEUED;
        }

        /// <summary>
        /// Resolves the form that acts as the container for a control. When the control is itself a
        /// form, or its form has a different ParentForm, the ParentForm chain is climbed to the
        /// outermost form. An MDI child is climbed through Parent.FindForm until a form with no
        /// Parent is reached. Any other form is returned as found, and a control with no form gives
        /// null.
        /// </summary>
        private Control GetVirtualContainer(Control control)
        {
            if (control == null)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, "DotNetBroker.GetVirtualContainer: Control is NULL");
                return null;
            }

            Form virtualContainer = control.FindForm();
            if (virtualContainer != null)
            {
                if (virtualContainer == control ||
                    (virtualContainer.ParentForm != null && virtualContainer.ParentForm != virtualContainer))
                {
                    // Stops at the first form whose ParentForm is null, so the returned container
                    // is always the top of the ParentForm chain.
                    while (virtualContainer.ParentForm != null)
                    {
                        virtualContainer = virtualContainer.ParentForm;
                    }
                    return virtualContainer;
                }
                if (virtualContainer.IsMdiChild)
                {
                    // Each step moves to the form enclosing the current form's parent. The loop
                    // ends at a form with no Parent, or at null if FindForm finds none.
                    while (virtualContainer != null && virtualContainer.Parent != null)
                    {
                        virtualContainer = virtualContainer.Parent.FindForm();
                    }
                }
                return virtualContainer;
            }
            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, 
                $"DotNetBroker.GetVirtualContainer: Could not identify a VirtualControlContainer for {control.GetType()}");
            return null;
        }

        /// <summary>
        /// One-shot handler. Hiding is ignored, and the first change to visible unsubscribes, then
        /// creates or queues the control and walks its children. Exceptions are traced rather than
        /// thrown back into the WinForms event.
        /// </summary>
        private void OnControlVisibleChanged(object sender, EventArgs e)
        {
            try
            {
                // This event assumes "sender" is a Windows Control
                if (!(sender is Control))
                    return;

                Control c = sender as Control;
                if (c.Visible)
                {
                    // Once the control is visible we can check if send created notification and
                    // start listening for child windows to be created
                    c.VisibleChanged -= OnControlVisibleChanged;

                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, 
                        $"DotNetBroker.OnControlVisibleChanged: Control {c.GetType()} made visible.  {HwndToString(c.Handle)}");

                    WinFormCreate result = CreateOrEnqueueWinFormsVirtualControls(c);
                    if (IsCreatedOrEnqueued(result))
                    {
                        if (c.HasChildren)
                        {
                            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                                $"DotNetBroker.OnControlVisibleChanged: Need to create children of {c.GetType()} with id 0x{GetIdFromObject(c):X}");
                            CreateChildrenOfWinFormsVirtualControls(c.Controls);
                        }
                    }
                }
            }
            catch (Exception err)
            {
                ScoutInterop.TraceException(TraceSource.RAW, err);
            }
        }

        /// <summary>
        /// Fires once per form because it unsubscribes itself. A top-level form is added to the
        /// top-level map and only its children get virtual controls. An MDI child gets its own
        /// virtual control here. Any other nested form gets one too, followed by its children.
        /// </summary>
        private void OnFormShown(object sender, EventArgs e)
        {
            try
            {
                // This event assumes sender is a Form
                if (!(sender is System.Windows.Forms.Form))
                    return;

                var form = sender as System.Windows.Forms.Form;

                // No need to listen for this event anymore, we already know the form is visible
                form.Shown -= OnFormShown;

                if (form.TopLevel)
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, 
                        $"DotNetBroker.OnFormShown: Adding form {form.GetType()}, {HwndToString(form.Handle)} to the list of approved top level forms");
                    AddTopLevelHwnd(form.Handle, form);

                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, 
                        "DotNetBroker.OnFormShown: Creating form's virtual control children");
                    CreateChildrenOfWinFormsVirtualControls(form.Controls);
                }
                else if (form.IsMdiChild)
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, 
                        $"DotNetBroker.OnFormShown: MDI child form created.  Type:{form.GetType()}, {HwndToString(form.Handle)}");
                    // Only the MDI child itself is created or queued on this path.
                    CreateOrEnqueueWinFormsVirtualControls(form);
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, 
                        $"DotNetBroker.OnFormShown: Nested form created.  Type:{form.GetType()}, {HwndToString(form.Handle)}");

                    WinFormCreate result = CreateOrEnqueueWinFormsVirtualControls(form);
                    if (IsCreatedOrEnqueued(result) && form.HasChildren)
                    {
                        ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, 
                            "DotNetBroker.OnFormShown: Creating nested form's virtual control children");
                        CreateChildrenOfWinFormsVirtualControls(form.Controls);
                    }
                }
            }
            catch(ObjectDisposedException disposedException)
            {
                ScoutInterop.Trace(
                    TraceSource.RAW,
                    TraceLevel.ERROR,
                    "DotNetBroker.OnFormShown: Event Sender: {0}. Exception: {1}",
                    sender != null ? sender.ToString() : "null",
                    disposedException.ToString());
            }
            catch(Exception err)
            {
                ScoutInterop.TraceException(TraceSource.RAW, err);
            }
        }

        /// <summary>
        /// Subscribed on every WinForms control that received a virtual control. Losing the parent
        /// removes the control with a destroyed notification and removes its descendants without
        /// one. Gaining a new parent sends a reparented notification with the new parent's URI.
        /// </summary>
        private void OnControlParentChanged(object sender, EventArgs e)
        {
            // This event assumes is a Windows Control, paranoid check
            try
            {
                var control = sender as System.Windows.Forms.Control;
                if (control == null)
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING, 
                        $"DotNetBroker.OnControlParentChanged: sender is not System.Windows.Forms.Control.  Type is {sender.GetType()}");
                    return;
                }

                IpcUri controlUri = GetUriFromObject(control);

                // The container hwnd is resolved after the parent change, from the control's new
                // position in the form hierarchy.
                var virtualContainerHwnd = GetTopLevelHwndForObject(controlUri.ObjectId);

                IpcUri parentUri;
                if (control.Parent != null)
                {
                    parentUri = GetUriFromObject(control.Parent);
                }
                else
                {
                    // Parent could be null if Control was removed from its Parent
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, 
                        $"DotNetBroker.OnControlParentChanged: Parent is null for Control uri={controlUri}, type={control.GetType()}. This control and it's children will be destroyed.");

                    // Clean up the old references,
                    // the control and its children will be destroyed.
                    RemoveObject(control);
                    // RemoveChildControls removes each descendant with sendDestroyedNotification
                    // false, so only the control above gets a destroyed message.
                    RemoveChildControls(control);

                    return;
                }
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, 
                    $"DotNetBroker.OnControlParentChanged: Control being reparented: Control uri={controlUri}, type={control.GetType()}, new parent uri={parentUri}");

                SendControlReparentedNotification(virtualContainerHwnd, controlUri, parentUri);
            }
            catch (Exception err)
            {
                ScoutInterop.TraceException(TraceSource.RAW, err);
            }
        }
        
        /// <summary>
        /// One-shot handler for controls that were parentless when their window was created. It
        /// unsubscribes before checking the parent, so a first parent that is not a Form ends the
        /// tracking for this control. A Form parent leads to creation or queueing, followed by the
        /// children.
        /// </summary>
        private void OnControlAddedToForm(object sender, EventArgs e)
        {
            try
            {
                var control = sender as System.Windows.Forms.Control;
                if (control == null)
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING, 
                        $"DotNetBroker.OnControlAddedToForm: [{sender.GetType()}] is not System.Windows.Forms.Control.");
                    return;
                }

                control.ParentChanged -= OnControlAddedToForm;

                if (!(control.Parent is System.Windows.Forms.Form))
                {
                    return;
                }

                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING, 
                    $"DotNetBroker.OnControlAddedToForm: [{control.GetType()} was added to {control.Parent}");

                WinFormCreate result = CreateOrEnqueueWinFormsVirtualControls(control);
                if (IsCreatedOrEnqueued(result))
                {
                    if (control.HasChildren)
                    {
                        ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                            $"DotNetBroker.OnControlAddedToForm: Need to create children of {control.GetType()} with ID 0x{GetIdFromObject(control):X}");

                        CreateChildrenOfWinFormsVirtualControls(control.Controls);
                    }
                }
            }
            catch (Exception err)
            {
                ScoutInterop.TraceException(TraceSource.RAW, err);
            }
        }

        /// <summary>
        /// Subscribed on every created WinForms control, so controls added later are created in
        /// turn, together with their existing children. MDI child forms are skipped because
        /// CreateExtenderWindow and OnFormShown already handle them.
        /// </summary>
        private void OnControlAdded(object sender, ControlEventArgs e)
        {
            try
            {
                var control = e.Control;
                if (control == null)
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING, 
                        $"DotNetBroker.OnControlAdded: Sender type {sender.GetType()} added a null Control");
                    return;
                }

                if (control is System.Windows.Forms.Form && ((Form)control).IsMdiChild)
                    return;

                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, 
                    $"DotNetBroker.OnControlAdded: Control {control.GetType()} was added.  {HwndToString(control.Handle)}");
               
                WinFormCreate result = CreateOrEnqueueWinFormsVirtualControls(control);
                if (IsCreatedOrEnqueued(result))
                {
                    if (control.HasChildren)
                    {
                        ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                            $"DotNetBroker.OnControlAdded: Need to create children of Control {control.GetType()} with ID 0x{GetIdFromObject(control):X}");
                        CreateChildrenOfWinFormsVirtualControls(control.Controls);
                    }
                }
            }
            catch (Exception err)
            {
                ScoutInterop.TraceException(TraceSource.RAW, err);
            }
        }
        
        #region Microsoft CLR NativeHwnd.UnmanagedWndProc Hack

        /// <summary>
        /// Native DPI-awareness call. It returns an HRESULT as uint, where 0 means success.
        /// </summary>
        [DllImport("shcore.dll")]
        public static extern uint SetProcessDpiAwareness(int dpiAwareness);

        /// <summary>
        /// Depth-first creation of a control collection. A child's own children are walked only
        /// when the child was created, already existed or was queued. Because a parent is queued
        /// before its children, the first-in, first-out queue hands the parent to
        /// CreateWinFormsVirtualControls first, which satisfies the parent-created check there.
        /// </summary>
        private void CreateChildrenOfWinFormsVirtualControls(System.Windows.Forms.Control.ControlCollection controls)
        {
            foreach (Control childControl in controls)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                                        "DotNetBroker.CreateChildrenOfWinFormsVirtualControls: Control {0} {1} " +
                                        "will be created or enqueued",
                                        childControl.GetType(),
                                        childControl.IsHandleCreated ? HwndToString(childControl.Handle) : "<handlenotcreated>");

                WinFormCreate result = CreateOrEnqueueWinFormsVirtualControls(childControl);
                if (IsCreatedOrEnqueued(result))
                {
                    if (childControl.HasChildren)
                    {
                        ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                            $"DotNetBroker.CreateChildrenOfWinFormsVirtualControls: Need to create children of {childControl.GetType()} with ID 0x{GetIdFromObject(childControl):X}");
                        CreateChildrenOfWinFormsVirtualControls(childControl.Controls);
                    }
                }
            }
        }

        [DllImport("user32.dll")]
        private static extern IntPtr SetWinEventHook(uint eventMin, uint eventMax,
            IntPtr hmodWinEventProc, WinEventDelegate lpfnWinEventProc, uint idProcess,
            uint idThread, uint dwFlags);
        
        [DllImport("user32.dll")]
        private static extern bool UnhookWinEvent(IntPtr hWinEventHook);

        /// <summary>
        /// Matches the native WinEvent callback signature expected by SetWinEventHook.
        /// </summary>
        private delegate void WinEventDelegate(IntPtr hWinEventHook, uint eventType,
            IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime);

        const uint EVENT_OBJECT_VISUAL_CHANGED = 0x6FFFFFFF; // visual information change
        const uint WINEVENT_OUTOFCONTEXT = 0;
        const uint WINEVENT_INCONTEXT = 4;
        
        #endregion Microsoft CLR NativeHwnd.UnmanagedWndProc Hack


        // Return Codes used by CreateWinForms(Virtual)Controls() and CreateExtenderWindow() methods
        private enum WinFormCreate
        {
            NULL_CONTROL = 0,
            HANDLE_NOT_CREATED = 1,
            ALREADY_CREATED = 2,
            WPF_CONTROL_CREATED = 3,
            WPF_CONTROL_NOT_CREATED = 4,
            NOT_SUPPORTED = 5,
            PARENT_HANDLE_ZERO = 6,
            NOT_A_CONTROL = 7,
            PARENT_NOT_CREATED = 8,
            CREATED = 9,
            NO_TRANSLATOR = 10,
            /// <summary>
            /// Returned when creation is deferred to the WinForms idle queue. Callers treat it as
            /// success when deciding whether to walk children, but not as a new creation.
            /// </summary>
            ENQUEUED = 11,
            EXCEPTION = 12
        }

        /// <summary>
        /// True only for a virtual control created by this call, either WinForms or the WPF content
        /// of an ElementHost.
        /// </summary>
        private bool WasNewlyCreated(WinFormCreate result)
        {
            return result == WinFormCreate.CREATED || result == WinFormCreate.WPF_CONTROL_CREATED;
        }

        /// <summary>
        /// Adds ALREADY_CREATED. For example, ALREADY_CREATED gives IsCreated true but
        /// WasNewlyCreated false.
        /// </summary>
        private bool IsCreated(WinFormCreate result)
        {
            return result == WinFormCreate.ALREADY_CREATED || WasNewlyCreated(result);
        }

        /// <summary>
        /// The widest test: adds ENQUEUED on top of IsCreated. It is used before walking a
        /// control's children.
        /// </summary>
        private bool IsCreatedOrEnqueued(WinFormCreate result)
        {
            return result == WinFormCreate.ENQUEUED || IsCreated(result);
        }

        /// <summary>
        /// Static callback for the window event hook. It does nothing until Initialize has
        /// published Global. Only window-level events are used (idObject and idChild both 0), and
        /// only for windows owned by a WPF HwndSource with a root visual. The root is processed on
        /// its own dispatcher thread, directly or through an asynchronous BeginInvoke.
        /// </summary>
        static void WinEventProc(IntPtr hWinEventHook, uint eventType,
           IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
        {
            DotNetVirtualBroker instance = Global;
            if (instance == null)
                return;

            if (idObject != 0 || idChild != 0)
                return;
            
            // determine if the hwnd is from a WPF source - if it is fire an event
            HwndSource source = HwndSource.FromHwnd(hwnd);
            if (source == null)
                return;

            var visual = source.RootVisual;
            if(visual == null)
                return;

            // if the dependency object is from a different thread use
            // the dispatcher to continue execution on the other thread
            if (visual.CheckAccess())
            {
                SafeInvokeProcessRootVisual(hwnd, visual);
            }
            else
            {
                // execution continues on visual's thread
                visual.Dispatcher.BeginInvoke(new SafeInvokeProcessRootVisualDelegate(SafeInvokeProcessRootVisual),
                    hwnd, visual);
            }
        }

        /// <summary>
        /// Signature used to marshal SafeInvokeProcessRootVisual onto a visual's dispatcher.
        /// </summary>
        private delegate void SafeInvokeProcessRootVisualDelegate(IntPtr hwnd, DependencyObject visual);

        /// <summary>
        /// Applies only while WinForms queueing is active. It returns true for an AdornerDecorator
        /// whose child type name contains "Windows.Forms.Integration", per the ContainsIgnoreCase
        /// check, so that root is skipped here and its content reached through the WinForms path
        /// instead.
        /// </summary>
        private bool ShouldBeProcessedByWinForms(DependencyObject visual)
        {
            if (mWinFormsIdleTimer != null)
            {
                var adorner = visual as AdornerDecorator;
                if (adorner != null && adorner.Child.GetType().FullName.ContainsIgnoreCase("Windows.Forms.Integration"))
                {
                    // This can happen when the app hosts Windows Forms inside WPF, and the Window (form) is created, the Adorner Decorator has Child WPF Virtual
                    // Controls created before the hosted Windows forms have had a chance to create any controls (which will ultimately create the WPF elements in VCC)
                    // So we want to skip the creation of the WPF controls here for now, to allow the WinForms controls to process their queue. AprovalContainer will be invoked
                    // before the queue can be processed, so we need to skip it, and OnUnloaded will be called if needed.
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                        $"ShouldBeProcessedByWinForms: Skip creation of hosted WPF Controls to allow WinForms queue to be processed");
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs on the visual's thread. Order matters: the top-level map entry comes first, so
        /// GetTopLevelHwndForObject and the layout rescans can find the root. Then the layout and
        /// unload events are subscribed, and only then is the tree created under an empty parent
        /// URI.
        /// </summary>
        static void SafeInvokeProcessRootVisual(IntPtr hwnd, DependencyObject visual)
        {
            if(!Global.ShouldBeProcessedByWinForms(visual))
            {
                // The visual object is on the correct thread
                Global.AddTopLevelHwnd(hwnd, visual);
                // watch the root visual for an unloaded or layout update event then pass
                // it off to the translators                                        
                Global.SubscribeRootVisualEvents(visual);
                // finally we create the top-level virtual control - we pass in an empty parent id
                // which will cause it to not be reparented since it won't find a match
                Global.CreateWPFVirtualControls(hwnd, visual, IpcUri.Empty);
            }
        }

        /// <summary>
        /// Kept in a static field so the delegate passed through HandlerRegistration stays alive
        /// for the lifetime of the registrations.
        /// </summary>
        private static OSWindowProcEx sTranslatorMessageProcExDelegate = sTranslatorMessageProcEx;
        /// <summary>
        /// Message hook for registered windows. Only WM_OS_IPC_INVOKE is handled. Its WParam
        /// carries an IpcPointer that the invoke service executes, and the success LRESULT is
        /// returned on success. That message is cancelled even when the invoke fails, and every
        /// other case reports zero.
        /// </summary>
        static void sTranslatorMessageProcEx(ref MessageNotification notification, ref bool cancel, ref IntPtr result)
        {
            DotNetVirtualBroker instance = Global;
            if (instance == null)
            {
                result = IntPtr.Zero;
                return;
            }

            // currently only supporting marshaling window messages
            if (notification.Message == instance.WM_OS_IPC_INVOKE)
            {
                cancel = true;
                var marshalMessage = instance.InvokeManagementService as IWindowsMessageInvoke;
                if (marshalMessage != null)
                {
                    IpcPointer meta = new IpcPointer(notification.WParam);
                    if (marshalMessage.HandleMethodInvoke(meta))
                    {
                        result = WindowsMessageInvokeManagementService.SuccessSendMessageLResult;
                        return;
                    }
                }
            }
            result = IntPtr.Zero;
        }

        /// <summary>
        /// Finds the container hwnd for an object id, in this order: unknown ids give zero;
        /// ToolStripDropDownMenu has its own rules; a WinForms control, or the strip or toolbar
        /// owning an item, resolves through its container form or the saved maps; anything else is
        /// tried as a WPF visual whose HwndSource is a registered top-level window.
        /// </summary>
        public override IntPtr GetTopLevelHwndForObject(ulong objectId)
        {
            // try to find this control in out id map
            object o = GetObjectFromId(objectId);
            if (o == null)
            {
                return IntPtr.Zero;
            }

            // Special case for ToolStripDropDownMenu
            if (o is System.Windows.Forms.ToolStripDropDownMenu)
            {
                return GetHwndForToolStripDropDownMenu(o as ToolStripDropDownMenu, objectId);
            }

            // get the windows control from the object
            System.Windows.Forms.Control control = GetControlForVCC(o, objectId);
            
            if (control != null)
            {
                IntPtr hwnd = IntPtr.Zero;

                Control virtualContainer = GetVirtualContainer(control);
                
                hwnd = GetHwndFromVirtualContainer(virtualContainer, control, objectId);
                if(hwnd == IntPtr.Zero)
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.ERROR, 
                        $"DotNetBroker.GetTopLevelHwndForObject: Could not find a valid container HWND for {control.GetType()} with ID 0x{objectId:X}");
                }

                return hwnd;
            }
            else
            {
                // might be WPF
                Visual wpfControl = GetObjectFromId(objectId) as Visual;
                if (wpfControl != null)
                {
                    var source = PresentationSource.FromVisual(wpfControl) as HwndSource;
                    if (source != null && mTopLevelHwndMap.ContainsValue(source.Handle))
                        return source.Handle;
                }

                return IntPtr.Zero;
            }
        }

        /// <summary>
        /// Maps toolbar buttons and tool strip items, which are not Controls, to the control that
        /// displays them. Otherwise it falls back to the object itself cast to Control. An item
        /// whose current parent is null therefore yields null and is tried as WPF by the caller.
        /// </summary>
        private System.Windows.Forms.Control GetControlForVCC(object o, ulong objectId)
        {
            System.Windows.Forms.Control control = null;

            if (o is System.Windows.Forms.ToolBarButton)
            {
                control = (o as System.Windows.Forms.ToolBarButton).Parent;
            }
            else if (o is System.Windows.Forms.ToolStripItem)
            {
                control = (o as System.Windows.Forms.ToolStripItem).GetCurrentParent();
            }

            if (control == null)
            {
                control = GetObjectFromId(objectId) as System.Windows.Forms.Control;
            }

            return control;
        }

        /// <summary>
        /// Context menus resolve through the container of their SourceControl, or else through the
        /// strip that owns their owner item. Other drop-down menus reuse the saved hwnd of their
        /// owner item, or else of their first item. Zero is returned, with an error trace, when
        /// none of these applies.
        /// </summary>
        private IntPtr GetHwndForToolStripDropDownMenu(System.Windows.Forms.ToolStripDropDownMenu tsDropDownMenu, ulong objectId)
        {
            IntPtr hwnd = IntPtr.Zero;

            if (tsDropDownMenu is System.Windows.Forms.ContextMenuStrip)
            {
                System.Windows.Forms.ContextMenuStrip menu = tsDropDownMenu as System.Windows.Forms.ContextMenuStrip;
                
                System.Windows.Forms.Control sourceControl = menu.SourceControl;
                
                if (sourceControl != null)
                {
                    System.Windows.Forms.Control virtualContainer = GetVirtualContainer(sourceControl);

                    hwnd = GetHwndFromVirtualContainer(virtualContainer, menu, objectId);
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                        $"DotNetBroker.GetHwndForToolStripDropDownMenu: Got VCC HWND from ContextMenuStrip sourceControl {sourceControl.GetType()} [{sourceControl}]");
                }
                else
                {
                    System.Windows.Forms.ToolStripItem ownerItem = menu.OwnerItem;
                    if (ownerItem != null)
                    {
                        System.Windows.Forms.ToolStrip toolStrip = ownerItem.GetCurrentParent();
                        if (toolStrip != null)
                        {
                            System.Windows.Forms.Control virtualContainer = GetVirtualContainer(toolStrip);

                            hwnd = GetHwndFromVirtualContainer(virtualContainer, menu, objectId);
                            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                                $"DotNetBroker.GetHwndForToolStripDropDownMenu: Got VCC HWND from ContextMenuStrip ownerItem {ownerItem.GetType()} [{ownerItem}]");
                        }
                    }
                }
            }
            else
            {
                // This following cannot get a virtual container because there is no SourceControl at this time.
                // We'll instead try within the menu items themselves, which was the existing behaviors here.
                
                // Try dropdown button and single item as before
                System.Windows.Forms.ToolStripItem tsDropDownOwner = tsDropDownMenu.OwnerItem;
                if (tsDropDownOwner != null)
                {
                    ulong tsDropDownOwnerId = GetIdFromObject(tsDropDownOwner);
                    if (mControlHwndMap.ContainsKey(tsDropDownOwnerId))
                    {
                        hwnd = mControlHwndMap[tsDropDownOwnerId];

                        ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                            $"DotNetBroker.GetHwndForToolStripDropDownMenu: Got VCC HWND from ToolStripDropDownMenu dropDownOwner {tsDropDownOwner.GetType()} [{tsDropDownOwner}]");
                    }
                }
                else
                {
                    System.Windows.Forms.ToolStripItemCollection tsDropDownItems = tsDropDownMenu.Items;
                    if (tsDropDownItems.Count > 0)
                    {
                        System.Windows.Forms.ToolStripItem tsDropDownMenuItem = tsDropDownItems[0];

                        ulong tsDropDownMenuItemId = GetIdFromObject(tsDropDownMenuItem);
                        if (mControlHwndMap.ContainsKey(tsDropDownMenuItemId))
                        {
                            hwnd = mControlHwndMap[tsDropDownMenuItemId];

                            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                                $"DotNetBroker.GetHwndForToolStripDropDownMenu: Got VCC HWND from ToolStripDropDownMenu tsDropDownMenuItem {tsDropDownMenuItem.GetType()} [{tsDropDownMenuItem}]");
                        }
                    }
                }
            }

            if (hwnd == IntPtr.Zero)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.ERROR,
                    $"DotNetBroker.GetHwndForToolStripDropDownMenu: Could not find a valid container " +
                    $"HWND for control with type {tsDropDownMenu.GetType()} and ID 0x{objectId:X}." +
                    $"  No valid virtualContainers found to associate with control");
            }
            else
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                    $"DotNetBroker.GetHwndForToolStripDropDownMenu: Control ID 0x{objectId:X} is on the VirtualControlContainer {HwndToString(hwnd)}");
            }

            return hwnd;
        }
        
        /// <summary>
        /// With a container form, returns its handle, but only once the handle exists, since
        /// reading Handle before that would force handle creation. Without a container it uses the
        /// saved mapping for the id. Failing that, and only for hosted WinForms, it walks up the
        /// control's parent chain looking for a hosted child and returns that entry's WPF hwnd.
        /// </summary>
        private IntPtr GetHwndFromVirtualContainer(
            System.Windows.Forms.Control virtualContainer, 
            System.Windows.Forms.Control control,
            ulong objectId)
        {
            IntPtr hwnd = IntPtr.Zero;

            if (virtualContainer != null)
            {
                if (virtualContainer.IsHandleCreated)
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                        $"{nameof(DotNetVirtualBroker)}.{nameof(GetHwndFromVirtualContainer)}: {control.GetType()} with ID 0x{objectId:X}" + 
                        $" is associated with visible virtualContainer type {virtualContainer.GetType()}");
                    // For child forms, the VCC is a virtualized form
                    // Get handle which will be the handle for the VCC
                    hwnd = virtualContainer.Handle;
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                        $"{nameof(DotNetVirtualBroker)}.{nameof(GetHwndFromVirtualContainer)}: {control.GetType()} with ID 0x{objectId:X}" + 
                        $" is associated with virtualContainer type {virtualContainer.GetType()}. VCC handle is not created");
                }
            }
            else
            {
                if (mControlHwndMap.ContainsKey(objectId))
                {
                    hwnd = mControlHwndMap[objectId];
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                        $"{nameof(DotNetVirtualBroker)}.{nameof(GetHwndFromVirtualContainer)}: Control ID 0x{objectId:X} is mapped to virtualContainer {HwndToString(hwnd)}");
                }
                else if (UsingHostedWinForms())
                {
                    // The control is a hosted WinForms Control, look up the parent mapping for this control
                    foreach (var hostedPair in GetHostedWinFormsMap())
                    {
                        // Example: for a button on a panel that is the hosted child, the walk
                        // checks the button, then the panel, matches the panel's id and returns
                        // that host's hwnd.
                        Control currentControl = control;
                        while (currentControl != null)
                        {
                            if (hostedPair.Key == GetIdFromObject(currentControl))
                            {
                                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                                    $"{nameof(DotNetVirtualBroker)}.{nameof(GetHwndFromVirtualContainer)}: Hosted Control ID 0x{objectId:X} is mapped to virtualContainer {HwndToString(hostedPair.Value.Hwnd)}");
                                return hostedPair.Value.Hwnd;
                            }

                            currentControl = currentControl.Parent;
                        }
                    }
                }

                if (hwnd == IntPtr.Zero)
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING,
                        $"{nameof(DotNetVirtualBroker)}.{nameof(GetHwndFromVirtualContainer)}: {control.GetType()} with ID 0x{objectId:X} does not have an associated virtualContainer" );
                }
            }

            return hwnd;
        }

        /// <summary>
        /// Support checks and translator lookup are delegated to the manager loaded in Initialize.
        /// </summary>
        public override bool Supports(object o)
        {
            return mTranslatorManager.Supports(o);
        }

        public override CVirtualControlTranslator GetTranslator(object o)
        {
            return mTranslatorManager.GetTranslator(o);
        }

        public override ulong GetIdFromObject(object o)
        {
            return objectManager.GetIdFromExistingObject(o);
        }
        
        public override object GetObject(ObjectUri uri)
        {
            return GetObjectFromId(uri.Id);
        }
        
        public override object GetObjectFromId(ulong id)
        {
            return objectManager.GetObject(id);
        }
        
        public override ulong GetObjectId(object o)
        {
            return objectManager.GetObjectId(o);
        }
        
        /// <summary>
        /// Builds the four-part URI (process id, broker id, translator id, object id) that
        /// identifies a virtual control in every notification.
        /// </summary>
        public IpcUri GetUriFromObject(object o)
        {
            ulong objectId = GetObjectId(o);
            ulong processId = (ulong) Kernel.GetCurrentProcessId();
            CVirtualControlTranslator t = GetTranslator(o);
            ulong translatorId = GetTranslatorId(t);

            return new IpcUri(processId,BrokerId,translatorId,objectId);
        }

        /// <summary>
        /// Clean up any windows Controls that are children of the control.
        /// For example, cases where we clean up a Form.  The VCC cleanup is
        /// done separately
        /// </summary>
        /// <param name="control">Windows Control</param>
        public void RemoveChildControls(System.Windows.Forms.Control control)
        {
            var elementHost = control as ElementHost;
            if (elementHost != null)
            {
                // Single child.  WPF Cleanup is very complicated,
                // for tear off forms (children of ElementHost) we can call OnUnloaded for the top most parent
                // of the WPF control.
                if (elementHost.Child != null)
                {
                    // find the topmost WPF visual parent
                    DependencyObject top = GetTopmostParent(elementHost.Child);

                    // OnUnloaded() will clean up the child window mappings too
                    if (top != null)
                    {
                        OnUnloaded(top, null);
                    }
                    else
                    {
                        ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING,
                            $"DotNetBroker.RemoveChildControls: Unable to clean the WPF controls in {elementHost}");
                    }
                }
                // Removed with sendDestroyedNotification false, so RemoveObject drops the
                // translator-map entry directly instead of messaging the container.
                RemoveObject(elementHost, false);
            }
            else
            {
                if (control.HasChildren)
                {
                    foreach (Control childControl in control.Controls)
                    {
                        RemoveObject(childControl, false);

                        // recurse through children
                        RemoveChildControls(childControl);
                    }
                }
            }
        }

        /// <summary>
        /// Default removal path, which does send a destroyed notification to the container.
        /// </summary>
        public override void RemoveObject(object o)
        {
            RemoveObject(o, true);
        }

        /// <summary>
        /// Acts only on objects the object manager tracks. Handlers this broker attached are
        /// detached first, so the teardown cannot re-trigger creation. Next the translator
        /// unsubscribes. Then either a destroyed notification is sent, or the translator-map entry
        /// is removed directly when no container hwnd can be found or notification is off. Finally
        /// the hwnd mapping and the object's id are released.
        /// </summary>
        public override void RemoveObject(object o, bool sendDestroyedNotification)
        {
            if (ContainsObject(o))
            {
                var control = o as System.Windows.Forms.Control;
                if (control != null)
                {
                    control.ParentChanged -= OnControlParentChanged;
                    control.ControlAdded -= OnControlAdded;
                    if (control is System.Windows.Forms.Form)
                        (control as System.Windows.Forms.Form).Shown -= OnFormShown;
                    else
                        control.VisibleChanged -= OnControlVisibleChanged;
                }

                CVirtualControlTranslator t = GetTranslator(o);
                if (t != null)
                {
                    // stop listening for events
                    t.UnSubscribeToEvents(o);

                    ulong objectId = GetObjectId(o);
                    ulong translatorId = GetTranslatorId(t);

                    IpcUri controlUri = new IpcUri
                        (
                        ProcessId,
                        BrokerId,
                        translatorId,
                        objectId
                        );

                    if (sendDestroyedNotification)
                    {
                        IntPtr virtualContainerHwnd;

                        // Get top level hwnd for this object, which is the parent of the VCC
                        if (mControlHwndMap.ContainsKey(objectId))
                        {
                            virtualContainerHwnd = mControlHwndMap[objectId];
                        }
                        else
                        {
                            virtualContainerHwnd = GetTopLevelHwndForObject(objectId);
                        }

                        if (virtualContainerHwnd != IntPtr.Zero)
                        {
                            // Send removed notification
                            SendControlDestroyedNotification(virtualContainerHwnd, controlUri);
                        }
                        else
                        {
                            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING,
                                $"DotNetBroker.RemoveObject: Control with type {o.GetType()} and uri={controlUri} did not report a top level window.  Cannot send ControlDestroyed message");
                            RemoveControlFromTranslatorMap(controlUri);
                        }
                    }
                    else
                    {
                        // The control is removed, but we do not destroy it.
                        RemoveControlFromTranslatorMap(controlUri);
                    }
                    
                    if (mControlHwndMap.ContainsKey(objectId))
                    {
                        mControlHwndMap.Remove(objectId);
                        ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE, 
                            $"DotNetBroker.RemoveObject(B={BrokerId}): Removed Form mapping for Control with type {o.GetType()} and uri={controlUri}.");
                    }
                    else
                    {
                        ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING, 
                            $"DotNetBroker.RemoveObject(B={BrokerId}): Control with type {o.GetType()} and uri={controlUri} did not have a Form mapping.");
                    }
                }

                // releases the object's id held by our object manager
                objectManager.RemoveObject(o);
            }
        }

        /// <summary>
        /// Records a window as a container for the object. Forms also get a Disposed handler so
        /// their entry is dropped when the form goes away. The write happens under mLock and
        /// replaces any existing entry for the same id.
        /// </summary>
        public void AddTopLevelHwnd(IntPtr hwnd, object o)
        {
            var form = o as Form;
            if (form != null)
            {
                form.Disposed += OnFormDisposed;
            }

            ulong objectId = GetObjectId(o);
            lock (mLock)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"{nameof(DotNetVirtualBroker)}.{nameof(AddTopLevelHwnd)}: Added mapping from id {objectId} to {HwndToString(hwnd)}");
                mTopLevelHwndMap[objectId] = hwnd;
            }
        }

        /// <summary>
        /// Removes the disposed form's top-level entry and its id. No destroyed notification is
        /// sent from here.
        /// </summary>
        private void OnFormDisposed(object sender, EventArgs e)
        {
            try
            {
                if (sender == null)
                    return;

                var form = sender as System.Windows.Forms.Form;
                if (form != null)
                {
                    ulong id = GetObjectId(sender);
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"{nameof(DotNetVirtualBroker)}.{nameof(OnFormDisposed)}: Form with ID {id} will be cleaned up");
                    mTopLevelHwndMap.Remove(id);
                    objectManager.RemoveObject(sender);
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.ERROR, $"{nameof(DotNetVirtualBroker)}.{nameof(OnFormDisposed)}: {sender.GetType()} is not a Form");
                }
            }
            catch (Exception err)
            {
                ScoutInterop.TraceException(TraceSource.RAW, err);
            }
        }

        /// <summary>
        /// Records that a virtual control references an object handle. The handle joins the
        /// control's set, and its count for that control rises by one. Example: ReferenceObject(5,
        /// 42) twice gives control 5 the set {42} and a count of 2. The lock order matches
        /// DereferenceObject.
        /// </summary>
        public override void ReferenceObject(ulong controlId, ulong handle)
        {
            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                    $"{nameof(DotNetVirtualBroker)}.{nameof(ReferenceObject)}: ENTER ControlId: 0x{controlId:X} Handle: 0x{handle:X}");

            lock (mControlToObjectRefMap)
            {
                HashSet<ulong> controlObjectIds;
                if (!mControlToObjectRefMap.TryGetValue(controlId, out controlObjectIds))
                {
                    controlObjectIds = new HashSet<ulong>();
                    mControlToObjectRefMap.Add(controlId, controlObjectIds);
                }

                controlObjectIds.Add(handle);
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                    $"{nameof(DotNetVirtualBroker)}.{nameof(ReferenceObject)}: Add ObjectRef for ControlId: 0x{controlId:X} Handle: 0x{handle:X} {nameof(controlObjectIds)}.Count: {controlObjectIds.Count}");

                lock (mObjectRefMap)
                {
                    ObjectRefInfo objectRefInfo;
                    if (!mObjectRefMap.TryGetValue(handle, out objectRefInfo))
                    {
                        objectRefInfo = new ObjectRefInfo(handle);
                        mObjectRefMap.Add(handle, objectRefInfo);
                    }

                    ulong refCount = objectRefInfo.AddReference(controlId);
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                        $"{nameof(DotNetVirtualBroker)}.{nameof(ReferenceObject)}: ReferenceCount incremented.  refCount: {refCount} ControlId: 0x{controlId:X} Handle: 0x{handle:X}");
                }
            }
        }

        /// <summary>
        /// Reverses one ReferenceObject. The handle leaves the control's set only when that
        /// control's count reaches zero. The handle leaves mObjectRefMap only when no control
        /// references it, and then non-UI objects are removed as well. A handle that was never
        /// referenced changes nothing.
        /// </summary>
        public override void DereferenceObject(ulong controlId, ulong handle)
        {
            string functionName = $"{nameof(DotNetVirtualBroker)}.{nameof(DereferenceObject)}";
            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE, $"{functionName}: ENTER ControlId: 0x{controlId:X} Handle: 0x{handle:X}");

            // lock both maps in order to freeze everything while we're dereferencing this object
            lock (mControlToObjectRefMap)
            {
                bool isStillReferenced = false;
                bool reallyNeedsToBeDestroyed = false;
                // check to see if this object is still referenced by other parts of the system

                // lock the objectRefMap
                // we need to protect the list of references contained within the ObjectRefInfo
                lock (mObjectRefMap)
                {
                    ObjectRefInfo objectRefInfo;

                    if (mObjectRefMap.TryGetValue(handle, out objectRefInfo))
                    {
                        ulong refCount = objectRefInfo.RemoveReference(controlId);
                        // Example: control 5 holding handle 42 with count 2 drops to 1, so 42
                        // stays in control 5's set. A second call drops it to 0 and removes it.
                        isStillReferenced = objectRefInfo.GetReferenceCount(controlId) > 0;
                        // Example: if controls 5 and 6 each reference handle 42, dereferencing
                        // through 5 leaves 42 alive. Only after 6 also releases it does this
                        // become true.
                        reallyNeedsToBeDestroyed = !objectRefInfo.IsReferenced;

                        ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                            $"{functionName}: ReferenceCount decremented refCount: {refCount} ControlId: 0x{controlId:X} Handle: 0x{handle:X}");
                    }
                }

                // at this point we can safely remove the object handle from the ref map/list
                HashSet<ulong> controlObjectIds;
                if (!isStillReferenced)
                {
                    if (mControlToObjectRefMap.TryGetValue(controlId, out controlObjectIds))
                    {
                        controlObjectIds.Remove(handle);
                        ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                            $"{functionName}: Object no longer referenced by control.  " +
                            $"ControlId: 0x{controlId:X} Handle: 0x{handle:X} {nameof(controlObjectIds)}.Count: {controlObjectIds.Count}");
                    }

                }

                if (reallyNeedsToBeDestroyed)
                {
                    mObjectRefMap.Remove(handle);
                    // clean up virtual object if it's not a UI control
                    object obj = GetObjectFromId(handle);
                    if (obj != null)
                    {
                        // WinForms and WPF controls keep their own lifecycle, driven by UI events.
                        // Only other objects are removed once their last reference goes.
                        if (IsUiControl(obj))
                        {
                            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                                $"{functionName}: Not destroying UI control: {obj}");
                        }
                        else
                        {
                            RemoveObject(obj);
                        }

                        ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                            $"{functionName}: Object no longer referenced by any control. " +
                            $"Removed from {nameof(mObjectRefMap)}. {nameof(mObjectRefMap)}.Count: {mObjectRefMap.Count} " +
                            $"ControlId: 0x{controlId:X} Handle: 0x{handle:X}");
                    }
                    else
                    {
                        ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING,
                            $"{functionName}: Object already cleaned up. Handle: 0x{handle:X}");
                    }
                }
            }
        }

        /// <summary>
        /// Checks by type name against the assemblies already loaded. If the WinForms or WPF
        /// assembly is not loaded, that check is skipped, so the object counts as a UI control only
        /// when a loaded base type matches.
        /// </summary>
        private bool IsUiControl(object obj)
        {
            if (obj == null)
                return false;

            Type objType = obj.GetType();

            // check for WinForms Control
            Type winFormsControlType = TryGetType("System.Windows.Forms.Control", "System.Windows.Forms");
            if (winFormsControlType != null && winFormsControlType.IsAssignableFrom(objType))
            {
                return true;
            }

            // check for WPF control
            Type wpfDependencyObjectType = TryGetType("System.Windows.DependencyObject", "WindowsBase");
            if (wpfDependencyObjectType != null && wpfDependencyObjectType.IsAssignableFrom(objType))
            {
                return true;
            }

            return false;

        }

        /// <summary>
        /// Returns the named type from the first loaded assembly whose simple name matches
        /// case-insensitively. It gives null when that assembly is not loaded or does not define
        /// the type, and throws on empty arguments.
        /// </summary>
        private Type TryGetType(string typeName, string assemblyName)
        {
            if (string.IsNullOrEmpty(typeName) || string.IsNullOrEmpty(assemblyName))
            {
                throw new ArgumentException($"{nameof(DotNetVirtualBroker)}.{nameof(TryGetType)}: Invalid arg");
            }

            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies()
                .FirstOrDefault(a => a.GetName().Name.Equals(assemblyName, StringComparison.OrdinalIgnoreCase));
            if (assembly == null)
            {
                return null;
            }

            return assembly.GetType(typeName);
        }

        /// <summary>
        /// Releases every object a control references, then drops the control's entry. An id of 0
        /// returns at once.
        /// </summary>
        public override void DereferenceControlObjects(object control)
        {
            ulong controlId = GetIdFromObject(control);
            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                $"{nameof (DotNetVirtualBroker)}.{nameof (DereferenceControlObjects)}: ENTER ControlId: 0x{controlId:X}");

            if(controlId <= 0)
                return;

            lock (mControlToObjectRefMap)
            {
                HashSet<ulong> controlObjectIds;
                if (mControlToObjectRefMap.TryGetValue(controlId, out controlObjectIds))
                {
                    // The set is copied first because DereferenceObject removes handles from this
                    // same HashSet during the loop. Re-taking the lock inside DereferenceObject is
                    // allowed because a thread may re-enter a lock it already holds.
                    foreach (ulong handle in controlObjectIds.ToList())
                    {
                        DereferenceObject(controlId, handle);
                    }

                    mControlToObjectRefMap.Remove(controlId);
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                        $"{nameof(DotNetVirtualBroker)}.{nameof (DereferenceControlObjects)}: Removed from {nameof(mControlToObjectRefMap)}. " +
                        $"{nameof(mControlToObjectRefMap)}.Count: {mControlToObjectRefMap.Count} ControlId: 0x{controlId:X}");
                }
            }
        }
        
        /// <summary>
        /// Exception-catching wrapper used as the Control.Invoke target. Failures come back as
        /// EXCEPTION instead of escaping onto the UI thread.
        /// </summary>
        private WinFormCreate SafeCreateWinFormsVirtualControls(object control)
        {
            try
            {
                return CreateWinFormsVirtualControls(control);
            }
            catch(Exception err)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.ERROR, "DotNetVirtualBroker.SafeCreateWinFormsVirtualControls() "+
                    "Exception creating WinForms virtual controls");
                ScoutInterop.TraceException(TraceSource.RAW, err);
                return WinFormCreate.EXCEPTION;
            }
        }

        private delegate WinFormCreate CreateWinFormsVirtualControlsDelegate(Control control);
        /// <summary>
        /// Tries to create one WinForms virtual control, stopping at the first unmet condition: the
        /// handle must exist, the control must not be created yet, it must have a translator and a
        /// container hwnd, and its parent must already be created. An ElementHost gets its WPF
        /// content created instead of a control of its own. Postponed controls are retried by later
        /// visibility, parent or child-added events.
        /// </summary>
        private WinFormCreate CreateWinFormsVirtualControls(object control)
        {
            // If control is null, don't do anything
            if (control == null)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING, "CVirtualBroker.CreateWinFormsVirtualControls: Control is null");
                return WinFormCreate.NULL_CONTROL;
            }

            // If control handle is not assigned we can't do anything, so exit.
            if (control is Control && !(control as Control).IsHandleCreated)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                    $"DotNetBroker.CreateWinFormsVirtualControls(B={BrokerId}): Control {control.GetType()} does not have a handle assigned. Wait for it to be made visible.");

                ((Control)control).VisibleChanged -= OnControlVisibleChanged;
                ((Control)control).VisibleChanged += OnControlVisibleChanged;
                return WinFormCreate.HANDLE_NOT_CREATED;
            }

            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                $"CVirtualBroker.CreateWinFormsVirtualControls(B={BrokerId}): Control with type {control.GetType()}");

            // Look for the translator
            CVirtualControlTranslator t;
            if (mTranslatorMap.ContainsKey(GetObjectId(control)))
            {
                IpcUri uri = GetUriFromObject(control);
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING,
                    $"DotNetBroker.CreateWinFormsVirtualControls(B={BrokerId}): Control with type {control.GetType()} and uri={uri} already created. Skipping");
                return WinFormCreate.ALREADY_CREATED;
            }
            else if (control is System.Windows.Forms.Integration.ElementHost)
            {
                if (CreateElementHostControls(control))
                {
                    return WinFormCreate.WPF_CONTROL_CREATED;
                }
                else
                {
                    return WinFormCreate.WPF_CONTROL_NOT_CREATED;
                }
            }
            else if (!Supports(control))
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING,
                    $"DotNetBroker.CreateWinFormsVirtualControls: No translator supports Control with type {control.GetType()}.");
                return WinFormCreate.NOT_SUPPORTED;
            }

            t = GetTranslator(control);
            if (t != null)
            {
                IpcUri controlUri = GetUriFromObject(control);
                IntPtr virtualContainerHwnd = GetTopLevelHwndForObject(controlUri.ObjectId);
                if (virtualContainerHwnd == IntPtr.Zero)
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                        $"DotNetBroker.CreateWinFormsVirtualControls: Unable to create Control {control.GetType()}, uri={controlUri}, parentHwnd is 0");
                    return WinFormCreate.PARENT_HANDLE_ZERO;
                }

                var winFormControl = control as System.Windows.Forms.Control;
                if (winFormControl == null)
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                        $"DotNetBroker.CreateWinFormsVirtualControls: Control {control.GetType()}, uri={controlUri} is not a Windows.Forms.Control");
                    return WinFormCreate.NOT_A_CONTROL;
                }

                IpcUri parentUri = GetParentUri(winFormControl);
                if (!parentUri.IsEmpty)
                {
                    if (!mTranslatorMap.ContainsKey(parentUri.ObjectId))
                    {
                        ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                            $"DotNetBroker.CreateWinFormsVirtualControls: Postpone creation of Control {winFormControl.GetType()}, uri={controlUri}, parent {parentUri} not yet created");
                        // Creation is postponed rather than attaching the control under a parent
                        // the container has not seen. The recursion that would have reached this
                        // control's children stops here too.
                        return WinFormCreate.PARENT_NOT_CREATED;
                    }
                }

                // These handlers are attached before the created notification, so children added
                // and parent changes from then on are followed.
                winFormControl.ControlAdded += OnControlAdded;

                winFormControl.ParentChanged += OnControlParentChanged;

                SendControlCreatedNotification(virtualContainerHwnd, controlUri, parentUri,
                    t.VirtualInterfaceTypeName(control),
                    t.TargetTypeName(control),
                    TypeHelper.GetTypeName(control),
                    TypeHelper.GetVersion(control)
                    );

                t.SubscribeToEvents(control);

                // A TabPage's children are created right after the page itself.
                if (control is System.Windows.Forms.TabPage)
                {
                    CreateChildrenOfWinFormsVirtualControls(((Control)control).Controls);
                }

                // The container hwnd is saved so RemoveObject can address the destroyed
                // notification even after the control leaves its form.
                AssociateControlWithHwnd(GetUriFromObject(control), virtualContainerHwnd);

                return WinFormCreate.CREATED;
            }
            else
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING,
                    $"DotNetBroker.CreateWinFormsVirtualControls: Control {control.GetType()} gets NULL translator");
                return WinFormCreate.NO_TRANSLATOR;
            }
        }

        /// <summary>
        /// Chooses the URI the control should appear under. A direct child of a top-level, non-MDI
        /// form gets an empty URI, because that form is the container itself. A hosted WinForms
        /// child under the adapter gets its recorded WPF parent. Any other parented control gets
        /// its parent's URI, and a control with no parent goes to the orphan rules.
        /// </summary>
        private IpcUri GetParentUri(Control currentControl)
        {
            IpcUri parentUri;
            if (currentControl.Parent is System.Windows.Forms.Form &&
                (currentControl.Parent as System.Windows.Forms.Form).TopLevel &&
                !(currentControl.Parent as System.Windows.Forms.Form).IsMdiChild)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                           $"DotNetBroker.GetParentUri: The Parent of Control {currentControl.GetType()} is a top-level Form, parentUri is Empty");
                parentUri = IpcUri.Empty;
            }
            else
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                           "DotNetBroker.GetParentUri: The Parent of Control {0} is not a top-level Form, it is a {1}",
                           currentControl.GetType(), (currentControl.Parent != null) ? currentControl.Parent.GetType().ToString() : "<null>");

                Control cur = currentControl.Parent;
                if (cur != null)
                {
                    if (UsingHostedWinForms() &&
                        cur.GetType().ToString().ToLower().Equals(WIN_FORMS_ADAPTER) &&
                        GetHostedWinFormsMap().TryGetValue(GetObjectId(currentControl), out HostedWinFormsInfo hostedInfo))
                    {
                        ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                            $"{nameof(DotNetVirtualBroker)}.{nameof(GetParentUri)}: " +
                            $"Using Parent ID {hostedInfo.ParentUri} for this Hosted WinForms Control");
                        return hostedInfo.ParentUri;
                    }
                    else
                    {
                        parentUri = GetUriFromObject(cur);
                    }
                }
                else
                {
                    parentUri = GetParentUriForOrphan(currentControl);
                }
            }
            return parentUri;
        }

        // In cases where the control is parented to itself, try to find an applicable, containing Parent uri
        // Uses conditional checks to ID the control. If possible get the parent URI of the control
        private IpcUri GetParentUriForOrphan(Control currentControl)
        {
            IpcUri parentUri = IpcUri.Empty;

            if (currentControl is System.Windows.Forms.ToolStripDropDownMenu)
            {
                ToolStripItem ownerItem = (currentControl as System.Windows.Forms.ToolStripDropDownMenu).OwnerItem;
                if (ownerItem != null)
                {
                    parentUri = GetUriFromObject(ownerItem);
                }

                if (parentUri.IsEmpty)
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                           $"DotNetBroker.GetParentUriForOrphan: Control {currentControl.GetType()} will be placed under the VCC; " +
                           $"ownerItem {(ownerItem != null ? ownerItem.ToString() : "null")}");
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING,
                           $"DotNetBroker.GetParentUriForOrphan: Could not find a parent for Control {currentControl.GetType()}, it will be orphaned under the VCC");
            }

            return parentUri;
        }

        /// <summary>
        /// Inserts or overwrites the container hwnd for a control id. RemoveObject and the
        /// container lookups read this map later.
        /// </summary>
        public override void AssociateControlWithHwnd(IpcUri uri, IntPtr parentHwnd)
        {
            if (!mControlHwndMap.ContainsKey(uri.ObjectId))
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                            $"DotNetBroker.AssociateControlWithHwnd(B={BrokerId}): Mapping control uri={uri} to parent {HwndToString(parentHwnd)}");
                mControlHwndMap.Add(uri.ObjectId, parentHwnd);
            }
            else
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                            $"DotNetBroker.AssociateControlWithHwnd(B={BrokerId}): Control uri={uri} already mapped to parent {HwndToString(parentHwnd)}. Updating the mapping");
                mControlHwndMap[uri.ObjectId] = parentHwnd;
            }
        }

        // WindowsFormsHost refers to ElementHost Class
        private bool CreateElementHostControls(object control)
        {
            ElementHost host = control as ElementHost;
            if (host == null)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING, "DotNetBroker.CreateElementHostControls: Unable to create WPF controls, ElementHost is null");
                return false;
            }

            IpcUri hostUri = GetUriFromObject(host);
            // No container hwnd means the host's form is not yet known, so the WPF content is left
            // for a later attempt.
            IntPtr virtualContainerHwnd = GetTopLevelHwndForObject(hostUri.ObjectId);
            if (virtualContainerHwnd == IntPtr.Zero)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                    $"DotNetBroker.CreateElementHostControls: Unable to create WPF controls inside ElementHost, parentHwnd is 0");
                return false;
            }

            IpcUri parentUri = GetParentUri(host);

            if (host.Child != null)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                    $"DotNetBroker.CreateElementHostControls: Try create WPF controls inside ElementHost;" +
                    $" uri={hostUri}, parent={HwndToString(virtualContainerHwnd)}, parentUri={parentUri}");

                CreateWPFVirtualControls(virtualContainerHwnd, host.Child, parentUri);

                ulong elementHostObjectId = GetObjectId(host.Child);

                if ( !mElementHostHwndMap.ContainsKey(elementHostObjectId))
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                       $"DotNetBroker.CreateElementHostControls: Mapping control ID={elementHostObjectId} to parent {HwndToString(virtualContainerHwnd)}");

                    mElementHostHwndMap.Add(elementHostObjectId, virtualContainerHwnd);

                    host.Child.LayoutUpdated += OnElementHostLayoutUpdated;

                    host.Disposed += ElementHost_Disposed;
                }
                else
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                        $"DotNetBroker.CreateElementHostControls: Control ID={elementHostObjectId} already mapped. Updating the mapping to parent {HwndToString(virtualContainerHwnd)}");
                    mElementHostHwndMap[elementHostObjectId] = virtualContainerHwnd;
                }
            }
            else
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                    $"DotNetBroker.CreateElementHostControls: No WPF controls in ElementHost");
            }
            return true;
        }

        /// <summary>
        /// Drops the mapping for the host's child when the host is disposed. A host without a child
        /// yields id 0. The search runs over a copy of the map, since the entry is removed during
        /// the loop.
        /// </summary>
        private void ElementHost_Disposed(object sender, EventArgs e)
        {
            ElementHost host = sender as ElementHost;
            if (sender == null)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.ERROR, $"{nameof (DotNetVirtualBroker)}.{nameof (ElementHost_Disposed)}: No ElementHost passed");
                return;
            }

            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"{nameof (DotNetVirtualBroker)}.{nameof(ElementHost_Disposed)}: Clean Up {host}");
            IpcUri uri = GetUriFromObject(host);
            ulong childId = host.Child != null ? GetIdFromObject(host.Child) : 0;

            foreach(var kv in mElementHostHwndMap.ToList())
            {
                if(kv.Key == childId)
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                        $"{nameof (DotNetVirtualBroker)}.{nameof (ElementHost_Disposed)}: Removed ElementHost with uri={uri}");
                    mElementHostHwndMap.Remove(kv.Key);
                    break;
                }
            }
        }

        /// <summary>
        /// Handles a WinForms control placed inside WPF through WindowsFormsHost. The hosted child
        /// is recorded with the WPF hwnd and parent URI on first sight, before creation, because
        /// GetParentUri and GetHwndFromVirtualContainer consult this map during creation. It is
        /// then created or queued, together with its children.
        /// </summary>
        private void CreateHostedWinFormsControls(IntPtr hwnd, object control, IpcUri parentUri)
        {
            var host = control as WindowsFormsHost;
            var winFomsHostedChild = host?.Child;

            if (winFomsHostedChild == null)
            {
                return;
            }

            if (!GetHostedWinFormsMap().ContainsKey(GetObjectId(winFomsHostedChild)))
            {
                GetHostedWinFormsMap().Add(GetObjectId(winFomsHostedChild), new HostedWinFormsInfo(hwnd, parentUri));
            }

            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                $"{nameof(DotNetVirtualBroker)}.{nameof(CreateHostedWinFormsControls)}: Start creating hosted WindowsForms Control in {host} for parent {parentUri}");

            WinFormCreate result = CreateOrEnqueueWinFormsVirtualControls(winFomsHostedChild);
            if (IsCreatedOrEnqueued(result) && winFomsHostedChild.HasChildren)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                            $"{nameof(DotNetVirtualBroker)}.{nameof(CreateHostedWinFormsControls)}: Need to create children of {winFomsHostedChild} with ID 0x{GetIdFromObject(winFomsHostedChild):X}");
                CreateChildrenOfWinFormsVirtualControls(winFomsHostedChild.Controls);
            }

            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                $"{nameof (DotNetVirtualBroker)}.{nameof (CreateHostedWinFormsControls)}: Finished creating hosted WindowsForms Control in {host} for parent {parentUri}");
        }

        /// <summary>
        /// Creates the map on first use, so UsingHostedWinForms can treat null as "nothing hosted".
        /// </summary>
        Dictionary<ulong, HostedWinFormsInfo> GetHostedWinFormsMap()
        {
            if (mHostedWinFormsHwndMap == null)
            {
                mHostedWinFormsHwndMap = new Dictionary<ulong, HostedWinFormsInfo>();
            }
            return mHostedWinFormsHwndMap;
        }

        bool UsingHostedWinForms()
        {
            // The lifted comparison gives false for a null map, the same as for an empty one.
            return mHostedWinFormsHwndMap?.Count > 0;
        }

        private delegate void CreateWPFVirtualControlsDelegate(IntPtr hwnd, DependencyObject control, IpcUri parentUri);
        /// <summary>
        /// Exception-catching wrapper used as the Dispatcher.Invoke target during WPF rescans.
        /// </summary>
        private void SafeCreateWPFVirtualControls(IntPtr hwnd, DependencyObject control, IpcUri parentUri)
        {
            try
            {
                CreateWPFVirtualControls(hwnd, control, parentUri);
            }
            catch(Exception err)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.ERROR, "DotNetVirtualBroker.SafeCreateWPFVirtualControls() Exception creating WPF virtual Controls");
                ScoutInterop.TraceException(TraceSource.RAW, err);
            }
        }
        /// <summary>
        /// Recursive creation over the WPF visual tree. A WindowsFormsHost switches to the WinForms
        /// path. An element with no support or no translator is skipped, but its children are still
        /// walked under the same parent URI, so a Button inside an unsupported Grid attaches to the
        /// Grid's parent. An element that is already created is not announced again, but its
        /// children are still revisited.
        /// </summary>
        private void CreateWPFVirtualControls(IntPtr hwnd, DependencyObject control, IpcUri parentUri)
        {
            if (control == null)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING, "DotNetBroker.CreateWPFVirtualControls: Control is NULL");
                return;
            }

            if (control is WindowsFormsHost)
            {
                CreateHostedWinFormsControls(hwnd, control, parentUri);
                return;
            }
            
            if (!Supports(control))
            {
                // No Translator supports this Control, iterate its children
                CreateChildrenOfWPFVirtualControls(hwnd, control, parentUri);
                return;
            }

            CVirtualControlTranslator t = GetTranslator(control);
            if (t == null)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING, $"CVirtualBroker.CreateWPFVirtualControls: {control.GetType()} gets NULL translator");

                // Some controls return null translators but have children
                CreateChildrenOfWPFVirtualControls(hwnd, control, parentUri);
                return;
            }

            ulong objectId = GetObjectId(control);
            ulong translatorId = GetTranslatorId(t);
            IpcUri uri = new IpcUri(ProcessId, BrokerId, translatorId, objectId);

            // Do not create the Control if it has already been created
            if (!mTranslatorMap.ContainsKey(objectId))
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE, 
                    $"DotNetBroker.CreateWPFVirtualControls({HwndToString(hwnd)}, control={control.GetType()}, parentUri={parentUri})");
                SendControlCreatedNotification(hwnd, uri, parentUri, t.VirtualInterfaceTypeName(control),
                    t.TargetTypeName(control),
                    TypeHelper.GetTypeName(control),
                    TypeHelper.GetVersion(control)
                    );
                AssociateControlWithHwnd(uri, hwnd);

                t.SubscribeToEvents(control);

                // On first creation CreateTabItems runs both here and below. Its own
                // mTranslatorMap check stops the tab items from being announced a second time.
                if (control is TabControl)
                {
                    // For some reason TabItem doesn't inherit from any Visual class.
                    // We don't need a translator for it, but we need to create the virtual control for it.
                    CreateTabItems(hwnd, control, uri);
                }
            }
            else
            {
                // We skip control creation here, but still iterate the children,
                // the child may not be initialized the first time we visit the parent.
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE, 
                    $"DotNetBroker.CreateWPFVirtualControls: Control with type {control.GetType()} and uri={uri} already created");
            }

            //If this is a tab control, we must generate child controls manually based on the
            //tab items, not the visual tree, which would only contain the selected item
            if (control is TabControl)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE, 
                    $"DotNetBroker.CreateWPFVirtualControls: Start creating TabItems for control with type {control.GetType()} and uri={uri}");
                CreateTabItems(hwnd, control, uri);
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE, "DotNetBroker.CreateWPFVirtualControls: Finished creating TabItems");
            }

            // Don't generate VCCs for containers that have duplicate children in their logical and visual hierarchies
            if (control is TreeView || control is ListView || control is ListBox || control is ComboBox ||
                control is Label || control is RadioButton || control is CheckBox || control is ContextMenu)
            {
                return;
            }

            // We always need to iterate the children in case a virtualizable control is child of a non-virtualizable control
            CreateChildrenOfWPFVirtualControls(hwnd, control, uri);
        }

        /// <summary>
        /// Walks only the direct visual children, handing each to CreateWPFVirtualControls with the
        /// given parent.
        /// </summary>
        private void CreateChildrenOfWPFVirtualControls(IntPtr hwnd, DependencyObject control, IpcUri parentUri)
        {
            int childrenCount = VisualTreeHelper.GetChildrenCount(control);
            if (childrenCount == 0)
            {
                return;
            }

            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE,
                $"CVirtualBroker.CreateChildrenOfWPFVirtualControls: {control.GetType()} with parentUri {parentUri} has {childrenCount} children");

            for (int i = 0; i < childrenCount; i++)
            {
                // Create children of control - use the child's visual tree to get these child controls
                DependencyObject child = VisualTreeHelper.GetChild(control, i);
                if (child != null)
                {
                    CreateWPFVirtualControls(hwnd, child, parentUri);
                }
            }
        }

        /// <summary>
        /// Requires the selected tab's container to exist. Each TabItem container not yet created
        /// gets a virtual control under the tab control, and its visual children are walked. Then
        /// the first ContentPresenter in the tab control's visual tree is walked with the selected
        /// TabItem as parent, since only the selected tab's content is present there.
        /// </summary>
        private void CreateTabItems(IntPtr hwnd, DependencyObject control, IpcUri parentUri)
        {
            ulong tabItemObjectId;
            ulong tabItemTranslatorId;

            TabControl tabControl = control as TabControl;

            if (tabControl == null)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING, $"DotNetBroker.CreateTabItems: {control} with Uri {parentUri} is not a TabControl");
                return;
            }

            // Get selected tab item
            TabItem selectedTabItem = tabControl.ItemContainerGenerator.ContainerFromItem(tabControl.SelectedItem) as TabItem;

            // Containers exist only after the hosting window has been shown, so an early call
            // returns and a later layout rescan tries again.
            if (selectedTabItem == null)
            {
                // Tab items are not generated if the hosting window is not visible, so it is possible there is no selected item
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING, $"DotNetBroker.CreateTabItems: {control} with Uri {parentUri} does not have a SelectedItem, no Controls will be created");
                return;
            }

            int childrenCount = tabControl.Items.Count;
            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE, $"DotNetBroker.CreateTabItems: {control} with Uri {parentUri} has {childrenCount} children");

            foreach (var item in tabControl.Items)
            {
                TabItem tabItem = tabControl.ItemContainerGenerator.ContainerFromItem(item) as TabItem;
                tabItemObjectId = GetObjectId(tabItem);

                if (!mTranslatorMap.ContainsKey(tabItemObjectId))
                {
                    CVirtualControlTranslator translator = GetTranslator(tabItem);
                    tabItemTranslatorId = GetTranslatorId(translator);
                    IpcUri tabItemUri = new IpcUri(ProcessId, BrokerId, tabItemTranslatorId, tabItemObjectId);

                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"DotNetBroker.CreateTabItems: Create {tabItem} with Uri {tabItemUri}");
                    SendControlCreatedNotification(hwnd, tabItemUri, parentUri, translator.VirtualInterfaceTypeName(tabItem),
                        translator.TargetTypeName(tabItem),
                        TypeHelper.GetTypeName(tabItem),
                        TypeHelper.GetVersion(tabItem));
                    AssociateControlWithHwnd(tabItemUri, hwnd);

                    translator.SubscribeToEvents(tabItem);

                    CreateChildrenOfWPFVirtualControls(hwnd, tabItem, tabItemUri);
                }
            }

            // Do specific stuff for TabItems that represent the selected item
            CVirtualControlTranslator translatorT = GetTranslator(selectedTabItem);
            tabItemTranslatorId = GetTranslatorId(translatorT);
            tabItemObjectId = GetObjectId(selectedTabItem);
            IpcUri tabItemParent = new IpcUri(ProcessId, BrokerId, tabItemTranslatorId, tabItemObjectId);

            // GetVisualChild does a depth-first search and takes the first ContentPresenter it
            // reaches in the tab control's template.
            ContentPresenter presenter = GetVisualChild<ContentPresenter>(tabControl);

            // This will finish creating the rest of the child Controls for TabControls
            CreateWPFVirtualControls(hwnd, presenter, tabItemParent);
        }


        /// <summary>
        /// Only FrameworkElements are subscribed. LayoutUpdated drives rescans for newly added
        /// elements, and Unloaded performs cleanup and unsubscribes both.
        /// </summary>
        private void SubscribeRootVisualEvents(object o)
        {
            FrameworkElement element = o as FrameworkElement;

            if (element != null)
            {
                // we listen to both the Unloaded event and the LayoutUpdated event to make sure we received the
                // specified number of add notifications (number of added controls is mWPFCount)
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO,
                    $"DotNetBroker.SubscribeRootVisualEvents: Listen for Unloaded on {element}");
                element.LayoutUpdated += OnLayoutUpdated;
                element.Unloaded += OnUnloaded;
            }

        }

        // LayoutUpdated does not always stop firing, we need to attempt to find only the new WPFControls created
        private void OnLayoutUpdated(object sender, object args)
        {
            try
            {
                if (mWpfIdleTimer != null)
                {
                    if (mWpfIdleTimer.Enabled)
                    {
                        mWpfIdleTimer.UpdateTimerState();
                    }
                    else
                    {
                        mWpfIdleTimer.Enabled = true;
                        ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"{nameof(DotNetVirtualBroker)}.{nameof(OnLayoutUpdated)}: IdleTimer has been enabled. Now find any WPF controls that are not yet created.");
                        try
                        {
                            mProcessingWPFControls = true;
                            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"{nameof(DotNetVirtualBroker)}.{nameof(OnLayoutUpdated)}: Starting to process queued controls");
                            FindAndCreateWPFControls();
                        }
                        catch (Exception err)
                        {
                            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.ERROR, $"{nameof(DotNetVirtualBroker)}.{nameof(OnLayoutUpdated)}: Exception processing queued controls");
                            ScoutInterop.TraceException(TraceSource.RAW, err);
                        }
                        finally
                        {
                            mProcessingWPFControls = false;
                            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"{nameof(DotNetVirtualBroker)}.{nameof(OnLayoutUpdated)}: Finished processing queued controls");
                        }

                    }
                }
                else
                {
                    FindAndCreateWPFControls();
                }

            }
            catch (Exception err)
            {
                ScoutInterop.TraceException(TraceSource.RAW, err);
            }
        }

        /// <summary>
        /// Rescans every registered top-level window that is a WPF Visual; WinForms entries are
        /// skipped by the cast. The map is copied first because creation can add entries. Visuals
        /// owned by another thread are handled through a blocking Dispatcher.Invoke only when the
        /// timer exists, and are skipped otherwise.
        /// </summary>
        private void FindAndCreateWPFControls()
        {
            var tmpTopLevelHwndMap = new Dictionary<ulong, IntPtr>(mTopLevelHwndMap);
            foreach (var pair in tmpTopLevelHwndMap)
            {
                ulong id = pair.Key;
                IntPtr hwnd = pair.Value;
                Visual v = GetObjectFromId(id) as Visual;
                if (v != null)
                {
                    // if the visual object is on a different thread, then call safe delegate with its dispatch object so the code is run on the owning thread
                    if (v.Dispatcher.CheckAccess())
                    {
                        SafeCreateWPFVirtualControls(hwnd, v, IpcUri.Empty);
                    }
                    else if (mWpfIdleTimer != null)
                    {
                        // Separate thread doesn't guarantee the queued item will be executed on the UI thread right away
                        // use Invoke to pause this thread until the UI thread finishes executing the delegate
                        v.Dispatcher.Invoke(new CreateWPFVirtualControlsDelegate(SafeCreateWPFVirtualControls), hwnd, v, IpcUri.Empty);
                    }
                }
            }
        }



        /// <summary>
        /// Cleans up after a WPF root. Every tracked descendant is removed from the translator map
        /// and the object manager, except MenuItems. Hosted WinForms children are removed with a
        /// notification, their descendants without one. The root's handlers, top-level entry and id
        /// are released last. DestroyWindow and RemoveChildControls also call this with null event
        /// arguments.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (sender == null)
                {
                    return;
                }

                Visual visual = sender as Visual;

                if (visual != null)
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"{nameof(DotNetVirtualBroker)}.{nameof(OnUnloaded)}: Clean up descendants of root Visual: {visual}");

                    // Cycle the descendents and remove from the objectmanager, this will make Express
                    // request destroy indices for the special ids, and the virtual control will prompt destroy messages
                    // to be sent out
                    foreach (Visual descendant in GetVisualDescendants<Visual>(visual))
                    {
                        if (descendant is MenuItem)
                        {
                            continue;
                        }

                        if (descendant is WindowsFormsHost)
                        {
                            Control child = (descendant as WindowsFormsHost).Child;
                            if (child != null)
                            {
                                // The hosted entry is dropped first, so later container lookups no
                                // longer route this WinForms child to the WPF window.
                                if (UsingHostedWinForms() && GetHostedWinFormsMap().ContainsKey(GetIdFromObject(child)))
                                    GetHostedWinFormsMap().Remove(GetIdFromObject(child));

                                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"{nameof (DotNetVirtualBroker)}.{nameof (OnUnloaded)}: Clean up WinForms children of {descendant} starting with {child}");
                                RemoveObject(child);
                                RemoveChildControls(child);
                            }
                        }
                        else if (objectManager.ContainsObject(descendant))
                        {
                            // mTranslatorMap needs to be cleaned first because mControlToObjectRefMap is accessed there also
                            mTranslatorMap.Remove(GetObjectId(descendant));
                            objectManager.RemoveObject(descendant);
                        }
                    }
                }

                FrameworkElement element = sender as FrameworkElement;
                if (element != null)
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"DotNetBroker.OnUnloaded: Stop listening for Unloaded on {element}");
                    element.LayoutUpdated -= OnLayoutUpdated;
                    element.Unloaded -= OnUnloaded;
                }

                ulong objectId = GetObjectId(sender);

                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"{nameof(DotNetVirtualBroker)}.{nameof(OnUnloaded)}: Do final cleanup for {sender}");

                if (!mTopLevelHwndMap.Remove(objectId))
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.WARNING, $"{nameof (DotNetVirtualBroker)}.{nameof (OnUnloaded)}: Failed to remove top-level Hwnd for {sender} with id {objectId}");
                }

                objectManager.RemoveObject(sender);

            }
            catch (Exception err)
            {
                ScoutInterop.TraceException(TraceSource.RAW, err);
            }
        }

        /// <summary>
        /// Reads the volatile instance field. It is null until Initialize finishes, and the static
        /// callbacks test for that.
        /// </summary>
        public static DotNetVirtualBroker Global => sInstance;

        /// <summary>
        /// Same scheme as OnLayoutUpdated, applied to WPF content inside ElementHosts and using
        /// mElementHostWpfIdleTimer and its own processing flag.
        /// </summary>
        private void OnElementHostLayoutUpdated(object sender, EventArgs e)
        {
            try
            {
                if (mElementHostWpfIdleTimer != null)
                {
                    if (mElementHostWpfIdleTimer.Enabled)
                    {
                        mElementHostWpfIdleTimer.UpdateTimerState();
                    }
                    else
                    {
                        mElementHostWpfIdleTimer.Enabled = true;
                        ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"{nameof(DotNetVirtualBroker)}.{nameof(OnElementHostLayoutUpdated)}: IdleTimer has been enabled. Now find any hosted WPF controls that are not yet created.");
                        try
                        {
                            mProcessingElementHostControls = true;
                            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"{nameof(DotNetVirtualBroker)}.{nameof(OnElementHostLayoutUpdated)}: Starting to process queued controls");
                            FindAndCreateHostedWpfControls();
                        }
                        catch (Exception err)
                        {
                            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.ERROR, $"{nameof(DotNetVirtualBroker)}.{nameof(OnElementHostLayoutUpdated)}: Exception processing queued controls");
                            ScoutInterop.TraceException(TraceSource.RAW, err);
                        }
                        finally
                        {
                            mProcessingElementHostControls = false;
                            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"{nameof(DotNetVirtualBroker)}.{nameof(OnElementHostLayoutUpdated)}: Finished processing queued controls");
                        }
                    }
                }
                else
                {
                    FindAndCreateHostedWpfControls();
                }
            }
            catch (Exception err)
            {
                ScoutInterop.TraceException(TraceSource.RAW, err);
            }
        }

        /// <summary>
        /// Rescans each ElementHost child recorded in mElementHostHwndMap, working on a copy and
        /// dispatching to the owning thread when a timer exists, as FindAndCreateWPFControls does.
        /// </summary>
        private void FindAndCreateHostedWpfControls()
        {
            var tmpElementHostHwndMap = new Dictionary<ulong, IntPtr>(mElementHostHwndMap);
            foreach (var pair in tmpElementHostHwndMap)
            {
                ulong id = pair.Key;
                IntPtr hwnd = pair.Value;
                UIElement v = GetObjectFromId(id) as UIElement;
                if (v != null)
                {
                    // if the visual object is on a different thread, then call safe delegate with its dispatch object so the code is run on the owning thread
                    if (v.Dispatcher.CheckAccess())
                    {
                        SafeCreateHostedWpfControls(hwnd, v);
                    }
                    else if (mElementHostWpfIdleTimer != null)
                    {
                        // Separate thread doesn't guarantee the queued item will be executed on the UI thread right away
                        // use Invoke to pause this thread until the UI thread finishes executing the delegate
                        v.Dispatcher.Invoke(new CreateHostedWpfControlsDelegate(SafeCreateHostedWpfControls), hwnd, v);
                    }
                }
            }
        }

        private delegate void CreateHostedWpfControlsDelegate(IntPtr hwnd, UIElement control);
        /// <summary>
        /// Exception-catching wrapper used as the Dispatcher.Invoke target for hosted WPF rescans.
        /// </summary>
        private void SafeCreateHostedWpfControls(IntPtr hwnd, UIElement control)
        {
            try
            {
                CreateHostedWpfControls(hwnd, control);
            }
            catch(Exception err)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.ERROR, "DotNetVirtualBroker.SafeCreateHostedWpfControls: Exception creating hosted WPF controls");
                ScoutInterop.TraceException(TraceSource.RAW, err);
            }
        }

        /// <summary>
        /// Recovers the ElementHost from the HwndSource that presents the element, through
        /// Control.FromChildHandle, so the element's tree is placed under the host's parent URI.
        /// Either lookup failing skips this update.
        /// </summary>
        private void CreateHostedWpfControls(IntPtr hwnd, UIElement control)
        {
            HwndSource source = (PresentationSource.FromVisual(control) as HwndSource);
            if (source == null)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.ERROR, $"{nameof (DotNetVirtualBroker)}.{nameof (CreateHostedWpfControls)}: Failed to get HwndSource for {control.GetType()} on {HwndToString(hwnd)}, skip this update");
                return;
            }

            ElementHost p = Control.FromChildHandle(source.Handle) as ElementHost;
            if (p == null)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.ERROR, $"{nameof(DotNetVirtualBroker)}.{nameof(CreateHostedWpfControls)}: Failed to get ElementHost for {control.GetType()} on {HwndToString(hwnd)}, skip this update");
                return;
            }

            IpcUri parentUri = GetParentUri(p);
            CreateWPFVirtualControls(hwnd, control, parentUri);
        }

        /// <summary>
        /// Enables the WinForms timer, or calls UpdateTimerState when it is already running. Every
        /// caller runs only when the timer was configured, which keeps mWinFormsIdleTimer non-null
        /// here.
        /// </summary>
        private void UpdateWinFormsIdleTimer()
        {
            if (mWinFormsIdleTimer.Enabled)
            {
                mWinFormsIdleTimer.UpdateTimerState();
            }
            else
            {
                mWinFormsIdleTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Each Idle firing starts a new thread for the queue work, so the timer's callback returns
        /// at once.
        /// </summary>
        private void WinFormsIdleTimerElapsedEventHandler(object sender, EventArgs e)
        {
            Thread workerThread = new Thread(DoWinFormsIdle);
            workerThread.Start();
        }

        /// <summary>
        /// When a drain is already running, the timer is re-armed and this run exits. Otherwise the
        /// queue is drained under the static flag, which the finally block clears even after an
        /// exception.
        /// </summary>
        private void DoWinFormsIdle()
        {
            if (mProcessingQueuedControls)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"{nameof(DotNetVirtualBroker)}.{nameof(WinFormsIdleTimerElapsedEventHandler)}: We are currently processing controls, try again later");
                UpdateWinFormsIdleTimer();
                return;
            }

            try
            {
                mProcessingQueuedControls = true;
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"{nameof(DotNetVirtualBroker)}.{nameof(WinFormsIdleTimerElapsedEventHandler)}: Starting to process queued controls");
                ProcessQueuedControls();
            }
            catch (Exception err)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.ERROR, $"{nameof(DotNetVirtualBroker)}.{nameof(WinFormsIdleTimerElapsedEventHandler)}: Exception processing queued controls");
                ScoutInterop.TraceException(TraceSource.RAW, err);
            }
            finally
            {
                mProcessingQueuedControls = false;
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"{nameof(DotNetVirtualBroker)}.{nameof(WinFormsIdleTimerElapsedEventHandler)}: Finished processing queued controls");
            }
        }

        /// <summary>
        /// Takes a snapshot of the queue and clears it, so controls queued during this pass wait
        /// for the next firing. Disposed controls are skipped. Each control is created on its
        /// owning thread through Invoke when required, and one failure does not stop the rest.
        /// Afterwards the timer is re-armed to pick up anything queued meanwhile.
        /// </summary>
        private void ProcessQueuedControls()
        {
            lock (mWinFormsControlQueue)
            {
                if (mWinFormsControlQueue.Count == 0)
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"DotNetBroker.{nameof (ProcessQueuedControls)}: IdleTimer fired but there are no Controls to be processed");
                    return;
                }
            }

            Queue<Control> wfControlQueue = GetControlQueueCopy();

            int queueCount = wfControlQueue.Count;
            ScoutInterop.Trace(TraceSource.RAW, TraceLevel.VERBOSE, $"DotNetBroker.{nameof(ProcessQueuedControls)}(B={BrokerId}): There are {queueCount} Controls in the queue to be processed");
            
            // Process the processed copy and ignore new controls that may be added to the real queue
            for (int x=0; x<queueCount; x++)
            {
                Control wfControl = wfControlQueue.Dequeue();

                if (wfControl.IsDisposed)
                {
                    ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, 
                           $"DotNetBroker.{nameof(ProcessQueuedControls)}(B={BrokerId}): {wfControl.Name} has been disposed, skipping");
                    continue;
                }

                try
                {
                    if (wfControl.InvokeRequired)
                    {
                        wfControl.Invoke(new CreateWinFormsVirtualControlsDelegate(SafeCreateWinFormsVirtualControls), wfControl);
                    }
                    else
                    {
                        CreateWinFormsVirtualControls(wfControl);
                    }
                }
                catch(Exception err)
                {
                    ScoutInterop.TraceException(TraceSource.RAW, err);
                }
            }

            UpdateWinFormsIdleTimer();
        }

        /// <summary>
        /// Copying and clearing happen under one lock, so no control queued concurrently is lost
        /// between the two steps.
        /// </summary>
        private Queue<Control> GetControlQueueCopy()
        {
            Queue<Control> queue;
            lock (mWinFormsControlQueue)
            {
                queue = new Queue<Control>(mWinFormsControlQueue);
                mWinFormsControlQueue.Clear();
            }

            return queue;
        }

        private void WpfIdleTimerElapsedEventHandler(object sender, EventArgs e)
        {
            Thread workerThread = new Thread(DoWpfIdle);
            workerThread.Start();
        }

        /// <summary>
        /// WPF counterpart of DoWinFormsIdle: if a scan is already running it re-arms mWpfIdleTimer
        /// and exits; otherwise it rescans under the flag.
        /// </summary>
        private void DoWpfIdle()
        {
            if (mProcessingWPFControls)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"{nameof(DotNetVirtualBroker)}.{nameof(WpfIdleTimerElapsedEventHandler)}: We are currently processing controls, try again later");
                if (mWpfIdleTimer.Enabled)
                {
                    mWpfIdleTimer.UpdateTimerState();
                }
                else
                {
                    mWpfIdleTimer.Enabled = true;
                }
                return;
            }

            try
            {
                mProcessingWPFControls = true;
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"{nameof(DotNetVirtualBroker)}.{nameof(WpfIdleTimerElapsedEventHandler)}: Starting to process queued controls");
                FindAndCreateWPFControls();
            }
            catch (Exception err)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.ERROR, $"{nameof(DotNetVirtualBroker)}.{nameof(WpfIdleTimerElapsedEventHandler)}: Exception processing queued controls");
                ScoutInterop.TraceException(TraceSource.RAW, err);

            }
            finally
            {
                mProcessingWPFControls = false;
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"{nameof(DotNetVirtualBroker)}.{nameof(WpfIdleTimerElapsedEventHandler)}: Finished processing queued controls");
            }

        }

        private void ElementHostWpfIdleTimerElapsedEventHandler(object sender, EventArgs e)
        {
            Thread workerThread = new Thread(DoElementHostIdle);
            workerThread.Start();
        }

        /// <summary>
        /// ElementHost counterpart of DoWpfIdle, guarded by its own flag and timer.
        /// </summary>
        private void DoElementHostIdle()
        {
            if (mProcessingElementHostControls)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"{nameof(DotNetVirtualBroker)}.{nameof(ElementHostWpfIdleTimerElapsedEventHandler)}: We are currently processing controls, try again later");
                if (mElementHostWpfIdleTimer.Enabled)
                {
                    mElementHostWpfIdleTimer.UpdateTimerState();
                }
                else
                {
                    mElementHostWpfIdleTimer.Enabled = true;
                }
                return;
            }

            try
            {
                mProcessingElementHostControls = true;
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"{nameof(DotNetVirtualBroker)}.{nameof(ElementHostWpfIdleTimerElapsedEventHandler)}: Starting to process queued controls");
                FindAndCreateHostedWpfControls();
            }
            catch (Exception err)
            {
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.ERROR, $"{nameof(DotNetVirtualBroker)}.{nameof(ElementHostWpfIdleTimerElapsedEventHandler)}: Exception processing queued controls");
                ScoutInterop.TraceException(TraceSource.RAW, err);
            }
            finally
            {
                mProcessingElementHostControls = false;
                ScoutInterop.Trace(TraceSource.RAW, TraceLevel.INFO, $"{nameof(DotNetVirtualBroker)}.{nameof(ElementHostWpfIdleTimerElapsedEventHandler)}: Finished processing queued controls");
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree. It returns the first descendant of type T
        /// reached, checking each child before its subtree, or null when there is none. The parent
        /// itself is never returned.
        /// </summary>
        public static T GetVisualChild<T>(Visual parent) where T : Visual
        {
            T child = default(T);

            int numVisuals = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < numVisuals; i++)
            {
                Visual v = (Visual)VisualTreeHelper.GetChild(parent, i);
                child = v as T;
                if (child == null)
                {
                    child = GetVisualChild<T>(v);
                }
                if (child != null)
                {
                    break;
                }
            }
            return child;
        }

        /// <summary>
        /// Lazily yields every visual descendant of type T in pre-order, each child before its own
        /// subtree. For Window, Grid, Button it yields Grid and then Button. The starting object is
        /// excluded.
        /// </summary>
        public static IEnumerable<T> GetVisualDescendants<T>(DependencyObject d)
                               where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
            {
                var child = VisualTreeHelper.GetChild(d, i);
                if (child is T)
                {
                    yield return (T)child;
                }
                foreach (T grandchild in GetVisualDescendants<T>(child))
                {
                    yield return grandchild;
                }
            }
        }

        /// <summary>
        /// Climbs visual parents until none is left. An element with no visual parent is returned
        /// as it is, so a non-null argument never yields null.
        /// </summary>
        public static DependencyObject GetTopmostParent(DependencyObject d)
        {
            DependencyObject p1 = d;
            DependencyObject p2 = VisualTreeHelper.GetParent(p1);
            while (p2 != null)
            {
                p1 = p2;
                p2 = VisualTreeHelper.GetParent(p1);
            }
            return p1;
        }

        #endregion Public Methods
    }
}
