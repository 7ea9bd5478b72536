using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Design.Models;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Design.Models
{
    /// <summary>
    /// Represents model object for Test Artifacts dialog box in Test Cases tab
    /// </summary>
    public class TestArtifactsModel
    {
        /// <summary>
        /// Gets or sets the setup automations.
        /// </summary>
        /// <value>
        /// The setup automations.
        /// </value>
        public SortedObservableCollection<SetupAndCleanupModel> SetupAutomations { get; set; } = new SortedObservableCollection<SetupAndCleanupModel>();

        /// <summary>
        /// Gets or sets the cleanup automations.
        /// </summary>
        /// <value>
        /// The cleanup automations.
        /// </value>
        public SortedObservableCollection<SetupAndCleanupModel> CleanupAutomations { get; set; } = new SortedObservableCollection<SetupAndCleanupModel>();

        /// <summary>
        /// Gets or sets the environments.
        /// </summary>
        /// <value>
        /// The environments.
        /// </value>
        public RangeObservableCollection<EnvironmentItemModel> Environments { get; set; } = new RangeObservableCollection<EnvironmentItemModel>();
    }
}
