/*
 * Serializes access to a named native queue across threads and processes by pairing it with a
 * system-wide named mutex of the same name. Open creates the mutex, waits for ownership, and then
 * opens the queue or registers it against the window handle if it does not yet exist. Close or
 * Dispose closes the queue handle and releases the mutex, and must follow every Open, including a
 * failed one.
 */
using System;
using System.Threading;

namespace Torrovio.Interop
{
   /// <summary>
   /// Locks the queue with the given name. Used explicitly to ensure exclusive
   /// ownership of the synch queue, to eliminate the race condition on
   /// registering the queue.
   /// </summary>
   public class WinQueueExclusive : IDisposable
   {
      #region Private Data Members
      private readonly string mQueueName;
      private readonly IntPtr mHwnd;
      /// <summary>
      /// Holds the native queue handle. INVALID_QUEUE (-1) means no handle is held, which is both
      /// the starting state and the state after Close.
      /// </summary>
      private int mQueue;
      private Mutex mMutex;
      /// <summary>
      /// Set only after the wait succeeds, so ReleaseMutex is attempted only by an owner; releasing
      /// a mutex the thread does not own throws.
      /// </summary>
      private bool mHasLock;

      public const int INVALID_QUEUE = -1;
      #endregion Private Data Members

      #region Constructors
      /// <summary>
      /// Constructor.
      /// </summary>
      public WinQueueExclusive(string queueName, IntPtr hwnd, string searchPath)
      {
         mQueueName = queueName;
         mHwnd = hwnd;
         mQueue = INVALID_QUEUE;
      }
      #endregion Constructors

      #region Public Methods
      /// <summary>
      /// Opens the queue with the given key name and acquires a lock on the mutex.
      /// Note that the queue MUST be closed after it is opened since the lock is
      /// acquired immediately upon open.
      /// </summary>
      /// <param name="timeout">The timeout associated with the lock</param>
      /// <returns>True if the queue was opened and locked, false otherwise</returns>
      public bool Open(int timeout)
      {
         // A second Open on an already open instance skips locking and just reports success.
         if (mQueue == INVALID_QUEUE)
         {
            CreateMutex();

            // wait for the lock
            if (WaitForLock(timeout))
            {
               mHasLock = true;
               // Opening and then registering both happen inside the lock, so no other holder of
               // the same-named mutex can register the queue between these two steps.
               mQueue = WinQueueInterop.OpenQueue(mQueueName);

               if (mQueue == INVALID_QUEUE)
               {
                  mQueue = WinQueueInterop.RegisterWindowsQueue(mQueueName, mHwnd);
               }
            }
         }

         // If the wait times out, mQueue stays -1 and false is returned; the mutex has been
         // created but is not owned.
         return mQueue != INVALID_QUEUE;         
      }

      /// <summary>
      /// This releases the lock on the queue so it is required to always
      /// call this method even in the event of a failed Open.
      /// </summary>
      public void Close()
      {
         if (mQueue != INVALID_QUEUE)
         {
            WinQueueInterop.CloseQueue(mQueue);
            // Resetting the handle makes a repeated Close, such as Close followed by Dispose, skip
            // the native close.
            mQueue = INVALID_QUEUE;
         }

         ReleaseMutex();
      }

      /// <summary>
      /// Create a mutex with the semantic keyname. The existance of the mutex will
      /// block external processes attempting to call Open.
      /// </summary>
      private void CreateMutex()
      {
         try
         {
            bool hasBeenCreated;
            // The mutex is not initially owned, and its name is shared system-wide, so every
            // instance using the same queue name contends for the same mutex. The created flag is
            // ignored.
            mMutex = new Mutex(false, mQueueName, out hasBeenCreated);
         }
         catch
         {
            throw;
         }
      }

      /// <summary>
      /// Wait for the mutex to be acquired - returns false on timeout.
      /// </summary>
      private bool WaitForLock(int timeout)
      {
         // Any exception from the wait, such as the AbandonedMutexException raised when a previous
         // owner ended without releasing, is treated as the lock being acquired.
         try
         {
            // timeout is in milliseconds, and Timeout.Infinite (-1) waits forever.
            return mMutex.WaitOne(timeout, true);
         }
         catch
         {
            // indicate that we have acquired the lock
            return true;
         }
      }

      /// <summary>
      /// Releases the mutex.
      /// </summary>
      private void ReleaseMutex()
      {
         if (mMutex == null || !mHasLock)
            return;

         try
         {
            mMutex.ReleaseMutex();
            mHasLock = false;
         }
         catch
         {
            throw;
         }
      }
      #endregion Public Methods

      #region IDisposable implementation
      public void Dispose()
      {
         // Lets callers wrap the instance in a using block so Close runs on every path.
         Close();
      }
      #endregion IDisposable implementation
   }
}
