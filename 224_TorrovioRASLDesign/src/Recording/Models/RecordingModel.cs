/*
 * JSON shape of one listed recording. Its display-only properties format the upload time and the
 * application names, and fall back to the raw string when that fails.
 */
using System;
using Newtonsoft.Json;  // Make sure to reference Newtonsoft.Json library

namespace Torrovio.RASL.Design.Recording.Models
{
    public class RecordingModel
    {
        [JsonProperty("name")]
        public string RecordingName { get; set; }

        [JsonProperty("id")]
        public string RecordingId { get; set; }

        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("application_names")]
        public string ApplicationList { get; set; }

        [JsonProperty("upload_operator_name")]
        public string UploadOperator { get; set; }

        [JsonProperty("upload_date_time")]
        public string UploadTime { get; set; }

        /// <summary>
        /// DateTime.Parse uses the current culture, so both the accepted input and the short-date
        /// output depend on it; null or unparseable text is returned unchanged.
        /// </summary>
        [JsonIgnore]
        public string DisplayUploadTime
        {
            get
            {
                try
                {
                    // Parse the DateTime from the UploadTime string
                    DateTime uploadTime = DateTime.Parse(UploadTime);
                    // Return the formatted date
                    return uploadTime.ToShortDateString();
                }
                catch
                {
                    // Fallback in case of parsing error
                    return UploadTime;
                }
            }
        }

        /// <summary>
        /// Puts each comma-separated name on its own line, so "A,B" becomes A and B on separate
        /// lines. A null list makes Replace throw, and null is returned.
        /// </summary>
        [JsonIgnore]
        public string DisplayApplicationList
        {
            get
            {
                try
                {
                    return ApplicationList.Replace(',', '\n');
                }
                catch
                {
                    // Fallback in case of parsing error
                    return ApplicationList;
                }
            }
        }
    }
}
