using System;

namespace Torrovio.ProjectAnalysis.Analyzers
{
    /// <summary>
    /// Marks an analyzer property whose value the user may configure for the given violation codes; the violation
    /// type loader stores <see cref="DefaultValue"/> under <see cref="DisplayName"/> in the custom values of the violation types.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class CustomAnalyzerValueAttribute : Attribute
    {
        public CustomAnalyzerValueAttribute(string displayName, string[] violationCodes, object defaultValue)
        {
            this.DisplayName = displayName;
            this.ViolationCodes = violationCodes;
            this.DefaultValue = defaultValue;
        }

        public string DisplayName { get; }

        public string[] ViolationCodes { get; }

        public object DefaultValue { get; }
    }
}
