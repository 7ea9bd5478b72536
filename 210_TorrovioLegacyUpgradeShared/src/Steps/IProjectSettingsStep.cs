using System.Collections.Generic;
using Torrovio.RaltaRix.Settings;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// Defines the contract for upgrade steps that update project settings as part of a legacy upgrade process.
    /// </summary>
    /// <remarks>Implementations of this interface are responsible for initializing, tracking, and
    /// processing project settings during an upgrade operation. This interface is not intended to be implemented
    /// directly; instead, derive from ILegacyUpgradeStep and implement any new functions required for your implementation of a
    /// project settings update upgrade step. Thread safety and specific upgrade behaviors depend on the concrete
    /// implementation.</remarks>
    public interface IProjectSettingsStep : ILegacyUpgradeStep
    {
        /// <summary>
        /// Provides implicit handling of the status flag utilized in the raltarix_legacy.cspan project file. This
        /// settings file will be modified automatically throughout the execution of certain upgrade steps. This list
        /// provides the steps a manner to track which settings need to be end up in the saved configuration file.
        /// Developers are encouraged to utilize this to store new project settings as this avoids repeated
        /// modification of the configuration file during execution. </summary>
        List<ProjectSetting> Settings { get; set; }

        /// <summary>
        /// Initializes the specified project setting with the provided value.
        /// </summary>
        /// <param name="settingName">The name of the setting to initialize. Must correspond to an existing project setting.</param>
        /// <param name="initialValue">The initial value to assign to the specified setting. The value must be compatible with the setting’s type.</param>
        /// <typeparam name="T">The type of the setting being initialized. Must match the underlying type of the specified setting.</typeparam>
        void InitializeSetting<T>(string settingName, object initialValue);

        /// <summary>
        /// Updates the provided assembly references by checking them against the recorded list of
        /// upgraded projects to ensure that all project references are properly set/updated.
        /// </summary>
        /// <param name="assemblyReferences">   The list of assembly references to be adjusted and filtered. </param>
        /// <param name="upgradedReferences">    The list of upgraded assembly references.</param>
        /// <returns> The modified list of assembly references with specified references removed/added. </returns>
        IList<string> ProcessAssemblyNodes(IList<string> assemblyReferences, IList<string> upgradedReferences);        
    }
}
