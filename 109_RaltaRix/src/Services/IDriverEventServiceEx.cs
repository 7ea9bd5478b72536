/*
 * Registry of driver process handlers. Handlers register and unregister, can list the other
 * registered handlers, and callers can ask whether a primary handler exists for an injected
 * process name. Isolated processes are registered separately by name, with a process-created
 * callback and a translator name.
 */
using System.Collections.Generic;

using Torrovio.Interop.Services;

using RaltaRix.Services;

namespace RaltaRix.Services
{
    public interface IDriverEventServiceEx
    {
        void RegisterProcess(IDriverProcessHandler driverProcessHandler);
        void RemoveProcess(IDriverProcessHandler driverProcessHandler);
        /// <summary>
        /// Returns every registered handler other than the one passed in.
        /// </summary>
        List<IDriverProcessHandler> GetOtherHandlers(IDriverProcessHandler driverProcessHandler);
        bool IsPrimaryProcessRegistered(string injectedProcessName);
        void RegisterIsolatedProcess(string processName, ProcessCreatedEventDelegate processCreatedDelegate, string translatorName);
        void RemoveIsolatedProcess(string processName, ProcessCreatedEventDelegate processCreatedDelegate);
    }
}
