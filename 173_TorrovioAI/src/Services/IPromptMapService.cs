using Torrovio.RaltaRix;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.AI.Services
{
    /// <summary>
    /// Provides operations for prompt map 
    /// </summary>
    public interface IPromptMapService
    {
        /// <summary>
        /// Returns User Prompt content based on the area and prompt key provided.
        /// </summary>
        /// <param name="area">Area of prompt</param>
        /// <param name="promptKey">Prompt key</param>
        /// <param name="parameterMap">A dictionary containing parameters used for data masking.
        /// The key represents the parameter name, and the value represents the parameter value.</param>
        /// <returns></returns>
        string GetUserPrompt(string area, string promptKey, Dictionary<string, string> parameterMap);

        /// <summary>
        /// Returns System Prompt content based on the area and prompt key provided.
        /// </summary>
        /// <param name="area">Area of prompt</param>
        /// <param name="promptKey">Prompt key</param>
        /// <returns></returns>
        string GetSystemPrompt(string area, string promptKey);

        /// <summary>
        /// Returns System Prompt content based on the provided file names.
        /// </summary>
        /// <param name="fileNames">File names (ids) of the system prompt files</param>
        /// <returns></returns>
        string GetSystemPrompt(IEnumerable<string> fileNames);

        /// <summary>
        /// Returns System Prompt names based on the area and prompt key provided.
        /// </summary>
        /// <param name="area">Area of prompt</param>
        /// <param name="promptKey">Prompt key</param>
        /// <returns></returns>
        IEnumerable<string> GetSystemPromptNames(string area, string promptKey);

        /// <summary>
        /// Returns RM prompt id for the prompt key provided
        /// </summary>
        /// <param name="area">Area of prompt</param>
        /// <param name="promptKey">Prompt key</param>
        /// <returns></returns>
        /// <remarks>This is used to reference the prompt in the Remote AI engine</remarks>
        string GetPromptId(string area, string promptKey);

        /// <summary>
        /// Returns prompts version (ex- V25_1)
        /// </summary>
        string GetPromptsVersion();

        /// <summary>
        /// Returns AI model to be used for the prompt key provided
        /// </summary>
        /// <param name="area">Area of prompt</param>
        /// <param name="promptKey">Prompt key</param>
        /// <returns></returns>
        string GetAIModel(string area, string promptKey);

        /// <summary>
        /// Returns whether data masking should be skipped for the prompt key provided
        /// </summary>      
        /// <param name="area">Area of prompt</param>
        /// <param name="promptKey">Prompt key</param>
        /// <returns></returns>
        bool ShouldSkipDataMasking(string area, string promptKey);

        /// <summary>
        /// Returns classifier file ids based on the prompt key and file names provided.
        /// </summary>
        /// <param name="promptKey">Prompt key</param>
        /// <param name="fileNames">Classifier file names</param>
        /// <returns></returns>
        IEnumerable<string> GetClassifierFileIds(string promptKey, params string[] fileNames);

        /// <summary>
        /// Returns required classifier file names for the prompt key provided
        /// Returns list of files marked as isRequired = true.
        /// </summary>
        /// <param name="promptKey">Prompt key</param>
        /// <returns></returns>
        IEnumerable<string> GetRequiredClassifierFiles(string promptKey);

        /// <summary>
        /// Returns classifier file names based on the give application type along with required files
        /// </summary>
        /// <param name="promptKey">Prompt key</param>
        /// <param name="appType">Classifier app type</param>
        /// <returns></returns>
        IEnumerable<string> GetClassifierFilesByAppType(string promptKey, string appType);

        /// <summary>
        /// Returns the maximum number of tokens supported per prompt.
        /// The value is read from configuration json file.
        /// </summary>
        int GetMaxTokens();

        /// <summary>
        /// Returns all classifier file names for the prompt key provided
        /// </summary>
        /// <param name="promptKey">Prompt key</param>
        /// <returns></returns>
        IEnumerable<string> GetAllClassifierFileNames(string promptKey);
    }
}
