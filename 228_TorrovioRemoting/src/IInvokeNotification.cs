using Torrovio.Remoting.InvokeStructs;

namespace Torrovio.Remoting
{
    /// <summary>
    /// The receiver of the calls and event subscriptions that an invoke management service takes in.
    /// </summary>
    public interface IInvokeNotification
    {
        nint GetTopLevelHwndForObject(ulong objectId);

        void InvokeReceived(ref FastInvokeMethod fastInvokeMethod);

        void EventSubscriptionReceived(ref FastAddEventHandler eventSubscriptionNotice);

        void EventUnsubscriptionReceived(ref FastRemoveEventHandler eventUnsubscriptionNotice);
    }

    /// <summary>
    /// Hands out the invoke management service of a broker.
    /// </summary>
    public interface IInvokeSupport
    {
        IInvokeManagementService GetInvokeManagementService();
    }

    /// <summary>
    /// Marks the translator classes of a broker.
    /// </summary>
    public interface ITranslatorTypes
    {
    }

    /// <summary>
    /// Marks a .NET broker.
    /// </summary>
    public interface IDotNetBroker
    {
    }

    /// <summary>
    /// An invoke management service that takes calls in as window messages (WM_OS_IPC_INVOKE).
    /// </summary>
    public interface IWindowsMessageInvoke
    {
        /// <summary>
        /// Handles the call whose transport container the message's wParam points at.
        /// </summary>
        bool HandleMethodInvoke(Torrovio.Interop.IpcPointer invokeMessage);
    }
}
