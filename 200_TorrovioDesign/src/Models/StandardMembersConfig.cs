/*
 * Configuration that lists, by type full name, the properties and methods treated as standard,
 * with a flag that chooses the standard view by default. All lists start empty rather than null.
 * Method parameters and return types are kept as plain strings.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using Torrovio.Shared;

namespace Torrovio.Design.Models
{
    [Configuration("TorrovioStandardMembersConfig")]
    [DebuggerDisplay("Types Count = {Types.Count}")]
    public class StandardMembersConfig
    {
        /// <summary>
        /// The initializer matches the DefaultValue attribute, which does not set the property by
        /// itself.
        /// </summary>
        [DefaultValue(true)]
        public bool DefaultToStandardView { get; set; } = true;

        public List<StandardTypeConfig> Types { get; set; } = new List<StandardTypeConfig>();
    }

    public class StandardPropertyConfig
    {
        public string Name { get; set; }

        /// <summary>
        /// Specifies whether the property is defined by Torrovio. The value "false" indicates a standard property.
        /// </summary>
        public bool IsUserDefined { get; set; }
    }

    public class StandardMethodConfig
    {
        public string Name { get; set; }

        public string Parameters { get; set; }

        public string Return { get; set; }
    }

    public class StandardTypeConfig
    {
        public string FullName { get; set; }

        public List<StandardPropertyConfig> Properties { get; set; } = new List<StandardPropertyConfig>();

        public List<StandardMethodConfig> Methods { get; set; } = new List<StandardMethodConfig>();
    }
}
