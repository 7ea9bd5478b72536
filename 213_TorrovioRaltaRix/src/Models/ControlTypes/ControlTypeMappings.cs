/*
 * Describes, for each technology, which class implements each control type and which properties,
 * methods, events and wait-on events it adds or excludes. Each ControlTypeMapping pairs a class
 * name and its base class with inclusion and exclusion lists of member names. The three technology
 * config classes share one shape and differ only in the name given to their Configuration
 * attribute. After deserialization, every list on a mapping is guaranteed non-null, so consuming
 * code can enumerate them directly.
 */
using Torrovio.RaltaRix.Models.ControlTypes;
using Torrovio.Shared;
using System.Collections.Generic;

namespace Torrovio.RaltaRix.Models.ControlTypes
{
    /// <summary>
    /// Represents a mapping between a control type enum and a class implementation.
    /// </summary>
    public class ControlTypeMapping
    {
        /// <summary>
        /// Gets or sets the fully qualified class name that implements the control type.
        /// </summary>
        public string ClassName { get; set; }
        /// <summary>
        /// Gets or sets the fully qualified base class name.
        /// </summary>
        public string BaseClass { get; set; }
        /// <summary>
        /// Gets or sets the list of properties for this control type.
        /// </summary>
        public List<string> Properties { get; set; } = new List<string>();
        /// <summary>
        /// Gets or sets the list of properties to exclude from this control type.
        /// </summary>
        public List<string> ExcludedProperties { get; set; } = new List<string>();
        /// <summary>
        /// Gets or sets the list of methods for this control type.
        /// </summary>
        public List<string> Methods { get; set; } = new List<string>();
        /// <summary>
        /// Gets or sets the list of methods to exclude from this control type.
        /// </summary>
        public List<string> ExcludedMethods { get; set; } = new List<string>();
        /// <summary>
        /// Gets or sets the list of events for this control type.
        /// </summary>
        public List<string> Events { get; set; } = new List<string>();
        /// <summary>
        /// Gets or sets the list of events to exclude from this control type.
        /// </summary>
        public List<string> ExcludedEvents { get; set; } = new List<string>();
        /// <summary>
        /// Gets or sets the list of events to wait on for this control type.
        /// </summary>
        public List<string> WaitOnEvents { get; set; } = new List<string>();
        /// <summary>
        /// Gets or sets the list of events to exclude from the WaitOn events for this control type.
        /// </summary>
        public List<string> ExcludedWaitOnEvents { get; set; } = new List<string>();

        /// <summary>
        /// Called after the object has been deserialized.
        /// Initializes null list properties to empty lists for backward compatibility.
        /// </summary>
        /// <param name="context">The streaming context.</param>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        [System.Runtime.Serialization.OnDeserialized]
        internal void OnDeserializedMethod(System.Runtime.Serialization.StreamingContext context)
        {
            // Deserialization can assign null when a list is written as null in the source,
            // replacing the initializer's empty list; this restores an empty list so enumerating
            // Properties needs no null check.
            if (Properties == null) Properties = new List<string>();
            // The exclusion lists get the same treatment, so a mapping that names only additions
            // ends up with empty exclusion sets rather than nulls.
            if (ExcludedProperties == null) ExcludedProperties = new List<string>();
            // Methods is normalized separately from properties and events; no list depends on
            // another being present.
            if (Methods == null) Methods = new List<string>();
            if (ExcludedMethods == null) ExcludedMethods = new List<string>();
            // Events and ExcludedEvents follow the same rule as the property and method lists
            // above.
            if (Events == null) Events = new List<string>();
            if (ExcludedEvents == null) ExcludedEvents = new List<string>();
            // The OnDeserialized attribute makes this run after all members are populated, so the
            // wait-on lists are checked against their final values.
            if (WaitOnEvents == null) WaitOnEvents = new List<string>();
            // Lists that were filled are left as they are and only nulls are replaced, so running
            // this more than once loses no data.
            if (ExcludedWaitOnEvents == null) ExcludedWaitOnEvents = new List<string>();
        }
    }

    /// <summary>
    /// Represents the setting for textual automation control type mappings.
    /// </summary>
    [Configuration("ControlTypeMapping_Text", ConfigurationLocation.ProductConfigurationFiles, ConfigurationBehavior.Single, MustExist = false)]
    public class TextTechnologyControlTypeConfig : ITechnologyControlTypeConfig
    {
        /// <summary>
        /// Gets or sets the version of the control type mappings configuration.
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// Gets or sets the list of control type mappings.
        /// </summary>
        public List<ControlTypeMapping> ControlTypeMappings { get; set; } = new List<ControlTypeMapping>();
        /// <summary>
        /// Gets or sets the technology this mapping is for.
        /// </summary>
        public string Technology { get; set; }
    }

    /// <summary>
    /// Represents the setting for web automation control type mappings.
    /// </summary>
    [Configuration("ControlTypeMapping_Web", ConfigurationLocation.ProductConfigurationFiles, ConfigurationBehavior.Single, MustExist = false)]
    public class WebTechnologyControlTypeConfig : ITechnologyControlTypeConfig
    {
        /// <summary>
        /// Gets or sets the version of the control type mappings configuration.
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// Gets or sets the list of control type mappings.
        /// </summary>
        public List<ControlTypeMapping> ControlTypeMappings { get; set; } = new List<ControlTypeMapping>();
        /// <summary>
        /// Gets or sets the technology this mapping is for.
        /// </summary>
        public string Technology { get; set; }
    }

    /// <summary>
    /// Represents the setting for windows automation control type mappings.
    /// </summary>
    [Configuration("ControlTypeMapping_Windows", ConfigurationLocation.ProductConfigurationFiles, ConfigurationBehavior.Single, MustExist = false)]
    public class WindowsTechnologyControlTypeConfig : ITechnologyControlTypeConfig
    {
        /// <summary>
        /// Gets or sets the version of the control type mappings configuration.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the list of control type mappings for Windows technology.
        /// </summary>
        public List<ControlTypeMapping> ControlTypeMappings { get; set; } = new List<ControlTypeMapping>();

        /// <summary>
        /// Gets or sets the technology this mapping is for.
        /// </summary>
        public string Technology { get; set; }
    }
}
