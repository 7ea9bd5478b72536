namespace Torrovio.Upgrade.Upgraders
{
    #region Aliases

    using System.Collections.Generic;
    using Torrovio.Studio.Exports;
    #endregion

    /// <summary>
    /// This interface represents project upgrader.
    /// </summary>
    public interface IUpgrader
    {
        /// <summary>
        /// Gets Project Path.
        /// </summary>
        string ProjectPath { get; }

        /// <summary>
        /// This method checks whether upgrade should be executed.
        /// </summary>
        /// <returns>
        /// True if to upgrade, otherwise false.
        /// </returns>
        bool ShouldUpgrade();

        /// <summary>
        /// This method executed upgrade.
        /// </summary>
        /// <param name="errors">
        /// List of errors.
        /// </param>
        /// <returns>
        /// True if successful, otherwise false.
        /// </returns>
        bool Upgrade(out IEnumerable<ProjectUpgradeError> errors);
    }
}
