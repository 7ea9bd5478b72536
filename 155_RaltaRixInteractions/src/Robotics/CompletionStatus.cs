/*
 * Lists the completion outcomes. Each value carries a Description attribute with its display text,
 * for example "Completed with errors" for CompletedWithErrors.
 */
using System.ComponentModel;

namespace RaltaRix.Interactions.Robotics
{
    public enum CompletionStatus
    {
        [Description("Did not complete")]
        DidNotComplete,

        [Description("Completed")]
        Completed,

        [Description("Completed with errors")]
        CompletedWithErrors,

        // the statuses robot activities and the robot manager's automation requests report
        [Description("Success")]
        Success,

        [Description("Error")]
        Error
    }
}
