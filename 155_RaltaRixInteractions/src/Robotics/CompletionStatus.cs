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
        CompletedWithErrors
    }
}
