/*
 * Brings a project's properties up to date in three passes. It adds missing exclude patterns. It
 * adds missing deployment exclude patterns and drops a catch-all one. It rewrites the
 * AssemblyReferences and MessageManifest settings. Exclude lists are read from, and written to,
 * the properties upgrade service, which is first initialized with ProjectPath; each list is
 * written back only when it changed. Settings are loaded from the workspace settings content and
 * changed on both the model entries and the settings service. The whole model then goes to
 * SetSettings. Upgrade always returns true, with null errors.
 */
using Torrovio.RaltaRix;
using RaltaRix.ComponentModel;
using Torrovio.RaltaRix.Settings;
using Torrovio.Design.Models;
using Torrovio.Studio.Shared;
using Torrovio.Studio.Shared.Extensions;
using Torrovio.Studio.Exports;
using Torrovio.Upgrade.Services;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Upgrade.Upgraders.Project
{
    [Service(typeof(IProjectPropertiesUpgrader))]
    public class ProjectPropertiesUpgrader : BaseProjectUpgrader, IProjectPropertiesUpgrader
    {
        #region Constants
        protected internal const string ASSEMBLY_REFERENCES = "AssemblyReferences";
        protected internal const string MESSAGE_MANIFEST = "MessageManifest";
        protected internal const string ASSEMBLY_TRANSLATORIPC = "RaltaRix.TranslatorIpc";
        protected internal const string ASSEMBLY_ACTIVEX = "RaltaRix.Adapters.ActiveX";
        protected internal const string ASSEMBLY_VIRTUAL = "RaltaRix.Adapters.Virtual";
        #endregion

        #region Constructors
        public ProjectPropertiesUpgrader(IProjectPropertiesUpgradeService projectPropertiesUpgradeService, IProjectSettingsService projectSettingsService, IWorkspaceFileInformationService workspaceFileInformationService)
        {
            mProjectPropertiesUpgradeService = projectPropertiesUpgradeService;
            mProjectSettingsService = projectSettingsService;
            mWorkspaceFileInformationService = workspaceFileInformationService;
        }
        #endregion

        #region Fields
        readonly IProjectPropertiesUpgradeService mProjectPropertiesUpgradeService;
        readonly IProjectSettingsService mProjectSettingsService;
        readonly IWorkspaceFileInformationService mWorkspaceFileInformationService;
        /// <summary>
        /// Patterns appended to the project exclude list when not already present, compared as
        /// exact strings.
        /// </summary>
        readonly List<string> mUpgradeExcludes = new List<string>() { "**.xray*", "**.json", @"\*_/project._", "**/publicassemblies" };
        readonly List<string> mDeploymentUpgradeExcludes = new List<string>() { "**.Screenshots.pResources", "**.TestCases.pResources", "**.TestResults.pResources" };
        /// <summary>
        /// Patterns removed from the deployment excludes after the additions.
        /// </summary>
        readonly List<string> mDeploymentUpgradeExcludesCleanup = new List<string>() { "**.pResources" };
        /// <summary>
        /// Matched against the plain name only. "RaltaRix.TranslatorIpc, Version=..." is kept.
        /// </summary>
        readonly List<string> mAssembliesToRemove = new List<string>() { ASSEMBLY_TRANSLATORIPC };
        #endregion

        #region Inherited member
        /// <summary>
        /// Always true. The exclude writes below are skipped when nothing changed.
        /// </summary>
        public override bool ShouldUpgrade()
        {
            return true;
        }

        public override bool Upgrade(out IEnumerable<ProjectUpgradeError> errors)
        {
            // Called first, so that the exclude reads and writes below apply to ProjectPath.
            mProjectPropertiesUpgradeService.Initialize(ProjectPath);

            List<string> excludes = mProjectPropertiesUpgradeService.GetExclude().ToList();
            List<string> deploymentExcludes = mProjectPropertiesUpgradeService.GetDeploymentExclude().ToList();

            bool excludesUpdated = false;

            // The flag is set inside the Where predicate, and AddRange runs the query before the
            // flag is read below. For example, if excludes already holds "**.json", only the other
            // three patterns are appended, and the flag becomes true.
            excludes.AddRange(mUpgradeExcludes.Where(e => 
            {
                if (!excludes.Contains(e))
                {
                    excludesUpdated = true;
                    return true;
                }
                return false;
            }));

            // The list is written back only when at least one pattern was appended.
            if (excludesUpdated)
            {
                mProjectPropertiesUpgradeService.SetExclude(excludes);
            }


            bool deploymentExcludesUpdated = false;


            deploymentExcludes.AddRange(mDeploymentUpgradeExcludes.Where(e => 
            {
                if (!deploymentExcludes.Contains(e))
                {
                    deploymentExcludesUpdated = true;
                    return true;
                }
                return false;
            }));

            // The count is taken after the additions, so the comparison below detects only
            // removals made by the cleanup.
            int excludesCount = deploymentExcludes.Count;
            // List.Remove drops only the first matching entry for each cleanup pattern that is
            // present.
            mDeploymentUpgradeExcludesCleanup.Where(e => deploymentExcludes.Contains(e)).ForEach(e => deploymentExcludes.Remove(e), safe: false);
             
            // For example, starting from ["**.pResources", "**.Screenshots.pResources"], two
            // patterns are added (count 4). The cleanup then removes one (3), and 3 != 4 marks the
            // list as changed.
            if (excludesCount != deploymentExcludes.Count)
            {
                deploymentExcludesUpdated = true;
            }

            // Set by either the additions or the cleanup.
            if (deploymentExcludesUpdated)
            {
                mProjectPropertiesUpgradeService.SetDeploymentExclude(deploymentExcludes);
            }

            // Load the project settings
            string settingsContent = mWorkspaceFileInformationService.GetSettingsContent(ProjectPath);
            mProjectSettingsService.Load(settingsContent);
            var model = mProjectSettingsService.GetModel();
            // Only the two named settings are changed. Every model entry is still passed to
            // SetSettings below.
            foreach (ProjectSetting setting in model)
            {
                if (setting.Name == ASSEMBLY_REFERENCES)
                {
                    // Remove assemblies and add to the setting
                    var assemblyReferences = mProjectSettingsService.GetSettingValue<string[]>(ASSEMBLY_REFERENCES).ToList();
                    // Except also collapses duplicates, e.g. ["RaltaRix.TranslatorIpc", "A", "A"]
                    // becomes ["A"].
                    assemblyReferences = assemblyReferences.Except(mAssembliesToRemove).ToList();
                    // If ActiveX is referenced, also add Virtual
                    if (assemblyReferences.Contains(ASSEMBLY_ACTIVEX) && !assemblyReferences.Contains(ASSEMBLY_VIRTUAL))
                    {
                        assemblyReferences.Add(ASSEMBLY_VIRTUAL);
                    }

                    // The model entry receives the list, and the settings service receives an
                    // array of the same references.
                    setting.Value = assemblyReferences;

                    mProjectSettingsService.SetSettingValue(ASSEMBLY_REFERENCES, assemblyReferences.ToArray());
                }
                else if (setting.Name == MESSAGE_MANIFEST)
                {
                    // The manifest is read in its typed form and stored back unchanged, on both
                    // the entry and the service.
                    var messageManifestModel = mProjectSettingsService.GetSettingValue<MessageManifestModel>(MESSAGE_MANIFEST);


                    setting.Value = messageManifestModel;

                    mProjectSettingsService.SetSettingValue(MESSAGE_MANIFEST, messageManifestModel);
                }
            }

            // Sends the model, including the updated entries, to the properties upgrade service.
            mProjectPropertiesUpgradeService.SetSettings(model);

            // No errors are reported on any path.
            errors = null;
            
            return true;
        }
        #endregion
    }
}
