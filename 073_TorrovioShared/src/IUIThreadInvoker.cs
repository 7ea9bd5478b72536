namespace Torrovio.Shared
{
    public interface IUIThreadInvoker
    {
        bool Invoke(System.Action action, params object[] args);
        bool Invoke(System.Action action, UIPriority priority, params object[] args);

        bool ScheduleInvoke(System.Action action, params object[] args);
        bool ScheduleInvoke(System.Action action, UIPriority priority, params object[] args);
    }
}
