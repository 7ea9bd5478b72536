/*
 * Upgrades each application file of a project in two passes. First it renames Universal Web
 * Adapter match-rule property values from a "raltarix_" prefix to "torrovio_" and saves the XML.
 * Then it finds the window adapter's master name and refreshes that adapter's entry under
 * AdapterChecksums in matching JSON project files. The fields mProjectFile, mIsMsgWritten and
 * mIsDefaultMsg are reset for every file and drive logging: LogMessage writes a one-time debug
 * header, and UpgradeProcessCompleted reports only when LogMessage has run since the last reset.
 */
using System.Linq;
using System.IO;
using System.Xml.Linq;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.Tools.Services;
using Torrovio.Core.Extensions;
using Torrovio.Shared;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Torrovio.RaltaRix;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    [Service(typeof(IUpdateChecksumsStep), ServiceType.Transient, SupportedContainers.All)]
    public class UpdateAdapterPropertiesStep : BaseStep, IUpdateChecksumsStep, IProjectUpgradeLogger
    {
        private readonly IProjectHelper mProjectHelper;
        private readonly IPersistenceService mPersistenceService;
        private readonly IFileService mFileService;
        private readonly IChecksumService mChecksumService;
        /// <summary>
        /// Local name of the element under the window adapter whose value attribute holds the
        /// master name.
        /// </summary>
        const string XRAY_MASTER_NAME = "XrayMasterNames";
        /// <summary>
        /// Key of the JSON object in master files that maps adapter instance IDs to checksum
        /// values.
        /// </summary>
        const string ADAPTER_CHECKSUM = "AdapterChecksums";
        /// <summary>
        /// Path of the file being processed, used in log text; after the loop it still holds the
        /// last file, or stays empty if there were none.
        /// </summary>
        private string mProjectFile = string.Empty;
        /// <summary>
        /// mIsDefaultMsg marks that a change was logged for the current file; mIsMsgWritten keeps
        /// the start header to one per file.
        /// </summary>
        private bool mIsDefaultMsg = false, mIsMsgWritten = false;

        public UpdateAdapterPropertiesStep(IProjectHelper projectHelper, IPersistenceService persistenceService,
            IConsoleLogger logger, IFileService fileService, IChecksumService checksumService) : base(logger)
        {
            mProjectHelper = projectHelper;
            mPersistenceService = persistenceService;
            mFileService = fileService;
            mChecksumService = checksumService;
        }
        /// <summary>
        /// Name of the step
        /// </summary>
        public override string Name => "Update UWA properties and adapter checksums.";
        
        /// <summary>
        /// Description of the current from in Reporting
        /// </summary>
        public override string RunDescription => "Update UWA properties and adapter checksums for Xray files.";

        /// <summary>
        /// Flag used to filter out the steps
        /// </summary>
        public override string OptionsFlag => "UpdateAdapterProperties";

        /// <summary>
        /// Execution of updating the adapter properties
        /// 1. Migrate UWP properties from raltarix masters to torrovio masters.
        /// 2. Migrate the Adapter checksums values.
        /// </summary>
        public override StepResult Run()
        {
            bool isSuccess = true;
            try {
                // Keeps only files whose extension equals the application extension, ignoring
                // case.
                var files = mProjectHelper.GetProjectFiles()
                .Where(f => Path.GetExtension(f).Equals(UpgradeConsts.TORROVIO_APPLICATION_EXTENSION, System.StringComparison.OrdinalIgnoreCase));
                foreach (var file in files)
                {
                    // Resetting the flags here makes the header and the completion summary reflect
                    // the current file only.
                    mIsMsgWritten = false;
                    mIsDefaultMsg = false;
                    mProjectFile = file;
                    var content = mPersistenceService.Load(file);
                    var fileDocument = new XDocument().Parse(content);
                    var rootNode = fileDocument.Root;
                    MigrateUniversalWebAdapterProperty(rootNode);
                    var updatedFile = fileDocument.Serialize();
                    // The XML must be saved before MigrateWindowsAdapter runs, because the
                    // checksum is generated from the application file path, so it covers the
                    // migrated content.
                    mPersistenceService.Save(file, updatedFile);
                    MigrateWindowsAdapter(rootNode, file);
                }
            }
            catch (System.Exception ex){                
                // Any exception ends the loop, so later files are skipped and mProjectFile still
                // names the file that failed.
                isSuccess = false;
                this.LogError(ex, $"Error while updating UWA properties and adapter checksum value for '{mProjectFile}'.");
            }

            // Runs after success or failure alike, and names only the last file processed.
            UpgradeProcessCompleted($"Updated UWA properties and adapter checksum value for '{mProjectFile}'.");
            //Return result as success only if all the files were processed.
            return isSuccess ? StepResult.Success : StepResult.Error;
        }

        /// <summary>
        /// Implementing the IProjectUpgradeLogger.LogMessage.
        /// </summary>
        /// <param name="message">Message to be logged.</param>
        public void LogMessage(string message)
        {
            // Marks that a change happened so UpgradeProcessCompleted will write its summary.
            mIsDefaultMsg = true;
            if (!mIsMsgWritten)
            {
                this.LogDebug($"Started updating UWA properties and adapter checksum for '{mProjectFile}'.");
                mIsMsgWritten = true;
            }
            this.LogInformation(message);
        }

        /// <summary>
        /// Implementing the IProjectUpgradeLogger.UpgradeProcessCompleted.
        /// </summary>
        /// <param name="message">Message to be logged.</param>
        public void UpgradeProcessCompleted(string message)
        {
            // Writes nothing when no change was logged for the current file.
            if(mIsDefaultMsg)
            {
                this.LogInformation(message);
            }
        }
        /// <summary>
        /// Update adapter checksum for the windows smart client adapters and windows external adapters.
        /// </summary>
        /// <param name="rootNode">application Node</param>
        /// <param name="applicationFile">applicationFile</param>
        private void MigrateWindowsAdapter(XElement rootNode, string applicationFile) {
            // Only the first window adapter element in the document is considered.
            var adapterNode = rootNode.Descendants()
            .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.WINDOW_ADAPTER);
            var instanceNameValue = adapterNode?.Attribute(DesignCompXmlConsts.ID_ATTRIBUTE)?.Value;
            var masterNameValue = adapterNode?.Descendants()
            .FirstOrDefault(n => n.Name.LocalName == XRAY_MASTER_NAME)?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
            // Without an adapter or a master name element there is nothing to update.
            if (string.IsNullOrEmpty(masterNameValue)) return;
           
            // Takes the text before the first dot, e.g. "Orders.Master" gives "Orders".
            var masterName = masterNameValue.Split('.')[0];
            var files = mProjectHelper.GetProjectFiles();
            foreach (var file in files) {
                // Matching is a case-insensitive substring test on the whole path, so "Orders"
                // matches any path containing "orders"; each matching file is then parsed as JSON.
                if (file.ToLower().Contains(masterName.ToLower())) {
                    var json = JObject.Parse(mFileService.ReadAllText(file));
                    var adapterChecksum = json[ADAPTER_CHECKSUM]?.Value<JObject>();
                    // If the adapter has no ID attribute, instanceNameValue is null and no
                    // property matches.
                    var targetAdapterChecksumKey = adapterChecksum?.Properties().FirstOrDefault(p => p.Name == instanceNameValue);
                    // The checksum is computed for every matching file, even when no entry is
                    // found to update.
                    var updatedcheckSumValue = mChecksumService.GenerateFileChecksum(applicationFile);
                                                       
                    if (targetAdapterChecksumKey != null) {                      
                        targetAdapterChecksumKey.Value = updatedcheckSumValue;
                        // The whole JSON object is rewritten with indented formatting.
                        mFileService.WriteAllText(file, JsonConvert.SerializeObject(json, Formatting.Indented));
                        //Way to log the messages
                        LogMessage("Updating AdapterChecksum value for " + file);
                    }
                }

            }
        }
        /// <summary>
        /// UWA properties migration from `raltarix_` to `torrovio_`
        /// </summary>
        /// <param name="rootNode">rootNode</param>
        private void MigrateUniversalWebAdapterProperty(XElement rootNode)
        {
            // The adapter type is read from the first component info node only.
            var uwaRootComponentInfoNode = rootNode.Descendants()
            .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_INFO_NODE);

            var isUWA = uwaRootComponentInfoNode?.Descendants()
               .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.TYPE_NODE)?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value == DesignCompXmlConsts.UNIVERSAL_WEB_ADAPTER;
            // Files that are not Universal Web Adapters are left untouched.
            if (!isUWA) return;

                var uwaNode = rootNode.Descendants()
                         .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.UNIVERSAL_WEB_ADAPTER);
            var uWABrowers = uwaNode?.Descendants()
                   .Where(n => n.Name.LocalName == DesignCompXmlConsts.MATCH_RULE).ToArray();
            // uWABrowers is null when no Universal Web Adapter element exists.
            if (uWABrowers != null)
            {
                foreach (var uwaBrowser in uWABrowers)
                {
                    //UWA Property Name.
                    var uwaPropertyName = uwaBrowser.Descendants()
                        .FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.PROPERTY_NAME_ATTRIBUTE);
                    var uwaPropertyNameValue = uwaPropertyName?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                    // The prefix test ignores case, so "RALTARIX_Title" qualifies too.
                    if (!string.IsNullOrEmpty(uwaPropertyNameValue) && uwaPropertyNameValue.ToLower().StartsWith("raltarix_".ToLower()))
                    {
                        var uwaPropertyNameValues = uwaPropertyNameValue.Split('_');
                        // Requires exactly two parts: "raltarix_Title" splits into "raltarix" and
                        // "Title" and becomes "torrovio_Title", while "raltarix_page_title" has
                        // three parts and stays unchanged.
                        if (uwaPropertyNameValues.Length == 2)
                        {
                            // Read only to name the match rule in the log message.
                            var propertyName = uwaBrowser.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE)?.Value;
                            // The first part is replaced whatever its case, so "RALTARIX_Title"
                            // also becomes "torrovio_Title".
                            uwaPropertyNameValues[0] = "torrovio";
                            var updatedUWAProperty = string.Join("_", uwaPropertyNameValues);
                            uwaPropertyName?.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, updatedUWAProperty);
                            //Way to log the messages
                            LogMessage($"Updating UWA property value with '{updatedUWAProperty}' for '{propertyName} - VirtualPropertyMatchRule' node.");
                        }
                    }

                }

            }
        }
    }
}
