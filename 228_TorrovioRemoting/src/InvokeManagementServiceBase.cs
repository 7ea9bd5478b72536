/*
 * Carries remoting method calls, property accesses, event subscriptions and raised events across a
 * process boundary through shared memory, while subclasses supply the actual delivery through
 * SetupTransport and the abstract send members. Outgoing calls are marshaled into a shared block
 * stamped with a process-wide sequence number. Invoke and RaiseEvent wait for a synchronous
 * outcome, while BeginInvoke parks an InvokeWait in mQueuedInvokes until
 * HandleMessageReceivedAsynchronous matches a Return message by its Id or CompleteBeginInvoke
 * removes it. Incoming requests are read back by the HandleMessageReceived methods, which pass
 * method calls to the notification subscriber, dispatch raised events to delegates held in
 * mSubscribedDelegateCollection and write a reply for the sender. Add and remove handler calls are
 * counted locally first, so only the first subscription and the last removal of an event cross the
 * boundary.
 */
using Torrovio.Common.Memory;
using Torrovio.Memory;
using Torrovio.Remoting.InvokeStructs;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Diagnostics;
using System.ComponentModel.Design;
using System.Collections;
using System.Runtime.CompilerServices;

namespace Torrovio.Remoting
{
  /// <summary>
  /// Every public send path calls SetupTransport before it marshals anything, so subclasses see
  /// that hook once per call, not once per instance.
  /// </summary>
  public abstract class InvokeManagementServiceBase : IInvokeManagementService
  {
    /// <summary>
    /// Outcome reported by the synchronous and event senders; Invoke and RaiseEvent turn each value
    /// into either a read reply or a ReturnMessage that carries an exception.
    /// </summary>
    protected enum SynchronousSendResult
    {
      HandledCorrectly,
      NotHandled,
      HandledIncorrectly,
      Timeout
    }

    /// <summary>
    /// Every receive path rejects a message whose Id equals this value, and the sequence counter
    /// starts at 1, so freshly issued ids differ from it.
    /// </summary>
    public const int INVALID_TRANSACTION_ID = 0;
    /// <summary>
    /// This concrete instance is what the InterfaceIdResolutionService property returns; the
    /// protected mIdResolutionService field is a separate one and is not assigned in this class.
    /// </summary>
    private InterfaceIdResolutionService mInterfaceIdResolutionService = null;

    protected ITypeResolutionService mTypeResolutionService = null;
    /// <summary>
    /// Pending BeginInvoke waits keyed by uint sequence number; BeginInvoke, CompleteBeginInvoke
    /// and HandleMessageReceivedAsynchronous all read and write it, and each does so under a lock
    /// on the table itself.
    /// </summary>
    protected Hashtable mQueuedInvokes = null;
    protected Hashtable mIidMap = null;
    protected Hashtable mSubscribedDelegateMap = null;
    /// <summary>
    /// Proxies keyed by their IpcUri, so at most one proxy is held per Uri.
    /// </summary>
    protected Hashtable mRegisteredProxies = null;

    /// <summary>
    /// Local record of delegates per URI and event name; it decides whether a subscription call is
    /// forwarded and which delegates an incoming RaiseEvent reaches.
    /// </summary>
    protected SubscribedDelegateCollection mSubscribedDelegateCollection = null;
    protected IEventCollection mEventCollection = null;

    protected IInvokeNotification mInvokeNotificationSubscriber = null;
    protected IInterfaceIdResolutionService mIdResolutionService = null;

    protected object mSyncRoot = new object();

    /// <summary>
    /// Static, so ids are unique across every service instance in the process;
    /// GetNextSequenceNumber reads and advances it under sSequenceNumberLock.
    /// </summary>
    protected static uint sNextSequenceNumber = 1;
    private static readonly object sSequenceNumberLock = new object();

    /// <summary>
    /// The description only feeds error text; BeginInvoke uses the SendAsynchronous overload that
    /// takes a wait, the async receive path posts event replies with the other, Invoke uses
    /// SendSynchronous and RaiseEvent uses SendEvent with a target window handle.
    /// </summary>
    protected abstract string GetEndpointDescription();
    protected abstract void SetupTransport();
    protected abstract bool SendAsynchronous(InvokeTransportContainer invokeContainer);
    protected abstract bool SendAsynchronous(InvokeTransportContainer invokeContainer, IInvokeWait invokeWait);
    protected abstract SynchronousSendResult SendSynchronous(InvokeTransportContainer invokeContainer);
    protected abstract SynchronousSendResult SendSynchronous(InvokeTransportContainer invokeContainer, int timeout);
    protected abstract SynchronousSendResult SendEvent(InvokeTransportContainer invokeContainer, nint hwnd);


    /// <summary>
    /// All tables start empty; subscriber may be null, in which case the synchronous receive path
    /// answers method calls with an error reply and skips subscription notifications.
    /// </summary>
    public InvokeManagementServiceBase(IInvokeNotification subscriber, ITypeResolutionService typeResolutionService)
    {
      mInterfaceIdResolutionService = new InterfaceIdResolutionService();

      mTypeResolutionService = typeResolutionService;
      mInvokeNotificationSubscriber = subscriber;
      mQueuedInvokes = new Hashtable();
      mIidMap = new Hashtable();
      mSubscribedDelegateMap = new Hashtable();
      mSubscribedDelegateCollection = new SubscribedDelegateCollection();
      mEventCollection = new CEventCollection();
      mRegisteredProxies = new Hashtable();
    }

