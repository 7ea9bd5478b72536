using System.Diagnostics;

namespace Torrovio.Studio.Models
{
    /// <summary>Represents a file information item.</summary>
    [DebuggerDisplay("{Path,nq}")]
    public class FileInfoItemModel
    {
        /// <summary>Gets or sets the path.</summary>
        /// <value>The path.</value>
        public string Path { get; set; }
        /// <summary>Gets or sets the description.</summary>
        /// <value>The description.</value>
        public string Description { get; set; }
        /// <summary>Gets or sets the details.</summary>
        /// <value>The details.</value>
        public string Details { get; set; }
    }
}
