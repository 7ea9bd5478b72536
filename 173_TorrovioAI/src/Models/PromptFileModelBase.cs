/*
 * Shared file name and description for user and system prompt files.
 */
namespace Torrovio.AI.Models
{
    public class PromptFileModelBase
    {
        public string FileName { get; set; }
        public string Description { get; set; }
    }
}