    public IInterfaceIdResolutionService InterfaceIdResolutionService
    { 
      get { return mInterfaceIdResolutionService; }
    }

    /// <summary>
    /// Every call message must carry its proxy under __ProxyInstance; because
    /// PreprocessEventMessages calls this first, a missing entry or one of another type makes
    /// Invoke and BeginInvoke throw ArgumentException before anything is marshaled.
    /// </summary>
    private RaltaRixIPCProxy GetProxyFromMessage(IMethodCallMessage message)
    {
      RaltaRixIPCProxy proxy = message.Properties["__ProxyInstance"] as RaltaRixIPCProxy;

      if (null == proxy)
      {
        throw new ArgumentException("The Properties IDictionary does not contain an entry for __ProxyInstance");
      }
      return proxy;
    }

    /// <summary>
    /// Queue an async call and return an InvokeWait object
    /// 
    /// The method will pre-process the delegate subscription messages, then marshal the method call, send it, and return an object which tracks the pending call
    /// 
    /// NOTE: Do not forget to call CompleteBeginInvoke after your call has finished.
    /// 
    /// </summary>
    /// <param name="message"></param>
    /// <returns></returns>
    /// 
    public IInvokeWait BeginInvoke(IMethodCallMessage message)
    {
      string cFunctionName = "InvokeManagementServiceBase.BeginInvoke:";
      SetupTransport();

      IInvokeWait newInvokeWait;
      // pre-process the event messages and initialize the state of the delegate subscriptions
      bool proceed = PreprocessEventMessages(message);

      // False means a redundant subscribe or unsubscribe: nothing is marshaled or sent, and the
      // wait is built with the true flag and no sequence number.
      if (proceed)
      {
        // This number is both the mQueuedInvokes key and the value given to the marshaler; a
        // Return message is matched back to this wait only if its Id equals it.
        uint newSequenceNumber = GetNextSequenceNumber();
        nint sharedMemHandle = Marshaler.MarshalMethodCall(message, newSequenceNumber);
        newInvokeWait = new InvokeWait(message, false, newSequenceNumber);

        // Add the new async call object to the object's queue
        lock (mQueuedInvokes)
        {
          // A duplicate id is only traced, and the assignment below then replaces the older wait,
          // which no reply can reach after that.
          if (mQueuedInvokes.Contains(newSequenceNumber))
          {
            Diagnostic.TraceError("IPC Event Processing", $"{cFunctionName} Queued invoke list already contains id {newSequenceNumber}");
          }
          // The wait is queued before the send, so a reply that arrives before SendAsynchronous
          // returns still finds its entry.
          mQueuedInvokes[newSequenceNumber] = newInvokeWait;
        }

        InvokeTransportContainer invokeContainer = new InvokeTransportContainer(sharedMemHandle);

        newInvokeWait.SharedMemoryHandles.Add(sharedMemHandle);
        // On a failed send the entry is dequeued and the wait is completed at once with
        // InvokeNotHandledException, so the returned wait already holds the failure result.
        if (!SendAsynchronous(invokeContainer, newInvokeWait))
        {
          lock (mQueuedInvokes)
          {
            mQueuedInvokes.Remove(newSequenceNumber);
          }
          ((InvokeWait)newInvokeWait).InvokeComplete(new ReturnMessage(new InvokeNotHandledException(string.Format("Method invocation for method {0} to URI {1} at endpoint {2} was not handled", message.MethodName, GetProxyFromMessage(message).Uri, this.GetEndpointDescription())), message));
        }
      }
      else
      {
        // A number is drawn only as a queue key; no reply will carry it, so the entry stays until
        // CompleteBeginInvoke finds it by value.
        uint newSequenceNumber = GetNextSequenceNumber();
        newInvokeWait = new InvokeWait(message, true);

        // Add the new async call object to the object's queue
        lock (mQueuedInvokes)
        {
          mQueuedInvokes[newSequenceNumber] = newInvokeWait;
        }
      }

      return newInvokeWait;
    }

