/*
 * Wraps Win32EventLogger to set up checklist events for the Electron translator: one set keyed to
 * the main process id and one set keyed to each child process id. Every event is built from the
 * shared prefix, a key/description pair, a process id and a reset mode, and is then registered
 * with the logger. Starting and stopping logging are forwarded to the logger unchanged.
 */
using RaltaRix.Diagnostics;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace RaltaRix.Adapters.Web.Universal.Electron
{
    public static class ElectronEventLogger
    {
        private const string ELECTRON_EVENT_PREFIX = "Torrovio_Electron_Translator";
        /// <summary>
        /// Each pair holds a short key and a readable description of one stage.
        /// </summary>
        private static readonly KeyValuePair<string, string> ELECTRON_EVENT_STARTED = new KeyValuePair<string, string>("Started", "Electron Process Started");
        private static readonly KeyValuePair<string, string> ELECTRON_EVENT_PACKAGE = new KeyValuePair<string, string>("Package", "Processed package.json");
        private static readonly KeyValuePair<string, string> ELECTRON_EVENT_ROLLUP = new KeyValuePair<string, string>("Rollup", "Opened Rollup Script");
        private static readonly KeyValuePair<string, string> ELECTRON_EVENT_PRELOAD = new KeyValuePair<string, string>("Preload", "Processed Preload Script");
        private static readonly KeyValuePair<string, string> ELECTRON_EVENT_APPASAR = new KeyValuePair<string, string>("AppAsar", "Processed app.asar");

        public static void StartLogging()
        {
            Win32EventLogger.StartLogging();
        }

        public static void StopLogging()
        {
            Win32EventLogger.StopLogging();
        }

        /// <summary>
        /// Creates two manual-reset events for the Started pair, plus auto-reset events for package
        /// and app.asar processing, all keyed to mainProcId. Only checkEvent, packageEvent and
        /// asarEvent are registered with the logger. The second Started event is kept out of that
        /// list and handed back to the caller as an EventWaitHandle.
        /// </summary>
        public static EventWaitHandle CreateMainEvents(int mainProcId)
        {
            CheckListEvent checkEvent = Win32EventLogger.CreateCheckListEvent(ELECTRON_EVENT_PREFIX, ELECTRON_EVENT_STARTED, mainProcId, EventResetMode.ManualReset);
            CheckListEvent returnEvent = Win32EventLogger.CreateCheckListEvent(ELECTRON_EVENT_PREFIX, ELECTRON_EVENT_STARTED, mainProcId, EventResetMode.ManualReset);
            CheckListEvent packageEvent = Win32EventLogger.CreateCheckListEvent(ELECTRON_EVENT_PREFIX, ELECTRON_EVENT_PACKAGE, mainProcId, EventResetMode.AutoReset);
            CheckListEvent asarEvent = Win32EventLogger.CreateCheckListEvent(ELECTRON_EVENT_PREFIX, ELECTRON_EVENT_APPASAR, mainProcId, EventResetMode.AutoReset);

            Win32EventLogger.AddEvents(new CheckListEvent[] { checkEvent, packageEvent, asarEvent });

            return returnEvent;
        }

        /// <summary>
        /// Registers auto-reset events for the rollup and preload stages, keyed to childProcId.
        /// Nothing is returned, so the caller gets no handle to either event.
        /// </summary>
        public static void CreateChildEvents(int childProcId)
        {
            CheckListEvent rollupEvent = Win32EventLogger.CreateCheckListEvent(ELECTRON_EVENT_PREFIX, ELECTRON_EVENT_ROLLUP, childProcId, EventResetMode.AutoReset);
            CheckListEvent preloadEvent = Win32EventLogger.CreateCheckListEvent(ELECTRON_EVENT_PREFIX, ELECTRON_EVENT_PRELOAD, childProcId, EventResetMode.AutoReset);
            Win32EventLogger.AddEvents(new CheckListEvent[] { rollupEvent, preloadEvent });

        }
    }
}
