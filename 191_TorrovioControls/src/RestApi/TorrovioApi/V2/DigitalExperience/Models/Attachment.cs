/*
 * Maps an attachment record from JSON through Newtonsoft.Json, keeping every scalar value as a
 * string and nesting its download, edit and delete links in an AttachmentLinks object.
 */
using System;
using Newtonsoft.Json;

namespace Torrovio.Controls.RestApi.TorrovioApi.V2.DigitalExperience.Models {
    public class Attachment {
        [JsonProperty("category")]
        public string Category { get; set; }

        [JsonProperty("categoryName")]
        public string CategoryName { get; set; }

        [JsonProperty("createdBy")]
        public string CreatedBy { get; set; }

        [JsonProperty("createdByName")]
        public string CreatedByName { get; set; }

        /// <summary>
        /// The creation time stays a raw string, so no date parsing happens during deserialization.
        /// </summary>
        [JsonProperty("createTime")]
        public string CreateTime { get; set; }

        [JsonProperty("extension")]
        public string Extension { get; set; }

        [JsonProperty("fileName")]
        public string FileName { get; set; }

        /// <summary>
        /// The JSON key is upper-case "ID", unlike the camel-case keys around it.
        /// </summary>
        [JsonProperty("ID")]
        public string Id { get; set; }

        [JsonProperty("mimeType")]
        public string MimeType { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("links")]
        public AttachmentLinks Links { get; set; } = new AttachmentLinks();
    }
}
