using System;
using Torrovio.Design.Models;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    /// <summary>
    /// Declares a violation type that an analyzer reports: its code, default severity, name, description and group.
    /// The violation type loader reads these from every analyzer type to build the list of violation types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class ViolationAttribute : Attribute
    {
        public ViolationAttribute(string code, ViolationSeverity severity, string name, string description, string group, bool isReadOnly = false, bool isGlobal = false)
        {
            this.Code = code;
            this.Severity = severity;
            this.Name = name;
            this.Description = description;
            this.Group = group;
            this.IsReadOnly = isReadOnly;
            this.IsGlobal = isGlobal;
        }

        public string Code { get; }

        public ViolationSeverity Severity { get; }

        public string Name { get; }

        public string Description { get; }

        public string Group { get; }

        /// <summary>
        /// Gets a value indicating whether the user may not change the severity of this violation type.
        /// </summary>
        public bool IsReadOnly { get; }

        /// <summary>
        /// Gets a value indicating whether the violation concerns the whole project rather than one automation.
        /// </summary>
        public bool IsGlobal { get; }
    }
}
