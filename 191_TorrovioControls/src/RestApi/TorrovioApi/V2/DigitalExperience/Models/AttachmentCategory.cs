/*
 * Maps an attachment category from JSON: its name and ID plus boolean permission flags for
 * creating, viewing, editing and deleting.
 */
using Newtonsoft.Json;

namespace Torrovio.Controls.RestApi.TorrovioApi.V2.DigitalExperience.Models {
    public class AttachmentCategory {
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("ID")]
        public string Id { get; set; }
        [JsonProperty("canCreate")]
        public bool CanCreate { get; set; }
        [JsonProperty("canView")]
        public bool CanView { get; set; }
        [JsonProperty("canEdit")]
        public bool CanEdit { get; set; }
        /// <summary>
        /// Deleting one's own and deleting all are separate flags; a missing key leaves either at
        /// false.
        /// </summary>
        [JsonProperty("canDeleteOwn")]
        public bool CanDeleteOwn { get; set; }
        [JsonProperty("canDeleteAll")]
        public bool CanDeleteAll { get; set; }
    }
}
