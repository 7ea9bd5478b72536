using System.Collections.Generic;

namespace Torrovio.AI.Models
{
    /// <summary>
    /// The order of Placeholders sets the format indexes: the first entry fills {0}, the second
    /// fills {1}.
    /// </summary>
    public class PromptUserFileModel : PromptFileModelBase
    {
        /// <summary>
        /// Placeholders required for this file
        /// Could be user input or reference to nested file content
        /// </summary>
        public List<string> Placeholders { get; set; } = new List<string>();

        /// <summary>
        /// Nested user prompt files
        /// </summary>
        public List<PromptUserFileModel> Files { get; set; } = new List<PromptUserFileModel>();
    }
}
