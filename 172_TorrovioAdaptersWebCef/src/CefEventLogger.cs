/*
 * Creates named checklist events through Win32EventLogger that mark start-up milestones of a
 * CEF-based process, keyed by process id under one shared prefix. CreateInitializedEvent reads a
 * process command line to choose between the main-process and renderer events. CreateMainEvents
 * adds the events tied to the main process's browser window and counts its callers. StopLogging
 * decrements that count and stops the underlying logger only when the count reaches zero, so each
 * CreateMainEvents call needs one matching StopLogging. All state is static and shared by every
 * caller in the process.
 */
using System.Collections.Generic;
using System.Threading;
using RaltaRix.Adapters.Web.Universal;

namespace Torrovio.Adapters.Web.Cef
{
    public static class CefEventLogger
    {
        #region Constants
        /// <summary>
        /// Passed as the first argument to every CreateCheckListEvent call in this class, so all
        /// events created here share it.
        /// </summary>
        private const string CEF_EVENT_PREFIX = "Torrovio_Cef_Translator"; //do not change
        #endregion

        #region Internal Static Variables
        /// <summary>
        /// Counts CreateMainEvents calls not yet balanced by StopLogging. CreateInitializedEvent
        /// sets it to zero when StartLogging returns true, and StopLogging stops the logger once it
        /// falls to zero or below.
        /// </summary>
        static int sMainEventSubScribers = 0;
        #endregion

        #region CEF Event Keypairs
        /// <summary>
        /// Each pair is an event key and its readable description, handed unchanged to
        /// CreateCheckListEvent together with the prefix and a process id; the description text
        /// plays no part in any decision made here.
        /// </summary>
        private static readonly KeyValuePair<string, string> CEF_EVENT_INITIALIZED_MAIN = new KeyValuePair<string, string>("InitializedMain", "Cef Translator initialized in main process");
        private static readonly KeyValuePair<string, string> CEF_EVENT_INITIALIZED_RENDERER = new KeyValuePair<string, string>("InitializedRenderer", "Cef Translator initialized in renderer process");
        private static readonly KeyValuePair<string, string> CEF_EVENT_BROWSER_WINDOW_CREATED = new KeyValuePair<string, string>("WindowCreated", "First browser window created");
        private static readonly KeyValuePair<string, string> CEF_EVENT_BROWSER_WINDOW_DESTROYED = new KeyValuePair<string, string>("WindowDestroyed", "First browser window destroyed (not guaranteed to fire)");
        private static readonly KeyValuePair<string, string> CEF_EVENT_HOOKED_CEF_INITIALIZED = new KeyValuePair<string, string>("HookedCefInitialized", "Cef initialized hooked");
        private static readonly KeyValuePair<string, string> CEF_EVENT_HOOKED_CEF_BROWSER_HOST_CREATE_BROWSER = new KeyValuePair<string, string>("HookedCefBrowserHostCreateBrowser", "Cef browser host create browser hooked");
        private static readonly KeyValuePair<string, string> CEF_EVENT_HOOKED_CEF_BROWSER_HOST_CREATE_BROWSER_SYNC = new KeyValuePair<string, string>("HookedCefBrowserHostCreateBrowserSync", "Cef browser host create browser sync hooked");
        private static readonly KeyValuePair<string, string> CEF_EVENT_HOOKED_CEF_EXECUTE_PROCESS = new KeyValuePair<string, string>("HookedCefExecuteProcess", "Cef execute process hooked");
        private static readonly KeyValuePair<string, string> CEF_EVENT_HOOKED_FRAME_LOAD_HANDLER = new KeyValuePair<string, string>("HookedFrameLoadHandler", "Frame load handler hooked (needed for on frame load end hook)");
        private static readonly KeyValuePair<string, string> CEF_EVENT_HOOKED_FRAME_ON_LOAD_END = new KeyValuePair<string, string>("HookedFrameOnLoadEnd", "Frame load end hooked");
        private static readonly KeyValuePair<string, string> CEF_EVENT_HOOKED_ON_PROCESS_MESSAGE_RECEIVED = new KeyValuePair<string, string>("HookedOnProcessMessageReceived", "On process message received hooked");
        private static readonly KeyValuePair<string, string> CEF_EVENT_HOOKED_ON_CONTEXT_CREATED = new KeyValuePair<string, string>("HookedOnContextCreated", "On context created hooked needed for JavaScript messages");
        private static readonly KeyValuePair<string, string> CEF_EVENT_MESSAGING_HOST_STARTING = new KeyValuePair<string, string>("MessagingHostStarting", "Messaging Host starting");
        private static readonly KeyValuePair<string, string> CEF_EVENT_MESSAGING_HOST_STARTUP_COMPLETE = new KeyValuePair<string, string>("MessagingHostStartupComplete", "Messaging Host start-up complete");
        private static readonly KeyValuePair<string, string> CEF_EVENT_FIRST_JAVASCRIPT_BROKER_LOAD_COMPLETE = new KeyValuePair<string, string>("FirstJavaScriptBrokerLoadComplete", "First JavaScript broker load complete");
        private static readonly KeyValuePair<string, string> CEF_EVENT_FIRST_JAVASCRIPT_MESSAGE_RECEIVED = new KeyValuePair<string, string>("FirstJavaScriptMessageReceived", "First JavaScript message received");
        private static readonly KeyValuePair<string, string> CEF_EVENT_FIRST_FRAME_CREATED = new KeyValuePair<string, string>("FirstFrameCreated", "First frame created");
        private static readonly KeyValuePair<string, string> CEF_EVENT_FIRST_ROLLUP_SCRIPT_LOADED = new KeyValuePair<string, string>("FirstRollupScriptLoaded", "First rollup script loaded");
        private static readonly KeyValuePair<string, string> CEF_EVENT_FIRST_DOCUMENT_URI_RECEIVED = new KeyValuePair<string, string>("FirstDocumentUriReceived", "First document uri received");
        private static readonly KeyValuePair<string, string> CEF_EVENT_CEF_IMPORTS_INITIALIZED = new KeyValuePair<string, string>("CefImportsInitialized", "Cef imports initialized");
        private static readonly KeyValuePair<string, string> CEF_EVENT_V8_HANDLER_INJECTED = new KeyValuePair<string, string>("V8HandlerInjected", "V8 handler injected (not guaranteed to fire for every process)");
        #endregion

