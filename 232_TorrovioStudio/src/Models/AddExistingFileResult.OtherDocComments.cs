namespace Torrovio.Studio.Models
{
    /// <summary>
    /// Represents the result of adding existing file items.
    /// </summary>
    public class AddExistingFileResult
    {
        /// <summary>
        /// Gets or sets the existing file path of the file that could be added to the workspace item.
        /// </summary>
        public string ExistingFilePath
        {
            // These four properties line up with the path, name, generateNewId and
            // includeChildFiles parameters of IWorkspaceExistingItemCreator.AddExistingFile.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the name of file to be added.
        /// </summary>
        public string NewName
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether a new id should be generated.
        /// </summary>
        public bool GenerateNewId
        {
            // Both flags default to false when not set.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets a value indicating whether to include child files.
        /// </summary>
        public bool IncludeChildFiles
        {
            get;
            set;
        }
    }
}
