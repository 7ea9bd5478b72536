using System.Collections.Generic;

namespace Torrovio.Studio.Models
{
    /// <summary>
    /// Workspace model that stores extra, non-persistent settings
    /// </summary>
    public class WorkspaceSettingsModel
    {
        /// <summary>
        /// Path to the designer document that was active at the time workspace settings were saved
        /// </summary>
        public string ActiveDesignerFileName { get; set; }

        /// <summary>
        /// Starts empty, never null, when no items have been stored.
        /// </summary>
        public IEnumerable<WorkspaceSettingsItemModel> WorkspaceSettings { get; set; } = new List<WorkspaceSettingsItemModel>();
    }
}
