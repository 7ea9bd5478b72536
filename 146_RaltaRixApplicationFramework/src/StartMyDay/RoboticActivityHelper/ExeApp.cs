using Newtonsoft.Json;

namespace RaltaRix.ApplicationFramework.StartMyDay.RoboticActivityHelper
{
    /// <summary>
    /// The Class to handle the Exe Application. 
    /// </summary>
    public class ExeApp
    {
        /// <summary>
        /// Gets or sets the path of the Executable application.
        /// </summary>
        [JsonProperty("path")]
        public string Path { get; set; }
    }
}
