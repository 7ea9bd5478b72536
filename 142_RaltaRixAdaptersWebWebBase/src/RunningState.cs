/*
 * Unknown is zero, so an unset RunningState field reads as Unknown.
 */
namespace RaltaRix.Adapters.Web.WebBase
{
    public enum RunningState
    {
        Unknown = 0,

        Running = 1,

        Frozen = 2,

        Completed = 3,
    }
}
