using System.Diagnostics;

namespace Torrovio.Studio.Models
{
    /// <summary>
    /// File informaiton item model
    /// </summary>
    [DebuggerDisplay("{Path,nq}")]
    public class FileInfoItemModel
    {
        /// <summary>
        /// Used as the debugger display value.
        /// </summary>
        public string Path { get; set; }

        public string Description { get; set; }
    }
}
