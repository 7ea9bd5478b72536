/*
 * Groups prompts by area; lookups compare Area exactly, PromptKey case-insensitively.
 */
using System.Collections.Generic;

namespace Torrovio.AI.Models
{
    public class PromptMapModel
    {
        public string Area { get; set; }

        public List<PromptModel> Prompts { get; set; } = new List<PromptModel>();
    }
}
