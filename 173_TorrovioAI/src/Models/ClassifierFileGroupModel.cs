/*
 * Groups classifier files under a key; PromptMapService matches that key case-insensitively.
 */
using System.Collections.Generic;

namespace Torrovio.AI.Models
{
    public class ClassifierFileGroupModel
    {
        public string ClassifierKey { get; set; }
        public List<ClassifierFileModel> Files { get; set; } = new List<ClassifierFileModel>();
    }
}