    /// <summary>
    /// This "cleans-up" the BeginInvoke queue
    /// 
    /// Destroys the stored IInvokeWait object and removes it from the queue
    /// 
    /// </summary>
    /// <param name="invokeWait"></param>
    /// 
    public void CompleteBeginInvoke(IInvokeWait invokeWait)
    {
      string cFunctionName = "InvokeManagementServiceBase.CompleteBeginInvoke:";
      // The caller holds only the wait object, so the lookup goes by value; ContainsValue and the
      // key scan are both linear in the number of pending calls.
      lock (mQueuedInvokes)
      {
        if (mQueuedInvokes.ContainsValue(invokeWait))
        {
          // FirstOrDefault yields 0 when no uint key maps to this wait, which is why 0 is reported
          // as an invalid id below.
          uint key = mQueuedInvokes.Keys.OfType<uint>().FirstOrDefault(id => mQueuedInvokes[id] == invokeWait);

          if (key == 0)
          {
            Diagnostic.TraceError("IPC Event Processing", cFunctionName + " Unable to clean up Queued Invokes collection. Invoke ID of 0 is not valid");
          }
          else
          {
            Diagnostic.TraceVerbose("IPC Event Processing", $"{cFunctionName} Cleaning up Queued Invokes collection for invoke ID '{key}'");

            mQueuedInvokes[key] = null;
            mQueuedInvokes.Remove(key);
          }
          // Reaching this point means no Return message has removed the entry yet, so the wait is
          // completed with an empty successful result built from the original call; only the
          // concrete InvokeWait type can be completed this way.
          InvokeWait invokeWaitObj = invokeWait as InvokeWait;

          if (invokeWaitObj != null)
          {
            IMethodReturnMessage message = new ReturnMessage(null, null, 0, invokeWaitObj.OriginalMessage.LogicalCallContext, invokeWaitObj.OriginalMessage);

            invokeWaitObj.InvokeComplete(message);
          }
          else
          {
            Diagnostic.TraceError("IPC Event Processing", $"{cFunctionName} Unable to create return value for '{invokeWait.GetType()}'");
          }
        }
        else
        {
          // When the entry is gone, for example after HandleMessageReceivedAsynchronous removed it
          // on a matching Return, nothing is completed here and only an error is traced.
          Diagnostic.TraceError("IPC Event Processing", cFunctionName + " No queued InvokeWait object was found. BeginInvoke return value will be null");
        }
      }
    }

    /// <summary>
    /// Updates the local delegate collection for add and remove handler calls and returns whether
    /// the call still has to be sent; any other message type returns true with no side effect.
    /// </summary>
    private bool PreprocessEventMessages(IMethodCallMessage message)
    {
      bool proceed = true;
      RaltaRixIPCProxy proxy = GetProxyFromMessage(message);
      string dummy;
      // The out value receives the event name that keys the subscription lookups below.
      MessageType messageType = Marshaler.GetMessageType(message, out dummy);

      if (messageType == MessageType.AddEventHandler || messageType == MessageType.RemoveEventHandler)
      {
        if (messageType == MessageType.AddEventHandler)
        {
          bool wasSubscribed = (mSubscribedDelegateCollection.IsEventSubscribed(proxy.Uri, dummy) == SubscribedDelegateCollection.SubscriptionStatus.EVENT_SUBSCRIBED);
          // The first in-argument must be a Delegate, or the cast throws InvalidCastException
          // before any marshaling happens.
          int result = mSubscribedDelegateCollection.AddEventSubscription(proxy.Uri, dummy, (Delegate)message.InArgs[0]);
          //If the event is already subscribed, or if the result is not 1, which means this is not
          //  the first subscriber to this event type, then no reason to send the subscription notification
          if (wasSubscribed || 1 != result)
          {
            proceed = false;
          }
        }
        if (messageType == MessageType.RemoveEventHandler)
        {
          // Example with two delegates: the first removal leaves result 1 and stays local; the
          // second sees wasSubscribed true and result 0, so the unsubscription is sent.
          bool wasSubscribed = (mSubscribedDelegateCollection.IsEventSubscribed(proxy.Uri, dummy) == SubscribedDelegateCollection.SubscriptionStatus.EVENT_SUBSCRIBED);
          //Simply remove the delegate from our internal collection
          int result = mSubscribedDelegateCollection.RemoveEventSubscription(proxy.Uri, dummy, (Delegate)message.InArgs[0]);
          //If the event was unsubscribed, or if the result is not 0, which means there are still subscribers to this event type, no reason to send the unsubscription notification
          if (!wasSubscribed || 0 != result)
          {
            proceed = false;
          }
        }
      }

      return proceed;
    }

