using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using RaltaRix.Diagnostics;
using RaltaRix.Services;
using RaltaRix.Utils;
using Torrovio.Xray;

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

        private const string MISSING_FILES_MESSAGE = "X-ray files of adapter '{0}' are missing from the project:{1}";
        private const string CHANGED_FILES_MESSAGE = "X-ray files of adapter '{0}' were changed since the adapter last saved them:\r\n{1}";
        private const string INTERROGATION_MISSING_FILES_MESSAGE = "X-ray files of adapter '{0}' are missing from the project:{1}\r\nControls interrogated now are not learned by X-ray. Continue?";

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

        /// <summary>
        /// Saves the checksum the adapter gives its Xray master files, under the adapter id: into the
        /// Xray type attribute dictionaries of the adapter in the project, and into the Xray database
        /// of each process of the adapter through the method the process registered.
        /// </summary>
        public static void SaveXrayFileChecksums(IProjectXrayContentBridgeService service, IAdapter adapter, string adapterId)
        {
            IXrayHost host = adapter as IXrayHost;
            if (service == null || host == null || string.IsNullOrEmpty(adapterId))
                return;

            string checksum = host.GenerateChecksum(service);
            foreach (string tadFileName in GetXrayFiles(service, host, XrayFileHelper.XRAY_TAD_FILE_EXTENSION, out _))
                TypeAttributeDictionary.SaveAdapterChecksum(service, tadFileName, adapterId, checksum);

            SaveChecksumDelegate[] savers;
            lock (mLock)
            {
                savers = mIpcXrayDbSavers.TryGetValue(adapter, out var registered)
                    ? registered.Values.ToArray()
                    : new SaveChecksumDelegate[0];
            }
            foreach (SaveChecksumDelegate saveXrayDb in savers)
            {
                if (!saveXrayDb(adapterId, checksum))
                    Diagnostic.TraceWarning(TraceCategory.ADAPTERS, adapter, null, "XrayChecksumManager.SaveXrayFileChecksums: a process of the adapter did not save the Xray checksum of " + adapterId + ".");
            }
        }

        /// <summary>
        /// Warns when Xray files of the adapter are missing from the project, or were saved with
        /// another checksum for the adapter than its master files give now.
        /// </summary>
        public static void ValidateChecksums(IProjectXrayContentBridgeService service, IAdapter adapter, string adapterId)
        {
            IXrayHost host = adapter as IXrayHost;
            if (service == null || host == null || string.IsNullOrEmpty(adapterId))
                return;

            string[] tadFileNames = GetXrayFiles(service, host, XrayFileHelper.XRAY_TAD_FILE_EXTENSION, out string missingFiles);
            if (missingFiles != null)
            {
                host.ShowXrayWarning(string.Format(MISSING_FILES_MESSAGE, adapterId, missingFiles), false);
                return;
            }

            string checksum = host.GenerateChecksum(service);
            var changedFiles = tadFileNames.Where(tadFileName =>
            {
                string saved = (string)JObject.Parse(service.GetContent(tadFileName))["AdapterChecksums"]?[adapterId];
                return saved != null && saved != checksum;
            }).ToArray();
            if (changedFiles.Length > 0)
                host.ShowXrayWarning(string.Format(CHANGED_FILES_MESSAGE, adapterId, string.Join(Environment.NewLine, changedFiles)), false);
        }

        /// <summary>
        /// Before an interrogation, warns when Xray files of the adapter are missing from the project;
        /// <paramref name="toCancel"/> is true when the user cancels the interrogation.
        /// </summary>
        public static void ShowInterrogationMissingXrayFilesWarning(IProjectXrayContentBridgeService service, IAdapter adapter, IServiceProvider site, out bool toCancel)
        {
            toCancel = false;
            IXrayHost host = adapter as IXrayHost;
            if (service == null || host == null)
                return;

            GetXrayFiles(service, host, XrayFileHelper.XRAY_TAD_FILE_EXTENSION, out string missingFiles);
            if (missingFiles != null)
                toCancel = !host.ShowXrayWarning(string.Format(INTERROGATION_MISSING_FILES_MESSAGE, adapter.Name, missingFiles), true);
        }

        /// <summary>
        /// The project's Xray files of the adapter's master names that end in the extension; missingFiles
        /// names, by application, the expected Xray files the project lacks (null when none is missing).
        /// </summary>
        private static string[] GetXrayFiles(IProjectXrayContentBridgeService service, IXrayHost host, string extension, out string missingFiles)
        {
            missingFiles = null;
            if (!XrayFileHelper.ParseXrayMasterNames(host.XrayMasterNames, out List<string> guids, out List<string> processNames))
                return new string[0];

            string[] files = XrayFileHelper.GetXrayFolderFiles(service, guids, processNames, out Dictionary<string, List<string>> missing);
            if (missing.Count > 0)
                missingFiles = XrayFileHelper.GenerateFilesByProcessDescription(missing, guids, processNames);
            return files.Where(file => file.EndsWith("." + extension, StringComparison.OrdinalIgnoreCase)).ToArray();
        }
    }
}
