/*
 * Separates callers that report IE Translator IPC messages from the listeners that handle them.
 * Producers append work items under a lock, and one background thread, woken through an
 * AutoResetEvent, copies the queue and raises IETranslatorIpcMessageDequeued for each item in
 * arrival order. The lock guards only the queue, so handlers run without blocking producers.
 * Enqueueing throws once the backlog is too large or its oldest item too old, and Stop ends the
 * dispatch loop.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Web
{
    /// <summary>
    /// This class is for queueing messages to dispatch to IE Translator code IPC
    /// messages.  It is done by queuing up the messages and dispatching
    /// on a thread.
    /// </summary>
    internal class InternetExplorerServerIpcMessageQueue : IDisposable
    {
        /// <summary>
        /// Backlog limits checked on every enqueue; the warning level is 90% of the count limit,
        /// which is 18000 items.
        /// </summary>
        private const int QUEUE_COUNT_THRESHOLD = 20000;
        private const int QUEUE_AGE_THRESHOLD_SECONDS = 30;
        private readonly int mQueueCountThresholdNear = (int)(QUEUE_COUNT_THRESHOLD * 0.9);
        private IAdapter mAdapter;
        private Thread mThread;
        private object mSyncObject = new object();
        private Queue<QueueWorkItem> mQueue;
        private AutoResetEvent mWakeup;
        private bool mShutdown = false;

        internal event IETranslatorIpcMessageDequeuedDelegate IETranslatorIpcMessageDequeued;

        /// <summary>
        /// Starts the dispatch thread at once, so dequeue events can fire as soon as the
        /// constructor returns; as a background thread it does not keep the process alive.
        /// </summary>
        internal InternetExplorerServerIpcMessageQueue(IAdapter adapter)
        {
            if (adapter == null) {
                throw new ArgumentNullException("adapter");
            }
            this.mAdapter = adapter;

            this.mQueue = new Queue<QueueWorkItem>(100);

            this.mWakeup = new AutoResetEvent(false);

            this.mThread = new Thread(new ThreadStart(ThreadProc));
            this.mThread.IsBackground = true;
            this.mThread.Name = "InternetExplorerServerIpcMessageQueue_" + adapter.Name;
            this.mThread.Start();
        }

        internal void QueueIETranslatorMessage(InternetExplorerTranslatorEvents.TranslatorEvents eventId, IETranslatorIpcMessage message)
        {
            if (!mShutdown)
            {
                lock (mSyncObject)
                {
                    int count = mQueue.Count;
                    // Throws only when more than 20000 items are already waiting, so a count of
                    // exactly 20000 still enqueues and the queue can hold 20001.
                    if (count > QUEUE_COUNT_THRESHOLD)
                    {
                        throw new BaseApplicationException(string.Format("Queue count exceeds {0}", QUEUE_COUNT_THRESHOLD));
                    }
                    if (count > 0)
                    {
                        // The head is the oldest item; if it has waited 30 seconds or more, the
                        // dispatch thread is treated as stalled and the enqueue fails.
                        if (DateTime.Now.Subtract(mQueue.Peek().TimeAdded).TotalSeconds >= QUEUE_AGE_THRESHOLD_SECONDS)
                        {
                            throw new BaseApplicationException(string.Format("No item has been removed from the queue for at least {0} seconds", QUEUE_AGE_THRESHOLD_SECONDS));
                        }
                    }
                    if (count > mQueueCountThresholdNear)
                    {
                        Diagnostic.TraceWarning(TraceCategory.WEB, mAdapter, null, string.Format("InternetExplorerServerIpcMessageQueue.QueueIETranslatorMessage: Queue is filling up.  There are {0} items queued. Queue Size: {1}", count, QUEUE_COUNT_THRESHOLD));
                    }

                    mQueue.Enqueue(new QueueWorkItem(eventId, message));
                }
                // Signalled outside the lock; several Sets before the thread wakes merge into one
                // wake-up, which is enough because each wake-up drains everything queued.
                mWakeup.Set();
            }
            else
            {
                Diagnostic.TraceWarning(TraceCategory.WEB, mAdapter, null, "InternetExplorerServerIpcMessageQueue.QueueIETranslatorMessage: MessageQueue has been stopped.  Ignoring work item");
            }
        }

        internal void Stop()
        {
            Diagnostic.TraceInfo(TraceCategory.WEB, mAdapter, null, "InternetExplorerServerIpcMessageQueue.Stop: Stopping message queue");
            // The flag is set before the wake-up so the loop sees it after its current drain and
            // exits; later enqueues are ignored with a warning.
            mShutdown = true;
            mWakeup.Set();
        }

        private void ThreadProc()
        {
            while (!mShutdown)
            {
                mWakeup.WaitOne();

                //There could be new items since wait
                Queue<QueueWorkItem> workItems;
                // Copies and clears the queue under the lock, then raises events outside it; items
                // added during dispatch re-signal the event, so the next WaitOne returns at once.
                lock (mSyncObject)
                {
                    workItems = new Queue<QueueWorkItem>(mQueue);
                    mQueue.Clear();
                }
                foreach (QueueWorkItem item in workItems)
                {
                    FireMessageDequeued(item);
                }
            }
        }

        /// <summary>
        /// Handler exceptions are published and swallowed so one failing listener cannot end the
        /// dispatch thread.
        /// </summary>
        private void FireMessageDequeued(QueueWorkItem queueWorkItem)
        {
            try
            {
                if (IETranslatorIpcMessageDequeued != null)
                {
                    IETranslatorIpcMessageDequeued(queueWorkItem.EventId, queueWorkItem.Message);
                }
            }
            catch (Exception ex)
            {
                Diagnostic.PublishException(ex);
            }
        }

        /// <summary>
        /// Stops dispatch and drops references; it does not wait for the thread to finish its
        /// current drain.
        /// </summary>
        public void Dispose()
        {
            this.Stop();
            this.mAdapter = null;
            this.mThread = null;
        }

        internal class QueueWorkItem
        {
            internal InternetExplorerTranslatorEvents.TranslatorEvents EventId { get; set; }
            internal IETranslatorIpcMessage Message { get; set; }
            /// <summary>
            /// Local time stamped at construction; the age check in QueueIETranslatorMessage
            /// compares it with DateTime.Now.
            /// </summary>
            internal DateTime TimeAdded;

            internal QueueWorkItem(InternetExplorerTranslatorEvents.TranslatorEvents eventId, IETranslatorIpcMessage message)
            {
                this.EventId = eventId;
                this.Message = message;
                TimeAdded = DateTime.Now;
            }
        }

    }
}
