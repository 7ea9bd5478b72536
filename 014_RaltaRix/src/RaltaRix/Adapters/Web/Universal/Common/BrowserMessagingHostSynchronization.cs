/*
 * Serves as the messaging-host side of browser synchronization. It registers remote services that
 * announce their window through a window message, and it keeps every virtual-control-created
 * message grouped by document and URI. It forwards created, destroyed and raise-event messages to
 * every registered service by packing them into shared memory and calling SendMessage. Start must
 * succeed first: it runs the base start, takes the running mutex, maps the shared memory that
 * publishes the invocation thread handle, and signals the startup event. A newly registered
 * service is sent every stored created message. It is removed again when it sends a shutdown
 * message or its process exits. The service list and the document map are each guarded by a lock
 * on the collection itself.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using Messaging;
using RaltaRix.Adapters.Virtual.VirtualInterop;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;
using Torrovio.Interop;
using Torrovio.Memory;
using Torrovio.Remoting;
using Torrovio.Remoting.InvokeStructs;
using TraceLevel = System.Diagnostics.TraceLevel;

#endregion

namespace RaltaRix.Adapters.Web.Universal.Common
{
    public class BrowserMessagingHostSynchronization : BrowserSynchronizationBase, IResponseWindowHandleProvider
    {
        #region Private fields

        private const string ClassName = "BrowserMessagingHostSynchronization";
        /// <summary>
        /// This is the window message that carries every virtual-control command to a service. The
        /// command id itself travels inside the shared memory block, not in this message id.
        /// </summary>
        private const int SDK_IPC_COMMAND_MESSAGE_ID = 32775;
        /// <summary>
        /// Holds the window handles of registered services in registration order, without
        /// duplicates. Every change happens under a lock on this list.
        /// </summary>
        private List<IntPtr> mRegisteredServices = new List<IntPtr>();
        /// <summary>
        /// Keys created messages first by document (the URI's BrokerId) and then by control URI. A
        /// service that registers later can therefore be sent every control that already exists.
        /// </summary>
        private Dictionary<ulong, Dictionary<IpcUri, VirtualControlCreatedMessage>> mDocumentToUrisAndMessages =
            new Dictionary<ulong, Dictionary<IpcUri, VirtualControlCreatedMessage>>();

        #endregion

        #region AdapterInfoReceived

        /// <summary>
        /// Raised with the non-empty string read from the adapter-info shared memory.
        /// </summary>
        public event AdapterInfoReceivedDelegate AdapterInfoReceived;

        #endregion

        #region ServiceConnected

        /// <summary>
        /// Raised with the service window each time a register message arrives, including when that
        /// window was already registered.
        /// </summary>
        public event ServiceConnectionDelegate ServiceConnected;

        #endregion

        #region ServiceDisconnected

        /// <summary>
        /// Raised with the removed service window and a flag that is true when no registered
        /// service remains.
        /// </summary>
        public event ServiceDisconnectionDelegate ServiceDisconnected;

        #endregion

        #region Overridden Methods

        /// <summary>
        /// Returns false before touching the mutex or shared memory when the base start refuses,
        /// for example when the same infix name is already started.
        /// </summary>
        public override bool Start(string infixName)
        {
            var className = "BrowserMessagingHostSynchronization.Start";

            if (!base.Start(infixName))
            {
                return false;
            }

            try
            {
                // Creating the named mutex with initial ownership marks the host as running for
                // this infix name. A failure is only traced and does not stop the start.
                mMessagingHostRunningMutex =
                    new Mutex(true, mMessagingHostRunningMutexName);
            }
            catch (Exception ex)
            {
                Trace(TraceLevel.Error,
                    $@"{className}: {ex.GetType()} while creating {mMessagingHostRunningMutexName} mutex.");
                TraceException(ex);
            }


            //Open the shared memory with the handle that will be used to synchronize messages with the remote
            if (!OpenSharedMemory())
            {
                // Without the mapping there is nowhere to publish the invocation thread handle, so
                // the start fails here.
                Trace(TraceLevel.Error, className + ": OpenSharedMemory failed");
                return false;
            }

            //Store the invocation thread in the shared memory
            Marshal.WriteInt32(mFileMappingPtr, mInvocationThread.Handle.ToInt32());

            //Open the named startup event handle that will be signaled when the messaging host is started up
            if (!OpenStartupEvent())
            {
                Trace(TraceLevel.Error, className + ": OpenStartupEvent failed");
                return false;
            }

            // The event is set only after the thread handle has been written to shared memory.
            // Because it is manual-reset, it stays signalled for every waiter.
            mMessagingHostWaitHandle.Set();

            //Everything started OK
            return true;
        }

        /// <summary>
        /// Broadcasts the shutdown message to every registered service. The base stop runs in the
        /// finally block, so the invocation thread is torn down even when sending throws.
        /// </summary>
        public override bool Stop()
        {
            var className = "BrowserMessagingHostSynchronization.Stop";
            var retVal = true;

            try
            {
                //Send a command to each of the remote services shutting it down
                var result = SendMessageToRemote(RemoteShutdownMessageId, IntPtr.Zero, Handle);
                // This class's SendMessageToRemote returns IntPtr.Zero, so retVal stays true
                // unless a derived override reports otherwise.
                if (result != IntPtr.Zero)
                {
                    Trace(TraceLevel.Error, $@"{className}: Message failed to be sent. Error {result}");
                    retVal = false;
                }

                return retVal;
            }
            finally
            {
                //Perform the base class stopping implementation
                base.Stop();
            }
        }

        /// <summary>
        /// Sends the message synchronously to each registered service, ignoring each reply. The
        /// method always returns IntPtr.Zero.
        /// </summary>
        public override IntPtr SendMessageToRemote(int messageId, IntPtr wParam, IntPtr lParam)
        {
            //We need to generate a copy of the list, as we can discover during the sending of the message that a
            //remote has shut down and that it needs to be removed from the list. We don't want to be modifying the
            //list while we're enumerating it, so we enumerate a copy and modify the actual list.
            List<IntPtr> registeredServices;
            lock (mRegisteredServices)
            {
                registeredServices = new List<IntPtr>(mRegisteredServices);
            }

            foreach (var sharingServiceHwnd in registeredServices)
            {
                //Send the message using SendMessage: its the host's job to decide if the message will eventually
                //be sent asynchronously
                User.SendMessage(sharingServiceHwnd, messageId, wParam, lParam);
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Stores the message before forwarding it so SendAllMessages can replay it to services
        /// that register later. For a duplicate URI, the first stored message is kept and only a
        /// warning is traced, but the new message is still sent.
        /// </summary>
        public bool SendVirtualControlCreatedMessage(VirtualControlCreatedMessage message)
        {
            const string methodName = "BrowserMessagingHostSynchronization.SendVirtualControlCreatedMessage";
            var dataUri = message.Uri;
            var documentId = message.Uri.BrokerId;

            lock (mDocumentToUrisAndMessages)
            {
                // The first control of a document creates the inner dictionary; later controls of
                // the same document are added to it.
                if (mDocumentToUrisAndMessages.ContainsKey(documentId))
                {
                    if (mDocumentToUrisAndMessages[documentId].ContainsKey(dataUri))
                    {
                        Trace(TraceLevel.Warning, $@"{methodName}: URI: {dataUri} already exists for document: {documentId}.");
                    }
                    else
                    {
                        mDocumentToUrisAndMessages[documentId].Add(dataUri, message);
                        Trace(TraceLevel.Info, $@"{methodName}: Added URI: {dataUri} for document: {documentId}.");
                    }
                }
                else
                {
                    var vcMessages = new Dictionary<IpcUri, VirtualControlCreatedMessage> {{dataUri, message}};
                    mDocumentToUrisAndMessages.Add(documentId, vcMessages);
                    Trace(TraceLevel.Info, $@"{methodName}: Added document with URI: {dataUri} to list of current documents");
                }
            }

            //Setting this message's HWND to that of the Virtual Container so that after COM marshalling,
            //the Sharing service can get the correct HWND
            message.ContainerHwnd = new IpcHandle(Handle);

            Trace(TraceLevel.Verbose, $@"{methodName}: Sending ControlCreated message for control {dataUri}, parent {message.ParentUri} to virtual control container {WindowHelper.HwndToString(Handle.ToInt32())}");
            // Returns true whenever forwarding completes, including when no service is registered.
            return SendVirtualControlMessageToRemotes(message, IPCTranslatorMessageId.SDK_IPC_SEND_MESSAGE);
        }

        /// <summary>
        /// Destroying any control removes every stored created message of its document, because the
        /// map entry is dropped by BrokerId, not by this one URI. The destroyed message is
        /// forwarded even when the document was unknown.
        /// </summary>
        public bool SendVirtualControlDestroyedMessage(VirtualControlDestroyedMessage message)
        {
            const string methodName = "BrowserMessagingHostSynchronization.SendVirtualControlDestroyedMessage";
            var documentId = message.Uri.BrokerId;

            lock (mDocumentToUrisAndMessages)
            {
                if (mDocumentToUrisAndMessages.ContainsKey(documentId))
                {
                    // Iterates over a copy of the inner dictionary because removing entries from
                    // the dictionary being enumerated would throw.
                    var virtualControlsInDocument =
                        new Dictionary<IpcUri, VirtualControlCreatedMessage>(mDocumentToUrisAndMessages[documentId]);
                    foreach (var dataUri in virtualControlsInDocument.Keys)
                    {
                        mDocumentToUrisAndMessages[documentId].Remove(dataUri);
                        Trace(TraceLevel.Info, $@"{methodName}: Removed URI: {dataUri} from list of created controls");
                    }

                    mDocumentToUrisAndMessages.Remove(documentId);
                    Trace(TraceLevel.Info, $@"{methodName}: Document {documentId} removed from list of of current documents.");
                }
                else
                {
                    Trace(TraceLevel.Warning,
                        $@"{methodName}: Document {documentId} was not in the list of current documents. Destroyed Message URI: {message.Uri}.");
                }
            }

            //Setting this message's HWND to that of the Virtual Container so that after COM marshalling, the Sharing service can get the correct HWND
            message.ContainerHwnd = new IpcHandle(Handle);

            Trace(TraceLevel.Verbose, $@"{methodName}: Sending ControlDestroyed message for control {message.Uri} to virtual control container {WindowHelper.HwndToString(Handle.ToInt32())}");
            return SendVirtualControlMessageToRemotes(message, IPCTranslatorMessageId.SDK_IPC_DESTROY_CONTROL_MESSAGE);
        }

        /// <summary>
        /// Raise-event messages are not stored, so only services registered at this moment receive
        /// them.
        /// </summary>
        public bool SendVirtualControlRaiseEventMessage(VirtualControlRaiseEventMessage message)
        {
            const string methodName = "BrowserMessagingHostSynchronization.SendVirtualControlRaiseEventMessage";

            Trace(TraceLevel.Verbose, $@"{methodName}: Sending RaiseEvent {message.EventName} for control {message.Uri} to virtual control container {WindowHelper.HwndToString(Handle.ToInt32())}");
            return SendVirtualControlMessageToRemotes(message, IPCTranslatorMessageId.SDK_IPC_RAISE_EVENT_MESSAGE);
        }

        /// <summary>
        /// Like SendVirtualControlRaiseEventMessage, this is forwarded without being stored and
        /// uses the dynamic raise-event command id.
        /// </summary>
        public bool SendVirtualControlRaiseEventDynamicMessage(VirtualControlRaiseEventDynamicMessage message)
        {
            const string methodName = "BrowserMessagingHostSynchronization.SendVirtualControlRaiseEventDynamicMessage";

            Trace(TraceLevel.Verbose, $@"{methodName}: Sending RaiseEventDynamic {message.EventName} for control {message.Uri} to virtual control container {WindowHelper.HwndToString(Handle.ToInt32())}");
            return SendVirtualControlMessageToRemotes(message,
                IPCTranslatorMessageId.SDK_IPC_RAISE_EVENT_DYNAMIC_MESSAGE);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// When the message implements ICopyableMessage, each service gets its own copy and the
        /// original is disposed afterwards if it is IDisposable. Otherwise the same instance goes
        /// to every service and is never disposed here.
        /// </summary>
        private bool SendVirtualControlMessageToRemotes(object virtualControlMessage,
            IPCTranslatorMessageId messageId)
        {
            const string methodName = "BrowserMessagingHostSynchronization.SendVirtualControlMessageToRemotes";

            //We need to generate a copy of the list, as we can discover during the sending of the COM message that a
            //remote has shut down and that it needs to be removed from the list. We don't want to be modifying the
            //list while we're enumerating it, so we enumerate a copy and modify the actual list.
            var registeredServices = new List<IntPtr>();
            lock (mRegisteredServices)
            {
                registeredServices.AddRange(mRegisteredServices);
            }

            // With no services there is nothing to send, and the call still counts as success.
            if (registeredServices.Count == 0)
            {
                Trace(TraceLevel.Verbose,
                    $@"{methodName}: No service endpoints are registered to receive the message");
                return true;
            }

            var copyable = virtualControlMessage as ICopyableMessage;

            foreach (var sharingServiceHwnd in registeredServices)
            {
                var messageCopy = virtualControlMessage;
                if (copyable != null)
                {
                    messageCopy = copyable.Copy();
                }

                SendVirtualControlMessage(sharingServiceHwnd, messageCopy, messageId);
            }

            // A copyable message is disposed only after all copies have been sent, so no service
            // receives a disposed original.
            if (copyable != null && virtualControlMessage is IDisposable)
            {
                ((IDisposable) virtualControlMessage).Dispose();
            }

            return true;
        }

        /// <summary>
        /// Wraps the message twice in shared memory: the message block first, then a container
        /// holding that block's handle and the command id. The container's handle goes in lParam
        /// and this window's handle in wParam.
        /// </summary>
        private void SendVirtualControlMessage(IntPtr destinationHwnd, object virtualControlMessage, IPCTranslatorMessageId messageId)
        {
            const string methodName = "BrowserMessagingHostSynchronization.SendVirtualControlMessage";

            //You can't do arbitrary marshalling of dynamic data structures: they have to be copied.
            //So we store the data in shared memory first
            var virtualControlMessageSM = new SharedMemory(virtualControlMessage);

            var invokeOverTransport = new InvokeTransportContainer(virtualControlMessageSM.Handle, messageId);

            var sm = new SharedMemory(invokeOverTransport);

            var result = User.SendMessage(destinationHwnd, SDK_IPC_COMMAND_MESSAGE_ID, Handle, sm.Handle);

            // A zero reply from the receiver is treated as failure. The failure is only traced,
            // and the method returns nothing either way.
            if (result == IntPtr.Zero)
            {
                Trace(TraceLevel.Error,
                    $@"{methodName}: Failure to send {messageId} message to remote process {WindowHelper.HwndToString(destinationHwnd)}");
            }
            else
            {
                Trace(TraceLevel.Verbose, $@"{methodName}: Sent {messageId} message to UniversalWebSharingService {WindowHelper.HwndToString(destinationHwnd)}");
            }

            // SendMessage blocks until the receiver has processed the message. Both blocks are
            // freed after it returns, the container first and then the message block it points to.
            sm.DeallocateAll();
            virtualControlMessageSM.DeallocateAll();
        }

        /// <summary>
        /// Handles the register-service and adapter-info messages here and passes anything else to
        /// the base. Both handled cases set the MESSAGE_SUCCESS reply before doing their work.
        /// </summary>
        protected override bool OnMessageArrived(ref Message m)
        {
            const string methodName = "BrowserMessagingHostSynchronization.OnMessageArrived";

            if (m.Msg == RegisterServiceMessageId)
            {
                //Indicate success
                m.Result = new IntPtr(MESSAGE_SUCCESS);

                // For a register message, lParam is the service's window handle.
                var registeredService = m.LParam;

                //Add the registered service to the list of services
                lock (mRegisteredServices)
                {
                    // A repeated register message does not add a duplicate, but everything after
                    // the lock still runs again: the event, a new process watch, and a full
                    // replay.
                    if (!mRegisteredServices.Contains(registeredService))
                    {
                        mRegisteredServices.Add(registeredService);
                        Trace(TraceLevel.Info,
                            $@"{methodName}: Successfully added service {WindowHelper.HwndToString(registeredService)} to list of registered services");
                    }
                }

                ServiceConnected?.Invoke(registeredService);

                // If the watch fails, the service stays registered, and only an explicit shutdown
                // message will remove it.
                if (!StartWatchForRemoteProcessExit(registeredService))
                {
                    Trace(TraceLevel.Warning, $@"{methodName}: Failed to start watch for Remote Process Exit");
                }

                //Send all documents across to the remote since it may have started up after they
                //had already been created
                SendAllMessages(registeredService);
                return true;
            }

            if (m.Msg == SendAdapterInfoMessageId)
            {
                m.Result = new IntPtr(MESSAGE_SUCCESS);

                // wParam carries the handle of the shared memory that holds the adapter-info
                // string.
                HandleAdapterInfo(m.WParam);

                return true;
            }

            //Pass unhandled messages to the base class
            return base.OnMessageArrived(ref m);
        }

        /// <summary>
        /// Both the shutdown message and the process-exit callback end here. The callback runs on a
        /// thread-pool thread, which is why the removal takes the lock. Removing a window that is
        /// not in the list changes nothing, but ServiceDisconnected is still raised.
        /// </summary>
        private void HandleServiceStopping(IntPtr remoteProcessHwnd)
        {
            const string methodName = "BrowserMessagingHostSynchronization.HandleServiceStopping";

            lock (mRegisteredServices)
            {
                mRegisteredServices.Remove(remoteProcessHwnd);
            }

            Trace(TraceLevel.Info,
                $@"{methodName}: Successfully removed service {WindowHelper.HwndToString(remoteProcessHwnd)} from list of registered services");

            // The flag is true when the last service has gone, for example after the only
            // registered window exits.
            ServiceDisconnected?.Invoke(remoteProcessHwnd, mRegisteredServices.Count == 0);
        }

        /// <summary>
        /// Replays every stored created message to one newly registered service. The snapshot is
        /// built under the lock and the sends happen outside it.
        /// </summary>
        private void SendAllMessages(IntPtr sharingServiceHwnd)
        {
            const string methodName = "BrowserMessagingHostSynchronization.SendAllMessages";

            Dictionary<ulong, Dictionary<IpcUri, VirtualControlCreatedMessage>> virtualControlCreatedMessages;
            int numMessagesSent;

            //We can't just use ToArray and iterate through the array since it is only a shallow copy
            //and the inner dictionaries and IpcUris also need to be cloned
            lock (mDocumentToUrisAndMessages)
            {
                virtualControlCreatedMessages = new Dictionary<ulong, Dictionary<IpcUri, VirtualControlCreatedMessage>>();
                foreach (var kvp in mDocumentToUrisAndMessages)
                {
                    var uriMessageDictionary =
                        new Dictionary<IpcUri, VirtualControlCreatedMessage>();
                    foreach (var uriMessagePair in kvp.Value)
                    {
                        // Only the URI keys are cloned; the message objects in the snapshot are
                        // the same instances as in the map.
                        uriMessageDictionary.Add(new IpcUri(uriMessagePair.Key), uriMessagePair.Value);
                    }
                    virtualControlCreatedMessages.Add(kvp.Key, uriMessageDictionary);
                }


                numMessagesSent = 0;
            }

            foreach (var currentDocumentCreatedMessages in virtualControlCreatedMessages.Values)
            {
                foreach (var createdMessageForUri in currentDocumentCreatedMessages.Values)
                {
                    // Stored messages are sent as they are, neither copied nor disposed, so they
                    // remain available for the next service that registers.
                    SendVirtualControlMessage(sharingServiceHwnd, createdMessageForUri,
                        IPCTranslatorMessageId.SDK_IPC_SEND_MESSAGE);
                    numMessagesSent++;
                }
            }

            Trace(TraceLevel.Info,
                $@"{methodName}: Sent {numMessagesSent} Control Created messages to UniversalWebSharingService: {WindowHelper.HwndToString(sharingServiceHwnd)}");
        }

        /// <summary>
        /// Reads a Unicode string from the shared memory whose handle arrived in wParam and
        /// disposes the block before raising the event. A null or empty string raises nothing.
        /// </summary>
        private void HandleAdapterInfo(IntPtr sharedMemoryHandle)
        {
            var infoReceived = string.Empty;
            using (var infoSharedMemory = new SharedMemory(sharedMemoryHandle))
            {
                infoReceived = infoSharedMemory.ReadStringUnicode();
            }

            if (!string.IsNullOrEmpty(infoReceived))
            {
                AdapterInfoReceived?.Invoke(infoReceived);
            }
        }

        /// <summary>
        /// A shutdown message and a process exit share the same removal path.
        /// </summary>
        protected override void OnRemoteShutdown(IntPtr remoteProcessHwnd)
        {
            HandleServiceStopping(remoteProcessHwnd);
        }

        protected override void OnRemoteProcessExited(IntPtr remoteProcessHwnd)
        {
            HandleServiceStopping(remoteProcessHwnd);
        }

        /// <summary>
        /// Sends each trace both to the base TraceLogged event and to ScoutInterop. Error, Warning
        /// and Info map one to one; every other level, including Off, is sent as Verbose.
        /// </summary>
        protected override void Trace(TraceLevel traceLevel, string message)
        {
            base.Trace(traceLevel, message);
            var messageTraceLevel = Torrovio.Interop.TraceLevel.Verbose;
            switch (traceLevel)
            {
                case System.Diagnostics.TraceLevel.Error:
                    messageTraceLevel = Torrovio.Interop.TraceLevel.Error;
                    break;
                case System.Diagnostics.TraceLevel.Warning:
                    messageTraceLevel = Torrovio.Interop.TraceLevel.Warning;
                    break;
                case System.Diagnostics.TraceLevel.Info:
                    messageTraceLevel = Torrovio.Interop.TraceLevel.Info;
                    break;
            }

            ScoutInterop.Trace(Torrovio.Interop.TraceSource.BrowserAdapter, messageTraceLevel, message);
        }

        /// <summary>
        /// Does not call the base, so TraceExceptionLogged is never raised for this class.
        /// </summary>
        protected override void TraceException(Exception ex)
        {
            ScoutInterop.TraceException(Torrovio.Interop.TraceSource.BrowserAdapter, ex);
        }

        /// <summary>
        /// Returns the most recently registered service that is still in the list, or IntPtr.Zero
        /// when none is registered.
        /// </summary>
        public IntPtr GetActiveRegisteredService()
        {
            return mRegisteredServices.LastOrDefault();
        }
        #endregion

    }
}