    /// <summary>
    /// Synchronous form of BeginInvoke: it marshals, blocks in SendSynchronous and maps the outcome
    /// to a return message. Failures after the send come back as ReturnMessages holding exceptions;
    /// errors before the send, such as a missing proxy, are thrown.
    /// </summary>
    public IMethodReturnMessage Invoke(IMethodCallMessage message)
    {
      SetupTransport();
      IMethodReturnMessage returnMessage;
      // pre-process the event messages and initialize the state of the delegate subscriptions
      bool proceed = PreprocessEventMessages(message);

      if (proceed)
      {
        string dummy;
        MessageType messageType = Marshaler.GetMessageType(message, out dummy);
        uint nextSequenceNumber = GetNextSequenceNumber();
        nint sharedMemHandle = Marshaler.MarshalMethodCall(message, nextSequenceNumber);
        InvokeTransportContainer invokeContainer = new InvokeTransportContainer(sharedMemHandle);

        // Every outcome except HandledCorrectly releases the marshaled block here with
        // FreeUnusedMethodCall; on HandledCorrectly, ProcessInvokeResult reads the reply from the
        // container's payload instead.
        SynchronousSendResult SynchronousSendResult = SendSynchronous(invokeContainer);
        switch (SynchronousSendResult)
        {
          case SynchronousSendResult.Timeout:
            returnMessage = new ReturnMessage(new InvokeTimeoutException(string.Format("Timeout while attempting to invoke method {0} to URI {1} at endpoint {2}", message.MethodName, GetProxyFromMessage(message).Uri, this.GetEndpointDescription())), message);
            try
            {
              Marshaler.FreeUnusedMethodCall(sharedMemHandle, message);
            }
            catch (SharedMemoryAllocationException) { } //on a timeout, the structure may have been freed before we get here
            break;

          case SynchronousSendResult.NotHandled:
            returnMessage = new ReturnMessage(new InvokeNotHandledException(string.Format("Method invocation for method {0} to URI {1} at endpoint {2} was not handled", message.MethodName, GetProxyFromMessage(message).Uri, this.GetEndpointDescription())), message);
            //on a failure to send, the structure would not have been freed
            try
            {
              Marshaler.FreeUnusedMethodCall(sharedMemHandle, message);
            }
            catch (SharedMemoryAllocationException) { } //if there is a problem due to the structure already being freed, swallow the exception
            break;

          case SynchronousSendResult.HandledCorrectly:
            returnMessage = ProcessInvokeResult(message, invokeContainer);
            break;

          case SynchronousSendResult.HandledIncorrectly:
            returnMessage = new ReturnMessage(new ApplicationException(string.Format("Method invocation for method {0} to URI {1} at endpoint {2} was processed, but by the wrong translator", message.MethodName, GetProxyFromMessage(message).Uri, this.GetEndpointDescription())), message);
            //on a failure to send, the structure would not have been freed
            try
            {
              Marshaler.FreeUnusedMethodCall(sharedMemHandle, message);
            }
            catch (SharedMemoryAllocationException) { } //if there is a problem due to the structure already being freed, swallow the exception
            break;

          default:
            returnMessage = new ReturnMessage(new ApplicationException(string.Format("Unknown SynchronousSendResult {0} returned while invoking method {1} to URI {2} at endpoint {3} was not handled", SynchronousSendResult, message.MethodName, GetProxyFromMessage(message).Uri, this.GetEndpointDescription())), message);
            //on a failure to send, the structure would not have been freed
            try
            {
              Marshaler.FreeUnusedMethodCall(sharedMemHandle, message);
            }
            catch (SharedMemoryAllocationException) { } //if there is a problem due to the structure already being freed, swallow the exception
            break;
        }
      }
      else
      {
        // A subscription change that stayed local succeeds with a null return value and no out
        // arguments.
        returnMessage = new ReturnMessage(null, null, 0, message.LogicalCallContext, message);
      }

      return returnMessage;
    }

    /// <summary>
    /// Sends an event to the window that owns the target object, without PreprocessEventMessages
    /// and without queuing a wait. For a broker URI the object id itself is used as a window
    /// handle, only if User.IsWindow accepts it; otherwise the subscriber maps the object id to its
    /// top-level window.
    /// </summary>
    public IMethodReturnMessage RaiseEvent(IMethodCallMessage message)
    {
      SetupTransport();
      IMethodReturnMessage returnMessage;
      uint nextSequenceNumber = GetNextSequenceNumber();
      nint sharedMemHandle = Marshaler.MarshalMethodCall(message, nextSequenceNumber);
      IpcUri uri = RemotingHelper.GetUri(message);
      // Zero stays the target when a broker URI's id is not a live window; SendEvent receives it
      // as is.
      nint hWnd = IntPtr.Zero;
      if (uri.IsBrokerUri)
      {
        //means that the event was sent to the broker
        nint hWndValue = new IntPtr((int)uri.ObjectId);
        if (User.IsWindow(hWndValue))
        {
          hWnd = hWndValue;
        }
      }
      else
      {
        hWnd = mInvokeNotificationSubscriber.GetTopLevelHwndForObject(uri.ObjectId);
      }
      // Only this path tags the container with the RaiseEvent translator id; the Invoke and
      // BeginInvoke containers use the one-argument constructor.
      InvokeTransportContainer invokeContainer = new InvokeTransportContainer(sharedMemHandle, IPCTranslatorMessageId.RaiseEvent);

      SynchronousSendResult SynchronousSendResult = SendEvent(invokeContainer, hWnd);
      switch (SynchronousSendResult)
      {
        case SynchronousSendResult.Timeout:
          returnMessage = new ReturnMessage(new InvokeTimeoutException(string.Format("Timeout while attempting to invoke method {0} to URI {1} at endpoint {2}", message.MethodName, GetProxyFromMessage(message).Uri, this.GetEndpointDescription())), message);
          try
          {
            Marshaler.FreeUnusedMethodCall(sharedMemHandle, message);
          }
          catch (SharedMemoryAllocationException) { } //on a timeout, the structure may have been freed before we get here
          break;

        case SynchronousSendResult.NotHandled:
          returnMessage = new ReturnMessage(new InvokeNotHandledException(string.Format("Method invocation for method {0} to URI {1} at endpoint {2} was not handled", message.MethodName, GetProxyFromMessage(message).Uri, this.GetEndpointDescription())), message);
          //on a failure to send, the structure would not have been freed
          try
          {
            Marshaler.FreeUnusedMethodCall(sharedMemHandle, message);
          }
          catch (SharedMemoryAllocationException) { } //if there is a problem due to the structure already being freed, swallow the exception
          break;

        case SynchronousSendResult.HandledCorrectly:
          // For a RaiseEvent reply, ProcessInvokeResult turns a null return value into false.
          returnMessage = ProcessInvokeResult(message, invokeContainer);
          break;

        case SynchronousSendResult.HandledIncorrectly:
          returnMessage = new ReturnMessage(new ApplicationException(string.Format("Method invocation for method {0} to URI {1} at endpoint {2} was processed, but by the wrong translator", message.MethodName, GetProxyFromMessage(message).Uri, this.GetEndpointDescription())), message);
          //on a failure to send, the structure would not have been freed
          try
          {
            Marshaler.FreeUnusedMethodCall(sharedMemHandle, message);
          }
          catch (SharedMemoryAllocationException) { } //if there is a problem due to the structure already being freed, swallow the exception
          break;

        default:
          returnMessage = new ReturnMessage(new ApplicationException(string.Format("Unknown SynchronousSendResult {0} returned while invoking method {1} to URI {2} at endpoint {3} was not handled", SynchronousSendResult, message.MethodName, GetProxyFromMessage(message).Uri, this.GetEndpointDescription())), message);
          //on a failure to send, the structure would not have been freed
          try
          {
            Marshaler.FreeUnusedMethodCall(sharedMemHandle, message);
          }
          catch (SharedMemoryAllocationException) { } //if there is a problem due to the structure already being freed, swallow the exception
          break;
      }

      return returnMessage;
    }

