/*
 * Supplies the upgrade steps in a fixed order by resolving each step interface from the DI
 * provider. The order of mStepTypes is the order in which UpgradeController runs the steps,
 * because it walks GetSteps sequentially.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.LegacyUpgrade.Shared.Steps;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    [Service(typeof(IStepProvider))]
    public class StepProvider : IStepProvider
    {
        private readonly IDIProvider mDiProvider;

        /// <summary>
        /// Execution order of the upgrade. The controller reads NewProjectFile from the
        /// ICopyFilesStep after it runs, and that path is later passed to the project upgrade
        /// service. Insert new steps at the position where their inputs already exist.
        /// </summary>
        private readonly Type[] mStepTypes =
        {
            typeof(IBackupStep),
            typeof(ICopyFilesStep),
            typeof(IEncryptionStep),
            typeof(ITransformStep),
            typeof(IAssemblyReferenceStep),
            typeof(IProjectSettingsStep),
            typeof(IGlobalsStep),
            typeof(IAddDependenciesStep),
            typeof(IConfigurationsStep),
            typeof(IStartAtRuntimeStep),
            typeof(ILegacyVariablesStep),
            typeof(IVariablesStep),
            typeof(IUpgradeEntryExitPointStep),
            typeof(ILabelHostStep),
            typeof(ILinkPortNameFixStep),
            typeof(IRuntimeMethodsUpgradeStep),
            typeof(IConvertToTimeSpanServiceStep),
            typeof(IConvertToFileServiceStep),
            typeof(IConvertToAsoManagerStep),
            typeof(IAutomationExecuteStep),
            typeof(IJumpHostStep),
            typeof(IConvertToMessageManifestStep),
            typeof(IConvertToStartMyDayStep),
            typeof(IConvertToDocumentOcrStep),
            typeof(IUpdateInteractionFrameworkStep),
            typeof(IUpdateCitrixContextStep),
            typeof(IUpdateComponentPropertiesStep),
            typeof(IUpdateScriptStep),
            typeof(IUpdateXmlDocumentComponentStep),
            typeof(ICleanUpItemsStep),
            typeof(IAssemblyReferencesCleanupStep),
            typeof(IUpdateChecksumsStep),
            typeof(IConvertToLegacyLoopStep),
            typeof(ILogControllerStep),
            typeof(IConvertToRobotRuntimeHelperStep),
            typeof(IUpdateOracleClientStep)

        };

        public StepProvider(IDIProvider diProvider)
        {
            mDiProvider = diProvider;
        }
       
        public IEnumerable<ILegacyUpgradeStep> GetSteps()
        {
            // Select is lazy, so each step is resolved only when the controller's loop reaches it.
            // A cancellation or abort therefore leaves later steps unresolved, and every new
            // enumeration resolves them again. The cast throws InvalidCastException if a resolved
            // object is not an ILegacyUpgradeStep.
            return mStepTypes.Select(t => (ILegacyUpgradeStep)mDiProvider.GetInstance(t));
        }
    }
}
