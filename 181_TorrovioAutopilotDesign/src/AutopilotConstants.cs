/*
 * Shared constants for Autopilot chat labels, yes/no reply texts, three action names with matching
 * input hints, AI-content disclaimers and a token limit; the class is static and holds no state.
 */
namespace Torrovio.Autopilot.Design
{
    /// <summary>
    /// Shared constants used for Documentation and Help Suggestions.
    /// </summary>
    public static class AutopilotConstants
    {
        public const string AUTOPILOT = "Autopilot";
        public const string AUTOPILOT_TM = "Autopilot™";
        public const string PROMPT = "Prompt";
        public const string USER = "You";
        public const string STATUS_MESSAGE = "Processing";
        public const string NO_RESPONSE = "No, I will get to it later";
        public const string YES_RESPONSE = "Yes, let's do it";

        /// <summary>
        /// Each action name here pairs with the _DESCRIPTION constant of the same prefix below, so
        /// renaming one side should keep the pair in step.
        /// </summary>
        public const string GENERATE_AUTOMATION = "Generate new automation";
        public const string INTERROGATE_CONTROL = "Interrogate a control";
        public const string SAVE_CLOSE_APPLICATION = "Save and close the application";

        public const string GENERATE_AUTOMATION_DESCRIPTION = "Provide a description name for your new automation";
        public const string INTERROGATE_CONTROL_DESCRIPTION = "Name the control you want to interrogate";
        public const string SAVE_CLOSE_APPLICATION_DESCRIPTION =
            "Type Save and Close to save the application & close the designer";

        public const string DOC_HELP_DISCLAIMER_MESSAGE =
            "This content was created by a Generative AI tool. You must carefully review this content for accuracy.";
        /// <summary>
        /// Being const, this value is copied into callers at compile time, so a change only reaches
        /// assemblies rebuilt against it.
        /// </summary>
        public const int TOKEN_LIMIT = 128000;
        public const string GENERATED_WITH_AUTOPILOT = "Generated with Autopilot™";
        public const string AI_DISCLAIMER = "Verify AI-Generated content for accuracy and modify content as needed.";

    }
}
