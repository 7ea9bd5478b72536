namespace Torrovio.Upgrade.Upgraders
{
    using System;

    /// <summary>
    /// This interface represents a Project upgrader.
    /// </summary>
    public interface IProjectFinalizerUpgrader : IUpgrader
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
