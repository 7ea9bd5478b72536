/*
 * Removes the files in the _xray_ folder that belong to an adapter design when that adapter is
 * deleted or its asset is replaced, and refreshes the Xray checksum when a closed design is
 * renamed. Deletion takes two steps. First, before a container is removed or an asset replaced,
 * UpdateXrayMasterNames reads each adapter's master names from its design file into
 * mXrayMasterNames, keyed by file id. Later, the FileRemoved handler looks the removed file up
 * there; a file removed without that earlier snapshot has no entry, and its Xray files are left
 * alone. Names still used by another existing adapter are kept, and the rest are matched against
 * file names in the _xray_ folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

using Torrovio.Core;
using Torrovio.Core.ComponentServices;
using Torrovio.Core.Shared;
using Torrovio.Design;
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

using RaltaRix;
using RaltaRix.Design;
using RaltaRix.Utils.Extensions;

namespace Torrovio.Studio.Plugin.Services
{
    /// <summary>
    /// Registered as a singleton, so mXrayMasterNames is one snapshot shared by all events.
    /// </summary>
    [Service(typeof(IXrayWorkspaceMonitor), ServiceType.Singleton, SupportedContainers.Studio)]
    public class XrayWorkspaceMonitor : IXrayWorkspaceMonitor, IStartupInitialization, IDisposable
    {
        /// <summary>
        /// Subscribes to four events (file removed, file renamed, container removing and asset
        /// replacing); Dispose removes the same four subscriptions.
        /// </summary>
        public XrayWorkspaceMonitor(IWorkspaceIndexService workspaceIndexService
            , IComponentDictionaryService componentDictionaryService, IComponentInfoService componentInfoService
            , IDesignComponentHelperService designComponentHelperService, ILogger logger, IDirectoryService directoryService
            , IProjectInformationService projectInformationService, IFileSupportService fileSupportService
            , IWorkspaceAssetIndexService workspaceAssetIndexService, IAssetManager assetManager, IFileService fileService
            , IDesignerIndexService designerIndexService, IXrayFileModifierService xrayFileModifierService)
        {
            mWorkspaceIndexService = workspaceIndexService;
            mComponentDictionaryService = componentDictionaryService;
            mComponentInfoService = componentInfoService;
            mDesignComponentHelperService = designComponentHelperService;
            mLogger = logger;
            mDirectoryService = directoryService;
            mProjectInformationService = projectInformationService;
            mFileSupportService = fileSupportService;
            mWorkspaceAssetIndexService = workspaceAssetIndexService;
            mAssetManager = assetManager;
            mFileService = fileService;
            mDesignerIndexService = designerIndexService;
            mXrayFileModifierService = xrayFileModifierService;

            mWorkspaceIndexService.FileRemoved += WorkspaceIndexService_FileRemoved;
            mWorkspaceIndexService.FileRenamed += WorkspaceIndexService_FileRenamed;
            mWorkspaceIndexService.ContainerRemoving += mWorkspaceIndexService_ContainerRemoving;
            mWorkspaceAssetIndexService.AssetReplacing += WorkspaceAssetIndexService_AssetReplacing;
        }

        /// <summary>
        /// Empty because the constructor's subscriptions are the whole setup.
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        /// Unsubscribes and sets each event source to null, so a second Dispose finds nulls and
        /// does nothing.
        /// </summary>
        public void Dispose()
        {
            if (mWorkspaceAssetIndexService != null)
            {
                mWorkspaceAssetIndexService.AssetReplacing -= WorkspaceAssetIndexService_AssetReplacing;
                mWorkspaceAssetIndexService = null;
            }

            if (mWorkspaceIndexService != null)
            {
                mWorkspaceIndexService.FileRemoved -= WorkspaceIndexService_FileRemoved;
                mWorkspaceIndexService.FileRenamed -= WorkspaceIndexService_FileRenamed;
                mWorkspaceIndexService.ContainerRemoving -= mWorkspaceIndexService_ContainerRemoving;
                mWorkspaceIndexService = null;
            }
        }

        #region Private Methods
        /// <summary>
        /// Only records master names before the container goes; it neither cancels the removal nor
        /// deletes anything itself.
        /// </summary>
        private void mWorkspaceIndexService_ContainerRemoving(object sender, CancellableContainerEventArgs e)
        {
            UpdateXrayMasterNames(e.Path);
        }

        /// <summary>
        /// Replaces the snapshot rather than adding to it. Entries from any earlier container are
        /// cleared, so only adapters under the latest path can have their Xray files deleted.
        /// </summary>
        private void UpdateXrayMasterNames(string path)
        {
            // Load up list of mastername with associated file
            mXrayMasterNames.Clear();

            IEnumerable<FileInformation> filesToRemove = mWorkspaceIndexService.GetContainerFiles(path);
            foreach (FileInformation file in filesToRemove)
            {
                // Only design files of type Adapter are recorded. Each gets an entry, which is an
                // empty list when its type has no XrayProperties attribute or the property value
                // is blank.
                if (file != null && file.Type == DesignerType.Design && mFileSupportService.GetFileType(file.Path) == KnownFileType.Adapter)
                {
                    // Look to see if this component has any remote interfaces (blank string if not)
                    ComponentIdentity dependency = new ComponentIdentity(file.Id);
                    IDesignComponent component = mComponentInfoService.GetDesignComponent(dependency);
                    string masterNameListPropertyName = GetXrayNames(mComponentInfoService.GetComponentType(component));

                    mXrayMasterNames[file.Id] = ParseXrayMasterNames(component, masterNameListPropertyName);
                }
            }
        }

        /// <summary>
        /// Deletes the Xray files of the removed adapter.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Information about the event.</param>
        private void WorkspaceIndexService_FileRemoved(object sender, FileInformationEventArgs e)
        {
            // Runs after the delete; DeleteXrayFiles acts only when the earlier snapshot holds
            // this file's id.
            DeleteXrayFiles(e.FileInfo);
        }

        /// <summary>
        /// Updates the Xray checksum if the file of a closed design has been renamed.
        /// </summary>
        /// <param name="sender">The event sender.</param>
        /// <param name="e">Information about the event.</param>
        private void WorkspaceIndexService_FileRenamed(object sender, FileRenamedEventArgs e)
        {
            if (e.FileInfo == null || e.FileInfo.Type != DesignerType.Design)
            {
                return;
            }

            string designId = e.FileInfo.Id;

            // Checking if the filename has changed, while ignoring case differences
            // which can happen when merging design changes
            if (Path.GetFileName(e.OldPath).Equals(Path.GetFileName(e.NewPath), StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // if the design is open, xray update is already handled by ADPT_CONFIG_NAME.ON_NAME_CHANGED of ease
            // we need to process XrayWorkspaceMonitor only in the case if design is not opened
            // as the on_name_change handler won't be called by ease
            if (!mDesignerIndexService.IsDesignerOpen(designId))
            {
                mXrayFileModifierService.UpdateXrayChecksum(new ComponentIdentity(designId));
            }
        }

        private void DeleteXrayFiles(FileInformation file)
        {
            if (file == null || file.Type != DesignerType.Design || mFileSupportService.GetFileType(file.Path) != KnownFileType.Adapter)
            {
                return;
            }

            // Without a snapshot entry nothing is deleted. The entry is removed after deletion, so
            // a repeated removal event for the same id does nothing.
            if (!mXrayMasterNames.ContainsKey(file.Id))
            {
                return;
            }

            DeleteXrayFiles(file, mXrayMasterNames[file.Id]);
            mXrayMasterNames.Remove(file.Id);
        }

        /// <summary>
        /// Resolves the asset's root path and snapshots the adapters under it. It then deletes the
        /// Xray files of the root's own file straight away instead of waiting for a FileRemoved
        /// event; a blank root path or an unindexed file ends the handler.
        /// </summary>
        private void WorkspaceAssetIndexService_AssetReplacing(object sender, AssetEventArgs e)
        {
            // Load up list of mastername with associated file
            string assetPath = mAssetManager.GetAssetRootPath(e.Path);
            if (string.IsNullOrWhiteSpace(assetPath))
            {
                return;
            }

            UpdateXrayMasterNames(assetPath);

            // searching and deleting corresponding xray files
            FileInformation fileInfo = mWorkspaceIndexService.GetFile(assetPath);
            if (fileInfo == null)
            {
                return;
            }

            DeleteXrayFiles(fileInfo);
        }

        /// <summary>
        /// Reads XrayPropertiesAttribute, inherited ones included, and returns the name of the
        /// property that holds the master names; returns null for a null type or a type without the
        /// attribute.
        /// </summary>
        private string GetXrayNames(Type type)
        {
            if (type == null)
            {
                return null;
            }

            // Find hook for class that checks for remote interfaces
            XrayPropertiesAttribute xray = type.GetCustomAttributes(typeof(XrayPropertiesAttribute), true).FirstOrDefault() as XrayPropertiesAttribute;
            return xray?.XrayMasterNamesListPropertyName;
        }

        /// <summary>
        /// Reads the named property's value from the design file on disk and splits it on commas,
        /// keeping only the part before the first dot of each name. For example,
        /// "Op1,Class1.file.design.xml" yields "Op1" and "Class1". Names are not trimmed, so a
        /// space after a comma stays part of the next name.
        /// </summary>
        private List<string> ParseXrayMasterNames(IDesignComponent dcItem, string masterNameListPropertyName)
        {
            if (dcItem == null || masterNameListPropertyName == null)
            {
                return new List<string>();
            }

            string designPath = mWorkspaceIndexService.GetFileById(dcItem.Id.ToString()).Path;
            string xrayMasterNames = mDesignComponentHelperService.GetDesignComponentValues(designPath, masterNameListPropertyName);
            if (string.IsNullOrWhiteSpace(xrayMasterNames))
            {
                return new List<string>();
            }

            // a property could be either a single name (simple property case) or a list of names, ex: 'Operation1,Operation2,Operation3'
            string[] namesArray = xrayMasterNames.Split(',');
            List<string> namesList = new List<string>();
            foreach (string name in namesArray)
            {
                int dotIndex = name.IndexOf(".", StringComparison.OrdinalIgnoreCase);
                if (dotIndex == -1)
                {
                    namesList.Add(name);
                }
                else
                {
                    // some values in this list are actually a full names of components with respective design files
                    // for example, string property can look this way:
                    // "RemoteActions.Class1.file.design.xml,RemoteActions.Class2.file2.design.xml"
                    // in this case we need to remove extension parts, for example:
                    // Class1.file.design.xml => Class1
                    namesList.Add(name.Substring(0, dotIndex));
                }
            }

            return namesList;
        }

        /// <summary>
        /// Works out which of the removed adapter's master names no other adapter still uses, then
        /// deletes the matching files from the _xray_ folder and logs each deletion.
        /// </summary>
        private void DeleteXrayFiles(FileInformation file, List<string> xrayMasterNames)
        {
            if (xrayMasterNames.Count == 0)
            {
                return;
            }

            // iterate only throu adapter design components
            IEnumerable<IDesignComponent> adaptersComponents = mComponentDictionaryService.GetDesignComponents().Where(idc =>
            {
                // Another adapter counts only if its id differs from the removed file and the
                // index still holds its file; adapters whose file is gone are ignored.
                return mComponentInfoService.IsDesignComponentKind(idc, DesignComponentKind.Adapter)
                    && idc.Id != new ComponentIdentity(file.Id) && mWorkspaceIndexService.FileExistsById(idc.Id.ToString());
            });

            // create list of xray master names which are used by other adapters
            List<string> xrayMasterNamesUsedByOtherAdapters = new List<string>();
            foreach (IDesignComponent idc in adaptersComponents)
            {
                string masterNameListPropertyName = GetXrayNames(mComponentInfoService.GetComponentType(idc));
                if (masterNameListPropertyName != null)
                {
                    List<string> namesList = ParseXrayMasterNames(idc, masterNameListPropertyName);
                    if (namesList.Count != 0)
                    {
                        xrayMasterNamesUsedByOtherAdapters.AddRange(namesList);
                    }
                }
            }

            // create list of xray master names which are used by deleting adapter only
            IEnumerable<string> namesToDelete = xrayMasterNames.Where(masterName =>
            {
                // The comparison ignores case, so "op1" held by another adapter protects "Op1".
                return !xrayMasterNamesUsedByOtherAdapters.Any(otherAdapterMasterName => otherAdapterMasterName.Equals(masterName, StringComparison.OrdinalIgnoreCase));
            });

            if (!namesToDelete.Any())
            {
                return;
            }

            // The _xray_ folder is looked for in the parent directory of the project path. An
            // empty parent or a missing folder is logged as an error, and nothing is deleted.
            string pathToObjects = mDirectoryService.GetParentDirectory(mProjectInformationService.ProjectPath);
            if (string.IsNullOrEmpty(pathToObjects))
            {
                mLogger.LogError(StudioLoggerConsts.XRAY, $"Error deleting Xray files. Directory is not specified in this path '{pathToObjects}'");
                return;
            }

            string xrayFolder = Path.Combine(pathToObjects, "_xray_");
            if (!mDirectoryService.DirectoryExists(xrayFolder))
            {
                mLogger.LogError(StudioLoggerConsts.XRAY, $"Error deleting Xray files. Directory: '{xrayFolder}' does not exist.");
                return;
            }

            // scan xray folder and delete all files which are mentioned in namesToDelete
            // actually we're searching for full name like "Class1"
            // the file name has an adapter type prefix like: "AC Class1.file.design.xml"
            // so will use a StartsWith method on file names
            mDirectoryService.GetFiles(xrayFolder).Where(filePath => namesToDelete.Any(guid => mFileService.GetFileName(filePath).StartsWith(guid, StringComparison.OrdinalIgnoreCase)))
                .ForEach(filePath =>
                {
                    // A file matches when its name starts with any name to delete, ignoring case.
                    // namesToDelete is a deferred query that is evaluated again for each file,
                    // always against the same list of names used by other adapters.
                    mFileService.DeleteFile(filePath);
                    mLogger.LogDebug(StudioLoggerConsts.XRAY, $"Deleted '{filePath}' from Xray folder.");
                });
        }
        #endregion

        #region Private Data
        /// <summary>
        /// Maps a file id to its master names. UpdateXrayMasterNames fills it, and entries are
        /// removed one by one as their files are deleted.
        /// </summary>
        private Dictionary<string, List<string>> mXrayMasterNames = new Dictionary<string, List<string>>();

        private readonly IDirectoryService mDirectoryService;
        /// <summary>
        /// Not readonly because Dispose sets it to null; the same holds for
        /// mWorkspaceAssetIndexService.
        /// </summary>
        private IWorkspaceIndexService mWorkspaceIndexService;
        private readonly IComponentDictionaryService mComponentDictionaryService;
        private readonly IComponentInfoService mComponentInfoService;
        private readonly IDesignComponentHelperService mDesignComponentHelperService;
        private readonly IProjectInformationService mProjectInformationService;
        private readonly IFileSupportService mFileSupportService;
        private IWorkspaceAssetIndexService mWorkspaceAssetIndexService;
        private readonly IAssetManager mAssetManager;
        private readonly IFileService mFileService;
        private readonly IDesignerIndexService mDesignerIndexService;
        private readonly IXrayFileModifierService mXrayFileModifierService;
        private readonly ILogger mLogger;
        #endregion
    }
}
