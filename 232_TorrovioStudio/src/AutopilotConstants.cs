/*
 * Holds one shared string constant, the label "AI Assistant".
 */
namespace Torrovio.Studio
{
    public static class AutopilotConstants
    {
        public const string AI_ASSISTANT = "AI Assistant";
    }
}
