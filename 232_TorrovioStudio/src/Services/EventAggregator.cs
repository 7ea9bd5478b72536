using Torrovio.Core.Shared;
using Torrovio.Studio.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Torrovio.Studio.Services
{
  /// <summary>
  /// Implements <see cref="IEventAggregator"/> For publishing messages to the chain of registered handlers. 
  /// </summary>
  [Registration(RegistrationType.Singleton)]
  [DebuggerDisplay("Handler Count = {mHandlers.Count}")]
  public class EventAggregator : IEventAggregator
  {
    #region Fields

    private readonly List<Delegate> mHandlers = new List<Delegate>();
    /// <summary>
    /// Captured when the singleton is built, so messages are dispatched on that thread's context;
    /// without a context they run on the caller's thread.
    /// </summary>
    private readonly SynchronizationContext mSynchronizationContext = SynchronizationContext.Current;

    #endregion

    #region Methods
    /// <summary>
    /// Method to Registers the specified handler and returns the handler.
    /// </summary>
    /// <param name="handler">Action handler</param>
    /// <exception cref="ArgumentNullException"></exception>
    public Action<T> RegisterHandler<T>(Action<T> handler)
    {
      handler = handler ?? throw new ArgumentNullException(nameof(handler));
      // A handler registered twice is stored once, so it runs once per message.
      if (!mHandlers.Contains(handler))
      {
        mHandlers.Add(handler);
      }
      return handler;
    }
    /// <summary>
    /// Method to remove the handler from the applitation context.
    /// </summary>
    /// <param name="handler">Action handler</param>
    /// <exception cref="ArgumentNullException"></exception>
    public void UnregisterHandler<T>(Action<T> handler)
    {
      handler = handler ?? throw new ArgumentNullException(nameof(handler));
      if (mHandlers.Contains(handler))
      {
        mHandlers.Remove(handler);
      }
    }

    /// <summary>
    /// Method to pass message synchronously.
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    public void SendMessage<T>(T message)
    {
      if (message == null)
      {
        throw new ArgumentNullException(nameof(message));
      }
      if (mSynchronizationContext != null)
      {
        // Send blocks until every handler has run on the captured context.
        mSynchronizationContext.Send(m => Dispatch<T>((T)m), message);
        return;
      }
      Dispatch(message);
    }

    /// <summary>
    /// Method to pass message asynchronously.
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    public void PostMessage<T>(T message)
    {
      if (message == null)
      {
        throw new ArgumentNullException(nameof(message));
      }
      if (mSynchronizationContext != null)
      {
        // Post returns at once; handlers run later on the captured context, or right away when
        // there is none.
        mSynchronizationContext.Post(m => Dispatch<T>((T)m), message);
        return;
      }
      Dispatch(message);
    }

    /// <summary>
    /// Method to invoke messages for all handlers.
    /// </summary>
    private void Dispatch<T>(T message)
    {
      // Only handlers whose parameter type is exactly T are picked. Copying the list lets a
      // handler register or unregister while dispatch is in progress.
      var snapshot = mHandlers.OfType<Action<T>>().ToList();
      snapshot.ForEach((h) => h.Invoke(message));
    }
    #endregion
  }     
}
