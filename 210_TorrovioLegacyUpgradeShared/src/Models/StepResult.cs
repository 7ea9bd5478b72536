/*
 * Outcomes an upgrade step can report, ranging from success through warnings to aborting errors.
 */
namespace Torrovio.LegacyUpgrade.Shared.Models
{
    public enum StepResult
    {
        Success,
        Error,
        ErrorAbort,
        AlreadyRun,
        Warning
    }
}
