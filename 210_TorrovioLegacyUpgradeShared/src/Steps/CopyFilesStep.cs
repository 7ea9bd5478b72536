/*
 * Builds a new project folder from a legacy solution: it copies a template project file, picks the
 * main legacy project and every project it references, and copies each project's items into
 * ProjectDirectory under new names and extensions. Run resolves the list of projects, then
 * CopyFiles checks every project's product version before any item is copied and calls the
 * per-project copy helpers in a fixed order. The helpers share per-run state (claimed component
 * file names, seen component ids and rewritten XML content), which CopyFiles clears in its finally
 * block. Single copy failures add up to an Error result, while missing inputs, an old product
 * version or a duplicate component id end the step with ErrorAbort.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using RaltaRix;
using RaltaRix.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Extensions;
using Torrovio.Core.Shared.Models;
using Torrovio.Deployment;
using Torrovio.Deployment.Design.Services;
using Torrovio.Deployment.Services;
using Torrovio.LegacyUpgrade.Shared.Models;
using Torrovio.LegacyUpgrade.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using RaltaRix.Server;
using RaltaRix.Services;
using RaltaRix.Design;
using Torrovio.Shared;
using IPersistenceService = Torrovio.Shared.IPersistenceService;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Tools.Services;
using System.Text.RegularExpressions;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// Upgrade step that copies legacy project items into the new project layout. It keeps per-run
    /// state in fields, so one instance works through one CopyFiles pass at a time.
    /// </summary>
    [Service(typeof(ICopyFilesStep), ServiceType.Shared)]
    public class CopyFilesStep : BaseStep, ICopyFilesStep
    {
        private readonly ILegacySolutionParser mSolutionParser;
        private readonly IDirectoryService mDirectoryService;
        private readonly IFileService mFileService;
        private readonly ILegacyProjectParser mRaltaRixProjectParser;
        private readonly IComponentInfoReader mComponentInfoReader;
        private readonly IExtensionResolver mExtensionResolver;
        private readonly IKnownFolderService mKnownFolderService;
        private readonly IPersistenceService mPersistenceService;
        private readonly IDIProvider mDIProvider;
        private readonly IDesignComponentHelperService mDesignComponentHelperService;
        private readonly IScriptFileInformationService mScriptFileInformationService;
        private readonly IAssetDownloadFactory mAssetDownloadFactory;
        private readonly IConfigurationService mConfigurationService;
        /// <summary>
        /// Becomes true once the interaction configuration file has been copied successfully. After
        /// that, later projects skip that copy, so only the first project that supplies the file
        /// contributes it.
        /// </summary>
        private bool mIsFirstCopy;
        /// <summary>
        /// Makes sure the old contents of the target folder are deleted only once per run, so files
        /// copied in by earlier projects in the same run are kept.
        /// </summary>
        private bool mIsXrayTargetCleaned;
        /// <summary>
        /// Path of the legacy main project chosen in Run. UpdateProjectId and
        /// CopyMiscellaneousFiles compare against it case-insensitively to limit work to that
        /// project.
        /// </summary>
        private string mMainProjectFile;
        /// <summary>
        /// Maps a legacy component file path to its XML after the name attribute was rewritten.
        /// UpdateDesignCompNameAttribute fills it before the copy, and CopyLegacyProjFiles writes
        /// the entry over the copied file and then removes it.
        /// </summary>
        private readonly Dictionary<string, string> mUpdatedDesignCompContents = [];
        /// <summary>
        /// Lowercased component file names already claimed in this run, across all projects, so
        /// RenameFile can give duplicates a numeric suffix.
        /// </summary>
        private readonly List<string> mDesignCompFileNames = [];
        /// <summary>
        /// Maps a component id to the first file that used it. A second file with the same id
        /// causes ErrorAbort.
        /// </summary>
        private readonly Dictionary<string, string> mDesignComponentIds = [];
        private const string LEGACY_FILE_EXTENSION = ".os";
        private const string SCRIPT_FILE_EXTENSION = ".cs";
        private const string JSON_FILE_EXTENSION = ".json";
        private const string UI_CONNECTOR_FILE_EXTENSION = "cs.json";
        private const string UI_CONNECTOR_DESIGN_FILE_EXTENSION = "cs.design.json";
        private const string SCRIPT_NAMESPACE = "namespace Dynamic.Script_";
        /// <summary>
        /// Matches a script id of exactly 15 uppercase letters or digits. It is appended to
        /// SCRIPT_NAMESPACE to find the id inside a script's contents.
        /// </summary>
        private const string SCRIPT_ID_REGEX = "[A-Z0-9]{15}";
        private const string RES_EXTENTION = ".res";
        private const string PRODUCT_VERSION_BLOCK = "ProductVersion";
        /// <summary>
        /// Lowest ProductVersion accepted by CopyFiles. A legacy project with a lower or unparsable
        /// version stops the step.
        /// </summary>
        private const double PRODUCT_VERSION = 19.1;
        private const string GLOBAL_RESERVED_NAME = "globals";
        private const string ENVIRONMENT_OVERRIDES_RESERVED_NAME = "environment overrides";
        private const string UI_CONNECTOR_DIRECTORY_NAME = "UI Connectors";
        private const string EXTENSIONS_DIRECTORY_NAME = "Extensions";
        private const string XRAY_SRC_DIRECTORY_NAME = "Xray";
        private const string XRAY_TARGET_DIRECTORY_NAME = "_xray_";
        private const string INTERACTION_FRAMEWORK_NODE = "InteractionConfigurationFile";
        private const string CITRIX_EXTENSION = ".pCitrix";

        /// <summary>
        /// Only stores the injected services. The logger goes to the base step, which provides the
        /// LogError and LogInformation helpers used throughout.
        /// </summary>
        public CopyFilesStep(
            ILegacySolutionParser solutionParser,
            IDirectoryService directoryService,
            IFileService fileService,
            ILegacyProjectParser raltaRixProjectParser,
            IComponentInfoReader componentInfoReader,
            IConsoleLogger logger,
            IExtensionResolver extensionResolver,
            IKnownFolderService knownFolderService,
            IPersistenceService persistenceService,
            IDIProvider diProvider,
            IDesignComponentHelperService designComponentHelperService,
            IScriptFileInformationService scriptFileInformationService,
            IAssetDownloadFactory assetDownloadFactory,
            IConfigurationService configurationService

            ) : base(logger)
        {
            mSolutionParser = solutionParser;
            mDirectoryService = directoryService;
            mFileService = fileService;
            mRaltaRixProjectParser = raltaRixProjectParser;
            mComponentInfoReader = componentInfoReader;
            mExtensionResolver = extensionResolver;
            mKnownFolderService = knownFolderService;
            mPersistenceService = persistenceService;
            mDIProvider = diProvider;
            mDesignComponentHelperService = designComponentHelperService;
            mScriptFileInformationService = scriptFileInformationService;
            mAssetDownloadFactory = assetDownloadFactory;
            mConfigurationService = configurationService;
        }

        public override string Name => "Copy Legacy Files";

        public override string RunDescription => $"Copying legacy files to '{ProjectDirectory}'";

        /// <summary>
        /// Contains path of new copied project file path
        /// </summary>
        public string NewProjectFile { get; private set; }

        /// <summary>
        /// Runs only when a solution path is set. Whether the file exists is checked later, in Run,
        /// so a wrong path gives ErrorAbort rather than a skipped step.
        /// </summary>
        public override bool ShouldRun()
        {
            return !string.IsNullOrWhiteSpace(SolutionFile);
        }

        /// <summary>
        /// Checks the inputs and creates the target project file from the template, then chooses
        /// the main project. That is the named Options.MainProject when given, otherwise the first
        /// project in the solution. Its references are added to the list and CopyFiles is called.
        /// Every early failure returns ErrorAbort before any project item is copied.
        /// </summary>
        public override StepResult Run()
        {
            if (!mFileService.FileExists(SolutionFile))
            {
                this.LogError($"Solution file does not exist.  File: '{SolutionFile}'");
                return StepResult.ErrorAbort;
            }

            var projectTemplate = Path.Combine(mKnownFolderService.InstallFolder, UpgradeConsts.DEFAULT_TEMPLATE_RELATIVE_PATH);
            if (!mFileService.FileExists(projectTemplate))
            {
                this.LogError($"Could not find project template file: '{projectTemplate}'");
                return StepResult.ErrorAbort;
            }

            if (!CreateDirectory(ProjectDirectory))
            {
                return StepResult.ErrorAbort;
            }

            // With assets enabled, the configured asset folder must exist before any referenced
            // project is resolved, because GetProjectFiles may download assets.
            if (Options.UseAssets && !EnsureAssetFolderExists())
            {
                return StepResult.ErrorAbort;
            }

            var projectName = Path.GetFileNameWithoutExtension(SolutionFile);
            NewProjectFile = Path.Combine(ProjectDirectory, $"{projectName}{UpgradeConsts.TORROVIO_PROJECT_EXTENSION}");

            // The template is copied with overwrite enabled, so running the step again on the same
            // folder replaces an existing project file of the same name.
            if (!mFileService.CopyFile(projectTemplate, NewProjectFile, true))
            {
                this.LogError($"Failed to create new project file: '{NewProjectFile}'");
                return StepResult.ErrorAbort;
            }

            this.LogInformation($"Created project file : '{NewProjectFile}'");

            if (string.IsNullOrWhiteSpace(Options.MainProject))
            {
                mMainProjectFile = mSolutionParser.GetProjectFiles(SolutionFile).FirstOrDefault();
            }
            else
            {
                mMainProjectFile = mSolutionParser.GetProjectFile(SolutionFile, Options.MainProject);
            }

            if (string.IsNullOrWhiteSpace(mMainProjectFile))
            {
                this.LogError("Failed to process Copy File Step, Main Project file is not found.");
                return StepResult.ErrorAbort;
            }

            //Copy project items from main project and its referenced projects.
            var projectFiles = new List<string>
            {
                mMainProjectFile
            };

            // ToList forces the lazy GetProjectFiles walk to run here. With assets enabled, that
            // means the asset downloads in ImportAssets happen at this point, before any copy.
            var referencedProjectFiles = GetProjectFiles(mSolutionParser.GetProjectReferences(SolutionFile, mMainProjectFile)).ToList();
            projectFiles.AddRange(referencedProjectFiles);

            // Distinct drops exact string duplicates that appear when two projects reference the
            // same project, so no project is copied twice.
            return CopyFiles(projectFiles.Distinct());
        }

        /// <summary>
        /// Reads the ProductVersion node and returns an empty string when it is missing. CopyFiles
        /// parses that empty string to 0, which fails the version check.
        /// </summary>
        private string GetProductVersion(string projectFile)
        {
            if (string.IsNullOrEmpty(projectFile))
            {
                throw new ArgumentNullException(nameof(projectFile));
            }

            string productVersion = mRaltaRixProjectParser.GetNodeValue(projectFile, PRODUCT_VERSION_BLOCK);
            if (string.IsNullOrEmpty(productVersion))
            {
                return string.Empty;
            }

            return productVersion;
        }

        /// <summary>
        /// Chooses the name a component file gets in the new project. The reserved names "globals"
        /// and "environment overrides" always get a suffix. A name already claimed in this run,
        /// compared case-insensitively, also gets one. Any other name is recorded as claimed and
        /// kept. For example, a second "Login" becomes "Login_1". If the XML name attribute can't
        /// be rewritten, the original name is returned unchanged.
        /// </summary>
        private string RenameFile(string filePath, string fileName)
        {
            string fileNameLower = fileName.ToLower();
            if (fileNameLower == GLOBAL_RESERVED_NAME || fileNameLower == ENVIRONMENT_OVERRIDES_RESERVED_NAME)
            {
                fileName = UpdateFileName(filePath, fileName);
            }
            else if (mDesignCompFileNames.Contains(fileName.ToLower()))
            {
                fileName = UpdateFileName(filePath, fileName);
            }
            else
            {
                mDesignCompFileNames.Add(fileName.ToLower());
                return fileName;
            }
            return fileName;
        }

        /// <summary>
        /// Tries suffixes _1, _2, and so on until the lowercased name is unclaimed. For example,
        /// with "login_1" taken, "Login" becomes "Login_2". The name is claimed only after the
        /// component's name attribute was rewritten, so a failed rewrite leaves both the set and
        /// the name unchanged.
        /// </summary>
        private string UpdateFileName(string filePath, string fileName)
        {
            int loopCounter = 1;
            string newFileName = $"{fileName}_{loopCounter}";

            while (mDesignCompFileNames.Contains(newFileName.ToLower()))
            {
                ++loopCounter;
                newFileName = $"{fileName}_{loopCounter}";
            }

            if (!UpdateDesignCompNameAttribute(filePath, newFileName))
            {
                return fileName;
            }

            fileName = newFileName;

            mDesignCompFileNames.Add(fileName.ToLower());
            this.LogInformation($"Updated filename and component name attribute with '{fileName}' for file : '{filePath}'");

            return fileName;
        }

        /// <summary>
        /// Loads the legacy XML and takes the first descendant named COMPONENT_NODE, then that
        /// node's first child element. It returns false when there is no such element or when it
        /// has no name attribute. The rewritten XML is only stored here, keyed by source path. The
        /// legacy file is never changed, and the copy is overwritten with this content after
        /// CopyToTargetLocation.
        /// </summary>
        private bool UpdateDesignCompNameAttribute(string filePath, string fileName)
        {
            var content = mPersistenceService.Load(filePath);

            var doc = new XDocument().Parse(content, false);
            var componentNode = doc.Root.Descendants().FirstOrDefault(n => n.Name.LocalName == DesignCompXmlConsts.COMPONENT_NODE);
            var componentMetadataNode = componentNode?.Elements().FirstOrDefault();

            if (componentMetadataNode?.Attribute(DesignCompXmlConsts.NAME_ATTRIBUTE) == null)
            {
                return false;
            }
            componentMetadataNode.SetAttributeValue(DesignCompXmlConsts.NAME_ATTRIBUTE, fileName);
            string updatedContent = doc.Serialize();
            mUpdatedDesignCompContents[filePath] = updatedContent;
            return true;
        }

        /// <summary>
        /// Copies with overwrite enabled and clears the read-only flag on the copy. Without that,
        /// the later save of renamed component content to the copy would fail.
        /// </summary>
        private bool CopyToTargetLocation(string legacyProjectItemPath, string newProjectTargetFilePath)
        {
            if (!mFileService.CopyFile(legacyProjectItemPath, newProjectTargetFilePath, true))
            {
                this.LogError($"Failed to copy file: '{legacyProjectItemPath}' to target location: '{newProjectTargetFilePath}'.");
                return false;
            }
            // Generally the design comp files are read only, so unless we update the file permissions storing it to new location would throw access denied exception.
            mFileService.MakeWritable(newProjectTargetFilePath);
            this.LogInformation($"Created file: '{newProjectTargetFilePath}'");
            return true;
        }

        /// <summary>
        /// Resolves the path in the InteractionConfigurationFile node. A relative path is resolved
        /// against the legacy project folder and normalized. The file is copied by name to the root
        /// of ProjectDirectory, not into a per-project folder. A missing node counts as success.
        /// </summary>
        private bool CopyInteractionFrameworkFile(string projectFile, string legacyProjectDirectory)
        {
            if (mIsFirstCopy)
            {
                return true;
            }
            var interactionConfigNode = mRaltaRixProjectParser.GetNodeValue(projectFile, INTERACTION_FRAMEWORK_NODE);
            if (string.IsNullOrWhiteSpace(interactionConfigNode))
            {
                return true;
            }

            var interactionConfigPath = ExpandableFilePath.ConvertFromFolderTypePath(interactionConfigNode);
            if (!Path.IsPathRooted(interactionConfigPath))
            {
                interactionConfigPath = Path.Combine(legacyProjectDirectory, interactionConfigPath);
                interactionConfigPath = Path.GetFullPath(interactionConfigPath);
            }

            var fileName = mFileService.GetFileName(interactionConfigPath);
            var targetPath = Path.Combine(ProjectDirectory, fileName);
            var result = CopyToTargetLocation(interactionConfigPath, targetPath);
            // A failed copy leaves the flag false, so the next project that names such a file
            // tries again.
            mIsFirstCopy |= result;
            return result;
        }

        /// <summary>
        /// Copies the files of the legacy folder named by XRAY_SRC_DIRECTORY_NAME into one shared
        /// target folder. On the first project in the run that has such files, any files already in
        /// the target are deleted. A missing or empty source folder returns true and creates no
        /// target folder.
        /// </summary>
        private bool CopyXrayFiles(string legacyProjectDirectory)
        {
            var status = true;
            var sourceDir = Path.Combine(legacyProjectDirectory, XRAY_SRC_DIRECTORY_NAME);
            if (mDirectoryService.DirectoryExists(sourceDir))
            {
                var xrayFiles = mDirectoryService.GetFiles(sourceDir);
                var targetDir = Path.Combine(ProjectDirectory, XRAY_TARGET_DIRECTORY_NAME);

                // Check if there are files rto be copied to target directory as we don't want the empty _xray_ directory to be created in ProjectFolder.
                if (xrayFiles.Any())
                {
                    if (!mIsXrayTargetCleaned && mDirectoryService.DirectoryExists(targetDir))
                    {
                        foreach (var xrayFile in mDirectoryService.GetFiles(targetDir))
                        {
                            mFileService.DeleteFile(xrayFile);
                            this.LogInformation($"Removed old Xray file : '{xrayFile}'");
                        }
                    }
                    mIsXrayTargetCleaned = true;

                    this.LogInformation($"Started Copying Xray files to: '{targetDir}'");
                }

                foreach (var xrayFile in xrayFiles)
                {
                    // The target folder is created inside the loop, so it appears only when at
                    // least one file is to be copied.
                    CreateDirectory(targetDir);
                    status &= CopyToTargetLocation(xrayFile, Path.Combine(targetDir, Path.GetFileName(xrayFile)));
                }
            }

            return status;
        }

        /// <summary>
        /// Places an item flat under ProjectDirectory/directoryName, dropping its original
        /// subfolders and any per-project root. For JSON files that are not UI connector files,
        /// ".cs" is added to the first dot segment of the name. For example, "Foo.json" becomes
        /// "Foo.cs.json" and "Foo.bar.json" becomes "Foo.cs.bar.json".
        /// </summary>
        private string UpdateDirectoryLocation(string projectItemRelativePath, string directoryName)
        {
            string projectItemTargetParentDir = Path.Combine(ProjectDirectory, directoryName);
            CreateDirectory(projectItemTargetParentDir);

            string fileName = mFileService.GetFileName(projectItemRelativePath);
            if (mFileService.GetFileExtension(projectItemRelativePath) == JSON_FILE_EXTENSION
                && !fileName.EndsWith(UI_CONNECTOR_FILE_EXTENSION, StringComparison.OrdinalIgnoreCase)
                && !fileName.EndsWith(UI_CONNECTOR_DESIGN_FILE_EXTENSION, StringComparison.OrdinalIgnoreCase))
            {
                var splitedName = fileName.Split('.');
                splitedName[0] = splitedName[0] + SCRIPT_FILE_EXTENSION;
                fileName = string.Join(".", splitedName);
            }

            string projectItemNewPath = Path.Combine(projectItemTargetParentDir, fileName);
            this.LogInformation($"Updating file name to : '{projectItemNewPath}'");
            return projectItemNewPath;
        }

        /// <summary>
        /// Finds every Folder node whose first SolutionItemType descendant contains
        /// CITRIX_CONTEXT_NAMESPACE. For each, it creates a folder named by the node's Include
        /// attribute and, inside it, a file of that name with CITRIX_EXTENSION. Nodes without
        /// Include are skipped. A failed create is logged and the loop goes on.
        /// </summary>
        private bool CreateCitrixFile(string projectFile)
        {
            var isCreated = true;
            var citrixNodes = mRaltaRixProjectParser.GetProjectFileXmlNode(projectFile).Descendants().Where(n =>
                n.Name.LocalName == "Folder" &&
                (n.Descendants().FirstOrDefault(f => f.Name.LocalName == "SolutionItemType")?.Value
                     .Contains(DesignCompXmlConsts.CITRIX_CONTEXT_NAMESPACE) ?? false)).ToArray();

            foreach (var citrixNode in citrixNodes)
            {
                var citrixFileName = citrixNode.Attribute("Include")?.Value;
                if (!string.IsNullOrEmpty(citrixFileName))
                {
                    var citrixFileDirPath = Path.Combine(ProjectDirectory, citrixFileName);
                    CreateDirectory(citrixFileDirPath);

                    var citrixFilePath = Path.Combine(citrixFileDirPath, $"{citrixFileName}{CITRIX_EXTENSION}");
                    if (!mFileService.CreateFile(citrixFilePath, true))
                    {
                        this.LogError($"Failed to create file: '{citrixFilePath}'");
                        isCreated = false;
                    }
                }
            }

            return isCreated;
        }

        /// <summary>
        /// Copies the legacy project id into the new project file's JSON, only for the main
        /// project. It returns false when the id node is missing or for referenced projects. In the
        /// referenced case the out parameter still carries the id that was read, so ProjectFileInfo
        /// records it. The file is rewritten with indented JSON.
        /// </summary>
        private bool UpdateProjectId(string projectFile, out string projectId)
        {
            projectId = mRaltaRixProjectParser.GetNodeValue(projectFile, DesignCompXmlConsts.ID_ATTRIBUTE);

            // Project id might not exist on older versions of project file
            if (string.IsNullOrEmpty(projectId))
            {
                return false;
            }

            // Update project id for only main project and not for its referenced projects.
            if (!projectFile.Equals(mMainProjectFile, StringComparison.OrdinalIgnoreCase))
            {
                return false;
            }
            JObject jObjectFile = mRaltaRixProjectParser.GetProjectFileJsonNode(NewProjectFile);
            if (jObjectFile != null)
            {
                jObjectFile[DesignCompXmlConsts.ID_ATTRIBUTE] = projectId;
                mFileService.WriteAllText(NewProjectFile, JsonConvert.SerializeObject(jObjectFile, Formatting.Indented));
                this.LogInformation($"Updating project id - '{projectId}' inside {NewProjectFile} file.");
                return true;
            }
            this.LogError($"Error while updating project id inside {NewProjectFile} file.");
            return false;
        }

        /// <summary>
        /// Turns each .res Content item into a new resource file next to the component it depends
        /// on. An item is used only when it has a DependentUpon child and its Include path contains
        /// that name without its extension. For example, a DependentUpon of "Main.os" gives
        /// rootProjectItemTargetDir/Main/Main.pApplication.Screenshots.pResources. Failures set
        /// status to false but don't stop later resources.
        /// </summary>
        private bool CopyScreenshotsData(string projectFile, string legacyProjectDirectory, string rootProjectItemTargetDir)
        {
            var status = true;

            var projectFileXml = mRaltaRixProjectParser.GetProjectFileXmlNode(projectFile);
            var resourceFileProjectNodes = projectFileXml.Descendants().Where(n => n.Name.LocalName == "Content" &&
                                                                                     (n.Attribute("Include")?.Value != null) &&
                                                                                     n.Attribute("Include").Value
                                                                                     .EndsWith(RES_EXTENTION, StringComparison.OrdinalIgnoreCase));
            if (!resourceFileProjectNodes.Any())
            {
                return status;
            }

            foreach (var resourceFileNode in resourceFileProjectNodes)
            {
                var resourceFileRelativePath = resourceFileNode.Attribute("Include")?.Value;
                var dependentUpon = resourceFileNode.Descendants().FirstOrDefault(f => f.Name.LocalName == "DependentUpon")?.Value;

                if (string.IsNullOrEmpty(dependentUpon) || string.IsNullOrEmpty(resourceFileRelativePath))
                {
                    continue;
                }
                var resourceDir = Path.ChangeExtension(dependentUpon, null);

                //Found the matching resource file passed as parameter.
                if (resourceFileRelativePath.IndexOf(resourceDir, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    var legacyResourcePath = Path.Combine(legacyProjectDirectory, resourceFileRelativePath);
                    var projectResourceTargetParentDir = Path.Combine(rootProjectItemTargetDir, resourceDir);
                    var newResourceFileName = mFileService.GetFileNameWithoutExtension(dependentUpon) + ".pApplication.Screenshots.pResources";
                    var newProjectResourceTargetFilePath = Path.Combine(projectResourceTargetParentDir, newResourceFileName);

                    CreateDirectory(projectResourceTargetParentDir);

                    // Create copy of Resource file in new location
                    if (!mFileService.CreateFile(newProjectResourceTargetFilePath, true))
                    {
                        this.LogError($"Failed to create resource file: '{newProjectResourceTargetFilePath}'");

                        // Let it continue, instead of returning result as no data is overwritten at this point.
                        status = false;
                        continue;
                    }

                    // A fresh resource manager is taken from the container for each resource file,
                    // and the finally block disposes it. It is disposed even when the loop
                    // continues early.
                    var resourceManagerService = mDIProvider.GetInstance<IUpgradeBinaryResourceManagerService>();
                    try
                    {
                        // Load resource file from legacy location, and retrieve its control names
                        resourceManagerService.Initialize(legacyResourcePath);
                        var controlNames = resourceManagerService.GetControlNames();

                        // With no control names, the empty target file created above is left as is
                        // and nothing is saved to it.
                        if (controlNames == null || !controlNames.Any())
                        {
                            continue;
                        }

                        this.LogInformation($"Number of resources to be added in resource file : '{controlNames.Count()}'.");

                        // Add each control data into the existing resource
                        foreach (var controlName in controlNames)
                        {
                            this.LogInformation($"Adding Screenshots for resource name : '{controlName}' to resource file : '{newResourceFileName}'.");

                            if (!resourceManagerService.Add(controlName))
                            {
                                this.LogError($"Failed to add Screenshots for resource name : '{controlName}' to resource file : '{newProjectResourceTargetFilePath}'");

                                //Let it continue, we need to copy rest of the resources, log failure and return no success as transformation of this resource is not complete.
                                status = false;
                                continue;
                            }
                        }

                        // Save modified contents into the newly created resource file
                        if (!resourceManagerService.SaveResources(newProjectResourceTargetFilePath))
                        {
                            this.LogError($"Failed to save modified contents to resource file: '{newProjectResourceTargetFilePath}'");

                            // Continue if this fails, return no success as transformation of this resource is not complete.
                            status = false;
                        }
                    }
                    finally
                    {
                        (resourceManagerService as IDisposable)?.Dispose();
                    }
                    this.LogInformation($"Created resource file : '{newProjectResourceTargetFilePath}'.");
                }
            }
            return status;
        }

        /// <summary>
        /// Copies one project's items and returns false if any item fails. .res items are skipped
        /// because CopyScreenshotsData handles them. Items whose path appears in the
        /// DeploymentFiles node are skipped because CopyMiscellaneousFiles handles them. Other
        /// files keep their relative location, except scripts and UI connector or extension
        /// folders, which are moved. .os component files get a type-based extension and a unique
        /// name. A duplicate component id sets the ref flag and returns at once, so CopyFiles can
        /// abort.
        /// </summary>
        private bool CopyLegacyProjFiles(
            string projectFile,
            IEnumerable<string> projectItemRelativePaths,
            string legacyProjectDirectory,
            string rootProjectItemTargetDir,
            ref bool isDuplicateCompIdPresent)
        {
            bool status = true;
            var deploymentFile = mRaltaRixProjectParser.GetNodeValue(projectFile, "DeploymentFiles");

            foreach (var relativeProjItemPath in projectItemRelativePaths)
            {
                if (mFileService.GetFileExtension(relativeProjItemPath) == RES_EXTENTION)
                {
                    continue;
                }

                // The match is a case-insensitive substring test against the whole DeploymentFiles
                // value, so a path contained in any listed entry is skipped.
                if (!string.IsNullOrEmpty(deploymentFile) && deploymentFile.Contains(relativeProjItemPath, StringComparison.OrdinalIgnoreCase))
                {
                    // Do not copy deployment(xml that declares the control being deployed, along with a reference to the _os file) files into _app files
                    continue;
                }
                var legacyProjItemPath = Path.Combine(legacyProjectDirectory, relativeProjItemPath);
                this.LogDebug($"Started Copying legacy file : '{legacyProjItemPath}'");

                if (!mFileService.FileExists(legacyProjItemPath))
                {
                    this.LogError($"Could not find project item file: '{legacyProjItemPath}'");
                    status = false;
                    continue;
                }

                //Not _os file type.
                if (mFileService.GetFileExtension(relativeProjItemPath) != LEGACY_FILE_EXTENSION)
                {
                    var projectItemRootDirPath = Path.GetDirectoryName(Path.Combine(rootProjectItemTargetDir, relativeProjItemPath));
                    var newProjectItemTargetRelativePath = Path.Combine(projectItemRootDirPath, Path.GetFileName(relativeProjItemPath));
                    var contents = mFileService.ReadAllText(legacyProjItemPath);

                    if (contents != null && contents.Contains(SCRIPT_NAMESPACE))
                    {
                        var projectItemParentNode = mRaltaRixProjectParser.GetNodeValue(projectFile, DesignCompXmlConsts.NAME_ATTRIBUTE);
                        var legacyFileName = Path.GetFileNameWithoutExtension(legacyProjItemPath);
                        var filename = projectItemParentNode + "." + legacyFileName + SCRIPT_FILE_EXTENSION;
                        newProjectItemTargetRelativePath = Path.Combine(ProjectDirectory, filename);
                        var namespaceScriptID = Regex.Match(contents, SCRIPT_NAMESPACE + SCRIPT_ID_REGEX).Value;
                        var scriptID = Regex.Match(namespaceScriptID, SCRIPT_ID_REGEX).Value;
                        mScriptFileInformationService.UpdateScriptFileInfo(filename, scriptID);
                    }

                    // The parent folder name is matched case-insensitively as a substring. When
                    // both checks below match, the Extensions location wins because it is assigned
                    // last.
                    if (Directory.GetParent(relativeProjItemPath).Name.ToLower().Contains(UI_CONNECTOR_DIRECTORY_NAME.ToLower()))
                    {
                        newProjectItemTargetRelativePath = UpdateDirectoryLocation(relativeProjItemPath, UI_CONNECTOR_DIRECTORY_NAME);
                    }

                    if (Directory.GetParent(relativeProjItemPath).Name.ToLower().Contains(EXTENSIONS_DIRECTORY_NAME.ToLower()))
                    {
                        newProjectItemTargetRelativePath = UpdateDirectoryLocation(relativeProjItemPath, EXTENSIONS_DIRECTORY_NAME);
                    }
                    if (!CreateDirectory(mDirectoryService.GetParentDirectory(newProjectItemTargetRelativePath)))
                    {
                        status = false;
                    }
                    else
                    {
                        status &= CopyToTargetLocation(legacyProjItemPath, newProjectItemTargetRelativePath);
                    }
                }
                else
                {
                    // The duplicate-id check runs before anything else for this item, so a
                    // duplicate stops the copy before this file is copied.
                    if (!ValidateDuplicateDesignCompId(legacyProjItemPath))
                    {
                        isDuplicateCompIdPresent = true;
                        return false;
                    }

                    /****_os file type****/

                    // Determine the type
                    var type = mComponentInfoReader.GetTypeName(legacyProjItemPath);

                    // Fetch the extension
                    if (!mExtensionResolver.TryGetExtension(type, out var extension, out bool isDirectoryExtension))
                    {
                        this.LogError($"Could not resolve file extension for type: '{type}'");
                        status = false;
                    }
                    else
                    {
                        var file = Path.GetFileNameWithoutExtension(relativeProjItemPath);
                        var projectItemRootDirPath = Path.GetDirectoryName(Path.Combine(rootProjectItemTargetDir, relativeProjItemPath));

                        // Types whose extension is a directory extension get their own folder
                        // named after the file.
                        if (isDirectoryExtension)
                        {
                            projectItemRootDirPath = Path.Combine(projectItemRootDirPath, file);
                        }

                        // Resolve file name from component
                        var fileNameFromAttribute = RenameFile(legacyProjItemPath, file);

                        // Rename the directory for the application
                        if (extension == UpgradeConsts.TORROVIO_APPLICATION_EXTENSION && !fileNameFromAttribute.Equals(file))
                        {
                            var parentDirectory = mDirectoryService.GetParentDirectory(projectItemRootDirPath);
                            projectItemRootDirPath = Path.Combine(parentDirectory, fileNameFromAttribute);
                        }

                        if (!CreateDirectory(projectItemRootDirPath))
                        {
                            status = false;
                            continue;
                        }

                        var projItemTargetRelativePath = Path.Combine(projectItemRootDirPath, fileNameFromAttribute + extension);
                        var isCopied = CopyToTargetLocation(legacyProjItemPath, projItemTargetRelativePath);
                        // The renamed XML is written only over a successful copy. The entry is
                        // removed either way, so stale content can't reach a later file.
                        if (isCopied && mUpdatedDesignCompContents.TryGetValue(legacyProjItemPath, out var renamedContent))
                        {
                            mPersistenceService.Save(projItemTargetRelativePath, renamedContent);
                        }
                        mUpdatedDesignCompContents.Remove(legacyProjItemPath);
                        status &= isCopied;
                    }
                }
            }
            return status;
        }

        /// <summary>
        /// Records each non-blank component id with its file. A repeated id logs both files and
        /// returns false. Files whose id is blank are never compared. Ids are compared with the
        /// dictionary's default, case-sensitive, comparer.
        /// </summary>
        private bool ValidateDuplicateDesignCompId(string legacyProjectItemPath)
        {
            ComponentIdentity objComponentIdentity = mDesignComponentHelperService.GetFileComponentId(legacyProjectItemPath);
            if (!string.IsNullOrWhiteSpace(objComponentIdentity.ToString()))
            {
                string objeComponentId = objComponentIdentity.ToString();
                if (mDesignComponentIds.ContainsKey(objeComponentId))
                {
                    this.LogError($"Files have same component Id : '{objeComponentId}', \n File1 : '{mDesignComponentIds[objeComponentId]}' \n File2 : '{legacyProjectItemPath}'.");
                    return false;
                }

                mDesignComponentIds.Add(objeComponentId, legacyProjectItemPath);
            }
            return true;
        }

        /// <summary>
        /// Copies the messages resource file by name into the project's target root. A project
        /// without one counts as success, and a listed but missing file counts as failure.
        /// </summary>
        private bool CopyMessageManifestFile(string projectFile, string legacyProjectDirectory, string rootProjectItemTargetDir)
        {
            var messageResourcePath = mRaltaRixProjectParser.GetMessagesResourcePath(projectFile);

            if (string.IsNullOrEmpty(messageResourcePath))
            {
                return true;
            }

            var legacyMessageResourcePath = Path.Combine(legacyProjectDirectory, messageResourcePath);
            this.LogDebug($"Started Copying legacy file : '{legacyMessageResourcePath}'");

            if (!mFileService.FileExists(legacyMessageResourcePath))
            {
                this.LogError($"Could not find project item file: '{legacyMessageResourcePath}'");
                return false;
            }

            var targetRelativePath = Path.Combine(rootProjectItemTargetDir, Path.GetFileName(messageResourcePath));
            return CopyToTargetLocation(legacyMessageResourcePath, targetRelativePath);
        }

        /// <summary>
        /// Copies every file listed in the main project's DeploymentFiles node, separated by ';',
        /// into "Miscellaneous Files". Relative entries are resolved against the legacy project
        /// folder and normalized. Each failure clears status, but the remaining files are still
        /// tried.
        /// </summary>
        private bool CopyMiscellaneousFiles(string projectFile, string legacyProjectDirectory)
        {
            // Copy the files against the main project only, not for reference, secondary or test projects
            if (!projectFile.Equals(mMainProjectFile, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            bool status = true;
            var deploymentFile = mRaltaRixProjectParser.GetNodeValue(projectFile, "DeploymentFiles");

            if (string.IsNullOrWhiteSpace(deploymentFile))
            {
                return status;
            }

            var files = deploymentFile.Split(';');
            foreach (var file in files)
            {
                var filePath = ExpandableFilePath.ConvertFromFolderTypePath(file);

                if (!Path.IsPathRooted(filePath))
                {
                    filePath = Path.Combine(legacyProjectDirectory, filePath);
                    filePath = Path.GetFullPath(filePath);
                }
                status &= CopyMiscellaneousFile(filePath);
            }
            return status;
        }

        /// <summary>
        /// Copies into one flat folder. When a file of the same name is already there, it is left
        /// as is and counted as success, so the first of two same-named deployment files wins.
        /// </summary>
        private bool CopyMiscellaneousFile(string filePath)
        {
            if (!mFileService.FileExists(filePath))
            {
                this.LogError($"Deployment file not found : '{filePath}'");
                return false;
            }

            var miscFilesDir = Path.Combine(ProjectDirectory, "Miscellaneous Files");
            CreateDirectory(miscFilesDir);
            var targetFilePath = Path.Combine(miscFilesDir, Path.GetFileName(filePath));
            if (mFileService.FileExists(targetFilePath))
            {
                this.LogWarning($"File already exists: '{targetFilePath}'");
                return true;
            }

            return CopyToTargetLocation(filePath, targetFilePath);
        }

        /// <summary>
        /// An existing folder counts as success. Only a failed create is logged and returns false.
        /// </summary>
        private bool CreateDirectory(string directory)
        {
            if (!mDirectoryService.DirectoryExists(directory) && !mDirectoryService.CreateDirectory(directory))
            {
                this.LogError($"Failed to create target directory: '{directory}'");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Lazily walks project references depth-first, yielding each reference before its own
        /// references, so duplicates can appear and Run removes them. With assets enabled,
        /// ImportAssets decides instead whether a reference and its subtree are yielded or replaced
        /// by a downloaded asset.
        /// </summary>
        private IEnumerable<string> GetProjectFiles(IEnumerable<string> projectReferences)
        {
            if (projectReferences == null)
            {
                yield break;
            }

            foreach (var projectReference in projectReferences)
            {
                if (Options.UseAssets)
                {
                    foreach (var projectFile in ImportAssets(projectReference))
                    {
                        yield return projectFile;
                    }
                    continue;
                }

                yield return projectReference;

                // Recursive call to get project file for referenced projects.
                foreach (var projectFile in GetProjectFiles(mSolutionParser.GetProjectReferences(SolutionFile, projectReference)))
                {
                    yield return projectFile;
                }
            }
        }

        /// <summary>
        /// Builds the list eagerly. CopyFiles enumerates the result several times, and a lazy query
        /// would call UpdateProjectId, which rewrites the new project file, on every pass.
        /// </summary>
        private IEnumerable<ProjectFileInfo> GetProjectFileInfos(IEnumerable<string> projectFiles)
        {
            List<ProjectFileInfo> projectFileInfos = [];
            foreach (var projectFile in projectFiles)
            {
                var isProjectIdUpdated = UpdateProjectId(projectFile, out string projectId);
                var info = new ProjectFileInfo
                {
                    Path = projectFile,
                    ProjectId = projectId,
                    ProjectIdUpdated = isProjectIdUpdated
                };

                projectFileInfos.Add(info);
            }

            return projectFileInfos;
        }
        /// <summary>
        /// Tries to replace a referenced project with a downloaded asset. Assets whose PackageId
        /// occurs case-insensitively in the project's id node match, and the one with the highest
        /// PackageVersion is taken. Without a match, an optional resolver may choose one by project
        /// name. If nothing is chosen, or the download fails, the project and its references are
        /// yielded as usual. A successful download yields nothing, so the project isn't copied.
        /// </summary>
        private IEnumerable<string> ImportAssets(string projectFile)
        {
            if (string.IsNullOrWhiteSpace(projectFile))
            {
                yield break;
            }

            var downloader = mAssetDownloadFactory.CreateDownloadService(true);

            // When no downloader exists, or the asset list can't be fetched, the iterator ends
            // without yielding, so this reference and its subtree are left out of the copy.
            if (downloader == null)
            {
                this.LogDebug("Asked to import assets but no Asset download service available");
                yield break;
            }
            // Only this single fixed version is requested from the download service.
            var versions = new[] { "25.1" };

            if (!downloader.GetAssets(versions, out var assets, out var errorMessage))
            {
                this.LogError($"Failed to get assets: '{errorMessage}'");
                yield break;
            }

            var assetDirectory = Path.Combine(ProjectDirectory, "Assets");
            var projectId = mRaltaRixProjectParser.GetNodeValue(projectFile, DesignCompXmlConsts.ID_ATTRIBUTE);
            var asset = assets.Where(a => projectId.IndexOf(a.PackageId, StringComparison.OrdinalIgnoreCase) >= 0)
                              .OrderByDescending(a => a.PackageVersion)
                              .FirstOrDefault();

            if (asset == null)
            {
                this.LogInformation($"Project id - '{projectId}' is not getting matched with any of asset package id.");
                var assetResolver = mDIProvider.TryGetInstance<IAssetSelectionResolver>();
                if (assetResolver == null)
                {
                    yield return projectFile;
                    foreach (var pf in GetProjectFiles(mSolutionParser.GetProjectReferences(SolutionFile, projectFile)))
                    {
                        yield return pf;
                    }
                    yield break;
                }

                asset = assetResolver.Resolve(Path.GetFileNameWithoutExtension(projectFile));

                if (asset == null)
                {
                    yield return projectFile;
                    foreach (var pf in GetProjectFiles(mSolutionParser.GetProjectReferences(SolutionFile, projectFile)))
                    {
                        yield return pf;
                    }
                    yield break;
                }

                this.LogInformation($"User selected asset package id -'{asset.PackageId}' for project id -'{projectId}'.");
            }
            else
            {
                this.LogInformation($"Project id - '{projectId}' is getting matched with asset package id -'{asset.PackageId}'.");
            }

            CreateDirectory(assetDirectory);

            var assetSavePath = Path.Combine(assetDirectory, asset.PackageName + DeploymentConsts.ASSET_EXTENSION);
            if (downloader.DownloadAsset(asset.PackageId, asset.PackageVersion, asset.PackageName, assetSavePath,
                    KnownFileType.Asset.GetEnumDescription(), out errorMessage))
            {
                this.LogDebug($"Downloaded asset.  Name: {asset.PackageName} ID: {asset.PackageId} " +
                    $"Version: '{asset.PackageVersion}'");
            }
            else
            {
                this.LogError($"Failed to download asset.  Name: {asset.PackageName} ID: {asset.PackageId} " +
                    $"Version: '{asset.PackageVersion}' Error: '{errorMessage}'");

                // A partly written asset file is deleted so a failed download leaves nothing in
                // the Assets folder.
                if (mFileService.FileExists(assetSavePath))
                {
                    mFileService.DeleteFile(assetSavePath);
                }

                yield return projectFile;
                foreach (var pf in GetProjectFiles(mSolutionParser.GetProjectReferences(SolutionFile, projectFile)))
                {
                    yield return pf;
                }
            }
        }

        /// <summary>
        /// Validates the product version of every project before copying any item, so an old
        /// project aborts the whole run with nothing copied. Each project then runs the helpers in
        /// a fixed order. A duplicate component id aborts at once. Other failures only make the
        /// final result Error. The finally block clears the shared name, id, content and cleanup
        /// state even on abort.
        /// </summary>
        private StepResult CopyFiles(IEnumerable<string> projectFiles)
        {
            var projectFileInfos = GetProjectFileInfos(projectFiles);
            bool status = true;

            if (!Options.DisableProductVersionCheck)
            {
                foreach (var projectFileInfo in projectFileInfos)
                {
                    var productVersionString = GetProductVersion(projectFileInfo.Path);
                    // The value is parsed with the invariant culture, and anything unparsable
                    // becomes 0. For example, "19.0" gives 19.0, which is below 19.1 and aborts,
                    // "19.1" passes, and an empty value gives 0 and aborts.
                    double productVersion = double.TryParse(productVersionString, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var result) ? result : 0;

                    if (productVersion < PRODUCT_VERSION)
                    {
                        this.LogError($"Failed to process Copy File Step, Invalid Product Version '{productVersion}' - '{productVersionString}' in {projectFileInfo.Path}");
                        return StepResult.ErrorAbort;
                    }
                }
            }

            try
            {
                foreach (var projectFileInfo in projectFileInfos)
                {
                    this.LogInformation($"Started copying project items for project file : '{projectFileInfo.Path}'");

                    var projectItemPaths = mRaltaRixProjectParser.GetProjectItemPaths(projectFileInfo.Path);
                    var rootProjectItemTargetDir = string.Empty;

                    //Create sub directory with project name if more than one project is there.
                    if (projectFileInfos.Count() == 1)
                    {
                        rootProjectItemTargetDir = ProjectDirectory;
                    }
                    else
                    {
                        rootProjectItemTargetDir = Path.Combine(ProjectDirectory, Path.GetFileNameWithoutExtension(projectFileInfo.Path));

                        if (!CreateDirectory(rootProjectItemTargetDir))
                        {
                            status = false;
                            continue;
                        }
                    }
                    var legacyProjectDirectory = Path.GetDirectoryName(projectFileInfo.Path);
                    var isDuplicateCompIdPresent = false;

                    status &= CopyLegacyProjFiles(projectFileInfo.Path, projectItemPaths, legacyProjectDirectory, rootProjectItemTargetDir, ref isDuplicateCompIdPresent);
                    // Abort only for a duplicate id. The ref flag is set only on that path, and
                    // that path also returns false.
                    if (isDuplicateCompIdPresent && !status)
                    {
                        return StepResult.ErrorAbort;
                    }
                    status &= CopyInteractionFrameworkFile(projectFileInfo.Path, legacyProjectDirectory);
                    status &= CopyXrayFiles(legacyProjectDirectory);
                    status &= CopyMiscellaneousFiles(projectFileInfo.Path, legacyProjectDirectory);
                    status &= CreateCitrixFile(projectFileInfo.Path);
                    status &= CopyScreenshotsData(projectFileInfo.Path, legacyProjectDirectory, rootProjectItemTargetDir);
                    status &= CopyMessageManifestFile(projectFileInfo.Path, legacyProjectDirectory, rootProjectItemTargetDir);
                }
            }
            finally
            {
                mDesignCompFileNames.Clear();
                mDesignComponentIds.Clear();
                mUpdatedDesignCompContents.Clear();
                mIsXrayTargetCleaned = false;
            }

            if (!status)
            {
                return StepResult.Error;
            }

            return StepResult.Success;
        }
        /// <summary>
        /// Loads the "Shell" configuration, expands environment variables in AssetPath, makes it
        /// absolute, and creates the folder when it is missing. It fails only when the
        /// configuration can't be loaded or has no asset path.
        /// </summary>
        private bool EnsureAssetFolderExists()
        {
            ShellConfigModel shellConfig;
            if (!mConfigurationService.Load("Shell", out shellConfig))
            {
                this.LogError($"Failed to load TorrovioStudioConfig.");
                return false;
            }

            if (string.IsNullOrEmpty(shellConfig.AssetPath))
            {
                this.LogError($"Asset path not found in TorrovioStudioConfig.");
                return false;
            }

            var assetPath = Path.GetFullPath(Environment.ExpandEnvironmentVariables(shellConfig.AssetPath));

            if (!mDirectoryService.DirectoryExists(assetPath))
            {
                mDirectoryService.CreateDirectory(assetPath);
            }
            return true;
        }
    }
}