    public void RegisterProxy(RaltaRixIPCProxy proxy)
    {
      // A later registration with the same Uri replaces the stored proxy.
      mRegisteredProxies[proxy.Uri] = proxy;
    }

    public void UnregisterProxy(RaltaRixIPCProxy proxy)
    {
      // Removal goes by Uri alone, so unregistering one proxy also drops a different proxy that
      // was registered later under the same Uri.
      if (mRegisteredProxies.Contains(proxy.Uri))
      {
        mRegisteredProxies.Remove(proxy.Uri);
      }
    }

    public void UnregisterProxy(IpcUri uri)
    {
      // Hashtable.Remove ignores a missing key, so the Contains check only skips a no-op.
      if (mRegisteredProxies.Contains(uri))
      {
        mRegisteredProxies.Remove(uri);
      }
    }

    /// <summary>
    /// Returns the event collection
    /// </summary>
    /// <returns></returns>
    /// 
    public IEventCollection EventCollection()
    {
      // Always the same CEventCollection created in the constructor; nothing here replaces it.
      return mEventCollection;
    }

    protected static uint GetNextSequenceNumber()
    {
      lock (sSequenceNumberLock)
      {
        // The post-increment returns the current value and then advances the shared counter, so
        // the first caller in the process gets 1 and the next gets 2; the lock keeps two threads
        // from receiving the same number.
        return sNextSequenceNumber++;
      }
    }

    IMethodReturnMessage ProcessInvokeResult(IMethodCallMessage originalMessage, InvokeTransportContainer invokeContainer)
    {
      // Reads the reply written into the sent block: the signature is checked, the BaseMessage
      // header picks the handling, and the typed return is unmarshaled. Any exception, including a
      // failed signature check, becomes a ReturnMessage carrying it, and the SharedMemory wrapper
      // is disposed in every case.
      SharedMemory sharedMem = null;
      IMethodReturnMessage returnMessage;
      try
      {
        invokeContainer.Signature.Validate();
        sharedMem = new SharedMemory(invokeContainer.PayloadHandle, true);

        BaseMessage msg = (BaseMessage)sharedMem.ReadStructure(typeof(BaseMessage));

        if (msg.Id == INVALID_TRANSACTION_ID)
        {
          returnMessage = new ReturnMessage(new ApplicationException(string.Format("Message contained invalid TransactionID {0}", msg.Id)), originalMessage);
        }
        else if (msg.Type == MessageType.InvokeMethod || msg.Type == MessageType.GetProperty || msg.Type == MessageType.SetProperty || msg.Type == MessageType.AddEventHandler || msg.Type == MessageType.RemoveEventHandler)
        {
          returnMessage = Marshaler.UnmarshalMethodReturn(originalMessage, sharedMem, this, mTypeResolutionService);
        }
        else if (msg.Type == MessageType.RaiseEvent)
        {
          returnMessage = Marshaler.UnmarshalMethodReturn(originalMessage, sharedMem, this, mTypeResolutionService);
          // A RaiseEvent reply with no value reads as false rather than null.
          if (returnMessage.ReturnValue == null)
          {
            returnMessage = new ReturnMessage(false, null, 0, originalMessage.LogicalCallContext, originalMessage);
          }
        }
        else
        {
          returnMessage = new ReturnMessage(new ApplicationException(string.Format("Unexpected message type {0} received after invoking method {1} to URI {2} at endpoint {3} was not handled", msg.Type, originalMessage.MethodName, GetProxyFromMessage(originalMessage).Uri, this.GetEndpointDescription())), originalMessage);
        }
      }
      catch (Exception e)
      {
        returnMessage = new ReturnMessage(e, originalMessage);
      }
      finally
      {
        if (sharedMem != null)
        {
          sharedMem.Dispose();
        }
      }


      return returnMessage;
    }

