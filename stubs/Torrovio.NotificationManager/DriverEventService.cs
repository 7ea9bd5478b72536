// Stands in for the product's notification manager service (a Windows service with a process-creation driver, no part of
// these files), which serves RaltaRix.Services.IDriverEventServiceEx to the studio and the runtime: adapters register the
// processes they inject into, and the driver tells the registered handlers when such a process starts. Without the driver
// no process event comes: this keeps the registrations and answers from them.
using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Services;
using Torrovio.Interop.Services;

namespace Torrovio.NotificationManager
{
    /// <summary>
    /// The registered process handlers (by the process name each injects into) and the isolated processes' delegates.
    /// </summary>
    public class DriverEventService : IDriverEventServiceEx
    {
        private readonly object mSync = new object();
        private readonly List<IDriverProcessHandler> mHandlers = new List<IDriverProcessHandler>();
        private readonly List<Tuple<string, ProcessCreatedEventDelegate, string>> mIsolatedProcesses = new List<Tuple<string, ProcessCreatedEventDelegate, string>>();

        public void RegisterProcess(IDriverProcessHandler driverProcessHandler)
        {
            if (driverProcessHandler == null) throw new ArgumentNullException(nameof(driverProcessHandler));
            lock (mSync)
            {
                if (!mHandlers.Contains(driverProcessHandler))
                {
                    mHandlers.Add(driverProcessHandler);
                }
            }
        }

        public void RemoveProcess(IDriverProcessHandler driverProcessHandler)
        {
            lock (mSync)
            {
                mHandlers.Remove(driverProcessHandler);
            }
        }

        /// <summary>
        /// The other handlers registered for the process the given handler injects into.
        /// </summary>
        public List<IDriverProcessHandler> GetOtherHandlers(IDriverProcessHandler driverProcessHandler)
        {
            if (driverProcessHandler == null) throw new ArgumentNullException(nameof(driverProcessHandler));
            lock (mSync)
            {
                return mHandlers.Where(h => h != driverProcessHandler && SameProcess(h.InjectedProcessName, driverProcessHandler.InjectedProcessName)).ToList();
            }
        }

        public bool IsPrimaryProcessRegistered(string injectedProcessName)
        {
            lock (mSync)
            {
                return mHandlers.Any(h => h.IsPrimaryHandler && SameProcess(h.InjectedProcessName, injectedProcessName));
            }
        }

        public void RegisterIsolatedProcess(string processName, ProcessCreatedEventDelegate processCreatedDelegate, string translatorName)
        {
            lock (mSync)
            {
                mIsolatedProcesses.Add(Tuple.Create(processName, processCreatedDelegate, translatorName));
            }
        }

        public void RemoveIsolatedProcess(string processName, ProcessCreatedEventDelegate processCreatedDelegate)
        {
            lock (mSync)
            {
                mIsolatedProcesses.RemoveAll(p => SameProcess(p.Item1, processName) && p.Item2 == processCreatedDelegate);
            }
        }

        // process names as Windows compares them
        private static bool SameProcess(string first, string second)
        {
            return string.Equals(first, second, StringComparison.OrdinalIgnoreCase);
        }
    }
}
