namespace Torrovio.Upgrade.Upgraders
{
    #region Aliases

    using Torrovio.Studio.Exports;
    using System;
    #endregion

    /// <summary>
    /// This interface represents a Project upgrader.
    /// </summary>
    public interface IProjectUpgrader : IUpgrader
    {
        /// <summary>
        /// This property returns project version.
        /// </summary>
        Version ProjectVersion { get; }

        /// <summary>
        /// This methods initializes upgrader.
        /// </summary>
        /// <param name="version">
        /// The version.
        /// </param>
        /// <param name="path">
        /// The Project Path.
        /// </param>
        void Initialize(Version version, string path);
    }
}
