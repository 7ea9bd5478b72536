namespace Torrovio.AI.Models
{
    /// <summary>
    /// PromptModel class used to parse prompt config file.
    /// </summary>
    public class PromptModel
    {
        /// <summary>
        /// Unique key for prompt lookup.
        /// </summary>
        public string PromptKey { get; set; }

        /// <summary>
        /// The ID of the prompt in the RM prompt inventory.
        /// </summary>
        public string RMPromptId { get; set; }

        /// <summary>
        /// Classifier key used to resolve classifier files from the classifierFileMap.
        /// </summary>
        public string ClassifierKey { get; set; }

        /// <summary>
        /// Name of the prompt.
        /// </summary>
        public string PromptName { get; set; }

        /// <summary>
        /// System prompt tokens.
        /// </summary>
        public int SystemPromptTokens { get; set; }

        /// <summary>
        /// The AI model for prompt request.
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// Switches masking off/on based on the value passed.
        /// </summary>
        public bool? SkipDataMasking { get; set; }

        /// <summary>
        /// Description of the prompt usage.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// User files are resolved recursively and have placeholders filled. Only top-level System
        /// files are loaded, with their text used unchanged. A null SkipDataMasking means the
        /// config-wide value applies.
        /// </summary>
        public PromptFilesModel<PromptUserFileModel> User { get; set; } = new PromptFilesModel<PromptUserFileModel>();
        public PromptFilesModel<PromptSystemFileModel> System { get; set; } = new PromptFilesModel<PromptSystemFileModel>();
    }
}
