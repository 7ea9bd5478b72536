namespace Torrovio.AI.Services
{
    /// <summary>
    /// PromptMapService passes only a file name with .txt added. The default folder and namespace
    /// therefore decide where prompt files are found. GetNewSection is appended after every system
    /// file.
    /// </summary>
    public interface IPromptHelper
    {
        /// <summary>
        /// Gets the text content of a prompt file.
        /// </summary>
        /// <param name="fileName">Prompt file name.</param>
        /// <param name="folder">Folder where the prompt file exists.</param>
        /// <param name="nameSpace">Namespace to the assembly where the prompt file exists.</param>
        /// <returns>The prompt text content.</returns>
        string GetPrompt(string fileName, string folder = "AI\\Prompts\\", string nameSpace = "AI.Prompts");

        /// <summary>
        /// Gets new section to separate a prompt from the other.
        /// </summary>
        /// <returns>The new section.</returns>
        string GetNewSection();

        /// <summary>
        /// Sanitizes response text data by removing unnecessary characters/texts.
        /// For code type.
        /// </summary>
        /// <param name="response">The response text data to sanitize.</param>
        /// <param name="codeType">The code type of the response.</param>
        /// <returns>The sanitize response text data.</returns>
        string SanitizeResponse(string response, string codeType);
    }
}
