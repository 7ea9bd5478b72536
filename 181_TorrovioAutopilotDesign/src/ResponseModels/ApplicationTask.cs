/*
 * Holds one application task from the model's reply; ApplicationId is kept out of JSON and is set
 * afterwards from the matched component.
 */
using System;
using Torrovio.Design;
using Newtonsoft.Json;
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.ResponseModels
{
    public class ApplicationTask
    {
        public string ApplicationName { get; set; }
        public string Task { get; set; }
        public string TaskSummary { get; set; }
        public bool TaskCompleted { get; set; }

        [JsonIgnore]
        public ComponentIdentity ApplicationId { get; set; }
    }
}
