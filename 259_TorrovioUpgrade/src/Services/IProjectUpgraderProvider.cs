using System.Collections.Generic;
using Torrovio.Upgrade.Upgraders;

namespace Torrovio.Upgrade.Services
{
    /// <summary>
    /// The Project upgrader provider interface
    /// </summary>
    public interface IProjectUpgraderProvider
    {
        #region other methods

        /// <summary>
        /// This methods returns upgraders.
        /// </summary>
        /// <returns>
        /// Upgraders.
        /// </returns>
        IEnumerable<IUpgrader> GetUpgraders();

        /// <summary>
        /// This methods returns upgrade confirmers.
        /// </summary>
        /// <returns>
        /// Confirmers.
        /// </returns>
        IEnumerable<IUpgradeConfirmer> GetUpgradeConfirmers();

        /// <summary>
        /// This methods returns all tests.
        /// </summary>
        /// <returns>
        /// All tests.
        /// </returns>
        IEnumerable<IUpgradeVerifier> GetUpgradeVerifiers();

        /// <summary>
        /// This methods returns test instance.
        /// </summary>
        /// <typeparam name="T">
        /// Test type.
        /// </typeparam>
        /// <returns>
        /// Instance of the test.
        /// </returns>
        IUpgradeVerifier GetUpgradeVerifier<T>() where T : IUpgradeVerifier;

        #endregion
    }
}
