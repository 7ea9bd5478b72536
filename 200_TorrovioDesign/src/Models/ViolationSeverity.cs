/*
 * Numbered 1 to 4 rising from Ignore to Error; zero has no member.
 */
namespace Torrovio.Design.Models
{
    /// <summary>Violation Severities.</summary>
    public enum ViolationSeverity
    {
        Ignore = 1,
        Information = 2,
        Warning = 3,
        Error = 4
    }
}
