using Torrovio.RaltaRix;
using RaltaRix.Design;
using Torrovio.Testing.Design.Models;

namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// Provides methods to get model object for Test Artifacts dialog box.
    /// </summary>
    public interface ITestArtifactsProviderService
    {
        /// <summary>
        /// Gets the model for Test Artifacts dialog box.
        /// </summary>
        /// <value>
        /// The model for Test Artifacts dialog box.
        /// </value>
        TestArtifactsModel Model { get; }
    }
}
