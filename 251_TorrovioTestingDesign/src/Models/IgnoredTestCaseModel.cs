using Torrovio.Core.Shared.ViewModels;
using RaltaRix.Design;

namespace Torrovio.Testing.Design.Models
{
    /// <summary>
    /// Represents a test case that is ignored during execution.
    /// <seealso cref="Torrovio.Core.Shared.ViewModels.ModelBindableBase" />
    /// </summary>
    public class IgnoredTestCaseModel : ModelBindableBase
    {
        /// <summary>
        /// Gets or sets the name of the automation.
        /// </summary>
        /// <value>
        /// The name of the automation.
        /// </value>
        public string AutomationName { get; set; }

        /// <summary>
        /// Gets or sets the name of the test case.
        /// </summary>
        /// <value>
        /// The name of the test case.
        /// </value>
        public string TestCaseName { get; set; }

        /// <summary>
        /// Gets the display name.
        /// </summary>
        /// <value>
        /// The display name.
        /// </value>
        public string DisplayName => AutomationName + "." + TestCaseName;

        /// <summary>
        /// Gets the test case identifier.
        /// </summary>
        /// <value>
        /// The test case identifier.
        /// </value>
        public ComponentIdentity TestCaseId { get; set; }
    }
}
