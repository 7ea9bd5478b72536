using System;
using System.ComponentModel.Design;
using System.Threading;
using Torrovio.Interop;
using Torrovio.Memory;
using Torrovio.Remoting.InvokeStructs;
using RaltaRix.Interop.External.Windows;

namespace Torrovio.Remoting
{
    /// <summary>
    /// Invoke management over window messages: a call is sent as the registered message WM_OS_IPC_INVOKE whose wParam
    /// is the shared memory handle of its transport container; the window that takes it in hands the container to
    /// <see cref="HandleMethodInvoke"/> and answers <see cref="SuccessSendMessageLResult"/> when it handled the call.
    /// </summary>
    public class WindowsMessageInvokeManagementService : InvokeManagementServiceBase, IWindowsMessageInvoke
    {
        /// <summary>
        /// The result a window gives back for a WM_OS_IPC_INVOKE it handled.
        /// </summary>
        public static readonly IntPtr SuccessSendMessageLResult = new IntPtr(0xABAB);

        private const int DefaultSendTimeout = 60000;

        private static readonly int WM_OS_IPC_INVOKE = User.RegisterWindowMessage("WM_OS_IPC_INVOKE");

        private IntPtr mTargetWindow;

        public WindowsMessageInvokeManagementService(IntPtr targetWindow, IInvokeNotification subscriber)
            : this(null, targetWindow, subscriber)
        {
        }

        public WindowsMessageInvokeManagementService(ITypeResolutionService typeResolutionService, IntPtr targetWindow, IInvokeNotification subscriber)
            : base(subscriber, typeResolutionService)
        {
            mTargetWindow = targetWindow;
        }

        /// <summary>
        /// Handles a call taken in as WM_OS_IPC_INVOKE: the wParam points at its transport container.
        /// </summary>
        public bool HandleMethodInvoke(IpcPointer invokeMessage)
        {
            InvokeTransportContainer container;
            using (SharedMemory containerMemory = new SharedMemory(invokeMessage, false))
            {
                container = (InvokeTransportContainer)containerMemory.ReadStructure(typeof(InvokeTransportContainer));
            }
            bool handled = HandleMessageReceivedSynchronous(container);

            // A call sent with BeginInvoke (posted) waits on the named event of its invoke id.
            uint invokeId;
            using (SharedMemory payloadMemory = new SharedMemory(container.PayloadHandle))
            {
                invokeId = ((BaseMessage)payloadMemory.ReadStructure(typeof(BaseMessage))).Id;
            }
            EventWaitHandle invokeCompleted;
            if (EventWaitHandle.TryOpenExisting(InvokeWait.ASYNC_EVENT_NAME_PREFIX + invokeId, out invokeCompleted))
            {
                using (invokeCompleted)
                {
                    invokeCompleted.Set();
                }
            }
            return handled;
        }

        /// <summary>
        /// The window the calls and events are sent to; a container that hands its invoke window on sets it.
        /// </summary>
        public IntPtr WindowHandle
        {
            get { return mTargetWindow; }
            set { mTargetWindow = value; }
        }

        /// <summary>
        /// Reads the event a RaiseEvent transport container carries without raising it; null if it holds none.
        /// </summary>
        public IRaiseEvent HandleParseRaiseEvent(InvokeTransportContainer container)
        {
            IRaiseEvent raiseEvent;
            HandleMessageReceivedInternal(container, true, out raiseEvent);
            return raiseEvent;
        }

        /// <summary>
        /// Raises an event read before (HandleParseRaiseEvent) to its subscribed delegate; false if none took it.
        /// </summary>
        public bool HandleRaiseEvent(IRaiseEvent raiseEvent)
        {
            return InvokeRaiseEvent(raiseEvent);
        }

        protected override string GetEndpointDescription()
        {
            return string.Format("HWND:{0:X8}", mTargetWindow.ToInt64());
        }

        protected override void SetupTransport()
        {
            // A window needs no return address: SendMessage answers in place.
        }

        protected override bool SendAsynchronous(InvokeTransportContainer invokeContainer)
        {
            SharedMemory containerMemory = new SharedMemory(invokeContainer);
            containerMemory.FreeOnDispose = false;
            return User.PostMessage(mTargetWindow, WM_OS_IPC_INVOKE, containerMemory.Handle, IntPtr.Zero);
        }

        protected override bool SendAsynchronous(InvokeTransportContainer invokeContainer, IInvokeWait invokeWait)
        {
            SharedMemory containerMemory = new SharedMemory(invokeContainer);
            containerMemory.FreeOnDispose = false;
            invokeWait.SharedMemoryHandles.Add(containerMemory.Handle);
            return User.PostMessage(mTargetWindow, WM_OS_IPC_INVOKE, containerMemory.Handle, IntPtr.Zero);
        }

        protected override SynchronousSendResult SendSynchronous(InvokeTransportContainer invokeContainer)
        {
            return SendSynchronous(invokeContainer, DefaultSendTimeout);
        }

        protected override SynchronousSendResult SendSynchronous(InvokeTransportContainer invokeContainer, int timeout)
        {
            return Send(invokeContainer, mTargetWindow, timeout);
        }

        protected override SynchronousSendResult SendEvent(InvokeTransportContainer invokeContainer, nint hwnd)
        {
            return Send(invokeContainer, hwnd == IntPtr.Zero ? mTargetWindow : hwnd, DefaultSendTimeout);
        }

        private static SynchronousSendResult Send(InvokeTransportContainer invokeContainer, IntPtr hwnd, int timeout)
        {
            if (hwnd == IntPtr.Zero || !User.IsWindow(hwnd))
            {
                return SynchronousSendResult.NotHandled;
            }

            using (SharedMemory containerMemory = new SharedMemory(invokeContainer))
            {
                IntPtr result = IntPtr.Zero;
                Thread sender = new Thread(() => result = User.SendMessage(hwnd, WM_OS_IPC_INVOKE, containerMemory.Handle, IntPtr.Zero));
                sender.IsBackground = true;
                sender.Start();
                if (!sender.Join(timeout))
                {
                    return SynchronousSendResult.Timeout;
                }

                if (result == SuccessSendMessageLResult)
                {
                    return SynchronousSendResult.HandledCorrectly;
                }
                return result == IntPtr.Zero ? SynchronousSendResult.NotHandled : SynchronousSendResult.HandledIncorrectly;
            }
        }
    }
}
