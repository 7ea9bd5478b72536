/*
 * Creates the project settings file and fills it with a list of named, typed settings that Run
 * builds up through InitializeSetting. It seeds the deployment version and increment flag, then
 * gathers assembly references from every project in the solution. ProcessAssemblyNodes filters
 * those references and maps common GAC names, using lists that it caches on first use. Next,
 * message entries from legacy resource files become MessageDefinitions in a MessageManifest, and
 * each converted file is deleted. If there are no resource files, the settings are saved without a
 * manifest. Otherwise the manifest is added, the settings are saved even when some files failed,
 * and Error is returned in that case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torrovio.Core.Extensions;
using Torrovio.Core.Models;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Settings;
using Torrovio.Runtime.Core.MessageManifest;
using Torrovio.Shared;
using Torrovio.Tools.Services;
using RaltaRix.Utils.Extensions;
using System.Windows.Forms;
using RaltaRix.Utils;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    [Service(typeof(IProjectSettingsStep))]
    public class ProjectSettingsStep : BaseStep, IProjectSettingsStep
    {
        private readonly IProjectHelper mProjectHelper;
        private readonly ILegacyProjectParser mProjectParserService;
        private readonly ILegacySolutionParser mSolutionParser;
        private readonly IPersistenceService mPersistenceService;
        private readonly ISerializerService mSerializerService;
        private readonly IFileService mFileService;
        private readonly IUpgradeHelper mUpgradeHelper;
        private readonly ILegacyProjectParser mRaltaRixProjectParser;
        /// <summary>
        /// These three lookups are filled lazily by the first ProcessAssemblyNodes call and reused
        /// for every later project.
        /// </summary>
        private List<string> mValidAssemblyNames;
        private List<string> mLegacyProjectAssemblyNames;
        private Dictionary<string, string> mCommonGacAssemblies;

        // Messages related constants
        private const string PROJECT_SETTINGS = "project.pSettings";
        private const string DATA_NODE = "data";
        private const string VALUE_NODE = "value";
        private const string CODE = "Code";
        private const string CAPTION = "Caption";
        private const string MESSAGE = "Message";
        private const string MESSAGE_BOX_BUTTON = "MessageBoxButton";
        private const string MESSAGE_BOX_DEFAULT_BUTTON = "MessageBoxDefaultButton";
        private const string MESSAGE_BOX_ICON = "MessageBoxIcon";

        /// <summary>
        /// A reference whose name appears here is always left out of the assembly references
        /// setting.
        /// </summary>
        private readonly List<string> mDefaultAssemblyReferences = new List<string>
        {
            "mscorlib",
            "System",
            "System.Core",
            "System.Data",
            "System.Design",
            "System.Drawing",
            "System.Windows.Forms",
            "System.Xml",
            "Microsoft.CSharp",
            "RaltaRix",
            "RaltaRix.Adapters",
            "RaltaRix.Adapters.Virtual",
            "RaltaRix.ExpressTranslators",
            "Torrovio.Remoting"
        };

        /// <summary>
        /// Two ILegacyProjectParser instances are kept apart: one reads assembly references and the
        /// other reads the DeploymentVersion node.
        /// </summary>
        public ProjectSettingsStep(IProjectHelper projectHelper, IPersistenceService persistenceService, ILegacyProjectParser projectParserService, ILegacySolutionParser solutionParser, IUpgradeHelper upgradeHelper, ISerializerService serializerService, IFileService fileService, IConsoleLogger logger, ILegacyProjectParser raltaRixProjectParser) : base(logger)
        {
            mProjectHelper = projectHelper;
            mPersistenceService = persistenceService;
            mProjectParserService = projectParserService;
            mSolutionParser = solutionParser;
            mUpgradeHelper = upgradeHelper;
            mSerializerService = serializerService;
            mFileService = fileService;
            mRaltaRixProjectParser = raltaRixProjectParser;
        }

        public override string Name => "Adds Project settings";

        public override string RunDescription => "Adds Project settings to current upgrade.";

        public override string OptionsFlag => "AddProjectSettings";

        /// <summary>
        /// Replaced with a new list on every Run; it must be non-null before InitializeSetting is
        /// called, since that method appends to it.
        /// </summary>
        public List<ProjectSetting> Settings { get; set; }

        public override StepResult Run()
        {
            // Creating Project Settings file
            string projectFilePath = Path.Combine(ProjectDirectory, PROJECT_SETTINGS);

            // If the file cannot be created, the step stops before any setting is built or any
            // resource file is deleted.
            if (!mFileService.CreateFile(projectFilePath, true))
            {
                LogError($"Failed to create Project settings file: '{projectFilePath}'");
                return StepResult.Error;
            }

            Settings = new List<ProjectSetting>();
            IEnumerable<string> projects = mSolutionParser.GetProjectFiles(SolutionFile);
            // The deployment version is read from the first project in the solution only.
            var DeploymentVersion = mRaltaRixProjectParser.GetNodeValue(projects.FirstOrDefault(), "DeploymentVersion");
            // A blank value gives 1.0, a value such as "2.3" parses to 2.3, and an unparseable
            // value such as "abc" also falls back to 1.0.
            if (string.IsNullOrWhiteSpace(DeploymentVersion))
                InitializeSetting<Version>(ProjectSettingsConsts.DEPLOYMENT_VERSION, new Version(1, 0));
            else
                InitializeSetting<Version>(ProjectSettingsConsts.DEPLOYMENT_VERSION, Version.TryParse(DeploymentVersion, out Version v) ? v : new Version(1, 0));
            InitializeSetting<bool>(ProjectSettingsConsts.DEPLOYMENT_INCREMENT_VERSION, true);

            // One list is shared by all projects, so a reference found in several projects is
            // added once.
            var assemblyNames = new List<String>();
            foreach (string projectFile in projects)
            {
                //Get all assemblies references and process a valid list of assemblies (including the RaltaRix and Torrovio).
                var assemblyReferences = mProjectParserService.GetAssemblyReferences(projectFile).ToList();
                ProcessAssemblyNodes(assemblyReferences, assemblyNames);

                LogInformation($"Added assembly reference settings from: '{projectFile}' to the upgrade.");
            }

            // The collected names are sorted alphabetically before being stored as a string array.
            InitializeSetting<string[]>(ProjectSettingsConsts.ASSEMBLY_REFERENCES, assemblyNames.OrderBy(name => name).ToArray());
            // Legacy resource files are picked by extension, ignoring case.
            var projectFiles = mProjectHelper.GetProjectFiles().Where(f => Path.GetExtension(f).Equals(UpgradeConsts.LEGACY_RESOURCE_EXTENSION, StringComparison.OrdinalIgnoreCase)).ToList();

            var success = true;
            // With no resource files there are no messages, so the settings are saved without a
            // MessageManifest entry and the step succeeds.
            if (!projectFiles.Any())
            {
                string fileContent = mSerializerService.Serialize(Settings, SerializationType.Formatted);

                mPersistenceService.Save(projectFilePath, fileContent);

                LogInformation($"Created Project settings file: '{projectFilePath}' with default values and upgraded assembly references.");

                return StepResult.Success;
            }

            var messageManifests = new Torrovio.Runtime.Core.MessageManifest.MessageManifest();
            // Holds every definition built so far across all files, so repeated codes can be
            // found.
            var messages = new List<MessageDefinition>();

            foreach (var filepath in projectFiles)
            {
                try
                {
                    LogDebug($"Started processing '{filepath}'");

                    string data = mPersistenceService.Load(filepath);
                    XDocument document = new XDocument().Parse(data);
                    // The query is lazy, so Any and the foreach below each walk the document.
                    var messageItems = document.Descendants().Where(e => e.Name.LocalName == DATA_NODE);

                    // A resource file with no data entries is simply deleted.
                    if (!messageItems.Any())
                    {
                        mFileService.DeleteFile(filepath);
                        LogInformation($"Processed and deleted file '{filepath}'");
                        continue;
                    }

                    foreach (var messageItem in messageItems)
                    {
                        // Extract the message content
                        var itemContent = messageItem.Descendants().First(e => e.Name.LocalName == VALUE_NODE);
                        // The value text holds a nested XML document, which is parsed separately
                        // to read the message fields.
                        var message = new XDocument().Parse(itemContent.Value).Root;

                        var caption = message.Elements().FirstOrDefault(n => n.Name.LocalName == CAPTION)?.Value;
                        var messageCode = message.Elements().FirstOrDefault(n => n.Name.LocalName == CODE)?.Value;
                        var messageMessage = message.Elements().FirstOrDefault(n => n.Name.LocalName == MESSAGE)?.Value;
                        var messageMessageBoxButton = message.Elements().FirstOrDefault(n => n.Name.LocalName == MESSAGE_BOX_BUTTON)?.Value;
                        var messageMessageBoxDefaultButton = message.Elements().FirstOrDefault(n => n.Name.LocalName == MESSAGE_BOX_DEFAULT_BUTTON)?.Value;
                        var messageMessageBoxIcon = message.Elements().FirstOrDefault(n => n.Name.LocalName == MESSAGE_BOX_ICON)?.Value;

                        var messageAlreadyExist = messages.FirstOrDefault(m => m.Code == messageCode);
                        // The name of the folder holding the resource file is used only to set
                        // apart a repeated code.
                        var folderName = new DirectoryInfo(Path.GetDirectoryName(filepath)).Name;

                        MessageDefinition messageDefinition;
                        if (messageAlreadyExist != null)
                        {
                            // For example, if code "E1" was already read from an earlier entry, an
                            // "E1" found in a file under folder "Orders" becomes "E1Orders".
                            messageDefinition = new MessageDefinition() { Code = messageCode + folderName};
                        }
                        else
                        {
                            messageDefinition = new MessageDefinition() { Code = messageCode };
                        }

                        messageDefinition.Caption = caption;
                        messageDefinition.Message = messageMessage;
                        // Enum.Parse ignores case here, and it throws when the element is missing
                        // or the text is not a member name; that file then counts as failed.
                        messageDefinition.Button = (MessageBoxButtons)Enum.Parse(typeof(MessageBoxButtons), messageMessageBoxButton, true);
                        messageDefinition.DefaultButton = (MessageBoxDefaultButton)Enum.Parse(typeof(MessageBoxDefaultButton), messageMessageBoxDefaultButton, true);
                        messageDefinition.IconName = messageMessageBoxIcon;

                        // The definition is added to both the manifest and the lookup list under
                        // the final code.
                        messageManifests.MessageDefinitions.Add(messageDefinition.Code, messageDefinition);
                        messages.Add(messageDefinition);
                    }

                    // The file is deleted only after all its entries have converted; a failing
                    // file stays on disk, though entries it added before the failure remain in the
                    // manifest.
                    mFileService.DeleteFile(filepath);
                    LogInformation($"Processed and deleted file '{filepath}'");
                }
                catch (Exception)
                {
                    // The exception itself is not logged, only the file path.
                    success = false;
                    LogError($"Error while processing '{filepath}'.");
                }
            }
            
            // The manifest is stored even when some files failed, so a partly converted set is
            // still saved.
            InitializeSetting<Torrovio.Runtime.Core.MessageManifest.MessageManifest>("MessageManifest", messageManifests);
            
            string content = mSerializerService.Serialize(Settings, SerializationType.Formatted);

            mPersistenceService.Save(projectFilePath, content);

            LogInformation($"Created Project settings file: '{projectFilePath}' with default values, upgraded assembly references and upgraded messages.");

            // The settings file is already written at this point; Error only reports that some
            // resource file did not convert.
            if (!success)
                return StepResult.Error;

            return StepResult.Success;
        }

        /// <summary>
        /// Appends one setting whose Type is typeof(T); a null initialValue falls back to
        /// typeof(T).GetDefaultValue(), a blank name throws, and repeated names are not checked.
        /// </summary>
        public void InitializeSetting<T>(string settingName, object initialValue)
        {
            if (string.IsNullOrWhiteSpace(settingName))
            {
                throw new ArgumentNullException(nameof(settingName));
            }

            var setting = new ProjectSetting()
            {
                Name = settingName,
                Type = typeof(T),
                Value = initialValue ?? typeof(T).GetDefaultValue()
            };

            Settings.Add(setting);
        }

        /// <summary>
        /// Adds filtered names to upgradedReferences in place and returns that same list; a null
        /// input returns it unchanged.
        /// </summary>
        public IList<string> ProcessAssemblyNodes(IList<string> assemblyReferences, IList<string> upgradedReferences)
        {
            if (assemblyReferences == null)
                return upgradedReferences;

            if (mValidAssemblyNames == null)
                mValidAssemblyNames = mUpgradeHelper.GetValidRaltaRixTorrovioAssemblies().ToList();

            if (mCommonGacAssemblies == null)
                mCommonGacAssemblies = mUpgradeHelper.GetCommonGacAssemblies();

            if (mLegacyProjectAssemblyNames == null)
                mLegacyProjectAssemblyNames = mSolutionParser.GetLegacyProjectAssemblyNames(SolutionFile);

            foreach (var assreference in assemblyReferences)
            {
                string[] reference = assreference.Split(',');
                string refName = reference[0];

                bool isRaltaRixOrTorrovio = refName.StartsWith("RaltaRix", StringComparison.OrdinalIgnoreCase) ||
                    refName.StartsWith("Torrovio", StringComparison.OrdinalIgnoreCase);

                // Only allow valid RaltaRix/Torrovio assemblies to be added. All others are passed through as-is, unless they are valid Microsoft.NETFramework assemblies
                if (isRaltaRixOrTorrovio && !mValidAssemblyNames.Contains(refName))
                    continue;

                // Default references and the assembly names of the solution's own legacy projects
                // are skipped.
                if (mDefaultAssemblyReferences.Contains(refName) || mLegacyProjectAssemblyNames.Contains(refName))
                    continue;

                // Names outside RaltaRix and Torrovio that appear in the GAC map are replaced with
                // the mapped value before being added.
                if (!isRaltaRixOrTorrovio && mCommonGacAssemblies.ContainsKey(refName))
                    refName = mCommonGacAssemblies[refName];

                // Duplicates are checked after the mapping, so two names that map to the same
                // value are added only once.
                if (!upgradedReferences.Contains(refName))
                    upgradedReferences.Add(refName);
            }

            return upgradedReferences;
        }
    }
}
