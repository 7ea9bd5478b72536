/*
 * User-facing text for the Autopilot AI assistant: chat participant labels, the yes and no reply
 * choices, three command options each paired with a matching _DESCRIPTION prompt, notices that
 * content was generated by AI, input watermarks, and the message shown when an AI reply cannot be
 * recognized. Every member is a const, so any assembly that references one compiles the literal
 * text into itself. Changing a value therefore takes effect there only after that assembly is
 * rebuilt as well.
 */
namespace Torrovio.Design
{
    public static class AutopilotConstants
    {
        public const string AUTOPILOT_RM = "Autopilot";
        public const string AI_ASSISTANT = "AI Assistant";
        public const string ROBOTICS_AI_ASSISTANT = "Robotics AI Assistant";
        public const string PROMPT = "Prompt";
        public const string USER = "You";
        public const string STATUS_MESSAGE = "Processing";
        public const string NO_RESPONSE = "No, I will get to it later";
        public const string YES_RESPONSE = "Yes, let's do it";
        public const string GENERATE_AUTOMATION = "Generate new automation";
        public const string INTERROGATE_CONTROL = "Interrogate a control";
        public const string SAVE_CLOSE_APPLICATION = "Save and close the application";
        public const string GENERATE_AUTOMATION_DESCRIPTION = "Provide a description name for your new automation";
        public const string INTERROGATE_CONTROL_DESCRIPTION = "Name the control you want to interrogate";
        public const string SAVE_CLOSE_APPLICATION_DESCRIPTION = "Type Save and Close to save the application & close the designer";
        public const string DOC_HELP_DISCLAIMER_MESSAGE = "This content was created by a Generative AI tool. You must carefully review this content for accuracy.";
        public const string GENERATED_WITH_AI = "Generated with AI Assistant";
        public const string AI_DISCLAIMER = "Verify AI-Generated content for accuracy and modify content as needed.";
        public const string UPDATE_AUTOMATION_WATERMARK = "What change do you want to make?";
        public const string AI_INTERNAL_ERROR_MESSAGE = "Unrecognized response from AI, unable to continue.";
        public const string DOCUMENTATION_HELP_WATERMARK = "Enter your question";
    }
}