    /// <summary>
    /// Read the raised event and dispatch it up to broker's application or subscribed event handlers.Returns event result if there is one
    /// </summary>
    /// <param name="raiseEvent"></param>
    /// <returns></returns>
    protected bool InvokeRaiseEvent(IRaiseEvent raiseEvent)
    {
      // Dispatches an already parsed event to the local delegates and folds the outcome into a
      // bool. A bool return passes through; any other value gives false; an exception, whether
      // returned or thrown, is published and gives false. It suits events that
      // HandleMessageReceivedInternal parsed in parse-only mode without invoking.
      bool result = false;
      try
      {
        if (mSubscribedDelegateCollection.IsEventSubscribed((raiseEvent.Uri), raiseEvent.EventName) == SubscribedDelegateCollection.SubscriptionStatus.EVENT_SUBSCRIBED)
        {
          object returnObj = mSubscribedDelegateCollection.Invoke(raiseEvent.Uri, raiseEvent.EventName, raiseEvent.InArgs, raiseEvent.ConvertArgsType);
          if (returnObj is Exception)
          {
            Exception e = returnObj as Exception;
            // A TargetInvocationException is unwrapped one level, so the inner exception is
            // published instead of the wrapper.
            if (e is System.Reflection.TargetInvocationException)
            {
              e = e.InnerException;
            }
            Diagnostic.PublishException(e);
          }
          else if (returnObj is bool)
          {
            result = ((bool)returnObj);
          }
          else
          {
            result = false;
          }
        }
        else
        {
          Diagnostic.TraceError("IPC Event Processing", string.Format("Event {0} is not subscribed, Uri = {1} ", raiseEvent.EventName, raiseEvent.Uri));
        }
      }
      catch (Exception e)
      {
        Diagnostic.PublishException(e);
      }

      return result;
    }

