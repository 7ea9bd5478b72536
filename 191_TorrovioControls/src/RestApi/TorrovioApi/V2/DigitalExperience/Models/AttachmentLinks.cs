/*
 * Groups the download, edit and delete links of an attachment.
 */
using Newtonsoft.Json;

namespace Torrovio.Controls.RestApi.TorrovioApi.V2.DigitalExperience.Models {
    public class AttachmentLinks {
        /// <summary>
        /// Each link starts as an empty AttachmentLinkDetail, so it is not null when its key is
        /// absent from the JSON.
        /// </summary>
        [JsonProperty("download")]
        public AttachmentLinkDetail Download { get; set; } = new AttachmentLinkDetail();
        
        [JsonProperty("edit")]
        public AttachmentLinkDetail Edit { get; set; } = new AttachmentLinkDetail();
       
        [JsonProperty("delete")]
        public AttachmentLinkDetail Delete { get; set; } = new AttachmentLinkDetail();
    }
}
