/*
 * Declares a load and save pair for an EnvironmentOverrideModel, leaving storage to
 * implementations.
 */
using Torrovio.Core.Environments;

namespace Torrovio.Environments.Design.Services
{
    /// <summary>
    /// Service for loading environment overrides
    /// </summary>
    public interface IEnvironmentOverrideLoader
    {
        /// <summary>
        /// Returns the <see cref="EnvironmentOverrideModel"/>
        /// </summary>
        EnvironmentOverrideModel GetModel();

        /// <summary>
        /// Counterpart to GetModel: receives the EnvironmentOverrideModel to be stored.
        /// </summary>
        void Save(EnvironmentOverrideModel environmentOverrideModel);
    }
}
