using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Newtonsoft.Json;

namespace Torrovio.Studio.Models
{
    /// <summary>
    /// Workspace settings
    /// </summary>
    [DebuggerDisplay("{Name,nq}, {DesignerFileName,nq}")]
    public class WorkspaceSettingsItemModel
    {
        /// <summary>
        /// Gets or sets name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Designer file name
        /// </summary>
        public string DesignerFileName { get; set; }

        /// <summary>
        /// Determines whether to save designer state
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        [DefaultValue(true)]
        public bool SaveDesignerState { get; set; }

        /// <summary>
        /// Gets settings
        /// </summary>
        public IDictionary<string, object> Settings { get; set; } = new Dictionary<string, object>();
    }
}
