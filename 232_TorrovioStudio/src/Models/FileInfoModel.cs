using System.Collections.Generic;
using System.Diagnostics;

namespace Torrovio.Studio.Models
{
    /// <summary>
    /// Collection of file informaiton items
    /// </summary>
    [DebuggerDisplay("Count = {Files.Count}")]
    public class FileInfoModel
    {
        /// <summary>
        /// Starts as an empty list, so callers can add items without a null check.
        /// </summary>
        public IList<FileInfoItemModel> Files { get; set; } = new List<FileInfoItemModel>();
    }
}
