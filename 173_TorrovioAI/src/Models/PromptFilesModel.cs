/*
 * Wraps a list of prompt files, starting empty rather than null.
 */
using System.Collections.Generic;

namespace Torrovio.AI.Models
{
    public class PromptFilesModel<T>
    {
        public List<T> Files { get; set; } = new List<T>();
    }
}
