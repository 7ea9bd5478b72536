/*
 * Decides whether a proposed file, asset or directory name may be used in the open workspace. It
 * returns false with a user-facing message on a clash and throws on null or empty arguments. The
 * file and asset entry points only work out whether the name belongs to a root container file and
 * whether an existing file is being renamed, then share one internal check. That check compares
 * the name without its extension, ignoring case, against root assets, against indexed files in an
 * overlapping naming scope, and, for scoped containers, against member and sibling component
 * names.
 */
namespace Torrovio.Studio.Plugin.Imports
{
    using Torrovio.Core.ComponentServices;
    using Torrovio.Core.Shared;
    using Torrovio.Design.Services;
    using Torrovio.RaltaRix;
    using Torrovio.RaltaRix.Design;
    using global::RaltaRix.Design;
    using global::RaltaRix.Utils.Extensions;
    using Torrovio.Shared;
    using Torrovio.Studio.Exports;
    using Torrovio.Studio.Shared;
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Reflection;

    [Service(typeof(IFileNameValidationService), ServiceType.Composite, SupportedContainers.WinForms | SupportedContainers.Web)]
    public class FileNameValidationService : IFileNameValidationService
    {
        private const string PROJECT_NOT_OPEN_ERROR = "Project is not open, cannot validate name.";

        private readonly IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IWorkspaceContainerService mWorkspaceContainerService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IDirectoryService mDirectoryService;
        private readonly IInterfaceMemberNameValidator mInterfaceMemberNameValidator;
        private readonly IAssetManager mAssetManager;
        private readonly ICapabilitiesService mCapabilitiesService;

        public FileNameValidationService(
            IWorkspaceIndexService workspaceIndexService,
            IWorkspaceContainerService workspaceContainerService,
            IComponentInfoService componentInfoService,
            IDirectoryService directoryService,
            IInterfaceMemberNameValidator interfaceMemberNameValidator,
            IAssetManager assetManager,
            ICapabilitiesService capabilitiesService)
        {
            this.mWorkspaceIndexService = workspaceIndexService;
            this.mWorkspaceContainerService = workspaceContainerService;
            this.mComponentInfoService = componentInfoService;
            this.mDirectoryService = directoryService;
            this.mInterfaceMemberNameValidator = interfaceMemberNameValidator;
            this.mAssetManager = assetManager;
            this.mCapabilitiesService = capabilitiesService;
        }

        /// <summary>
        /// Validates a name for a file that does not exist yet; with no fileId, a root container
        /// file takes the new-container path in the shared check.
        /// </summary>
        public bool IsValidFileName(string fileName, string directory, out string errorMessage)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            if (string.IsNullOrEmpty(directory))
            {
                throw new ArgumentNullException("directory");
            }

            if (!this.mWorkspaceIndexService.IsOpen())
            {
                errorMessage = PROJECT_NOT_OPEN_ERROR;
                return false;
            }

            // With no index entry yet, root-container status is judged from the name alone.
            var isRootContainerFile = this.mCapabilitiesService.IsContainerFile(fileName);
            return this.InternalIsValidFileName(fileName, directory, isRootContainerFile, null, out errorMessage);
        }

        /// <summary>
        /// Validates a new name for the existing file fileId, so that file's own index entry never
        /// counts as a clash.
        /// </summary>
        public bool IsValidFileName(string fileName, string directory, string fileId, out string errorMessage)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            if (string.IsNullOrEmpty(directory))
            {
                throw new ArgumentNullException("directory");
            }

            if (string.IsNullOrEmpty(fileId))
            {
                throw new ArgumentNullException("fileId");
            }

            if (!this.mWorkspaceIndexService.IsOpen())
            {
                errorMessage = PROJECT_NOT_OPEN_ERROR;
                return false;
            }

            var existingFile = this.mWorkspaceIndexService.GetFileById(fileId);
            var existingRootContainerFile = this.mWorkspaceContainerService.GetContainerFile(fileId);
            // The file counts as a root container only when the container owning fileId is the
            // file itself; a child file inside a container gives false.
            var isRootContainerFile = existingRootContainerFile != null && existingFile.Id == existingRootContainerFile.Id;

