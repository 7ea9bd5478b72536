using System;
using Torrovio.RaltaRix;
using Torrovio.Testing.Models;

namespace Torrovio.Testing.Design.Services
{
    /// <summary>
    /// Provides methods to get test information for a project.
    /// </summary>
    public interface IProjectTestInformationService
    {
        /// <summary>
        ///  Gets test information for all the scripts associated with the project.
        /// </summary>
        /// <param name="includeLegacyTests">A Boolean value that specifies whether to include legacy tests.</param>
        /// <returns>A ProjectTestInformation object that contains the test information for all scripts associated with the project.</returns>
        ProjectTestInformation GetTestInformation(bool includeLegacyTests);
    }
}
