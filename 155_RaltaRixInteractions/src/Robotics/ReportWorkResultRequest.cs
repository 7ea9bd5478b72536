/*
 * Builds the "content" body for reporting a work result as a dictionary of named values. Each Add
 * method writes one key and replaces any earlier value. Anonymous objects serialize as nested JSON
 * objects keyed by their property names.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace RaltaRix.Interactions.Robotics
{
    public class ReportWorkResultRequest
    {
        private readonly Dictionary<string, object> mContent = new Dictionary<string, object>();

        [JsonProperty("content")]
        public Dictionary<string, object> Content
        {
            get
            {
                return mContent;
            }
        }

        public void AddValueToContentBody(string key, object value)
        {
            mContent[key] = value;
        }

        public void AddAutomationResult(string name, string status, string code, string message)
        {
            // Calling this twice keeps only the second automation result.
            mContent["pyAutomationToRun"] = new
            {
                pyAutomationName = name,
                pyAutomationStatus = status,
                pyStatusCode = code,
                pyAutomationStatusMessage = message
            };
        }

        public void AddRobotActivityLog(string robotActivityLog)
        {
            mContent["pyRuntimeLogFile"] = new
            {
                pxRequestorID = robotActivityLog
            };
        }
    }
}
