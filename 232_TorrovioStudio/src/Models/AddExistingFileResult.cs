using Torrovio.Core.Shared.Models;

namespace Torrovio.Studio.Models
{
    /// <summary>
    /// Contains the details of add existing file.
    /// </summary>
    public class AddExistingFileResult
    {
        /// <summary>
        /// The file to be added.
        /// </summary>
        public string ExistingFilePath { get; set; }

        /// <summary>
        /// The newname of the file
        /// </summary>
        public string NewName { get; set; }

        /// <summary>
        /// Generate new Id for the file content.
        /// </summary>
        public bool GenerateNewId { get; set; }

        /// <summary>
        /// Include child design files.
        /// </summary>
        public bool IncludeChildFiles { get; set; }
    }
}
