using Newtonsoft.Json;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;

namespace Torrovio.Studio.Models
{
    /// <summary>
    /// The root node of a workspace settings. Contains the active designer and the designers are
    /// a collection.
    /// </summary>
    /// <example>
    /// 	<code>
    /// 		{
    ///   "ActiveDesignerFileName": "Google - Search (open browser).torrovioProject\\Created Data.torrovioTestData",
    ///   "WorkspaceSettings": [
    ///     {
    ///       "Name": "Google - Search (open browser).torrovioProject\\FOLDER1\\Torrovio.Studio.Designers.Citrix.dll",
    ///       "DesignerFileName": "Google - Search (open browser).torrovioProject\\FOLDER1\\test.torrovioCitrix",
    ///       "Settings": {
    ///         "SelectedPath": "Google - Search (open browser).torrovioProject\\FOLDER1\\test.torrovioCitrix",
    ///         "SelectedPaths": [
    ///           "Google - Search (open browser).torrovioProject\\FOLDER1\\test.torrovioCitrix"
    ///         ],
    ///         "Zoom": 100.0
    ///       }
    ///     }
    ///   ]
    /// }
    /// 		</code>
    /// 	</example>
    [DebuggerDisplay("{ActiveDesignerFileName,nq}")]
    public class WorkspaceSettingsModel
    {
        /// <summary>Gets or sets the workspace settingss.</summary>
        /// <value>The workspace settingss.</value>
        public IEnumerable<WorkspaceSettingsItemModel> WorkspaceSettings { get; set; } = new List<WorkspaceSettingsItemModel>();

        /// <summary>Gets or sets the designer file name.</summary>
        /// <value>The designer file name.</value>
        public string ActiveDesignerFileName { get; set; }
    }

    /// <summary>Represents a workspace settings item.</summary>
    /// <example>
    /// 	<code>
    /// 		{
    ///   "Name": "Google - Search (open browser).torrovioProject\\FOLDER1\\Torrovio.Studio.Designers.Citrix.dll",
    ///   "DesignerFileName": "Google - Search (open browser).torrovioProject\\FOLDER1\\test.torrovioCitrix",
    ///   "Settings": {
    ///     "SelectedPath": "Google - Search (open browser).torrovioProject\\FOLDER1\\test.torrovioCitrix",
    ///     "SelectedPaths": [
    ///       "Google - Search (open browser).torrovioProject\\FOLDER1\\test.torrovioCitrix"
    ///     ],
    ///     "Zoom": 100.0
    ///   }
    /// }
    /// 		</code>
    /// 	</example>
    [DebuggerDisplay("{Name,nq}, {DesignerFileName,nq}")]
    public class WorkspaceSettingsItemModel
    {
        /// <summary>Gets or sets the settings.</summary>
        /// <value>The settings.</value>
        public IDictionary<string, object> Settings { get; set; } = new Dictionary<string, object>();

        /// <summary>Gets or sets the name.</summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>Gets or sets the name of the designer file.</summary>
        /// <value>The name of the designer file.</value>
        public string DesignerFileName { get; set; }

        /// <summary>Gets or sets a value indicating whether the designer state is saved.</summary>
        /// <value>true if the designer state is saved, false if not.</value>
        [DefaultValue(true)]
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public bool SaveDesignerState { get; set; }
    }
}