    protected bool HandleMessageReceivedInternal(InvokeTransportContainer messageContainer, bool parseOnly, out IRaiseEvent raiseEvent)
    {
      // Handles a request that arrived in shared memory and writes the answer into the same block,
      // returning true only when a reply was written for a supported type. Method, property and
      // subscription requests must use the Fast layout, or false is returned with nothing written.
      // With parseOnly true, a RaiseEvent is parsed into raiseEvent and given a placeholder reply,
      // but no delegate runs.
      bool processed = false;
      raiseEvent = null;

      try
      {
        messageContainer.Signature.Validate();
        SharedMemory sharedMem = new SharedMemory(messageContainer.PayloadHandle);
        BaseMessage msg = (BaseMessage)sharedMem.ReadStructure(typeof(BaseMessage));

        // An invalid id returns false without writing any reply.
        if (msg.Id == INVALID_TRANSACTION_ID)
        {
          Diagnostic.TraceError("IPC Event Processing", string.Format("Message contained invalid TransactionID {0}", msg.Id));
          return false;
        }

        MessageType type = msg.Type;

        switch (type)
        {
          case MessageType.InvokeMethod:
          case MessageType.GetProperty:
          case MessageType.SetProperty:
            // Non-Fast requests return false and leave the block untouched.
            if (!msg.Fast)
            {
              return false;
            }
            FastInvokeMethod method = (FastInvokeMethod)sharedMem.ReadStructure(typeof(FastInvokeMethod));
            try
            {
              if (mInvokeNotificationSubscriber != null)
              {
                // The subscriber fills the reply in place through the ref structure, and its
                // mFastInvokeMessage is then written over the request.
                mInvokeNotificationSubscriber.InvokeReceived(ref method);
              }
              else
              {
                method.mFastInvokeMessage.SetReturnMessage(string.Format("mInvokeNotificationSubscriber is null"), Environment.StackTrace);
                Diagnostic.TraceError("IPC Event Processing", "mInvokeNotificationSubscriber is null");
              }
            }
            catch (Exception ex)
            {
              Diagnostic.PublishException(ex);
              method.mFastInvokeMessage.SetReturnMessage(ex);
            }

            sharedMem.WriteStructure(method.mFastInvokeMessage);
            processed = true;
            break;

          case MessageType.AddEventHandler:
            if (!msg.Fast)
            {
              return false;
            }

            FastAddEventHandler eventInfo = (FastAddEventHandler)sharedMem.ReadStructure(typeof(FastAddEventHandler));
            // With no subscriber the structure read from the block is written back unchanged and
            // still counts as processed.
            if (mInvokeNotificationSubscriber != null)
            {
              mInvokeNotificationSubscriber.EventSubscriptionReceived(ref eventInfo);
            }

            //On the return we don't need to do anything, because we're not returning a delegate
            sharedMem.WriteStructure(eventInfo.mFastInvokeMessage);
            processed = true;
            break;

          case MessageType.RemoveEventHandler:
            if (!msg.Fast)
            {
              return false;
            }

            FastRemoveEventHandler removeEventInfo = (FastRemoveEventHandler)sharedMem.ReadStructure(typeof(FastRemoveEventHandler));
            if (mInvokeNotificationSubscriber != null)
            {
              mInvokeNotificationSubscriber.EventUnsubscriptionReceived(ref removeEventInfo);
            }

            //On the return we don't need to do anything, because we're not returning a delegate
            sharedMem.WriteStructure(removeEventInfo.mFastInvokeMessage);
            processed = true;
            break;

          case MessageType.RaiseEvent:
            // The raw message is read before unmarshaling, so every outcome, including a failed
            // unmarshal, has a structure to write back.
            FastInvokeMessage fastMsg = (FastInvokeMessage)sharedMem.ReadStructure(typeof(FastInvokeMessage));
            // The catch block reads this value too; it stays STATUS_NOT_SET if unmarshaling throws
            // before the lookup.
            SubscribedDelegateCollection.SubscriptionStatus subStatus = SubscribedDelegateCollection.SubscriptionStatus.STATUS_NOT_SET;
            try
            {
              raiseEvent = Marshaler.UnmarshalRaiseEvent(msg, sharedMem);

              subStatus = mSubscribedDelegateCollection.IsEventSubscribed(raiseEvent.Uri, raiseEvent.EventName);
              if (subStatus == SubscribedDelegateCollection.SubscriptionStatus.EVENT_SUBSCRIBED)
              {
                if (!parseOnly) //parseOnly will be true when in RaiseEvent mode
                {
                  object returnObj = mSubscribedDelegateCollection.Invoke(raiseEvent.Uri, raiseEvent.EventName, raiseEvent.InArgs, raiseEvent.ConvertArgsType);
                  if (returnObj is Exception)
                  {
                    Exception e = returnObj as Exception;
                    if (e is System.Reflection.TargetInvocationException)
                    {
                      e = e.InnerException;
                    }
                    // The error reply carries the handler's own exception once a
                    // TargetInvocationException wrapper is removed.
                    fastMsg.SetReturnMessage(e);
                  }
                  else
                  {
                    Type returnType = mSubscribedDelegateCollection.GetDelegateReturnType(raiseEvent.Uri, raiseEvent.EventName);
                    if (returnType == typeof(void))
                    {
                      fastMsg.SetReturnMessage();
                    }
                    else
                    {
                      fastMsg.SetReturnMessage(returnObj, returnType);
                    }
                  }
                }
                else
                {
                  // In parse-only mode these three event names get their arguments converted now
                  // and are marked as needing no further conversion; other events keep their
                  // ConvertArgsType for a later dispatch.
                  if (raiseEvent.EventName.Equals("NodeChildAdded") || raiseEvent.EventName.Equals("NodeChildRemoved") || raiseEvent.EventName.Equals("XrayEvent"))
                  {
                    raiseEvent.InArgs = mSubscribedDelegateCollection.ConvertInArgs(raiseEvent.Uri, raiseEvent.EventName, raiseEvent.InArgs);
                    raiseEvent.ConvertArgsType = ConvertArgsType.None;
                  }
                  Type returnType = mSubscribedDelegateCollection.GetDelegateReturnType(raiseEvent.Uri, raiseEvent.EventName);
                  if (returnType == typeof(void))
                  {
                    fastMsg.SetReturnMessage();
                  }
                  else
                  {
                    // A non-void delegate gets a null placeholder of its return type, since no
                    // handler has run yet.
                    fastMsg.SetReturnMessage(null, returnType);
                  }
                }
              }
              else                                 //return the error to Brokerui
              {
                // For an unsubscribed event the arguments are still converted when the URI is
                // known and then marked None, so the caller that reads raiseEvent gets converted
                // arguments; the reply is flagged NonExceptionError and false is returned.
                if (subStatus != SubscribedDelegateCollection.SubscriptionStatus.UNKNOWN_URI)
                  raiseEvent.InArgs = mSubscribedDelegateCollection.ConvertInArgs(raiseEvent.Uri, raiseEvent.EventName, raiseEvent.InArgs);
                raiseEvent.ConvertArgsType = ConvertArgsType.None;
                fastMsg.SetReturnMessage(string.Format("Event {0} not subscribed for object with URI {1}", raiseEvent.EventName, raiseEvent.Uri), Environment.StackTrace);
                Diagnostic.TraceError("IPC Event Processing", "Event " + raiseEvent.EventName + " is not subscribed");
                fastMsg.OperationResult = OperationResult.NonExceptionError;
                sharedMem.WriteStructure(fastMsg);
                return false;
              }
            }
            catch (Exception ex)
            {
              // On failure, arguments still in Variant form are converted where the URI allows,
              // the exception becomes the reply with OperationResult.Exception, and false is
              // returned.
              if (raiseEvent.ConvertArgsType == ConvertArgsType.Variant)
              {
                if (subStatus != SubscribedDelegateCollection.SubscriptionStatus.UNKNOWN_URI)
                  raiseEvent.InArgs = mSubscribedDelegateCollection.ConvertInArgs(raiseEvent.Uri, raiseEvent.EventName, raiseEvent.InArgs);
                raiseEvent.ConvertArgsType = ConvertArgsType.None;
              }
              Diagnostic.PublishException(ex);
              fastMsg.SetReturnMessage(ex);
              fastMsg.OperationResult = OperationResult.Exception;
              sharedMem.WriteStructure(fastMsg);
              return false;
            }
            sharedMem.WriteStructure(fastMsg);
            processed = true;
            break;

          // ReturnAddress messages are accepted without a reply and leave processed false.
          case MessageType.ReturnAddress:
            break;

          default:
            Diagnostic.TraceError("IPC Event Processing", string.Format("Message type {0} received, but this is not supported", msg.Type));
            break;
        }
      }
      catch (Exception e)
      {
        // Any failure that escapes the cases, such as a bad signature, is published, and processed
        // is still false at this point.
        Diagnostic.PublishException(e);
      }
      return processed;
    }

    protected bool HandleMessageReceivedSynchronous(InvokeTransportContainer messageContainer)
    {
      IRaiseEvent raiseEvent;
      // Full dispatch with delegates invoked; the parsed event is not needed here and is dropped.
      return HandleMessageReceivedInternal(messageContainer, false, out raiseEvent);
    }

