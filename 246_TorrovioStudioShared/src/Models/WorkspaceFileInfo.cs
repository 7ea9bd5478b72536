/*
 * Workspace settings read from JSON, where the three pattern lists use the shorter names Exclude,
 * Include and DeploymentExclude. Every list starts empty rather than null.
 */
using System.Diagnostics;
using Newtonsoft.Json;

namespace Torrovio.Studio.Shared.Models
{
    [DebuggerDisplay("{Id,nq}")]
    public class WorkspaceFileInfo
    {
        #region Properties

        public string Id { get; set; }

        [JsonProperty("Exclude")]
        public List<string> ExcludePatterns { get; set; } = [];

        [JsonProperty("Include")]
        public List<string> IncludePatterns { get; set; } = [];

        [JsonProperty("DeploymentExclude")]
        public List<string> DeploymentExcludePatterns { get; set; } = [];

        public object? Settings { get; set; }
        /// <summary>
        /// Keys compare case-insensitively for as long as the dictionary created here is the one in
        /// use.
        /// </summary>
        public Dictionary<string, string> Upgrade { get; set; } = new(StringComparer.OrdinalIgnoreCase);
        #endregion
    }
}
