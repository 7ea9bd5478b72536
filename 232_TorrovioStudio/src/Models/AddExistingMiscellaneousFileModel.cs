namespace Torrovio.Studio.Models
{
    /// <summary>
    /// Add existing miscellaneous file model.
    /// </summary>
    public class AddExistingMiscellaneousFileModel
    {
        /// <summary>
        /// Source file to copy into the workspace.
        /// </summary>
        public string ExistingFilePath { get; set; }

        public string NewName { get; set; }
    }
}