            return this.InternalIsValidFileName(fileName, directory, isRootContainerFile, fileId, out errorMessage);
        }

        /// <summary>
        /// Asset names are checked in the assets folder as new root container files, so the scoped
        /// member checks never run. The root-asset comparison applies only when no container is
        /// registered at that folder.
        /// </summary>
        public bool IsValidAssetName(string assetName, out string errorMessage)
        {
            if (string.IsNullOrEmpty(assetName))
            {
                throw new ArgumentNullException("assetName");
            }

            var projPath = this.mAssetManager.GetAssetsFolder();

            return this.InternalIsValidFileName(assetName, projPath, true, null, out errorMessage);
        }

        public bool IsValidDirectoryName(string name, string baseDirectory, out string errorMessage)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new ArgumentNullException("name");
            }

            if (string.IsNullOrEmpty(baseDirectory))
            {
                throw new ArgumentNullException("baseDirectory");
            }

            // The new directory is a sibling of baseDirectory, not a child: baseDirectory "P/Src"
            // with name "Out" is checked as "P/Out". Only that directory's existence is tested.
            var newDirectoryPath = Path.Combine(Path.GetDirectoryName(baseDirectory), name);
            if (this.mDirectoryService.DirectoryExists(newDirectoryPath))
            {
                errorMessage = "Directory named '" + name + "' already exists.";
                return false;
            }

            errorMessage = null;
            return true;
        }

        /// <summary>
        /// Returns true, which the caller reports as a clash, when compareFile, already known to
        /// share the base name, lies in the same naming scope. The caller passes its
        /// parentContainerFileId as containerId and its containerId as parentContainerId. So
        /// containerId here is the container of the target directory, or the renamed root container
        /// itself, and parentContainerId is the container one level up. The same pair is rebuilt
        /// for compareFile from its path and matched branch by branch below.
        /// </summary>
        private bool IsInSameNamingScope(bool isRootContainerFile, string containerId, string parentContainerId, FileInformation compareFile, bool isNewRootContainerFile)
        {
            // Project asset items never clash here; root assets are compared separately by the
            // caller.
            if (this.mAssetManager.IsProjectAssetItem(compareFile.Path))
            {
                return false;
            }

            var compareContainerFileId = this.mWorkspaceContainerService.GetContainerFileByPath(compareFile.Path)?.Id;
            var isRootContainerCompareFile = compareContainerFileId != null && compareFile.Id == compareContainerFileId;
            // The parent-container lookup goes two levels up for a root container and one level up
            // otherwise: for "P/A/B/x.dp" that is "P/A" or "P/A/B".
            var compareFileDirectory = Path.GetDirectoryName(isRootContainerCompareFile ? Path.GetDirectoryName(compareFile.Path) : compareFile.Path);
            var parentContainerCompareFile = this.mWorkspaceContainerService.GetContainerFileByPath(compareFileDirectory);
            // Null when no container is registered there, and two null ids compare equal in the
            // branches below.
            string parentContainerCompareFileId = parentContainerCompareFile?.Id;

            ////There are 2 scenarios where file names need to unique e.g
            ////Child file of a container type
            ////File in a container directory

            if (isRootContainerFile && isRootContainerCompareFile)
            {
                // We are adding a child container to a new and/or existing container or replacing an existing child container
                // in which case we can have file with same name in same container type
                // but we cannot add a new child container in a container that has other child containers
                if (isNewRootContainerFile)
                {
                    // we are adding a new child container item under an existing root container or another child container
                    return parentContainerId == parentContainerCompareFileId || parentContainerId == compareContainerFileId;
                }

                // we are replacing a child container item in this case we need to ensure we can have a child container with same name if we are not moving to another container/root container dir
                return parentContainerId == parentContainerCompareFileId
                    || parentContainerId == compareContainerFileId
                    || parentContainerCompareFileId == containerId;
            }
            else if (!isNewRootContainerFile && containerId == compareContainerFileId)
            {
                // we are adding or replacing a file under an existing child container and hence each file under a child container needs to be unique
                // so checking the container id of compare file for its uniqueness.
                return true;
            }
            else if (
                        (isRootContainerFile && parentContainerId == compareContainerFileId)
                        || (isRootContainerCompareFile && parentContainerCompareFileId == containerId))
            {
                // in case of file that had nested container e.g DP file with category, the DP file and related category are 2 entries with reverse entry in container json. In case of index file that means
                // index.dp and folder Dp has same name which is allowed(it can have multiple category of same name as index.dp too)
                return true;
            }

            return false;
        }

        /// <summary>
        /// Works out which container holds the name and which holds its parent directory. It then
        /// runs up to three checks, stopping at the first failure: root assets, same-named indexed
        /// files, and scoped-container member and sibling names. fileId is null for a new name and
        /// identifies the file being renamed otherwise.
        /// </summary>
        private bool InternalIsValidFileName(string fileName, string directory, bool isRootContainerFile, string fileId, out string errorMessage)
        {
            string parentContainerFileId = null;
            string parentDirectory;
            bool isNewRootContainerFile = false;

            // A new root container has no id yet, and its parent is directory itself. An existing
            // root container uses its own id and looks one level up. Any other file takes the
            // container registered at directory and looks one level up.
            if (isRootContainerFile)
            {
                if (string.IsNullOrEmpty(fileId))
                {
                    isNewRootContainerFile = true;
                    parentDirectory = directory;
                }
                else
                {
                    parentContainerFileId = fileId;
                    parentDirectory = Path.GetDirectoryName(directory);
                }
            }
            else
            {
                // else we get the direcotry and get the parent folder name from container info
                var parentContainerFile = this.mWorkspaceContainerService.GetContainerFileByPath(directory);
                parentContainerFileId = parentContainerFile?.Id;
                parentDirectory = Path.GetDirectoryName(directory);
            }

            var containerInfo = this.mWorkspaceContainerService.GetContainerFileByPath(parentDirectory);
            var containerId = containerInfo?.Id;
            // Comparisons use the name without extension, so "Main.dp" and "main.xml" both count
            // as "main".
            var baseFileName = Path.GetFileNameWithoutExtension(fileName);

            // We need to ensure that if we are adding root level file or any directory that it does not conflict with any of root assets also.
            var isFileOrFolderInRootLevel = containerId == null && parentContainerFileId == null | isRootContainerFile;
            // By C# precedence this reads containerId == null && (parentContainerFileId == null |
            // isRootContainerFile). Root asset names are compared only when no container sits at
            // the parent directory and either none sits at directory or the file is a root
            // container.
            if (isFileOrFolderInRootLevel && this.mAssetManager.GetAllRootAssets().Any(assetPath => Path.GetFileNameWithoutExtension(assetPath)
                                                                                    .EqualsIgnoreCase(baseFileName)))
            {
                errorMessage = "File named '" + baseFileName + "' already exists.";
                return false;
            }

            // Every indexed file with the same base name, case ignored, is a candidate; the scope
            // test decides whether it actually clashes.
            foreach (var item in this.mWorkspaceIndexService.GetAllFiles().Where(i => baseFileName.Equals(Path.GetFileNameWithoutExtension(i.Path), StringComparison.OrdinalIgnoreCase)))
            {
                // Skips the file being renamed, so keeping its current name passes.
                if (item.Id == fileId)
                {
                    continue;
                }

                if (this.IsInSameNamingScope(isRootContainerFile, parentContainerFileId, containerId, item, isNewRootContainerFile))
                {
                    errorMessage = "File named '" + baseFileName + "' already exists.";
                    return false;
                }
            }

            // Runs only for existing root containers and for files whose directory maps to a
            // container; new root containers and asset names skip it.
            if (!isNewRootContainerFile && !string.IsNullOrEmpty(parentContainerFileId))
            {
                var uid = new ComponentIdentity(parentContainerFileId);
                var componentType = this.mComponentInfoService.GetComponentType(new ComponentIdentity(parentContainerFileId));
                // Only component types carrying ScopedContainerAttribute add member-name rules and
                // sibling uniqueness.
                if (componentType.GetCustomAttribute<ScopedContainerAttribute>() != null)
                {
                    // On failure the validator's own errorMessage is passed back unchanged.
                    if (!this.mInterfaceMemberNameValidator.IsValidMemberName(parentContainerFileId, baseFileName, out errorMessage))
                    {
                        return false;
                    }

                    var component = this.mComponentInfoService.GetDesignComponent(uid);
                    // Siblings are the components sharing the design container of the component
                    // for parentContainerFileId; with no container this check is skipped.
                    var siblings = component.Site.Container?.Components;
                    if (siblings != null)
                    {
                        foreach (var comp in siblings.Cast<IComponent>().Where(comp => !string.IsNullOrEmpty(comp.Site.Name)))
                        {
                            // A sibling clashes when its site name equals the base name, ignoring
                            // case, and its ChildId text differs from fileId. The sibling whose
                            // ChildId matches is the component being renamed.
                            if (comp.Site.Name.Equals(baseFileName, StringComparison.OrdinalIgnoreCase) && !this.mComponentInfoService.GetUniqueId(comp).ChildId.ToString().EqualsIgnoreCase(fileId))
                            {
                                errorMessage = "The name '" + baseFileName + "' is already in use by another component.";
                                return false;
                            }
                        }
                    }
                }
            }

            // Reached only when every check passes, with errorMessage cleared.
            errorMessage = null;
            return true;
        }
    }
}
