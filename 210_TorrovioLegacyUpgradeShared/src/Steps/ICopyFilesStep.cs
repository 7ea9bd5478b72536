namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// Defines a step that copies files as part of a legacy upgrade process.
    /// </summary>
    /// <remarks>Classes deriving from this interface are responsible for copying all appropriate files
    /// between upgrade versions as an atomic operation.</remarks>
    public interface ICopyFilesStep : ILegacyUpgradeStep
    {
        /// <summary>
        /// Gets the path to the newly created project file after the copy operation.
        /// </summary>    
        /// <value>A string that contains the fully qualified path to the new project file. The value will be an empty string if
        /// the copy operation has not been executed.</value>
        string NewProjectFile { get; }
    }
}
