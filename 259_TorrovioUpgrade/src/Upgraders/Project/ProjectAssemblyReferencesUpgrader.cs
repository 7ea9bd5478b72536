/*
 * Removes project assembly references whose plain names match no DLL file name in three places:
 * the application folder, the public assemblies folder and the public dotnet shared folder.
 * Upgrade loads the settings content into the settings service and reads the AssemblyReferences
 * entry. It filters that entry, then writes the kept list back to both the model entry and the
 * settings service. Finally it hands the model to the properties upgrade service. Each removed
 * reference yields one message in errors, followed by one action-required note. The method returns
 * true either way.
 */
using RaltaRix.ComponentModel;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.RaltaRix.Settings;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Shared;
using Torrovio.Upgrade.Services;
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Upgrade.Upgraders.Project
{
    [Service(typeof(IProjectAssemblyReferencesUpgrader))]
    public class ProjectAssemblyReferencesUpgrader : BaseProjectUpgrader, IProjectAssemblyReferencesUpgrader
    {
        #region Constants
        protected internal const string DLL_PATTERN = "*.dll";
        protected internal const string DOT_NET_FOLDER_NAME = "dotnet";
        protected internal const string SHARED_PATH_FOLDER_NAME = "shared";
        protected internal const string ASSEMBLY_REFERENCES = "AssemblyReferences";
        /// <summary>
        /// {0} receives the performed prefix and {1} the full reference string as stored.
        /// </summary>
        protected internal const string ACTION_PERFORMED_MESSAGE = "{0} Removed assembly reference '{1}'";
        protected internal const string ACTION_REQUIRED_MESSAGE = UpgradeConsts.ACTION_REQUIRED_MESSAGE_PREFIX + " The system removed the invalid assembly references. Ensure that all script components in the project are valid.";
        #endregion
 
        #region Constructors
        public ProjectAssemblyReferencesUpgrader(IProjectPropertiesUpgradeService projectPropertiesUpgradeService, IProjectSettingsService projectSettingsService,
            IWorkspaceFileInformationService workspaceFileInformationService, IKnownFolderService knownFolderService, IDirectoryService directoryService,
            IFileService fileService)
        {
            mProjectPropertiesUpgradeService = projectPropertiesUpgradeService;
            mProjectSettingsService = projectSettingsService;
            mWorkspaceFileInformationService = workspaceFileInformationService;
            mKnownFolderService = knownFolderService;
            mDirectoryService = directoryService;
            mFileService = fileService;
        }
        #endregion

        #region Fields
        readonly IProjectPropertiesUpgradeService mProjectPropertiesUpgradeService;
        readonly IProjectSettingsService mProjectSettingsService;
        readonly IWorkspaceFileInformationService mWorkspaceFileInformationService;
        readonly IKnownFolderService mKnownFolderService;
        readonly IDirectoryService mDirectoryService;
        readonly IFileService mFileService;
        #endregion

        #region Inherited member
        /// <summary>
        /// Always true. Upgrade itself returns early when there is nothing to check.
        /// </summary>
        public override bool ShouldUpgrade()
        {
            return true;
        }

        public override bool Upgrade(out IEnumerable<ProjectUpgradeError> errors)
        {
            // errors stays null on every path where nothing is removed, including both
            // early-return paths.
            errors = null;
            // Load the project settings
            string settingsContent = mWorkspaceFileInformationService.GetSettingsContent(ProjectPath);
            mProjectSettingsService.Load(settingsContent);
            var model = mProjectSettingsService.GetModel();
            // The model entry and the typed value are read separately, and both are updated at the
            // end.
            var settingAssemblyReferences = model.FirstOrDefault(s => s.Name == ASSEMBLY_REFERENCES);
            IEnumerable<string> assemblyReferences = mProjectSettingsService.GetSettingValue<string[]>(ASSEMBLY_REFERENCES);

            // If there is no AssemblyReferences entry or the list is empty, the method returns
            // before the properties upgrade service is initialized or anything is written.
            if (settingAssemblyReferences == null || !assemblyReferences.Any())
            {
                return true;
            }

            // Initialized with the project path before SetSettings is called at the end.
            mProjectPropertiesUpgradeService.Initialize(ProjectPath);
            // The running application's base directory serves as the framework folder.
            string frameworkPath = AppDomain.CurrentDomain.BaseDirectory;
            IEnumerable<string> frameworkAssemblies = mDirectoryService.GetFiles(frameworkPath, DLL_PATTERN, true)
                .Select(file => { return mFileService.GetFileNameWithoutExtension(file); });
            IEnumerable<string> hubAssemblies = mDirectoryService.GetFiles(mKnownFolderService.PublicAssembliesFolder, DLL_PATTERN, true)
                .Select(file => { return mFileService.GetFileNameWithoutExtension(file); });
            string dotNetSharedPath = mFileService.CombinePaths(ExpandableFilePath.GetFolderTypePath(FolderType.PublicFolder), DOT_NET_FOLDER_NAME, SHARED_PATH_FOLDER_NAME);
            IEnumerable<string> dotNetAssemblies = mDirectoryService.GetFiles(dotNetSharedPath, DLL_PATTERN, true)
                .Select(file => { return mFileService.GetFileNameWithoutExtension(file); });
            // Select and Distinct are lazy, so the file names are recomputed each time
            // allReferences is enumerated. That happens once for each reference checked below.
            IEnumerable<string> allReferences = frameworkAssemblies
                .Concat(hubAssemblies)
                .Concat(dotNetAssemblies)
                .Distinct();

            // If no DLL is found in any folder, no reference counts as invalid, and the list is
            // written back unchanged.
            if (allReferences.Any())
            {
                var invalidAssemblies = assemblyReferences.Where(assembly =>
                {
                    // Extract the file name without the version and check if it is part of the known assemblies
                    AssemblyName assemblyName = new AssemblyName(assembly);
                    return !allReferences.Contains(assemblyName.Name);
                });

                if (invalidAssemblies.Any())
                {
                    // errors starts empty and grows through Concat, so it ends up as a lazy chain
                    // over the messages.
                    errors = new List<ProjectUpgradeError>();

                    // Add some messages to the errors
                    foreach(var invalidAssembly in invalidAssemblies)
                    {
                        errors = errors.Concat(new[] { new ProjectUpgradeError() { Message = string.Format(ACTION_PERFORMED_MESSAGE, UpgradeConsts.ACTION_PERFORMED_MESSAGE_PREFIX, invalidAssembly), Type = UpgradeErrorType.CLI } });
                    }
                    // A single closing action-required note follows all the per-reference
                    // messages.
                    errors = errors.Concat(new[] { new ProjectUpgradeError() { Message = ACTION_REQUIRED_MESSAGE, Type = UpgradeErrorType.CLI } });

                    // Only keep valid references
                    assemblyReferences = assemblyReferences.Except(invalidAssemblies);
                }
            }

            // The kept references go to the model entry here and to the settings service on the
            // next line. Except also collapses duplicate kept references into one.
            settingAssemblyReferences.Value = assemblyReferences;

            mProjectSettingsService.SetSettingValue(ASSEMBLY_REFERENCES, assemblyReferences.ToArray());

            // The whole model, including the updated entry, goes to the properties upgrade
            // service.
            mProjectPropertiesUpgradeService.SetSettings(model);

            // Returns true even when references were removed. Removals are reported only through
            // errors.
            return true;
        }
        #endregion
    }
}
