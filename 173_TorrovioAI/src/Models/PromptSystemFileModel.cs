/*
 * System prompt file entry that can hold nested system file entries.
 */
using System.Collections.Generic;

namespace Torrovio.AI.Models
{
    public class PromptSystemFileModel : PromptFileModelBase
    {
        public List<PromptSystemFileModel> Files { get; set; } = new List<PromptSystemFileModel>();
    }
}
