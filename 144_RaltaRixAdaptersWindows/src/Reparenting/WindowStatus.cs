/*
 * Lists the reparenting states of a window; Created is the default.
 */
namespace RaltaRix.Adapters.Windows.Reparenting
{
    public enum WindowStatus
    {
        Created,
        Candidate,
        Reported,
        Reparented,
        Other
    }
}
