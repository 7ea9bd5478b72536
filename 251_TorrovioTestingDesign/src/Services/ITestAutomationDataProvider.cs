using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Testing.Design.Models;

namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// Provides methods to create a model object for test data creation.
    /// </summary>
    public interface ITestAutomationDataProvider
    {
        /// <summary>
        /// Gets the test data model.
        /// </summary>
        /// <value>
        /// The test data model.
        /// </value>
        TestAutomationDataModel Model { get; }

        /// <summary>
        /// Initializes the model.
        /// </summary>
        /// <param name="automationId">The automation identifier.</param>
        void Initialize(ComponentIdentity automationId);
    }
}
