using System.Collections.Generic;

namespace Torrovio.RobotManager.WebSocket
{
    /// <summary>
    /// Format of Attended RPA automation result submitted by BYOB
    /// </summary>
    public class AutomationResult
    {
        /// <summary>
        /// Status of the automation run.
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Code to present to end user.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Detail error message.
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Mapping of the property names modified by the automation.
        /// </summary>
        public Dictionary<string, object> ModifiedFields { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Required response fields with string key-value pair
        /// </summary>
        public Dictionary<string, object> RequiredResponseFields { get; set; } = new Dictionary<string, object>();
    }
}
