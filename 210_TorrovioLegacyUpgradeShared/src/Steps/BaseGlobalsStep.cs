/*
 * Builds the project's Globals.pGlobals file during a legacy upgrade. It copies a template, stamps
 * the template's header attributes and a fresh container id, then fills a Controls/Items tree from
 * globals files and from automation files that hold globally scoped items. Run drives the whole
 * pass: it sorts project files by extension, calls the abstract per-format hooks for the top
 * folder and then, through ProcessFolders, for each subfolder. It then applies id and type fix-ups
 * to the assembled container, saves it, and only afterwards asks the hooks to rewrite ids in
 * automations, overrides, winforms and scripts. Instance lists remember merged references and
 * already classified automations across these calls. A failure anywhere sets mIsStepSuccessful,
 * which stays false and makes Run return an error.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Torrovio.Core.Extensions;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.Shared;
using Torrovio.RaltaRix.Services;
using Torrovio.Tools.Services;
using RaltaRix.Design;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// Derived steps supply the abstract hooks that read each file format. This base owns the
    /// folder traversal, the merged reference lists and the final fix-ups, so the hooks must write
    /// into the globalsRootNode and itemsNode they are handed for their output to reach the saved
    /// file.
    /// </summary>
    public abstract class BaseGlobalsStep : BaseStep, IBaseGlobalsStep
    {
        #region Fields

        /// <summary>
        /// Used only to read the legacy transformation version that Run writes into the new file's
        /// version attribute.
        /// </summary>
        private readonly IXslTransformationService mXslTransformationService;
        protected IProjectHelper mProjectHelper;
        protected IPersistenceService mPersistenceService;
        protected IKnownFolderService mKnownFolderService;
        protected IFileService mFileService;
        protected IUpgradeHelper mUpgradeHelper;
        /// <summary>
        /// Sticky failure flag: it starts true and is only ever set to false. Both Run's catch and
        /// GetGlobalAutomations' per-file catch set it, so one bad automation file makes Run return
        /// Error even when everything else succeeds.
        /// </summary>
        protected bool mIsStepSuccessful = true;
        /// <summary>
        /// Receives every folder name passed to CreateGlobalContainerFolder, in creation order, for
        /// use by derived steps.
        /// </summary>
        protected List<string> mGlobalElements = new List<string>();
        protected List<string> mDuplicateGlobalElements = new List<string>();
        /// <summary>
        /// Run seeds this list with the template's existing assembly entries before any hook runs.
        /// ProcessAssemblyNodes then checks new values against it, so each assembly reference
        /// appears once in the merged file.
        /// </summary>
        private readonly List<string> mGlobalAssemblies = new List<string>();
        private readonly List<string> mGlobalDynamicAssemblies = new List<string>();
        private readonly List<string> mGlobalFilesReferences = new List<string>();
        private readonly List<string> mGlobalBuildReferences = new List<string>();
        /// <summary>
        /// Caches which automation files GetGlobalAutomations has already found to hold global
        /// items. Run and ProcessFolders ask about overlapping file sets, so a file classified here
        /// is not loaded, edited and saved again.
        /// </summary>
        private readonly List<string> mGlobalAutomations = new List<string>();
        /// <summary>
        /// Counterpart cache for automation files that GetGlobalAutomations found to have no items
        /// to lift into Globals; these are skipped outright on later calls.
        /// </summary>
        private readonly List<string> mNonGlobalAutomations = new List<string>();
        /// <summary>
        /// Maps old component ids to new ones. Run uses the last backslash segment of each key for
        /// text replacement in the serialized globals, and UpdateGlobalContainerId looks up a full
        /// connector id as a key.
        /// </summary>
        private readonly Dictionary<string, string> mReplaceIDs = new Dictionary<string, string>();
        /// <summary>
        /// Type names that must stay inside their automation. IsNonGlobalComponentType matches them
        /// as case-insensitive substrings of an item's type, so any type whose name contains one of
        /// these also counts as non-global.
        /// </summary>
        private readonly string[] mNonGlobalCompInstanceNames = new[]
        {
            DesignCompXmlConsts.ENTRY_POINT,
            DesignCompXmlConsts.LABEL_HOST,
            LIST_LOOP_INSTANCE_NAME,
            FOR_LOOP_INSTANCE_NAME,
            PARALLEL_PROCESS_INSTANCE_NAME,
            WAIT_ALL_INSTANCE_NAME,
            WAIT_ANY_INSTANCE_NAME,
            EQUALS_INSTANCE_NAME,
            DOES_NOT_EQUAL_INSTANCE_NAME,
            GREATER_THAN_INSTANCE_NAME,
            GREATER_THAN_OR_EQUAL_TO_INSTANCE_NAME,
            LESS_THAN_INSTANCE_NAME,
            LESS_THAN_OR_EQUAL_TO_INSTANCE_NAME,
            CONNECTABLE_BOOL_DECISION_INSTANCE_NAME,
            TRY_INSTANCE_NAME,
            CATCH_INSTANCE_NAME,
            SWITCH_INSTANCE_NAME,
            TEST_FAILED_INSTANCE_NAME,
            TEST_SUCCESSFUL_INSTANCE_NAME
        };
        /// <summary>
        /// Run leaves a file with this exact name (any case) out of the overrides list passed to
        /// ReplaceIdsInConfigurations; every other overrides file is included.
        /// </summary>
        protected const string OVERRIDE_FILENAME = "Environment overrides.pOverrides";
        protected const string CONTROLS = "Controls";
        protected const string GLOBAL_CONTAINER = "RaltaRix.Automation.GlobalContainer";
        protected const string GLOBAL_FOLDER = "RaltaRix.Automation.GlobalContainerFolder";
        protected const string LEGACY_SCRIPT_ITEM = "RaltaRix.Script.Custom.Script";
        protected const string SCRIPT_ITEM = "Torrovio.Scripting.Script";
        protected const string CONNECTION_BLOCK = "ConnectionBlock";
        protected const string CONNECTABLE_UNIQUE_ID = "ConnectableUniqueId";
        protected const string MEMBER_COMPONENT_ID = "MemberComponentId";
        protected const string LINK = "Link";
        protected const string AUTOMATOR = "RaltaRix.Automation.Automator";
        protected const string PARENT_ID = "ParentId";
        protected const string SCRIPT_FILE_NAME = "Globals.pGlobals.Script";
        protected const string LIST_LOOP_INSTANCE_NAME = "RaltaRix.Controls.ListLoop";
        protected const string FOR_LOOP_INSTANCE_NAME = "RaltaRix.Controls.ForLoop";
        protected const string PARALLEL_PROCESS_INSTANCE_NAME = "RaltaRix.Controls.Threading.ParallelProcess";
        protected const string WAIT_ALL_INSTANCE_NAME = "RaltaRix.Controls.Threading.WaitAll";
        protected const string WAIT_ANY_INSTANCE_NAME = "RaltaRix.Controls.Threading.WaitAny";
        protected const string EQUALS_INSTANCE_NAME = "RaltaRix.Controls.ComparisonOperators.Equals";
        protected const string DOES_NOT_EQUAL_INSTANCE_NAME = "RaltaRix.Controls.ComparisonOperators.DoesNotEqual";
        protected const string GREATER_THAN_INSTANCE_NAME = "RaltaRix.Controls.ComparisonOperators.GreaterThan";
        protected const string GREATER_THAN_OR_EQUAL_TO_INSTANCE_NAME = "RaltaRix.Controls.ComparisonOperators.GreaterThanOrEqualTo";
        protected const string LESS_THAN_INSTANCE_NAME = "RaltaRix.Controls.ComparisonOperators.LessThan";
        protected const string LESS_THAN_OR_EQUAL_TO_INSTANCE_NAME = "RaltaRix.Controls.ComparisonOperators.LessThanOrEqualTo";
        protected const string CONNECTABLE_BOOL_DECISION_INSTANCE_NAME = "RaltaRix.Automation.ConnectableBoolDecision";
        protected const string TRY_INSTANCE_NAME = "RaltaRix.Automation.Design.TryHost";
        protected const string CATCH_INSTANCE_NAME = "RaltaRix.Automation.CatchHost";
        protected const string SWITCH_INSTANCE_NAME = "RaltaRix.Controls.Switch";
        protected const string TEST_FAILED_INSTANCE_NAME = "RaltaRix.UnitTesting.TestFailed";
        protected const string TEST_SUCCESSFUL_INSTANCE_NAME = "RaltaRix.UnitTesting.TestSuccessful";
        #endregion

        #region Constructor
        protected BaseGlobalsStep(
            IProjectHelper projectHelper,
            IPersistenceService persistenceService,
            IKnownFolderService knownFolderService,
            IUpgradeHelper upgradeHelper,
            IFileService fileService,
            IConsoleLogger logger,
            IXslTransformationService xslTransformationService)
            : base(logger)
        {
            mProjectHelper = projectHelper;
            mPersistenceService = persistenceService;
            mKnownFolderService = knownFolderService;
            mUpgradeHelper = upgradeHelper;
            mFileService = fileService;
            mXslTransformationService = xslTransformationService;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Name, RunDescription and OptionsFlag identify the step to the step runner through the
        /// BaseStep overrides.
        /// </summary>
        public override string Name => "Adds Globals";
        public override string RunDescription => "Adds Globals to current upgrade.";
        public override string OptionsFlag => "AddGlobals";
        /// <summary>
        /// Exposes the live dictionary rather than a copy, so entries the hooks add during Run are
        /// seen by the later replacement pass and by UpdateGlobalContainerId.
        /// </summary>
        public Dictionary<string, string> ReplaceIDs { get { return mReplaceIDs; } }
        /// <summary>
        /// Run assigns a newly generated container id here before any hook or fix-up runs. The
        /// fix-ups build their rewritten references from this value.
        /// </summary>
        public string GlobalsId { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// Handles one folder's globals files, adding their items under itemsNode. Only the
        /// top-level call's return value sets showWarning, which turns a successful Run into a
        /// Warning.
        /// </summary>
        public abstract bool ProcessGlobals(string parentFolderName, IList<string> globalsFiles, ref XElement globalsRootNode, ref XElement itemsNode);

        /// <summary>
        /// Receives only the automation files that GetGlobalAutomations classified as holding
        /// global items.
        /// </summary>
        public abstract void ProcessGlobalsInAutomation(string parentFolderName, IList<string> automationFiles, ref XElement globalsRootNode, ref XElement itemsNode);

        /// <summary>
        /// The Replace* hooks and UpdateScriptFiles run only after the new globals file is saved,
        /// so they can rely on ReplaceIDs being complete.
        /// </summary>
        public abstract void ReplaceIdsInAutomation(List<string> automationFiles);

        public abstract void ReplaceIdsInConfigurations(IList<string> configurationFiles);

        public abstract void ReplaceIdsInWinform(List<string> winformFiles);

        public abstract void UpdateScriptFiles(List<string> scriptsFiles);

        public override bool ShouldRun()
        {
            // The step is skipped when no solution file is known to the base step.
            return !string.IsNullOrEmpty(SolutionFile);
        }

        /// <summary>
        /// Run the step.
        /// </summary>
        /// <returns>
        /// A <see cref="StepResult"/> indicating the result of the Run operation.
        /// </returns>
        public override StepResult Run()
        {
            // A missing template is reported and ends the step before anything is written.
            var templateFile = Path.Combine(mKnownFolderService.InstallFolder, UpgradeConsts.DEFAULT_GLOBALS_TEMPLATE_RELATIVE_PATH);
            if (!mFileService.FileExists(templateFile))
            {
                this.LogError<BaseGlobalsStep>($"Could not find globals template file: '{templateFile}'");
                return StepResult.Error;
            }
            var globalsFile = Path.Combine(ProjectDirectory, "Globals.pGlobals");
            // The copy overwrites any existing Globals.pGlobals, so each run starts again from the
            // template.
            if (!mFileService.CopyFile(templateFile, globalsFile, true))
            {
                this.LogError<BaseGlobalsStep>($"Failed to create new globals file: '{globalsFile}'");
                return StepResult.Error;
            }
            this.LogInformation<BaseGlobalsStep>($"Created globals file : '{globalsFile}'");
            var globalsfileContent = mPersistenceService.Load(globalsFile);
            var showWarning = false;
            try
            {
                // Parsing, and every First() call below, throws on a malformed template. The catch
                // at the end of Run turns that into an Error result.
                var globalsDoc = (new XDocument()).Parse(globalsfileContent, false);
                var globalsRootNode = globalsDoc.Root;

                var version = globalsRootNode.Attributes(DesignCompXmlConsts.VERSION_ATTRIBUTE).First();
                version.Value = mXslTransformationService.GetLegacyTransformationVersion().ToString();

                var serializer = globalsRootNode.Attributes(DesignCompXmlConsts.SERIALIZER_ATTRIBUTE).First();
                serializer.Value = "2.0";

                var culture = globalsRootNode.Attributes(DesignCompXmlConsts.CULTURE_ATTRIBUTE).First();
                culture.Value = CultureInfo.CurrentCulture.Name;

                // Expects the template to contain a component node holding a global container
                // element. Its name is forced to "Globals" and it gets a new id that is also
                // stored in GlobalsId.
                var componentNode = globalsRootNode.Elements().First(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NODE);
                var globalContainter = componentNode.Elements().First(n => n.Name.LocalName == GLOBAL_CONTAINER);

                var name = globalContainter.Attributes(DesignCompXmlConsts.NAME_ATTRIBUTE).First();
                name.Value = "Globals";

                var id = globalContainter.Attributes(DesignCompXmlConsts.ID_ATTRIBUTE).First();
                GlobalsId = id.Value = ComponentIdentity.Generate("GlobalContainer").ToString();

                var files = mProjectHelper.GetProjectFiles().ToList();
                // Except removes the new globals file itself from the list, because it has the
                // same extension as the source globals files. Being a set operation, it also drops
                // duplicate paths.
                var bomGlobalFiles = files.Where(f => Path.GetExtension(f).Equals(UpgradeConsts.TORROVIO_GLOBALS_EXTENSION, StringComparison.OrdinalIgnoreCase)).Except(new List<string> { globalsFile ?? ""}).ToList();
                var automationFiles = files.Where(f => Path.GetExtension(f).Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase)).ToList();
                var scriptFiles = files.Where(f => Path.GetExtension(f).Equals(UpgradeConsts.TORROVIO_SCRIPT_EXTENSION, StringComparison.OrdinalIgnoreCase)).ToList();
                // Classifying automations here can edit and save those automation files on disk,
                // even when no globals are later produced.
                var globalAutomationFiles = GetGlobalAutomations(automationFiles);
                var bomOverridesFiles = files.Where(f => Path.GetExtension(f).Equals(UpgradeConsts.TORROVIO_OVERRIDES_EXTENSION, StringComparison.OrdinalIgnoreCase) && !Path.GetFileName(f).Equals(OVERRIDE_FILENAME, StringComparison.OrdinalIgnoreCase)).ToList();
                var bomWinformFiles = files.Where(f => Path.GetExtension(f).Equals(UpgradeConsts.TORROVIO_WINFORM_EXTENSION, StringComparison.OrdinalIgnoreCase)).ToList();

                string content;
                // if all the files don't have objects to add to Globals, create empty Globals
                if (!bomGlobalFiles.Any() && !globalAutomationFiles.Any())
                {
                    content = globalsDoc.Serialize();
                    mPersistenceService.Save(globalsFile, content);
                    this.LogInformation<BaseGlobalsStep>("Updated Globals " + globalsFile + " for the current upgrade");
                    return StepResult.Success;
                }

                this.LogDebug<BaseGlobalsStep>("Started processing global files for the upgrade");

                // build the top level first and then do sub folders
                var upgradeContent = new XElement(DesignCompXmlConsts.CONTENT);
                upgradeContent.SetAttributeValue(DesignCompXmlConsts.NAME_ATTRIBUTE, CONTROLS);
                globalContainter.Add(upgradeContent);

                var globalsItemsNode = new XElement(DesignCompXmlConsts.ITEMS);
                upgradeContent.Add(globalsItemsNode);

                var componentInfoNode = globalsRootNode.Elements().First(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_INFO_NODE);
                var assemblyRefNode = componentInfoNode.Elements().First(n => n.Name.LocalName == DesignCompXmlConsts.ASSEMBLY_REF_NODE);
                var assemblyNodes = assemblyRefNode.Elements().Where(n => n.Name.LocalName == DesignCompXmlConsts.ASSEMBLY_NODE);
                // Seeds the assembly dedupe list from the template's own assembly nodes, using
                // each node's first attribute value.
                foreach (var node in assemblyNodes)
                {
                    mGlobalAssemblies.Add(node.FirstAttribute.Value);
                }

                // top level bom and automation files
                var folderFiles = mProjectHelper.GetImmediateFolderFiles(ProjectDirectory).ToList();
                var folderBomGlobalFiles = folderFiles.Where(f => Path.GetExtension(f).Equals(UpgradeConsts.TORROVIO_GLOBALS_EXTENSION, StringComparison.OrdinalIgnoreCase)).Except(new List<string> { globalsFile }).ToList();
                var folderAutomationFiles = folderFiles.Where(f => Path.GetExtension(f).Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase)).ToList();
                var folderGlobalAutomations = GetGlobalAutomations(folderAutomationFiles);
                if (folderBomGlobalFiles.Any() || folderGlobalAutomations.Any())
                {
                    showWarning = ProcessGlobals(string.Empty, folderBomGlobalFiles, ref globalsRootNode, ref globalsItemsNode);
                    ProcessGlobalsInAutomation(string.Empty, folderGlobalAutomations, ref globalsRootNode, ref globalsItemsNode);
                }

                // folder level bom and automation files
                var folders = mProjectHelper.GetProjectFolders(ProjectDirectory).ToList();
                if (folders.Any())
                {
                    // process all internal folders
                    ProcessFolders(string.Empty, ProjectDirectory, ref globalsRootNode, ref globalsItemsNode);
                }

                // Update GlobalContainerId for ExcelConnector
                UpdateGlobalContainerId(globalContainter, GlobalsId, DesignCompXmlConsts.EXCEL_RANGE_BLOCK, DesignCompXmlConsts.CONNECTOR_ID_ELEMENT);
                UpdateGlobalContainerId(globalContainter, GlobalsId, DesignCompXmlConsts.TABLE_VIEW_BLOCK, DesignCompXmlConsts.TABLE_PROVIDER);
                UpdatePdfConnector(globalContainter, GlobalsId, DesignCompXmlConsts.PDF_CONNECTOR);
                UpdateTypeOfXmlDocument(globalContainter);
                UpdateInstanceDescriptor(globalContainter);

                content = globalsDoc.Serialize();
                // Plain text replacement over the whole serialized document. For a key
                // "Auto1\Item7" the pattern is "Item7", and every occurrence of that text is
                // replaced with the mapped value. Blank patterns are skipped.
                foreach (var replaceId in ReplaceIDs)
                {
                    var pattern = replaceId.Key.Split(new[] { @"\" }, StringSplitOptions.None).Last();
                    if (!string.IsNullOrWhiteSpace(pattern) && content.Contains(pattern))
                    {
                        content = content.Replace(pattern, replaceId.Value);
                    }
                }

                // remove empty lines
                content = string.Join(
                          Environment.NewLine,
                          content
                            .Split(new[] { Environment.NewLine }, StringSplitOptions.None)
                            .Where(line => !string.IsNullOrWhiteSpace(line.Trim())));

                mPersistenceService.Save(globalsFile, content);
                this.LogInformation<BaseGlobalsStep>("Updated Globals " + globalsFile + " for the current upgrade");

                // id replacement done after creating Globals.pGlobals file for Winform, Configurations, scripts
                ReplaceIdsInAutomation(automationFiles);
                ReplaceIdsInConfigurations(bomOverridesFiles);
                ReplaceIdsInWinform(bomWinformFiles);
                UpdateScriptFiles(scriptFiles);
            }
            catch (Exception)
            {
                mIsStepSuccessful = false;
                this.LogError<BaseGlobalsStep>("Error processing globals file.");
            }
            // An error flagged without an exception, for example by GetGlobalAutomations, still
            // wins over a warning.
            if (!mIsStepSuccessful)
            {
                return StepResult.Error;
            }
            else if (showWarning)
            {
                return StepResult.Warning;
            }
            return StepResult.Success;
        }
        /// <summary>
        /// Walks the folder tree below projectFolder. When projectFolder has no subfolders, its
        /// project files go straight into itemsNode under parentFolderName. Otherwise each
        /// subfolder whose tree holds globals or global automations gets its own container folder,
        /// which receives that subfolder's immediate files, and the walk then recurses into it with
        /// the new name as prefix.
        /// </summary>
        public void ProcessFolders(string parentFolderName, string projectFolder, ref XElement globalsRootNode, ref XElement itemsNode)
        {
            var folders = mProjectHelper.GetProjectFolders(projectFolder).ToList();
            if (!folders.Any())
            {
                var files = mProjectHelper.GetProjectFiles(projectFolder).ToList();
                // The root Globals.pGlobals path is excluded here because this branch can see
                // files of the project folder itself.
                var folderBomGlobalFiles = files.Where(f => Path.GetExtension(f).Equals(UpgradeConsts.TORROVIO_GLOBALS_EXTENSION, StringComparison.OrdinalIgnoreCase)).Except(new List<string> { Path.Combine(ProjectDirectory, "Globals.pGlobals") }).ToList();
                var folderAutomationFiles = files.Where(f => Path.GetExtension(f).Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase)).ToList();
                var folderGlobalAutomations = GetGlobalAutomations(folderAutomationFiles);
                if (folderBomGlobalFiles.Any() || folderGlobalAutomations.Any())
                {
                    ProcessGlobals(parentFolderName, folderBomGlobalFiles, ref globalsRootNode, ref itemsNode);
                    ProcessGlobalsInAutomation(parentFolderName, folderGlobalAutomations, ref globalsRootNode, ref itemsNode);
                }
            }
            else
            {
                foreach (var folder in folders)
                {
                    var files = mProjectHelper.GetProjectFiles(folder).ToList();
                    var folderBomGlobalFiles = files.Where(f => Path.GetExtension(f).Equals(UpgradeConsts.TORROVIO_GLOBALS_EXTENSION, StringComparison.OrdinalIgnoreCase)).ToList();
                    var folderAutomationFiles = files.Where(f => Path.GetExtension(f).Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase)).ToList();
                    var folderGlobalAutomations = GetGlobalAutomations(folderAutomationFiles);
                    // The whole subtree is checked first, so folders whose subtree holds nothing
                    // global produce no container folder node.
                    if (folderBomGlobalFiles.Any() || folderGlobalAutomations.Any())
                    {
                        // create new node for Global container folder and content
                        var folderItems = new XElement(DesignCompXmlConsts.ITEMS);

                        var name = Path.GetFileName(folder);
                        // Names are cleaned and prefixed with the parent's name. For example,
                        // folder "Sub(1)" under parent "Data" becomes "Data_Sub1". If cleaning
                        // leaves an empty name and there is no parent prefix,
                        // CreateGlobalContainerFolder throws, and Run's catch reports an error.
                        name = GetValidName(name);
                        if (!string.IsNullOrEmpty(parentFolderName))
                        {
                            name = $"{parentFolderName}_{name}";
                        }

                        var nameId = ComponentIdentity.Generate("GlobalContainerFolder");
                        var globalFolderNode = CreateGlobalContainerFolder(name, nameId.ToString());

                        var folderContent = new XElement(DesignCompXmlConsts.CONTENT);
                        folderContent.SetAttributeValue(DesignCompXmlConsts.NAME_ATTRIBUTE, CONTROLS);
                        globalFolderNode.Add(folderContent);
                        folderContent.Add(folderItems);
                        // The folder node is attached before it is filled, so items added to
                        // folderItems by the hooks and by the recursive call are already part of
                        // the tree.
                        itemsNode.Add(globalFolderNode);

                        // take the global current folder files and use them for the current global node
                        var folderImmediateFiles = mProjectHelper.GetImmediateFolderFiles(folder).ToList();
                        var immediateFolderBomGlobalFiles = folderImmediateFiles.Where(f => Path.GetExtension(f).Equals(UpgradeConsts.TORROVIO_GLOBALS_EXTENSION, StringComparison.OrdinalIgnoreCase)).ToList();
                        var immediateFolderAutomationFiles = folderImmediateFiles.Where(f => Path.GetExtension(f).Equals(UpgradeConsts.TORROVIO_AUTOMATION_EXTENSION, StringComparison.OrdinalIgnoreCase)).ToList();
                        var immediateFolderGlobalAutomations = GetGlobalAutomations(immediateFolderAutomationFiles);
                        if (immediateFolderBomGlobalFiles.Any() || immediateFolderGlobalAutomations.Any())
                        {
                            ProcessGlobals(name, immediateFolderBomGlobalFiles, ref globalsRootNode, ref folderItems);
                            ProcessGlobalsInAutomation(name, immediateFolderGlobalAutomations, ref globalsRootNode, ref folderItems);
                        }

                        // process all internal folders
                        if (mProjectHelper.GetProjectFolders(folder).Any())
                        {
                            ProcessFolders(name, folder, ref globalsRootNode, ref folderItems);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the subset of automationFiles that hold items to lift into Globals, in input
        /// order. A null list gives an empty result. Each newly seen file is loaded, stripped of
        /// non-global component items, saved back, and cached in one of the two classification
        /// lists. A file that fails to load or parse is logged, marks the step as failed and is
        /// left out of the result.
        /// </summary>
        public IList<string> GetGlobalAutomations(IList<string> automationFiles)
        {
            var globalAutomationFiles = new List<string>();
            if (automationFiles == null)
            {
                return globalAutomationFiles;
            }
            foreach (var file in automationFiles)
            {
                // Cached classifications are checked first, so a file is edited and saved at most
                // once per step instance once it has been classified.
                if (mNonGlobalAutomations.Contains(file))
                {
                    continue;
                }
                if (mGlobalAutomations.Contains(file))
                {
                    globalAutomationFiles.Add(file);
                    continue;
                }
                try
                {
                    var automationContent = mPersistenceService.Load(file);
                    var automationDoc = (new XDocument()).Parse(automationContent, false);
                    var automationRootNode = automationDoc.Root;
                    var componentNode = automationRootNode.Elements().First(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NODE);

                    // The automator element is either the automator type or a public automation.
                    // Every other child of the component node is a candidate item.
                    var automatorNode = componentNode.Elements().First(n => n.Name.LocalName == AUTOMATOR || n.Name.LocalName == DesignCompXmlConsts.PUBLIC_AUTOMATION);

                    var links = automatorNode.Descendants().Where(n => n.Name.LocalName == CONNECTION_BLOCK).Elements().Where(n => n.Name.LocalName == CONNECTABLE_UNIQUE_ID).ToList();
                    var items = componentNode.Elements().Except(new List<XElement> { automatorNode }).ToList();

                    // A file whose component node holds only the automator has nothing to lift. It
                    // is not cached, so a later call loads it again.
                    if (!items.Any())
                    {
                        continue;
                    }

                    var addedSubGlobalList = new List<string>();
                    // Collects ids of items wired into the automation's connection blocks. A value
                    // such as "Auto1\Item5" yields "Item5". A value without exactly one backslash,
                    // or with an empty second part, yields an empty string, which matches no item
                    // id.
                    foreach (var link in links)
                    {
                        var linkValue = link.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First().Value;
                        var values = linkValue.Split('\\');
                        var automatorId = string.Empty;
                        if (values.Length == 2 && !string.IsNullOrEmpty(values[1]))
                        {
                            automatorId = values[1];
                        }
                        addedSubGlobalList.Add(automatorId);
                    }

                    var itemsToRemove = new List<XElement>();
                    foreach (var item in items)
                    {
                        var itemId = item.Attributes(DesignCompXmlConsts.ID_ATTRIBUTE).First().Value;
                        // Only items not connected in the flow are examined. Connected items
                        // always stay in the automation.
                        if (!addedSubGlobalList.Contains(itemId))
                        {
                            if (IsNonGlobalComponentType(item, itemId))
                            {
                                // Non-global control types are deleted from the automation itself.
                                // For label hosts, RemoveLabelHostReferences also deletes jump
                                // hosts that target them and their connection blocks.
                                item.Remove();
                                RemoveLabelHostReferences(itemId, items, automatorNode);
                            }
                            else
                            {
                                var isScriptItem = item.Name.LocalName == LEGACY_SCRIPT_ITEM;
                                var scopeNode = item.Elements().FirstOrDefault(i => i.Name.LocalName == DesignCompXmlConsts.SCOPE_ATTRIBUTE);
                                // An item counts as global when it has no scope element, its scope
                                // value is anything but "Local", or it is a legacy script item.
                                // The list only decides whether the file is a global automation.
                                if (scopeNode == null || scopeNode.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First().Value != "Local" || isScriptItem)
                                {
                                    itemsToRemove.Add(item); // not converted
                                }
                            }
                        }
                    }
                    // The file is saved even when nothing was removed, so its text is rewritten in
                    // this serializer's format.
                    var modifiedAutomationContent = automationDoc.Serialize();
                    mPersistenceService.Save(file, modifiedAutomationContent);

                    // automation is not global automation and cannot be added to globals
                    if (!itemsToRemove.Any())
                    {
                        mNonGlobalAutomations.Add(file);
                        continue;
                    }

                    // add automator
                    globalAutomationFiles.Add(file);
                    mGlobalAutomations.Add(file);
                }
                catch (Exception)
                {
                    mIsStepSuccessful = false;
                    this.LogError<BaseGlobalsStep>("Error processing globally scoped items in " + file + ".");
                }
            }
            return globalAutomationFiles;
        }

        /// <summary>
        /// Decides whether an automation item is a control-flow or other type that must not move to
        /// Globals. The type comes from the item's instance type value or, failing that, its
        /// element name, and is matched against mNonGlobalCompInstanceNames. Element names
        /// containing the connectable type proxy marker also count. A null item or a blank type
        /// gives false. A match logs a warning.
        /// </summary>
        public bool IsNonGlobalComponentType(XElement automationItem, string itemId)
        {
            if (automationItem == null)
            {
                return false;
            }
            var localName = automationItem.Name.LocalName;
            var searchValue = ResolveSearchValue(automationItem, localName);
            if (string.IsNullOrWhiteSpace(searchValue))
            {
                return false;
            }
            if (mNonGlobalCompInstanceNames.Any(name => searchValue?.IndexOf(name, StringComparison.OrdinalIgnoreCase) >= 0))
            {
                this.LogWarning<BaseGlobalsStep>($"Found non-global component type '{searchValue}' in automation item with id '{itemId}'");
                return true;
            }
            if (localName?.IndexOf(DesignCompXmlConsts.CONNECTABLE_TYPE_PROXY, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                this.LogWarning<BaseGlobalsStep>($"Found non-global component proxy '{localName}' in automation item with id '{itemId}'");
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds an empty global container folder element with the given name and id. Both must be
        /// non-empty; an empty string also raises ArgumentNullException. The caller must add
        /// Content and Items children and attach the element itself.
        /// </summary>
        public XElement CreateGlobalContainerFolder(string name, string id)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (string.IsNullOrEmpty(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            var globalFolder = new XElement(GLOBAL_FOLDER);
            globalFolder.SetAttributeValue(DesignCompXmlConsts.NAME_ATTRIBUTE, name);
            globalFolder.SetAttributeValue(DesignCompXmlConsts.ID_ATTRIBUTE, id);
            mGlobalElements.Add(name);

            return globalFolder;
        }

        /// <summary>
        /// Merges the four reference sections (assemblies, dynamic assemblies, file references,
        /// build references) of one source file's component info into the globals root. It dedupes
        /// by each node's value attribute using the instance lists, so a reference seen in any
        /// earlier file is not added again. The globals root must already contain all four sections
        /// or First() throws. Missing sections in the source are skipped.
        /// </summary>
        public void ProcessAssemblyNodes(ref XElement globalsRoot, XElement componentInfoNode)
        {
            if (globalsRoot == null)
            {
                throw new ArgumentNullException(nameof(globalsRoot));
            }

            if (componentInfoNode == null)
            {
                throw new ArgumentNullException(nameof(componentInfoNode));
            }

            var globalcomponentInfoNode = globalsRoot.Elements().First(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_INFO_NODE);
            var globalAssemblyRefNode = globalcomponentInfoNode.Elements().First(n => n.Name.LocalName == DesignCompXmlConsts.ASSEMBLY_REF_NODE);
            var globalDynamicAssemblyRefNode = globalcomponentInfoNode.Elements().First(n => n.Name.LocalName == DesignCompXmlConsts.DYNAMIC_ASSEMBLY_REF_NODE);
            var globalFileRefNode = globalcomponentInfoNode.Elements().First(n => n.Name.LocalName == DesignCompXmlConsts.FILE_REF_NODE);
            var globalBuildRefNode = globalcomponentInfoNode.Elements().First(n => n.Name.LocalName == DesignCompXmlConsts.BUILD_REF_NODE);

            // Get the assembly info from the individual file
            var assemblyRefNode = componentInfoNode.Elements().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.ASSEMBLY_REF_NODE);
            if (assemblyRefNode != null)
            {
                var assemblyRefElements = assemblyRefNode.Elements();
                foreach (var node in assemblyRefElements)
                {
                    var value = node.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First().Value;
                    if (!mGlobalAssemblies.Contains(value))
                    {
                        mGlobalAssemblies.Add(value);
                        // LINQ to XML clones an element that already has a parent when it is
                        // added, so the source document keeps its node.
                        globalAssemblyRefNode.Add(node);
                    }
                }
            }

            var dynamicAssemblyRefNode = componentInfoNode.Elements().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.DYNAMIC_ASSEMBLY_REF_NODE);
            if (dynamicAssemblyRefNode != null)
            {
                var dynamicAssemblyRefElements = dynamicAssemblyRefNode.Elements();
                foreach (var node in dynamicAssemblyRefElements)
                {
                    var value = node.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First().Value;
                    if (!mGlobalDynamicAssemblies.Contains(value))
                    {
                        mGlobalDynamicAssemblies.Add(value);
                        globalDynamicAssemblyRefNode.Add(node);
                    }
                }
            }

            var fileRefNode = componentInfoNode.Elements().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.FILE_REF_NODE);
            if (fileRefNode != null)
            {
                var fileRefElements = fileRefNode.Elements();
                foreach (var node in fileRefElements)
                {
                    var value = node.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First().Value;
                    if (!mGlobalFilesReferences.Contains(value))
                    {
                        mGlobalFilesReferences.Add(value);
                        globalFileRefNode.Add(node);
                    }
                }
            }

            var buildRefNode = componentInfoNode.Elements().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.BUILD_REF_NODE);
            if (buildRefNode != null)
            {
                var buildRefElements = buildRefNode.Elements();
                foreach (var node in buildRefElements)
                {
                    var value = node.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First().Value;
                    if (!mGlobalBuildReferences.Contains(value))
                    {
                        mGlobalBuildReferences.Add(value);
                        globalBuildRefNode.Add(node);
                    }
                }
            }
        }

        /// <summary>
        /// Removes every character IsValidChar rejects, replacing all occurrences of it. For
        /// example "My Folder(2)" becomes "My Folder2". Null or empty input is returned unchanged.
        /// </summary>
        public string GetValidName(string folderName)
        {
            if (string.IsNullOrEmpty(folderName))
            {
                return folderName;
            }

            var folderNameArray = folderName.ToCharArray();
            foreach (var ch in folderNameArray)
            {
                if (!IsValidChar(ch))
                {
                    folderName = folderName.Replace(ch.ToString(), string.Empty);
                }
            }
            return folderName;
        }

        /// <summary>
        /// Accepts underscore, hyphen, space separators, decimal digits, letter numbers and upper,
        /// lower and title case letters. Other Unicode letter categories and all punctuation are
        /// rejected, so such letters are dropped from folder names.
        /// </summary>
        public bool IsValidChar(char ch)
        {
            if (ch == '_' || ch == '-')
            {
                return true;
            }
            var type = char.GetUnicodeCategory(ch);
            if (type == UnicodeCategory.UppercaseLetter
                || type == UnicodeCategory.LowercaseLetter
                || type == UnicodeCategory.LetterNumber
                || type == UnicodeCategory.TitlecaseLetter
                || type == UnicodeCategory.DecimalDigitNumber
                || type == UnicodeCategory.SpaceSeparator)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adjusts dynamic member type data in two places inside the container. It normalizes
        /// return type and type attributes under XML document components, and fixes the property
        /// type under type proxies whose proxied type name is set. A null container does nothing.
        /// </summary>
        public void UpdateTypeOfXmlDocument(XElement containerNode)
        {
            if (containerNode == null)
            {
                return;
            }

            var xmlDocumentComponentNodes = containerNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.XML_DOCUMENT_COMPONENT).ToArray();
            // Update returnTypeAssembly for DynamicMethodInfo
            foreach (var node in xmlDocumentComponentNodes)
            {
                UpdateDynamicInfoComponent(node);
            }

            // update type for Dynamic Property Info in XMLHelper
            var xmlHelperComponentNodes = containerNode.Descendants().Where(n => n.Name.LocalName == "RaltaRix.Design.TypeProxy").ToArray();
            foreach (var node in xmlHelperComponentNodes)
            {
                // Update type field in DynamicPropertyInfo based on element with localName "ProxiedTypeName".
                var typeNameNode = node.Descendants().FirstOrDefault(n => n.Name.LocalName == "ProxiedTypeName");
                if (typeNameNode == null)
                {
                    continue;
                }
                var typeValue = typeNameNode.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
                if (string.IsNullOrEmpty(typeValue))
                {
                    continue;
                }
                // The property info may be missing; UpdateTypeValue tolerates a null element.
                var dynamicPropertyInfo = node.Descendants().FirstOrDefault(n => n.Name.LocalName == "RaltaRix.DynamicMembers.DynamicPropertyInfo");
                UpdateTypeValue(typeValue, dynamicPropertyInfo);
            }
        }

        /// <summary>
        /// Sets returnTypeAssembly on the first DynamicMethodInfo to the bare assembly name, but
        /// only when the attribute already exists. It then runs the first DynamicPropertyInfo's
        /// typeAssembly and type values through UpdateTypeValue.
        /// </summary>
        public void UpdateDynamicInfoComponent(XElement node)
        {
            var dynamicMethodInfo = node.Descendants().FirstOrDefault(n => n.Name.LocalName == "RaltaRix.DynamicMembers.DynamicMethodInfo");
            if (dynamicMethodInfo?.Attribute("returnTypeAssembly") != null)
            {
                dynamicMethodInfo.SetAttributeValue("returnTypeAssembly", "RaltaRix.Controls");
                this.LogInformation<BaseGlobalsStep>("Updated 'returnTypeAssembly' for DynamicMethodInfo of XmlDocumentComponent node.");
            }

            // Update type
            var dynamicPropertyInfo = node.Descendants().FirstOrDefault(n => n.Name.LocalName == "RaltaRix.DynamicMembers.DynamicPropertyInfo");
            SetTypeValue(dynamicPropertyInfo, "typeAssembly");
            SetTypeValue(dynamicPropertyInfo, "type");
        }

        /// <summary>
        /// For each descendant named nodeName, rewrites the ParentId of its document type, text
        /// landmark, text field and checkbox field blocks so they point into the globals container.
        /// A null container does nothing.
        /// </summary>
        public void UpdatePdfConnector(XElement containerNode, string globalsId, string nodeName)
        {
            var pdfConnectorNodes = containerNode?.Descendants().Where(n => n.Name.LocalName == nodeName).ToArray();
            if (pdfConnectorNodes == null)
            {
                return;
            }
            foreach (var node in pdfConnectorNodes)
            {
                UpdateGlobalContainerId(node, globalsId, DesignCompXmlConsts.DOCUMENT_TYPE, PARENT_ID);
                UpdateGlobalContainerId(node, globalsId, DesignCompXmlConsts.TEXT_LANDMARK, PARENT_ID);
                UpdateGlobalContainerId(node, globalsId, DesignCompXmlConsts.TEXT_FIELD, PARENT_ID);
                UpdateGlobalContainerId(node, globalsId, DesignCompXmlConsts.CHECKBOX_FIELD, PARENT_ID);
            }
        }

        /// <summary>
        /// For every descendant named nodeName, takes the value of its child elementName and, when
        /// that identity's parent and child parts differ, rewrites it as GlobalsId, a backslash,
        /// and the child id. The child id comes from the ReplaceIDs entry for the full old value
        /// when one exists, otherwise from the old value. Blank or missing values and identities
        /// whose parts are equal are left unchanged. Each matched node must carry a name attribute.
        /// </summary>
        public void UpdateGlobalContainerId(XElement containerNode, string globalsId, string nodeName, string elementName)
        {
            var excelRangeBlockNodes = containerNode?.Descendants().Where(n => n.Name.LocalName == nodeName).ToArray();
            if (excelRangeBlockNodes == null)
            {
                return;
            }
            foreach (var node in excelRangeBlockNodes)
            {
                var name = node.Attributes(DesignCompXmlConsts.NAME_ATTRIBUTE).First().Value;
                var element = node.Elements().FirstOrDefault(n => n.Name.LocalName == elementName);
                var connectorId = element?.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First().Value;
                if (!string.IsNullOrWhiteSpace(connectorId))
                {
                    string newConnectorId;
                    var connectorIdentity = new ComponentIdentity(connectorId);
                    if (connectorIdentity.ParentId != connectorIdentity.ChildId)
                    {
                        var newConnector = ReplaceIDs.TryGetValue(connectorId, out var newConnectorValue)
                            ? new ComponentIdentity(newConnectorValue).ChildId
                            : connectorIdentity.ChildId; //Fix AT-6387
                        newConnectorId = $"{globalsId}\\{newConnector}";
                        element.SetAttributeValue(DesignCompXmlConsts.VALUE_ATTRIBUTE, newConnectorId);
                        this.LogInformation<BaseGlobalsStep>($"Updated '{name}' - {elementName} value with {newConnectorId} for '{nodeName}' node.");
                    }
                }
            }
        }

        /// <summary>
        /// Renumbers positive numeric instance ids in document order, starting at 1. For example
        /// ids 7, 0 and 12 become 1, 0 and 2. Missing, non-numeric and non-positive ids are skipped
        /// and do not consume a number.
        /// </summary>
        public void UpdateInstanceDescriptor(XElement containerNode)
        {
            var instanceDescriptorNodes = containerNode.Descendants().Where(n => n.Name.LocalName == DesignCompXmlConsts.INSTANCE_DESCRIPTOR_NODE);
            var modellingToolCocreationId = 1;
            foreach (var node in instanceDescriptorNodes)
            {
                var attribute = node.Attribute(DesignCompXmlConsts.INSTANCE_ID_ATTRIBUTE);
                if (attribute == null || !int.TryParse(attribute.Value, out var id) || id <= 0)
                {
                    continue;
                }

                attribute.Value = modellingToolCocreationId++.ToString();
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Prefers the non-blank value of the item's instance type child, because that names the
        /// real type. Otherwise falls back to the element's local name.
        /// </summary>
        private string ResolveSearchValue(XElement automationItem, string localName)
        {
            var typeNode = automationItem.Elements().FirstOrDefault(e => e.Name.LocalName == DesignCompXmlConsts.INSTANCE_TYPE_NODE);
            var valueAttribute = typeNode?.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value;
            if (!string.IsNullOrWhiteSpace(valueAttribute))
            {
                return valueAttribute;
            }
            return localName;
        }

        /// <summary>
        /// Only the first matching rule applies. A generic IList of XmlElementComponent has its
        /// type rewritten to the plain assembly-qualified list form. Any other type naming the
        /// versioned controls assembly gets typeAssembly set to the bare assembly name. A null
        /// propertyInfo makes both rules no-ops apart from the log line.
        /// </summary>
        private void UpdateTypeValue(string typeValue, XElement propertyInfo)
        {
            // Fix for AT-8273
            if (typeValue.IndexOf("System.Collections.Generic.IList`1[[RaltaRix.Controls.XML.XmlElementComponent, RaltaRix.Controls", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                propertyInfo?.SetAttributeValue("type", "System.Collections.Generic.IList`1[[RaltaRix.Controls.XML.XmlElementComponent, RaltaRix.Controls]]");
                this.LogInformation<GlobalsStep>("Updated 'type' value of DynamicPropertyInfo of XmlElementComponent node.");
            }
            else if (typeValue.IndexOf("RaltaRix.Controls, Version=19.1.0.0", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                propertyInfo?.SetAttributeValue("typeAssembly", "RaltaRix.Controls");
                this.LogInformation<GlobalsStep>("Updated 'typeAssembly' value of DynamicPropertyInfo of XmlElementComponent node.");
            }
        }

        /// <summary>
        /// The second parameter is an attribute name, not a value. Its current value, if present
        /// and non-blank, is passed to UpdateTypeValue for the same element.
        /// </summary>
        private void SetTypeValue(XElement dynamicPropertyInfo, string typeValue)
        {
            // AT-8276
            if (dynamicPropertyInfo?.Attribute(typeValue) == null)
            {
                return;
            }
            var type = dynamicPropertyInfo.Attribute(typeValue)?.Value;
            if (string.IsNullOrWhiteSpace(type))
            {
                return;
            }
            UpdateTypeValue(type, dynamicPropertyInfo);
        }

        /// <summary>
        /// Runs only when the removed item's id contains "LabelHost". Each item whose id contains
        /// "JumpHost" and whose instance id value contains that label host id is removed, together
        /// with the first connection block whose unique id contains the jump host's id. Jump hosts
        /// with blank ids or targets are left alone.
        /// </summary>
        private void RemoveLabelHostReferences(string itemId, IEnumerable<XElement> automationItems, XElement automatorNode)
        {
            if (itemId.IndexOf("LabelHost", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return;
            }

            var jumpHostItems = automationItems.Where(i => i.Attributes(DesignCompXmlConsts.ID_ATTRIBUTE).First().Value.Contains("JumpHost")).ToList();
            foreach (var jumpHostItem in jumpHostItems)
            {
                // get jumpTo item id
                var jumpToId = jumpHostItem.Attributes(DesignCompXmlConsts.ID_ATTRIBUTE).First().Value;

                // check if JumpHost-RaltaRix.Automation.Automator has label host as target component
                var targetComponent = jumpHostItem.Elements().FirstOrDefault(i => i.Name.LocalName == DesignCompXmlConsts.INSTANCE_ID_NODE);
                var targetComponentId = targetComponent?.Attributes(DesignCompXmlConsts.VALUE_ATTRIBUTE).First().Value;
                if (string.IsNullOrWhiteSpace(targetComponentId) ||
                    !targetComponentId.Contains(itemId) || string.IsNullOrWhiteSpace(jumpToId))
                {
                    continue;
                }
                // remove jump host item and connectionBlock item
                var connectorToBeRemoved = automatorNode.Descendants().Where(n => n.Name.LocalName == CONNECTION_BLOCK).Elements()
                        .Where(i => i.Name.LocalName == CONNECTABLE_UNIQUE_ID
                            && i.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE) != null
                            && i.Attribute(DesignCompXmlConsts.VALUE_ATTRIBUTE)?.Value.IndexOf(jumpToId, StringComparison.OrdinalIgnoreCase) >= 0)
                        .Select(i => i.Parent).FirstOrDefault();

                jumpHostItem.Remove();
                connectorToBeRemoved?.Remove();
            }
        }
        #endregion
    }
}
