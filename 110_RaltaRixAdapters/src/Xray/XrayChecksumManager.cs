using System;
using System.Collections.Generic;

namespace RaltaRix.Adapters.Xray
{
    /// <summary>
    /// Keeps the Xray checksums of adapters. An injected (remote) process registers here how its side of the
    /// Xray database is saved with a checksum, per adapter and process name.
    /// </summary>
    public static class XrayChecksumManager
    {
        private static readonly object mLock = new object();
        private static readonly Dictionary<IAdapter, Dictionary<string, SaveChecksumDelegate>> mIpcXrayDbSavers =
            new Dictionary<IAdapter, Dictionary<string, SaveChecksumDelegate>>();

        /// <summary>
        /// Registers the method that saves the injected side Xray database of a process of the adapter.
        /// </summary>
        /// <param name="adapter">The adapter of the process.</param>
        /// <param name="processName">Lower case process name without extension.</param>
        /// <param name="saveXrayDb">Saves the Xray database with the given adapter id and checksum.</param>
        public static void RegisterIpcXrayDbSave(IAdapter adapter, string processName, SaveChecksumDelegate saveXrayDb)
        {
            if (adapter == null || string.IsNullOrEmpty(processName) || saveXrayDb == null)
                return;

            lock (mLock)
            {
                if (!mIpcXrayDbSavers.TryGetValue(adapter, out var savers))
                {
                    savers = new Dictionary<string, SaveChecksumDelegate>(StringComparer.OrdinalIgnoreCase);
                    mIpcXrayDbSavers[adapter] = savers;
                }
                savers[processName] = saveXrayDb;
            }
        }

        /// <summary>
        /// Removes the method registered by <see cref="RegisterIpcXrayDbSave"/> for a process of the adapter.
        /// </summary>
        /// <param name="adapter">The adapter of the process.</param>
        /// <param name="processName">Lower case process name without extension.</param>
        /// <param name="saveXrayDb">The method that was registered.</param>
        public static void UnregisterIpcXrayDbSave(IAdapter adapter, string processName, SaveChecksumDelegate saveXrayDb)
        {
            if (adapter == null || string.IsNullOrEmpty(processName))
                return;

            lock (mLock)
            {
                if (!mIpcXrayDbSavers.TryGetValue(adapter, out var savers))
                    return;
                if (savers.TryGetValue(processName, out var registered) && (saveXrayDb == null || registered == saveXrayDb))
                    savers.Remove(processName);
                if (savers.Count == 0)
                    mIpcXrayDbSavers.Remove(adapter);
            }
        }
    }
}
