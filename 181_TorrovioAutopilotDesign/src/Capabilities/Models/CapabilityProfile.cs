/*
 * Holds the serializable settings of one capability; Requires is written as the enum member's name
 * through StringEnumConverter.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Torrovio.Design.Services;

namespace Torrovio.Autopilot.Design.Capabilities.Models
{
    public class CapabilityProfile : IAutopilotRequirementProvider
    {
        public string Rules { get; set; }

        /// <summary>
        /// The initializer matches the DefaultValue attribute, so a profile that omits this flag
        /// stays enabled.
        /// </summary>
        [DefaultValue(true)]
        public bool IsEnabled { get; set; } = true;

        public bool Default { get; set; }

        public string DisplayName { get; set; }

        public string Description { get; set; }

        public bool IsDiscoverable { get; set; }

        [JsonConverter(typeof(StringEnumConverter))]
        [DefaultValue(AutopilotRequirement.Normal)]
        public AutopilotRequirement Requires { get; set; }

        public bool IsContextAction { get; set; }

        /// <summary>
        /// These lists are get-only with initializers, so they are never null, and Newtonsoft.Json
        /// fills the existing instances when reading.
        /// </summary>
        public List<string> Inputs { get; } = new List<string>();

        public List<string> ExamplePhrases { get; } = new List<string>();

        public List<string> Commands { get; } = new List<string>();
    }
}
