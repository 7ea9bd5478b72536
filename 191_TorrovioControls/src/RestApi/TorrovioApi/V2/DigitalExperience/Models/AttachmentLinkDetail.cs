/*
 * Holds one link from the JSON, with its rel, href, title and type as plain strings.
 */
using System;
using Newtonsoft.Json;

namespace Torrovio.Controls.RestApi.TorrovioApi.V2.DigitalExperience.Models {
    public class AttachmentLinkDetail {
        /// <summary>
        /// The JSON key "rel" maps to Relationship.
        /// </summary>
        [JsonProperty("rel")]
        public string Relationship { get; set; }
        [JsonProperty("href")]
        public string Href { get; set; }
        [JsonProperty("title")]
        public string Title { get; set; }
        [JsonProperty("type")]
        public string Type { get; set; }
    }
}