    protected void HandleMessageReceivedAsynchronous(InvokeTransportContainer invokeContainer)
    {
      // Asynchronous receive entry for two message kinds: a Return completes the matching queued
      // BeginInvoke wait, and a RaiseEvent is dispatched to local delegates, with the reply
      // marshaled into a new block and posted through SendAsynchronous. Errors here go to the
      // console, not to Diagnostic, and nothing is returned to the transport.
      SharedMemory sharedMem = null;
      try
      {
        invokeContainer.Signature.Validate();
        sharedMem = new SharedMemory(invokeContainer.PayloadHandle, true);
        BaseMessage msg = (BaseMessage)sharedMem.ReadStructure(typeof(BaseMessage));

        if (msg.Id == INVALID_TRANSACTION_ID)
        {
          Console.WriteLine("Message contained invalid TransactionID {0}", msg.Id);
          return;
        }

        // The Id is the sequence number BeginInvoke used as the key; the entry is removed under
        // the lock before completion, so a later CompleteBeginInvoke finds nothing and only
        // traces.
        if (msg.Type == MessageType.Return)
        {
          lock (mQueuedInvokes)
          {
            if (mQueuedInvokes.Contains(msg.Id))
            {
              InvokeWait invokeWait = (InvokeWait)mQueuedInvokes[msg.Id];
              mQueuedInvokes[msg.Id] = null;
              mQueuedInvokes.Remove(msg.Id);
              IMethodReturnMessage returnMessage;

              // A wait created for a subscription change that stayed local completes with an empty
              // result instead of reading the block.
              if (invokeWait.IsShortcutEventNotification)
              {
                returnMessage = new ReturnMessage(null, null, 0, invokeWait.OriginalMessage.LogicalCallContext, invokeWait.OriginalMessage);
              }
              else
              {
                returnMessage = Marshaler.UnmarshalMethodReturn(invokeWait.OriginalMessage, sharedMem, this, mTypeResolutionService);
              }

              invokeWait.InvokeComplete(returnMessage);
            }
            else
            {
              Console.WriteLine("Invoke return with Id {0} was received, but no queued InvokeWait object was found", msg.Id);
            }
          }
        }
        else if (msg.Type == MessageType.RaiseEvent)
        {
          // The header is read first so that every outcome, including a thrown exception, can be
          // marshaled into a reply.
          FastInvokeMessage fastMsg = (FastInvokeMessage)sharedMem.ReadStructure(typeof(FastInvokeMessage));
          nint returnDataHandle;
          try
          {
            IRaiseEvent raiseEvent = Marshaler.UnmarshalRaiseEvent(msg, sharedMem);

            if (mSubscribedDelegateCollection.IsEventSubscribed(raiseEvent.Uri, raiseEvent.EventName) == SubscribedDelegateCollection.SubscriptionStatus.EVENT_SUBSCRIBED)
            {
              object returnObj = mSubscribedDelegateCollection.Invoke(raiseEvent.Uri, raiseEvent.EventName, raiseEvent.InArgs, raiseEvent.ConvertArgsType);
              if (returnObj is Exception)
              {
                Exception e = returnObj as Exception;
                if (e is System.Reflection.TargetInvocationException)
                {
                  e = e.InnerException;
                }
                // The reply goes into a new block addressed by returnDataHandle, not over the
                // incoming one as in the synchronous path.
                returnDataHandle = Marshaler.MarshalEventRaiseReturn(fastMsg, e);
              }
              else
              {
                Type returnType = mSubscribedDelegateCollection.GetDelegateReturnType(raiseEvent.Uri, raiseEvent.EventName);
                if (returnType == typeof(void))
                {
                  returnDataHandle = Marshaler.MarshalEventRaiseReturn(fastMsg);
                }
                else
                {
                  returnDataHandle = Marshaler.MarshalEventRaiseReturn(fastMsg, returnObj, returnType);
                }
              }
            }
            else
            {
              // An unsubscribed event still gets a reply, carrying an error text and the current
              // stack trace.
              returnDataHandle = Marshaler.MarshalEventRaiseReturn(fastMsg, string.Format("Event {0} not subscribed for object with URI {1}", raiseEvent.EventName, raiseEvent.Uri), Environment.StackTrace);
              Console.WriteLine("Event {0} is not subscribed", raiseEvent.EventName);
            }
          }
          catch (Exception e)
          {
            Console.WriteLine(string.Format("Exception while processing RaiseEvent: {0}\nStack trace:\n{1}", e.Message, e.StackTrace));
            returnDataHandle = Marshaler.MarshalEventRaiseReturn(fastMsg, e);
          }

          InvokeTransportContainer returnContainer = new InvokeTransportContainer(returnDataHandle);
          // Every branch above assigns returnDataHandle, so a reply is always posted once the
          // header has been read.
          this.SendAsynchronous(returnContainer);
        }

        else
        {
          Console.WriteLine("Message type {0} received, but this is not supported", msg.Type);
        }
      }
      catch (Exception e)
      {
        Console.WriteLine("An exception occurred in the InvokeManagementService OnDataReceived callback: {0}\nStack trace:\n{1}", e.Message, e.StackTrace);
      }
      finally
      {
        if (sharedMem != null)
        {
          // The incoming block's wrapper is disposed whether the message was handled, rejected or
          // failed.
          sharedMem.Dispose();
        }
      }
    }
  }
}
