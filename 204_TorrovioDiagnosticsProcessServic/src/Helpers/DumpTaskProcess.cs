/*
 * Holds the identity of one process chosen for a dump task, together with its dump mode and the
 * paths of any dumps produced, and formats it as name, id and window title.
 */
using System.Collections.Generic;

namespace Torrovio.Diagnostics.ProcessService.Helpers
{
    public class DumpTaskProcess
    {
        public string Name { get; set; }
        public string WindowTitle { get; set; }
        public int Id { get; set; }
        public bool IsTorrovioInjected { get; set; }

        public DumpMode DumpMode { get; set; }
        public List<string> DumpPaths { get; set; }

        /// <summary>
        /// Format string to include process name, id and window title for display in the UI.
        /// </summary>
        public override string ToString()
        {
            return $"{Name} ({Id}) {WindowTitle}";
        }
    }
}
