/*
 * Describes one rule violation: code, severity, name, description, file, readable location text
 * and a structured location.
 */
using System.Diagnostics;

namespace Torrovio.Design.Models
{
    [DebuggerDisplay("{Code} : {Severity} : {Name} : {LocationText}")]
    public class Violation
    {
        public string Code { get; set; }
        public ViolationSeverity Severity { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string File { get; set; }
        public string LocationText { get; set; }

        public ViolationLocation Location { get; set; }
    }
}
