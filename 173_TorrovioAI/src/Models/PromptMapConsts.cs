namespace Torrovio.AI.Models
{
    /// <summary>
    /// Well-known constants for prompt map
    /// </summary>
    public static class PromptMapConsts
    {
        /// <summary>
        /// Prompt file extension
        /// </summary>
        public const string PROMPT_FILE_EXTENSION = ".txt";

        /// User prompt areas
        /// Refer the prompts.config for valid area values
        /// <summary>
        /// Autopilot functionality
        /// </summary>
        public const string AUTOPILOT = "Autopilot";

        /// <summary>
        /// Task modeler functionality
        /// </summary>
        public const string TASK_MODELER = "Task Modeler";

        /// Constants for prompts.json file parsing
        ///  <summary>
        /// Prefix for placeholder keys in the template content
        /// </summary>
        public const string PLACEHOLDER_PREFIX = "{{";

        /// <summary>
        /// Suffix for placeholder keys in the template content
        /// </summary>
        public const string PLACEHOLDER_SUFFIX = "}}";

        /// <summary>
        /// Prefix for nested prompt file placeholder keys
        /// </summary>
        public const string NESTED_PLACEHOLDER_PREFIX = "$";

        /// Autopilot prompts
        public const string TASK_BREAKDOWN = "TaskBreakdown";
        /// <summary>
        /// These keys must match PromptKey values in the prompt map. The match ignores case, so a
        /// case-only change is harmless. A spelling change makes lookups return null, an empty list
        /// or the default model. The service finds {{ }} and $ placeholders with its own literals,
        /// not with the prefix and suffix constants above.
        /// </summary>
        public const string GET_AUTOMATION_STEPS = "GetAutomationSteps";
        public const string CLASSIFIER = "Classifier";
        public const string GENERATE_RASL = "GenerateRASL";
        public const string ORCHESTRATION_AUTOMATION = "OrchestrationAutomation";
        public const string ORCHESTRATION_CLASSIFIER = "OrchestrationClassifier";
        public const string GET_PARAMETER_NAMES = "GetParameterNames";
        public const string GENERATE_AUTOMATION_SUMMARY = "GenerateAutomationSummary";
        public const string MODIFY_AUTOMATION_SUMMARY = "ModifyAutomationSummary";
        public const string MODIFY_AUTOMATION_SUMMARY_CLASSIFIER = "ModifyAutomationSummaryClassifier";
        public const string UPDATE_AUTOMATION = "UpdateAutomation";
        public const string UPDATE_AUTOMATION_CLASSIFIER = "UpdateAutomationClassifier";
        public const string COMBINE_AUTOMATION = "CombineAutomation";
        public const string CANDIDATE_ELEMENTS = "CandidateElements";
        public const string DETECT_INTENT = "DetectIntent";
        public const string WHATS_WRONG_WITH_STEPS = "WhatsWrongWithSteps";
        public const string GET_TEST_CASES = "GetTestCases";
        public const string REVIEW_EDITED_TASKS = "ReviewEditedTasks";
        public const string GET_TEST_CASES_FOR_BLOCKS = "GetTestCasesForBlocks";
        public const string ANALYZE_PROMPT = "AnalyzePrompt";
        public const string VALUE_RETRIEVE_ANALYSIS = "ValueRetrieveAnalysis";
        public const string AUTOMATION_PROMPT = "AutomationPrompt";
        public const string IMPORT_RECORDING_GET_STEPS = "ImportRecordingGetSteps";
    }
}
