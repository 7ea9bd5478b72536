namespace Torrovio.Upgrade.Upgraders
{
    using System;

    /// <summary>
    /// This interface represents upgrade confirmer.
    /// </summary>
    /// <remarks>
    /// Upgrade confirmers are executed depending on version of project and Studio.
    /// </remarks> 
    public interface IUpgradeConfirmer
    {
        /// <summary>
        /// Gets the ProductVersion.
        /// </summary>
        Version ProductVersion { get; }

        /// <summary>
        /// Gets the ProjectVersion.
        /// </summary>
        Version ProjectVersion { get; }
        
        /// <summary>
        /// Gets the Project Path.
        /// </summary>
        string ProjectPath { get; }

        /// <summary>
        /// This method initializes upgrader.
        /// </summary>
        /// <param name="productVersion">
        /// The product Version.
        /// </param>
        /// <param name="projectVersion">
        /// The project Version.
        /// </param>
        /// <param name="path">
        /// The Project Path.
        /// </param>
        void Initialize(Version productVersion, Version projectVersion, string path);
        
        /// <summary>
        /// This method checks whether upgraded should be executed.
        /// </summary>
        /// <param name="newPath">
        /// The new project path selected by user.
        /// </param>
        /// <returns>
        /// True if upgraded, otherwise false.
        /// </returns>
        ConfirmerResult ShouldUpgrade(out string newPath);
    }
}
