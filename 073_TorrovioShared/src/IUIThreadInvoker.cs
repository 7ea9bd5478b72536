/*
 * Contract for running an action on the user-interface thread immediately or scheduled for later,
 * optionally at a UIPriority. Each call returns a bool.
 */
namespace Torrovio.Shared
{
    public interface IUIThreadInvoker
    {
        bool Invoke(global::System.Action action, params object[] args);
        bool Invoke(global::System.Action action, UIPriority priority, params object[] args);

        bool ScheduleInvoke(global::System.Action action, params object[] args);
        bool ScheduleInvoke(global::System.Action action, UIPriority priority, params object[] args);
    }
}
