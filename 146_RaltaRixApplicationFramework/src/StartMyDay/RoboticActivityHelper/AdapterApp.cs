using Newtonsoft.Json;

namespace RaltaRix.ApplicationFramework.StartMyDay.RoboticActivityHelper
{
    /// <summary>
    /// The Class to handle the Adapter application configuration.
    /// </summary>
    public class AdapterApp
    {
        /// <summary>
        /// Gets or sets the friendly name.
        /// </summary>
        [JsonProperty("friendly_name")]
        public string? FriendlyName { get; set; }


        /// <summary>
        /// Gets or sets the application type.
        /// </summary>
        [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
        public string? Type { get; set; }


        /// <summary>
        /// Gets or sets the path of the application.
        /// </summary>
        [JsonProperty("path", NullValueHandling = NullValueHandling.Ignore)]
        public string? Path { get; set; }


        /// <summary>
        /// Gets or sets the web browser type.
        /// </summary>
        [JsonProperty("browser", NullValueHandling = NullValueHandling.Ignore)]
        public string? Browser { get; set; }
    }
}
