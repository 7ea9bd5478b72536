/*
 * Runs the messaging host's side of a Windows window-message link with UniversalWebSharingService
 * processes. Start writes the invocation thread's window handle into shared memory and signals the
 * startup event. Sharing services then register by sending RegisterServiceMessageId, and
 * OnMessageArrived records their handles, replays every stored ControlCreated message to each
 * newcomer and watches for its process exit. Virtual control messages are broadcast to every
 * registered handle through shared memory, and created controls are remembered per document until
 * that document is destroyed. Both collections are locked on themselves, and the blocking sends
 * always work on copies taken under the lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using RaltaRix.Adapters.Virtual.VirtualInterop;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;
using Torrovio.Interop;
using Torrovio.Memory;
using Torrovio.Remoting;
using Torrovio.Remoting.InvokeStructs;
using TraceLevel = System.Diagnostics.TraceLevel;

namespace RaltaRix.Adapters.Web.Universal.Common
{
    /// <summary>
    /// Synchronization object for MessagingHost (browser extension-created EXE) to talk to UniversalWebSharingService processes
    /// </summary>
    public class BrowserMessagingHostSynchronization : BrowserSynchronizationBase, IResponseWindowHandleProvider
    {
        /// <summary>
        /// Create a new MessagingHost synchronization object
        /// </summary>
        public BrowserMessagingHostSynchronization()
        {
        }

        #region Public Events

        /// <summary>
        /// Event to notify when a service connection has been established
        /// </summary>
        public event ServiceConnectionDelegate ServiceConnected;

        /// <summary>
        /// Event to notify when a service connection is disconnected
        /// </summary>
        public event ServiceDisconnectionDelegate ServiceDisconnected;

        /// <summary>
        /// A Browser Extension has shared adapter information, and it should be reported to the flag service.
        /// </summary>
        public event AdapterInfoReceivedDelegate AdapterInfoReceived;

        #endregion

        #region Public Methods

        /// <summary>
        /// Initialize MessagingHost synchronization and start listening for messages
        /// </summary>
        /// <param name="infixName">Name to identify this BCE</param>
        /// <returns>TRUE on success, FALSE on failure</returns>
        public override bool Start(string infixName)
        {
            var methodName = ClassName + ".Start";

            // the synchronization is Windows' window messages and file mapping (user32, kernel32): where there are none
            // (Mono on Linux) it does not start, and the messaging host answers its browser without it
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                Trace(TraceLevel.Warning, $"{methodName}: no window messages on this platform, not synchronizing {infixName}");
                return false;
            }

            // A failed base start returns here, before the mutex, shared memory or startup event
            // are touched.
            if (!base.Start(infixName))
            {
                return false;
            }            

            // Failing to create the mutex is only traced, and Start carries on and can still
            // return true.
            try
            {
                // Create the mutex, requesting initial ownership.
                mMessagingHostRunningMutex = new Mutex(true, mMessagingHostRunningMutexName);
            }
            catch (Exception ex)
            {
                Trace(TraceLevel.Error, $"{methodName}: {ex.GetType()} while creating {mMessagingHostRunningMutexName} mutex.");
                TraceException(ex);
            }

            // The mapping must be open before the handle is written into it. The sharing service
            // reads this same mapping in FinishConnectToMessagingHost with Marshal.ReadIntPtr.
            if (!OpenSharedMemory())
            {
                Trace(TraceLevel.Error, methodName + ": OpenSharedMemory failed");
                return false;
            }

            //Write the handles to our Form message pump so that it can be polled by client processes
            System.Runtime.InteropServices.Marshal.WriteInt32(mFileMappingPtr, mInvocationThread.Handle.ToInt32());

            // The startup event is opened and signalled only after the handle is in the mapping. A
            // sharing service released from its WaitAny by that signal therefore finds a non-zero
            // handle rather than zero, which it would treat as a failed connection.
            if (!OpenStartupEvent())
            {
                Trace(TraceLevel.Error, methodName + ": OpenStartupEvent failed");
                return false;
            }

            // Start listening for browser sharing services connections.
            mMessagingHostWaitHandle.Set();

            // True means the mapping holds the handle and waiting services have been released.
            // Registrations arrive later through OnMessageArrived.
            return true;
        }

        /// <summary>
        /// Send stop message to UniversalWebSharingService endpoints
        /// </summary>
        /// <returns>TRUE on success, FALSE on failure</returns>
        public override bool Stop()
        {
            var methodName = ClassName + ".Stop";
            var success = true;

            // not started where there are no window messages (see Start): no remote to tell
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return base.Stop();
            }

            // Sends RemoteShutdownMessageId to every registered service with this window's handle
            // as lParam. base.Stop runs in the finally block even if sending throws.
            try
            {
                var result = SendMessageToRemote(RemoteShutdownMessageId, IntPtr.Zero, Handle);
                // SendMessageToRemote in this class returns IntPtr.Zero after broadcasting, and
                // this check treats zero as success.
                if (result != IntPtr.Zero)
                {
                    Trace(TraceLevel.Error, $"{methodName}: Message failed to be sent. Error {result}");
                    success = false;
                }

                return success;
            }
            finally
            {
                base.Stop();
            }
        }

        /// <summary>
        /// Send a message to the remote process
        /// </summary>
        /// <param name="messageId">Message id</param>
        /// <param name="wParam">Param 1</param>
        /// <param name="lParam">Param 2</param>
        /// <returns>Return value</returns>
        public override IntPtr SendMessageToRemote(int messageId, IntPtr wParam, IntPtr lParam)
        {
            IEnumerable<IntPtr> currentRegisteredServices;
            // Copies the list under its lock and sends outside it. SendMessage blocks until each
            // service has handled the message, and a registration or removal arriving meanwhile
            // must not change the list being enumerated.
            lock (mRegisteredServices)
            {
                currentRegisteredServices = new List<IntPtr>(mRegisteredServices);
            }

            foreach (var registeredService in currentRegisteredServices)
            {
                // Each service's reply is ignored. With no registered services, nothing is sent.
                User.SendMessage(registeredService, messageId, wParam, lParam);
            }
            
            // Always zero, whatever the services returned.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Sends a message of controls being created
        /// </summary>
        /// <param name="message">Message to send</param>
        /// <returns>TRUE on success, FALSE on failure</returns>
        public bool SendVirtualControlCreatedMessage(VirtualControlCreatedMessage message)
        {
            var methodName = ClassName + ".SendVirtualControlCreatedMessage";

            var uri = message.Uri;
            // Created messages are stored by the uri's BrokerId and then by uri, so
            // SendAllMessages can replay them to a service that registers later.
            var uniqueDocumentId = message.Uri.BrokerId;
            lock (mDocumentToUrisAndMessages)
            {
                if (mDocumentToUrisAndMessages.ContainsKey(uniqueDocumentId))
                {
                    // A repeated uri keeps the first stored message and only traces a warning. The
                    // new message is still broadcast below.
                    if (mDocumentToUrisAndMessages[uniqueDocumentId].ContainsKey(uri))
                    {
                        Trace(TraceLevel.Warning, $"{methodName}: URI: {uri} already exists for document: {uniqueDocumentId}.");
                    }
                    else
                    {
                        mDocumentToUrisAndMessages[uniqueDocumentId].Add(uri, message);
                        Trace(TraceLevel.Info, $"{methodName}: Added URI: {uri} for document: {uniqueDocumentId}.");
                    }
                }
                else
                {
                    // This is a new document, so add it
                    var newUrisAndMessagesDict = new Dictionary<IpcUri, VirtualControlCreatedMessage> { { uri, message } };
                    mDocumentToUrisAndMessages.Add(uniqueDocumentId, newUrisAndMessagesDict);
                    Trace(TraceLevel.Info, $"{methodName}: Added document with URI: {uri} to list of current documents");
                }
            }

            // Stamps this host's window handle as the container before broadcasting. This happens
            // after storing and outside the lock.
            message.ContainerHwnd = new IpcHandle(Handle);

            Trace(TraceLevel.Verbose, $"{methodName}: Sending ControlCreated message for control {uri}, parent {message.ParentUri} to virtual control container {WindowHelper.HwndToString(Handle)}");
            // Returns the broadcast result, which is always true.
            return SendVirtualControlMessageToRemotes(message, IPCTranslatorMessageId.ControlCreated);
        }

        /// <summary>
        /// Sends a message of a control being destroyed
        /// </summary>
        /// <param name="message">Message to send</param>
        /// <returns>TRUE on success, FALSE on failure</returns>
        public bool SendVirtualControlDestroyedMessage(VirtualControlDestroyedMessage message)
        {
            var methodName = ClassName + ".SendVirtualControlDestroyedMessage";

            // Destruction is tracked per document: a destroyed message for a BrokerId drops every
            // created message stored for that document, not just its own uri. For example, with
            // uris A and B stored under document 7, destroying A removes both, so a service
            // registering later receives neither.
            var uniqueDocumentId = message.Uri.BrokerId;
            lock (mDocumentToUrisAndMessages)
            {
                if (mDocumentToUrisAndMessages.ContainsKey(uniqueDocumentId))
                {
                    // Iterates a copy of the inner dictionary, because removing keys from a
                    // Dictionary while enumerating it throws InvalidOperationException.
                    var currentUrisAndMessages =
                        new Dictionary<IpcUri, VirtualControlCreatedMessage>(mDocumentToUrisAndMessages[uniqueDocumentId]);

                    foreach (var uri in currentUrisAndMessages.Keys)
                    {
                        mDocumentToUrisAndMessages[uniqueDocumentId].Remove(uri);
                        Trace(TraceLevel.Info, $"{methodName}: Removed URI: {uri} from list of created controls");
                    }

                    mDocumentToUrisAndMessages.Remove(uniqueDocumentId);
                    Trace(TraceLevel.Info, $"{methodName}: Document {uniqueDocumentId} removed from list of of current documents.");
                }
                else
                {
                    // An unknown document is only traced, and the destroyed message is still
                    // broadcast.
                    Trace(TraceLevel.Warning, $"{methodName}: Document {uniqueDocumentId} was not in the list of current documents. Destroyed Message URI: {message.Uri}.");
                }
            }

            message.ContainerHwnd = new IpcHandle(Handle);

            Trace(TraceLevel.Verbose, $"{methodName}: Sending ControlDestroyed message for control {message.Uri} to virtual control container {WindowHelper.HwndToString(Handle)}");
            return SendVirtualControlMessageToRemotes(message, IPCTranslatorMessageId.ControlDeleted);
        }

        /// <summary>
        /// Raises an event for a specific control
        /// </summary>
        /// <param name="message">Message to send</param>
        /// <returns>TRUE on success, FALSE on failure</returns>
        public bool SendVirtualControlRaiseEventMessage(VirtualControlRaiseEventMessage message)
        {
            var methodName = ClassName + ".SendVirtualControlRaiseEventMessage";

            // Raise-event messages are not stored, so a service that registers later never
            // receives them; only created messages are replayed.
            Trace(TraceLevel.Verbose, $"{methodName}: Sending RaiseEvent {message.EventName} for control {message.Uri} to virtual control container {WindowHelper.HwndToString(Handle)}");
            return SendVirtualControlMessageToRemotes(message, IPCTranslatorMessageId.RaiseEvent);
        }

        /// <summary>
        /// Raises an event dynamically
        /// </summary>
        /// <param name="message">Message to send</param>
        /// <returns>TRUE on success, FALSE on failure</returns>
        public bool SendVirtualControlRaiseEventDynamicMessage(VirtualControlRaiseEventDynamicMessage message)
        {
            var methodName = ClassName + ".SendVirtualControlRaiseEventDynamicMessage";

            // Follows the same broadcast path as RaiseEvent, with its own message id, and is
            // likewise not stored.
            Trace(TraceLevel.Verbose, $"{methodName}: Sending RaiseEventDynamic {message.EventName} for control {message.Uri} to virtual control container {WindowHelper.HwndToString(Handle)}");
            return SendVirtualControlMessageToRemotes(message, IPCTranslatorMessageId.RaiseEventDynamic);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sends a virtual control message to all registered services
        /// </summary>
        /// <param name="virtualControlMessage">Message to send</param>
        /// <param name="messageId">ID of message</param>
        /// <returns>TRUE on success, FALSE on failure</returns>
        private bool SendVirtualControlMessageToRemotes(object virtualControlMessage, IPCTranslatorMessageId messageId)
        {
            var methodName = ClassName + ".SendVirtualControlMessageToRemotes";

            List<IntPtr> currentRegisteredServices;
            lock (mRegisteredServices)
            {
                currentRegisteredServices = new List<IntPtr>(mRegisteredServices);
            }

            // Is there at least one register service endpoint?
            if (currentRegisteredServices.Count == 0)
            {
                // With no services the message is dropped, and the method still returns true.
                Trace(TraceLevel.Verbose, methodName + ": No service endpoints are registered to receive the message");
            }
            else
            {
                // A message implementing ICopyableMessage is copied once per service, so each send
                // gets its own object. Any other message is sent as the same object to every
                // service.
                var copyableMessage = virtualControlMessage as ICopyableMessage;
                foreach (var registeredService in currentRegisteredServices)
                {
                    var message = virtualControlMessage;

                    //Is this a message we can copy so it can be sent to multiple sharing services?
                    if (copyableMessage != null)
                    {
                        message = copyableMessage.Copy();
                    }
                    
                    // Each call blocks until that service has processed the message, so services
                    // are served one after another in registration order.
                    SendVirtualControlMessage(registeredService, message, messageId);
                }

                // The original is disposed only when it was copyable, because the copies carried
                // every send. A non-copyable message is left alone.
                if (copyableMessage != null)
                {
                    //Is this a message that we can dispose of?
                    var disposableMessage = virtualControlMessage as IDisposable;
                    disposableMessage?.Dispose();
                }
            }

            // Success is reported even when individual sends fail. Those failures are only traced
            // in SendVirtualControlMessage.
            return true;
        }

        /// <summary>
        /// Sends a virtual control message to a specified service endpoint
        /// </summary>
        /// <param name="destinationHwnd">Hwnd of service endpoint</param>
        /// <param name="virtualControlMessage">Message to send</param>
        /// <param name="messageId">ID of message</param>
        private void SendVirtualControlMessage(IntPtr destinationHwnd, object virtualControlMessage, IPCTranslatorMessageId messageId)
        {
            var methodName = ClassName + ".SendVirtualControlMessage";
            //Send the actual message
            var sharedMemory = new SharedMemory(virtualControlMessage);
            // The message goes into one shared memory block. A transport container holding that
            // block's handle and the message id goes into a second block, so the receiver reaches
            // both through the single handle passed as lParam.
            var transportContainer = new Torrovio.Remoting.InvokeStructs.InvokeTransportContainer(sharedMemory.Handle, messageId);

            var transportContainerMemory = new SharedMemory(transportContainer);
            
            //This is a blocking call to prevent us from overrunning target process
            var result = User.SendMessage(destinationHwnd, 32775, Handle, transportContainerMemory.Handle);
            // A zero reply is traced as a failure, and the buffers are still freed below either
            // way.
            if (result == IntPtr.Zero)
            {
                Trace(TraceLevel.Error, $"{methodName}: Failure to send {messageId} message to remote process {WindowHelper.HwndToString(destinationHwnd)}");
            }
            else
            {
                Trace(TraceLevel.Verbose, $"{methodName}: Sent {messageId} message to UniversalWebSharingService {WindowHelper.HwndToString(destinationHwnd)}");
            }

            //cleanup shared memory sent to target.
            //We block until the target has processed the message, so the shared memory can be safely released here.
            transportContainerMemory.DeallocateAll();
            // Freed in the reverse order of creation.
            sharedMemory.DeallocateAll();           
        }

        #region Overrides

        /// <summary>
        /// Message arrived handler
        /// </summary>
        /// <param name="m">Message that arrived</param>
        /// <returns>TRUE if message was handled, FALSE if said message was not intended for this implementation</returns>
        protected override bool OnMessageArrived(ref Message m)
        {
            var methodName = ClassName + ".OnMessageArrived";

            if (m.Msg == RegisterServiceMessageId)
            {
                // SendRegisterServiceMessage in the sharing service checks for this reply of 1.
                // Any other reply counts there as a failed registration.
                m.Result = new IntPtr(1);
                // The registering service passes its own window handle as lParam.
                var serviceHwnd = m.LParam;

                lock (mRegisteredServices)
                {
                    // A handle that is already registered is not added twice. The connected event,
                    // the exit watch and the full replay below still run for it.
                    if (!mRegisteredServices.Contains(serviceHwnd))
                    {
                        mRegisteredServices.Add(serviceHwnd);
                        Trace(TraceLevel.Info, methodName + ": Successfully added service " + WindowHelper.HwndToString(serviceHwnd) + " to list of registered services");
                    }
                }

                // Raised on the message thread, outside the lock and before the replay.
                ServiceConnected?.Invoke(serviceHwnd);

                // Add to the wait list for if service window exits.
                if (!StartWatchForRemoteProcessExit(serviceHwnd))
                {
                    // A failed watch is only traced. The service stays registered, and only
                    // OnRemoteShutdown can then remove it.
                    Trace(TraceLevel.Warning, methodName + ": Failed to start watch for Remote Process Exit");
                }

                //Send existing messages
                SendAllMessages(serviceHwnd);

                return true;
            }

            if (m.Msg == SendAdapterInfoMessageId)
            {
                // The sharing service's SendAdapterInfo checks for this reply of 1. The reply is
                // set before the JSON is read, so an empty payload still counts as processed.
                m.Result = new IntPtr(1);
                // WParam carries the handle of the shared memory the sender created for the JSON.
                HandleAdapterInfo(m.WParam);
                return true;
            }

            // Messages other than these two fall through to the base class.
            return base.OnMessageArrived(ref m);
        }

        /// <summary>
        /// Handle a service stopping message
        /// </summary>
        /// <param name="remoteProcessHwnd">Remote process hwnd</param>
        private void HandleServiceStopping(IntPtr remoteProcessHwnd)
        {
            var methodName = ClassName + ".HandleServiceStopping";

            lock (mRegisteredServices)
            {
                // Remove from the list of registered services.
                mRegisteredServices.Remove(remoteProcessHwnd);
            }

            // This traces a removal even when the handle was not in the list. That happens, for
            // example, when both a shutdown message and a process exit arrive for the same
            // service.
            Trace(TraceLevel.Info, methodName + ": Successfully removed service " + WindowHelper.HwndToString(remoteProcessHwnd) + " from list of registered services");

            // The second argument is true when the last registered service has just gone.
            ServiceDisconnected?.Invoke(remoteProcessHwnd, mRegisteredServices.Count == 0);
        }

        /// <summary>
        /// Sends all the chrome messages it has received
        /// </summary>
        /// <param name="sharingServiceHwnd">Hwnd of sharing service to send to</param>
        private void SendAllMessages(IntPtr sharingServiceHwnd)
        {
            var methodName = ClassName + ".SendAllMessages";

            Dictionary<ulong, Dictionary<IpcUri, VirtualControlCreatedMessage>> currentDocumentToUrisAndMessages;

            int numberOfMessages = 0;

            //Create a deep copy of all the created messages we've been sent
            lock (mDocumentToUrisAndMessages)
            {
                // The nested dictionaries are rebuilt under the lock with new IpcUri keys. The
                // sends below therefore run on a snapshot while created or destroyed messages can
                // still change the stored map.
                currentDocumentToUrisAndMessages = new Dictionary<ulong, Dictionary<IpcUri, VirtualControlCreatedMessage>>();

                foreach (var documentId in mDocumentToUrisAndMessages.Keys)
                {
                    var newDictionary = new Dictionary<IpcUri, VirtualControlCreatedMessage>();

                    foreach (var key in mDocumentToUrisAndMessages[documentId].Keys)
                    {
                        newDictionary.Add(new IpcUri(key), mDocumentToUrisAndMessages[documentId][key]);
                    }

                    currentDocumentToUrisAndMessages.Add(documentId, newDictionary);
                }
            }

            //Now send them
            foreach (var messageView in currentDocumentToUrisAndMessages.Values)
            {
                foreach (var message in messageView.Values)
                {
                    // Replays go only to the registering service, as ControlCreated, with one
                    // blocking send per stored control.
                    SendVirtualControlMessage(sharingServiceHwnd, message, IPCTranslatorMessageId.ControlCreated);
                    ++numberOfMessages;
                }
            }

            // The count covers every document's stored controls. It is zero when nothing has been
            // created or every document was destroyed.
            Trace(TraceLevel.Info, $"{methodName}: Sent {numberOfMessages} Control Created messages to UniversalWebSharingService: {WindowHelper.HwndToString(sharingServiceHwnd)}");
        }

        /// <summary>
        /// Handles an adapter info message
        /// </summary>
        /// <param name="sharedMemoryHandle">Handle of shared memory </param>
        private void HandleAdapterInfo(IntPtr sharedMemoryHandle)
        {
            // Reads the JSON that the sharing service wrote as a Unicode string, and disposes the
            // SharedMemory wrapper once it has been read.
            string adapterInfoJson = string.Empty;
            using (var shared = new SharedMemory(sharedMemoryHandle))
            {
                adapterInfoJson = shared.ReadStringUnicode();
            }

            // Empty or null JSON raises no event.
            if (!string.IsNullOrEmpty(adapterInfoJson))
            {
                AdapterInfoReceived?.Invoke(adapterInfoJson);
            }
        }

        /// <summary>
        /// Message from the remote process that it is exiting
        /// </summary>
        /// <param name="remoteProcessHwnd"></param>
        protected override void OnRemoteShutdown(IntPtr remoteProcessHwnd)
        {
            // A shutdown message and a process exit both end in HandleServiceStopping, so a
            // service is removed whichever arrives first.
            HandleServiceStopping(remoteProcessHwnd);
        }

        /// <summary>
        /// Method from the WaitHandle that indicates the remote process with hwnd passed in has exited
        /// </summary>
        /// <param name="remoteProcessHwnd"></param>
        protected override void OnRemoteProcessExited(IntPtr remoteProcessHwnd)
        {
            HandleServiceStopping(remoteProcessHwnd);
        }

        /// <summary>
        /// Traces a message
        /// </summary>
        /// <param name="traceLevel">Trace level of message</param>
        /// <param name="message">Message to trace</param>
        protected override void Trace(TraceLevel traceLevel, string message)
        {
            // Sends the message to the base trace first, then to ScoutInterop with the level
            // mapped.
            base.Trace(traceLevel, message);

            // Verbose is the fallback. Error, Warning and Info map to their namesakes, and Verbose
            // or any other level, such as Off, is sent as Verbose.
            var torrovioTraceLevel = Torrovio.Interop.TraceLevel.Verbose;
            switch (traceLevel)
            {
                case TraceLevel.Error:
                    {
                        torrovioTraceLevel = Torrovio.Interop.TraceLevel.Error;
                        break;
                    }
                case TraceLevel.Warning:
                    {
                        torrovioTraceLevel = Torrovio.Interop.TraceLevel.Warning;
                        break;
                    }
                case TraceLevel.Info:
                    {
                        torrovioTraceLevel = Torrovio.Interop.TraceLevel.Info;
                        break;
                    }
            }

            // Every message from this class is tagged with the Web trace source.
            ScoutInterop.Trace(Torrovio.Interop.TraceSource.Web, torrovioTraceLevel, message);
        }

        /// <summary>
        /// Traces an exception
        /// </summary>
        /// <param name="ex">Exception to trace</param>
        protected override void TraceException(Exception ex)
        {
            // Exceptions go only to ScoutInterop; the base TraceException is not called.
            ScoutInterop.TraceException(Torrovio.Interop.TraceSource.Web, ex);
        }

        #endregion

        #region Get Methods
        /// <summary>
        /// Gets last registered service
        /// </summary>
        /// <returns></returns>
        public IntPtr GetActiveRegisteredService()
        {
            // Returns the most recently registered handle, or IntPtr.Zero when no service is
            // registered.
            return mRegisteredServices.LastOrDefault();
        }
        #endregion
      
        #endregion

        // Private member variables.
        private const string ClassName = "BrowserMessagingHostSynchronization";
        /// <summary>
        /// Window handles of the registered services
        /// </summary>
        private List<IntPtr> mRegisteredServices = new List<IntPtr>();
        /// <summary>
        /// Maps a document's BrokerId to its controls' uris and their stored ControlCreated
        /// messages. SendVirtualControlCreatedMessage adds entries,
        /// SendVirtualControlDestroyedMessage drops them per document, and SendAllMessages replays
        /// them. Access is guarded by locking the dictionary itself.
        /// </summary>
        private Dictionary<ulong, Dictionary<IpcUri, VirtualControlCreatedMessage>> mDocumentToUrisAndMessages = new Dictionary<ulong, Dictionary<IpcUri, VirtualControlCreatedMessage>>();
    }
}
