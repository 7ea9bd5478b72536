using System;
using System.Linq;
using System.Windows.Forms;
using RaltaRix.Adapters.Web.Universal.Common;
using Torrovio.Interop;
using Torrovio.Remoting;
using Torrovio.Remoting.InvokeStructs;
using Torrovio.Web.MessagingHost.Messaging;

namespace Torrovio.Web.MessagingHost
{
    /// <summary>
    /// The messaging host's side of the IPC with the web adapter (as VirtualControlMessageHandler uses it):
    /// a call the adapter sends as WM_OS_IPC_INVOKE to the synchronization window goes to the virtual control in the
    /// page as an InvokeMethodMessage, and its reply goes back as the call's return (JSONHelper.ProcessInvokeResult); the adapter's event
    /// subscriptions are kept, so that only subscribed events are sent on.
    /// </summary>
    public class MessagingHostVirtualBroker : IInvokeNotification
    {
        private const string ClassName = nameof(MessagingHostVirtualBroker);

        private readonly VirtualControlMessageHandler mMessageHandler;
        private readonly CEventCollection mEventCollection = new CEventCollection();
        private WindowsMessageInvokeManagementService mInvokeService;
        private int mInvokeMessageId;

        public MessagingHostVirtualBroker(VirtualControlMessageHandler messageHandler)
        {
            mMessageHandler = messageHandler;
        }

        /// <summary>
        /// Handles the window message if it is a call of the adapter's (WM_OS_IPC_INVOKE, wParam the call's container).
        /// </summary>
        public bool HandleMethodInvoke(ref Message m)
        {
            if (mInvokeMessageId == 0)
            {
                mInvokeMessageId = global::RaltaRix.Interop.External.Windows.User.RegisterWindowMessage("WM_OS_IPC_INVOKE");
            }
            if (m.Msg != mInvokeMessageId)
            {
                return false;
            }

            IntPtr responseWindow = mMessageHandler.BrowserMessagingHostSynchronization is IResponseWindowHandleProvider provider
                ? provider.GetActiveRegisteredService() : IntPtr.Zero;
            if (mInvokeService == null)
            {
                mInvokeService = new WindowsMessageInvokeManagementService(responseWindow, this);
            }
            else
            {
                mInvokeService.WindowHandle = responseWindow;
            }

            bool handled = mInvokeService.HandleMethodInvoke(new IpcPointer(m.WParam));
            if (handled)
            {
                m.Result = WindowsMessageInvokeManagementService.SuccessSendMessageLResult;
            }
            return handled;
        }

        /// <summary>
        /// Whether the adapter subscribed to the event of the control.
        /// </summary>
        public bool IsEventSubscribed(IpcUri uri, string eventName)
        {
            return mEventCollection.IsEventSubscribed(uri, eventName);
        }

        public IntPtr GetTopLevelHwndForObject(ulong objectId)
        {
            return IntPtr.Zero;
        }

        public void InvokeReceived(ref FastInvokeMethod fastInvokeMethod)
        {
            const string methodName = ClassName + ".InvokeReceived";

            var invokeMessage = new InvokeMethodMessage
            {
                MessageType = Messaging.MessageType.InvokeMethod,
                TransactionId = mMessageHandler.NextTransactionId,
                Uri = fastInvokeMethod.Uri,
                Method = fastInvokeMethod.Name,
                Args = (fastInvokeMethod.Args ?? new IPC_VARIANT[0]).Take(fastInvokeMethod.ArgsLength).Select(a => a.GetValue(false)).ToArray(),
                BrokerId = (long)fastInvokeMethod.Uri.BrokerId,
                Destination = InvokeDestination.JavaScriptBroker
            };

            if (mMessageHandler.SendInvokeMessage(invokeMessage, out string invokeResultJson, out string error))
            {
                fastInvokeMethod.mFastInvokeMessage.Uri = fastInvokeMethod.Uri;
                JSONHelper.ProcessInvokeResult(invokeResultJson, ref fastInvokeMethod.mFastInvokeMessage);
            }
            else
            {
                Tracing.TraceError(methodName, "{0} on {1} failed: {2}", invokeMessage.Method, invokeMessage.Uri, error);
                fastInvokeMethod.mFastInvokeMessage.SetReturnMessage(error, Environment.StackTrace);
            }
        }

        public void EventSubscriptionReceived(ref FastAddEventHandler eventSubscriptionNotice)
        {
            mEventCollection.UpdateEventCollection(eventSubscriptionNotice.Uri, eventSubscriptionNotice.EventName, this);
            eventSubscriptionNotice.mFastInvokeMessage.SetReturnMessage();
        }

        public void EventUnsubscriptionReceived(ref FastRemoveEventHandler eventUnsubscriptionNotice)
        {
            mEventCollection.RemoveEventProxy(eventUnsubscriptionNotice.Uri, eventUnsubscriptionNotice.EventName);
            eventUnsubscriptionNotice.mFastInvokeMessage.SetReturnMessage();
        }
    }
}