        #region Methods
        /// <summary>
        /// CefTargetFactory.CreateTarget calls this the first time it sees a browser window,
        /// passing that window's process id. Every call raises the subscriber count, so each one
        /// must be paired with exactly one StopLogging.
        /// </summary>
        public static void CreateMainEvents(int mainProcId)
        {
            sMainEventSubScribers++;

            // The result of StartLogging is ignored here, so unlike CreateInitializedEvent this
            // path never resets the subscriber count.
            Win32EventLogger.StartLogging();

            //Add events that fire only in the main process, but only once (i.e. when the browser window is first created).
            Win32EventLogger.AddEvents(new CheckListEvent[] {
            Win32EventLogger.CreateCheckListEvent(CEF_EVENT_PREFIX, CEF_EVENT_BROWSER_WINDOW_CREATED, mainProcId, EventResetMode.AutoReset),
            Win32EventLogger.CreateCheckListEvent(CEF_EVENT_PREFIX, CEF_EVENT_BROWSER_WINDOW_DESTROYED, mainProcId, EventResetMode.AutoReset),
            Win32EventLogger.CreateCheckListEvent(CEF_EVENT_PREFIX, CEF_EVENT_HOOKED_CEF_INITIALIZED, mainProcId, EventResetMode.AutoReset),
            Win32EventLogger.CreateCheckListEvent(CEF_EVENT_PREFIX, CEF_EVENT_HOOKED_CEF_BROWSER_HOST_CREATE_BROWSER, mainProcId, EventResetMode.AutoReset),
            Win32EventLogger.CreateCheckListEvent(CEF_EVENT_PREFIX, CEF_EVENT_HOOKED_CEF_BROWSER_HOST_CREATE_BROWSER_SYNC, mainProcId, EventResetMode.AutoReset),
            Win32EventLogger.CreateCheckListEvent(CEF_EVENT_PREFIX, CEF_EVENT_HOOKED_FRAME_LOAD_HANDLER, mainProcId, EventResetMode.AutoReset),
            Win32EventLogger.CreateCheckListEvent(CEF_EVENT_PREFIX, CEF_EVENT_HOOKED_FRAME_ON_LOAD_END, mainProcId, EventResetMode.AutoReset),
            Win32EventLogger.CreateCheckListEvent(CEF_EVENT_PREFIX, CEF_EVENT_HOOKED_ON_PROCESS_MESSAGE_RECEIVED, mainProcId, EventResetMode.AutoReset),
            Win32EventLogger.CreateCheckListEvent(CEF_EVENT_PREFIX, CEF_EVENT_MESSAGING_HOST_STARTING, mainProcId, EventResetMode.AutoReset),
            Win32EventLogger.CreateCheckListEvent(CEF_EVENT_PREFIX, CEF_EVENT_MESSAGING_HOST_STARTUP_COMPLETE, mainProcId, EventResetMode.AutoReset),
            Win32EventLogger.CreateCheckListEvent(CEF_EVENT_PREFIX, CEF_EVENT_FIRST_JAVASCRIPT_BROKER_LOAD_COMPLETE, mainProcId, EventResetMode.AutoReset),
            Win32EventLogger.CreateCheckListEvent(CEF_EVENT_PREFIX, CEF_EVENT_FIRST_JAVASCRIPT_MESSAGE_RECEIVED, mainProcId, EventResetMode.AutoReset),
            Win32EventLogger.CreateCheckListEvent(CEF_EVENT_PREFIX, CEF_EVENT_FIRST_FRAME_CREATED, mainProcId, EventResetMode.AutoReset),
            Win32EventLogger.CreateCheckListEvent(CEF_EVENT_PREFIX, CEF_EVENT_FIRST_ROLLUP_SCRIPT_LOADED, mainProcId, EventResetMode.AutoReset),
            Win32EventLogger.CreateCheckListEvent(CEF_EVENT_PREFIX, CEF_EVENT_FIRST_DOCUMENT_URI_RECEIVED, mainProcId, EventResetMode.AutoReset),
            Win32EventLogger.CreateCheckListEvent(CEF_EVENT_PREFIX, CEF_EVENT_CEF_IMPORTS_INITIALIZED, mainProcId, EventResetMode.AutoReset),
            });
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// CefTargetFactory.OnCreated calls this with the module's process id and command line. At
        /// most one group is added: the main group when the line has no --type= switch, or the
        /// renderer group when it contains --type=renderer. For example, --type=renderer adds only
        /// the renderer group, while --type=gpu-process adds neither.
        /// </summary>
        public static void CreateInitializedEvent(int pid, string commandLine)
        {
            // When StartLogging returns true, earlier CreateMainEvents calls are discarded from
            // the count. For example, a count of 2 becomes 0, and the next StopLogging then takes
            // it to -1 and stops the logger at once.
            if (Win32EventLogger.StartLogging())
            {
                //Win32 event logging was already started before this was called, so reset subscriber count. This is necessary to deal with an unpredictable order of events.
                sMainEventSubScribers = 0;
            }

            //Check if main process and add the Initialized - Main event
            if (IsBrowserProcess(commandLine))
            {
                // The main-process initialized event is created AutoReset, like every event from
                // CreateMainEvents.
                Win32EventLogger.AddEvents(new CheckListEvent[]{
                Win32EventLogger.CreateCheckListEvent(CEF_EVENT_PREFIX, CEF_EVENT_INITIALIZED_MAIN, pid, EventResetMode.AutoReset)
            });
            }

            //Check if renderer process and add the Initialized - Renderer event
            if (IsRendererProcess(commandLine))
            {
                // The renderer events are all passed ManualReset, unlike every main-process event,
                // which is created AutoReset.
                Win32EventLogger.AddEvents(new CheckListEvent[]{
                Win32EventLogger.CreateCheckListEvent(CEF_EVENT_PREFIX, CEF_EVENT_INITIALIZED_RENDERER, pid, EventResetMode.ManualReset),
                Win32EventLogger.CreateCheckListEvent(CEF_EVENT_PREFIX, CEF_EVENT_HOOKED_CEF_EXECUTE_PROCESS, pid, EventResetMode.ManualReset),
                Win32EventLogger.CreateCheckListEvent(CEF_EVENT_PREFIX, CEF_EVENT_V8_HANDLER_INJECTED, pid, EventResetMode.ManualReset),
                Win32EventLogger.CreateCheckListEvent(CEF_EVENT_PREFIX, CEF_EVENT_HOOKED_ON_CONTEXT_CREATED, pid, EventResetMode.ManualReset),
            });
            }
        }
        #endregion

        #region Public Static Methods
        /// <summary>
        /// CefTargetFactory.Detach calls this only when that factory had earlier called
        /// CreateMainEvents.
        /// </summary>
        public static void StopLogging()
        {
            --sMainEventSubScribers;

            // Testing <= 0 rather than == 0 also stops the logger after the count has gone
            // negative. With two CreateMainEvents calls, the first StopLogging leaves 1 and
            // logging continues; the second reaches 0 and stops it.
            if (sMainEventSubScribers <= 0)
            {
                Win32EventLogger.StopLogging();
            }
        }
        #endregion

        #region Internal - Utility Methods
        /// <summary>
        /// Any command line without a --type= switch counts as the browser process. commandLine
        /// must not be null, because calling Contains on null throws.
        /// </summary>
        private static bool IsBrowserProcess(string commandLine)
        {
            return !commandLine.Contains("--type=");
        }

        /// <summary>
        /// A renderer command line always contains --type= as well, so IsBrowserProcess is false
        /// for it and a process never receives both event groups.
        /// </summary>
        private static bool IsRendererProcess(string commandLine)
        {
            return commandLine.Contains("--type=renderer");
        }
        #endregion
    }
}
