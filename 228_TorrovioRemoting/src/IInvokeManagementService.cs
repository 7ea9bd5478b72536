namespace Torrovio.Remoting
{
    /// <summary>
    /// Carries the calls of the IPC proxies to the process that holds the objects, and the events of those objects back.
    /// </summary>
    public interface IInvokeManagementService
    {
        IInterfaceIdResolutionService InterfaceIdResolutionService { get; }

        IMethodReturnMessage Invoke(IMethodCallMessage message);

        IInvokeWait BeginInvoke(IMethodCallMessage message);

        void CompleteBeginInvoke(IInvokeWait invokeWait);

        IMethodReturnMessage RaiseEvent(IMethodCallMessage message);

        void RegisterProxy(RaltaRixIPCProxy proxy);

        void UnregisterProxy(RaltaRixIPCProxy proxy);

        void UnregisterProxy(IpcUri uri);

        IEventCollection EventCollection();
    }
}
