/*
 * Collects events raised by an IEventDataService, groups them into serialized batches and sends
 * them through a subclass, falling back to an optional cache provider when a send fails.
 * Initialize subscribes to the service and starts a foreground thread running ProcessEventQueue.
 * When a cache provider exists it also starts a background thread running ProcessEventCache, which
 * resends cached batches. OnEventReceived fills mEventQueue under its lock and wakes the queue
 * thread once a batch's worth is waiting. Stop unsubscribes, clears mKeepProcessing and waits for
 * the queue thread to signal mReadyToExit, which lets both loops end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RaltaRix.Server.Events;
using RaltaRix.Diagnostics;
using Torrovio.RaltaRix.Configuration;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Events
{
    public abstract class BaseEventConsumer
    {
        // Time in milliseconds to wait for all remaining queued events to be processed before exiting.
        private const int READY_TO_EXIT_TIMEOUT = 30000; // 30 s

        /// <summary>
        /// Only Stop clears it, and both worker loops and OnEventReceived check it.
        /// </summary>
        private bool mKeepProcessing = true;
        private IEventDataService mEventDataService;
        /// <summary>
        /// Auto-reset, so each Set releases one WaitOne in ProcessEventQueue, and that pass then
        /// drains everything queued so far.
        /// </summary>
        private readonly AutoResetEvent mWaitForBatchEvent = new AutoResetEvent(false);
        /// <summary>
        /// Starts signalled so a Stop before any processing does not block; Stop resets it, and
        /// ProcessEventQueue sets it again when a pass ends with an empty queue.
        /// </summary>
        private readonly ManualResetEvent mReadyToExit = new ManualResetEvent(true);
        private readonly Queue<EventDataArgs> mEventQueue = new Queue<EventDataArgs>();
        private int mEventCount;
        /// <summary>
        /// Counts consecutive failed or skipped sends and is compared against
        /// SendFailuresBeforeWaiting in ProcessEventQueue.
        /// </summary>
        private int mCurrentSendErrorCount;
        private DateTime mLastSendAttempt;

        private bool mInitialized;

        /// <summary>
        /// An empty array returned for a non-empty batch means every event was filtered out;
        /// ProcessEventQueue then treats the batch as handled without calling SendBatch.
        /// </summary>
        protected abstract byte[] SerializeBatch(ICollection<EventDataArgs> eventBatch);
        /// <summary>
        /// Returning false or throwing both count as a failure, and the serialized batch then goes
        /// to the cache provider if there is one.
        /// </summary>
        protected abstract bool SendBatch(byte[] batchData);

        protected ICacheProvider CacheProvider { get; private set; }
        protected ConsumerModel Settings { get; private set; }

        /// <summary>
        /// Subclasses return false to skip subscribing and starting threads; mInitialized then
        /// stays false and Stop does nothing.
        /// </summary>
        protected virtual bool ConfiguredToConnect
        {
            get { return true; }
        }

        public void Initialize(System.IServiceProvider serviceProvider, ConsumerModel consumerSettings, ICacheProvider cacheProvider)
        {
            lock (this)
            {
                // Only true after an earlier call that took the ConfiguredToConnect branch,
                // because mInitialized is set only there.
                if (mInitialized)
                    throw new ApplicationException(string.Format("'{0}' already initialized.", this.GetType().FullName));
                if (serviceProvider == null)
                    throw new ArgumentNullException("serviceProvider");
                if (consumerSettings == null)
                    throw new ArgumentNullException("consumerSettings");

                // The service is required, because it is the only event source this consumer
                // subscribes to.
                mEventDataService = serviceProvider.GetService(typeof(IEventDataService)) as IEventDataService;
                if (mEventDataService == null)
                    throw new ServiceNotAvailableException(typeof(IEventDataService));

                this.CacheProvider = cacheProvider;
                this.Settings = consumerSettings;
                // Runs after CacheProvider and Settings are assigned so overrides can use them,
                // and before any event arrives or thread starts.
                CustomInitialize(serviceProvider, consumerSettings, cacheProvider);

                if (ConfiguredToConnect)
                {
                    mEventDataService.EventDataOccurred += new EventDataOccurredHandler(mEventDataService_EventDataOccurred);

                    // This thread is not marked background, so it keeps the process alive until
                    // ProcessEventQueue returns after Stop.
                    Thread processEventQueuThread = new Thread(ProcessEventQueue);
                    processEventQueuThread.Name = "Process Event Queue";
                    processEventQueuThread.Start();

                    if (CacheProvider != null)
                    {
                        // Background, so it never holds up process exit; it ends on its own only
                        // when mKeepProcessing is cleared or a delete fails.
                        Thread processEventCacheThread = new Thread(ProcessEventCache);
                        processEventCacheThread.IsBackground = true;
                        processEventCacheThread.Name = "Process Event Cache";
                        processEventCacheThread.Start();
                    }

                    mInitialized = true;
                }
            }
        }

        /// <summary>
        /// Stops receiving events so no more events are added to the queue, signals
        /// ProcessEventQueue to process any remaining queued events and exit, and waits
        /// up to READY_TO_EXIT_TIMEOUT for that processing to finish.
        /// </summary>
        public void Stop()
        {
            // If this event consumer isn't initialized (ConfiguredToConnect == false), we don't need to do anything here.
            if (!mInitialized)
                return;

            // Unsubscribing first stops new events reaching the queue; removing a fresh delegate
            // works because delegate equality compares target and method.
            mEventDataService.EventDataOccurred -= new EventDataOccurredHandler(mEventDataService_EventDataOccurred);

            // Reset before waking the worker, so the wait below ends only after a pass that leaves
            // the queue empty sets it again.
            mReadyToExit.Reset();

            // This will cause the worker thread to exit after processing any remaining events
            mKeepProcessing = false;

            // This will cause ProcessEventQueue to exit either after processing the remaining queue batches
            // if more than one, or immediately if there are no batches remaining to process.
            mWaitForBatchEvent.Set();

            // Wait for all batch processing to finish before exiting.
            if (!mReadyToExit.WaitOne(READY_TO_EXIT_TIMEOUT))
                Diagnostic.TraceWarning(TraceCategory.EVENTS, "BaseEventConsumer.Stop() - mReadyToExit.Wait() timed out.  All batches may not have been processed.");
        }

        protected virtual int GetBatchSize()
        {
            return Settings.BatchSize;
        }

        protected virtual void ProcessEventCache()
        {
            while (mKeepProcessing)
            {
                // If no batches cached, then sleep and continue loop
                if (CacheProvider.GetCachedBatchCount() == 0)
                {
                    Thread.Sleep(Settings.CacheProvider.WaitWhenEmpty);
                    continue;
                }

                // Since we are inside the loop, there should be something in the cache to process
                byte[] batch;
                object id;
                try
                {
                    // A read failure is logged and retried after WaitOnError, and the batch stays
                    // in the cache.
                    id = CacheProvider.ReadOldestBatch(out batch);
                }
                catch (Exception ex)
                {
                    Diagnostic.TraceError(TraceCategory.EVENTS, "Error reading oldest batch of events from cache.");
                    Diagnostic.PublishException(ex);
                    Thread.Sleep(Settings.CacheProvider.WaitOnError);
                    continue;
                }

                // If no batches, then sleep and continue loop
                if (id == null && batch.Length == 0)
                {
                    Thread.Sleep(Settings.CacheProvider.WaitWhenEmpty);
                    continue;
                }

                // If there is nothing to process, but object identifier returned
                // so delete it and continue loop
                if (id != null && batch.Length == 0)
                {
                    try
                    {
                        CacheProvider.DeleteBatch(id);
                        // Not loops as fast as possible, so no need to sleep
                        continue;
                    }
                    catch (Exception ex)
                    {
                        // Something is wrong with the cache provider implementation
                        Diagnostic.TraceError(TraceCategory.EVENTS, "Error deleting oldest empty batch of events from cache.  Terminating cache processing.");
                        Diagnostic.PublishException(ex);
                        // A failed delete ends the loop for good, because otherwise the same
                        // oldest batch would be read on every pass.
                        break;
                    }
                }

                // If batch processed, then delete it. 
                // If batch not processed, then sleep and continue loop                    
                bool sent = false;
                try
                {
                    // Cached batches are already serialized and were decrypted by ReadOldestBatch,
                    // so they go straight to SendBatch.
                    sent = SendBatch(batch);
                }
                catch (Exception ex)
                {
                    Diagnostic.TraceError(TraceCategory.EVENTS, "Error sending cached event data.");
                    Diagnostic.PublishException(ex);
                }

                if (sent)
                {
                    try
                    {
                        // The batch is deleted only after a successful send, so a failed send
                        // leaves it at the head of the cache for the next pass.
                        CacheProvider.DeleteBatch(id);
                    }
                    catch (Exception ex)
                    {
                        // Something is wrong with the cache provider implementation
                        Diagnostic.TraceError(TraceCategory.EVENTS, "Error deleting oldest batch of events from cache.  Terminating cache processing.");
                        Diagnostic.PublishException(ex);
                        break;
                    }

                    // ThrottleTime spaces out resends while a backlog drains; a value of zero or
                    // less sends the next batch at once.
                    if (Settings.CacheProvider.ThrottleTime > 0)
                        Thread.Sleep(Settings.CacheProvider.ThrottleTime);
                }
                else
                    Thread.Sleep(Settings.CacheProvider.WaitOnError);
            }
        }

        protected void OnEventReceived(EventDataArgs args)
        {
            // Once Stop has run, any events still arriving are dropped without being queued.
            if (!mKeepProcessing)
                return; // Buh bye.

            lock (mEventQueue)
            {
                // Filtering runs under the queue lock, so ShouldProcess overrides are never called
                // concurrently from here.
                if (!ShouldProcess(args))
                    return;

                mEventQueue.Enqueue(args);
                int batchSize = GetBatchSize();

                // The queue thread is woken only when a full batch is waiting; with a BatchSize of
                // 50, the 50th queued event triggers the Set, and fewer events wait for more to
                // arrive or for Stop.
                if (mEventQueue.Count >= batchSize)
                {
                    Diagnostic.TraceVerbose(TraceCategory.EVENTS, "Events added to Queue.  Queue Length exceeded Batch Size of " + batchSize + ".  QueueCount: " + mEventQueue.Count);
                    mWaitForBatchEvent.Set();
                }
            }
        }

        protected virtual bool ShouldProcess(EventDataArgs args)
        {
            // An empty EventSources list accepts every source; otherwise only the listed sources
            // are queued.
            if (Settings.EventSources.Count == 0)
                return true;

            return Settings.EventSources.Contains(args.EventSource);
        }

        protected virtual void ProcessEventQueue()
        {
            // Keeps looping after Stop while events remain, so the queue is drained before the
            // thread ends.
            while (mKeepProcessing || mEventQueue.Count > 0)
            {
                // Sleep the thread until a batch's worth of events are available.
                mWaitForBatchEvent.WaitOne();

                EventDataArgs[] batch;
                lock (mEventQueue)
                {
                    // Copying and clearing under the lock takes every queued event at once, so one
                    // wake can produce several sub-batches.
                    batch = mEventQueue.ToArray();
                    mEventQueue.Clear();
                }

                try
                {
                    int count = 0;
                    int size = GetBatchSize();
                    // Each sub-batch from Split is serialized and sent on its own, and count
                    // tracks the running position for the trace message.
                    foreach (EventDataArgs[] subBatch in batch.Split(size))
                    {
                        Diagnostic.TraceVerbose(TraceCategory.EVENTS, string.Format("ProcessEventQueue - Processing events {0} to {1} of {2} total events", count + 1, count + subBatch.Length, batch.Length));
                        count += subBatch.Length;

                        byte[] serializedBatch;

                        try
                        {
                            serializedBatch = SerializeBatch(subBatch);
                        }
                        catch (Exception ex)
                        {
                            Diagnostic.TraceError(TraceCategory.EVENTS, "Error serializing event data.");
                            Diagnostic.PublishException(ex);
                            // A sub-batch that fails to serialize is dropped: it is neither sent
                            // nor cached, and the error count is unchanged.
                            continue;
                        }

                        var sent = false;

                        try
                        {
                            // Below SendFailuresBeforeWaiting failures every sub-batch is tried;
                            // at or above it, a send is tried only once WaitForRetryTime
                            // milliseconds have passed since mLastSendAttempt. For example, with a
                            // limit of 3 and a wait of 60000, the fourth batch after three
                            // failures is not sent and goes to the cache.
                            if (mCurrentSendErrorCount < Settings.SendFailuresBeforeWaiting || DateTime.Now.Subtract(mLastSendAttempt).TotalMilliseconds > Settings.WaitForRetryTime)
                            {
                                mLastSendAttempt = DateTime.Now;
                                // The continue skips the success and failure handling below, so
                                // the error count is neither reset nor raised for a fully filtered
                                // batch.
                                if (subBatch.Length > 0 && serializedBatch.Length == 0)
                                {
                                    sent = true; 
                                    Diagnostic.TraceVerbose(TraceCategory.EVENTS, "ProcessEventQueue - Batch serialization by consumer removed all events from batch.  Do not send and continue to next batch.");
                                    continue;
                                }
                                else
                                    sent = SendBatch(serializedBatch);
                            }
                        }
                        catch (Exception ex)
                        {
                            Diagnostic.TraceError(TraceCategory.EVENTS, "Error sending event data.");
                            Diagnostic.PublishException(ex);
                        }

                        if (sent)
                            mCurrentSendErrorCount = 0; // clear it out if we're able to send without problems
                        else
                        {
                            // A skipped send also counts as a failure, so the counter keeps rising
                            // while the wait is in force.
                            Interlocked.Increment(ref mCurrentSendErrorCount);
                            if (CacheProvider != null)
                            {
                                try
                                {
                                    // The serialized bytes are cached as they are, so
                                    // ProcessEventCache can resend them without serializing again;
                                    // without a cache provider a failed sub-batch is not kept.
                                    CacheProvider.CacheBatch(serializedBatch);
                                }
                                catch (Exception ex)
                                {
                                    Diagnostic.TraceError(TraceCategory.EVENTS, "Error caching event data.");
                                    Diagnostic.PublishException(ex);
                                }
                            }
                        }
                    }

                    // Counts every drained event, including ones that were dropped, filtered or
                    // cached.
                    mEventCount += batch.Length;
                }
                catch (Exception ex)
                {
                    // Catches anything escaping the sub-batch loop so the worker thread keeps
                    // running.
                    Diagnostic.PublishException(ex);
                }
                finally
                {
                    Diagnostic.TraceVerbose(TraceCategory.EVENTS, string.Format("ProcessEventQueue - Exit. {0} events processed. {1} events total.", batch.Length, mEventCount));
                    // Releases Stop's wait only when no new events were queued during this pass.
                    if (mEventQueue.Count == 0)
                        mReadyToExit.Set();
                }
            }
        }

        /// <summary>
        /// Initialize calls this hook inside its lock, before subscribing to events and starting
        /// threads.
        /// </summary>
        protected virtual void CustomInitialize(System.IServiceProvider serviceProvider, ConsumerModel consumerSettings, ICacheProvider cacheProvider)
        {
            // Empty by Default, Derived class should override if it need to.
        }

        /// <summary>
        /// Initialize registers this handler and Stop removes it; it forwards every event to
        /// OnEventReceived for filtering and queuing.
        /// </summary>
        private void mEventDataService_EventDataOccurred(object sender, EventDataArgs args)
        {
            this.OnEventReceived(args);
        }
    }
}
