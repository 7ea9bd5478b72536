using Newtonsoft.Json;
using System.Collections.Generic;

namespace Torrovio.AI.Models
{
    /// <summary>
    /// Represents a prompt data.
    /// </summary>
    public class PromptData
    {
        /// <summary>
        /// AI model to use for the prompt
        /// </summary>
        public string Model { get; set; }

        /// <summary>
        /// Prompts version (for example, V25_1)
        /// </summary>
        public string PromptsVersion { get; set; }

        /// <summary>
        /// Stores the area for which the prompt is being generated (ex- Autopilot, Orchestration, Task Modeler).
        /// </summary>
        public string Area { get; set; }

        /// <summary>
        /// Prompt Key defined in the PromptConfig.json
        /// </summary>
        public string PromptKey { get; set; }

        /// <summary>
        /// Prompt ID used to reference the prompt in the Remote AI engine
        /// </summary>
        public string RMPromptId { get; set; }

        /// <summary>
        /// User prompt message
        /// </summary>
        public string UserPrompt { get; set; }

        /// <summary>
        /// System prompt message
        /// </summary>
        public string SystemPrompt { get; set; }

        /// <summary>
        /// List of System Prompt ids to be sent to the AI API
        /// </summary>
        public string SystemPromptIdList { get; set; }

        /// <summary>
        /// Ignored by Newtonsoft, so classifier files never appear in this object's JSON in either
        /// direction. They must be set in code.
        /// </summary>
        [JsonIgnore]
        public string[] ClassifierFiles { get; set; }

        /// <summary>
        /// A dictionary containing parameters used for data masking.
        /// The key represents the parameter name, and the value represents the parameter value.
        /// </summary>
        public Dictionary<string, string> Placeholders { get; set; } = new Dictionary<string, string>();

        public bool UseLocalPrompts { get; set; }

        /// <summary>
        /// Holds one value per request. The configured value for an area and prompt key is
        /// available from IPromptMapService.ShouldSkipDataMasking.
        /// </summary>
        public bool SkipDataMasking { get; set; }
    }
}
