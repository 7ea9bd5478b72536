/*
 * Task topics use distinct single-bit values (1, 2, 4, 8, 16), so several can be OR-ed into one
 * mask.
 */
namespace RaltaRix.Design;

public enum ComponentTaskTopic
{
    AutomationValidation = 1 << 0,

    /// <summary>
    /// Not used.
    /// </summary>
    Unused = 1 << 1,

    TargetEnvironmentValidation = 1 << 2,

    ProjectReferenceValidation = 1 << 3,

    ProjectAccessibilityValidation = 1 << 4,
}
