/*
 * Holds a bounded FIFO of objects that several threads can use. A synchronized Queue stores the
 * items, and a semaphore created with size permits limits how many can be outstanding, so Send
 * blocks when the queue is full and Receive frees a slot. An auto-reset event is set on each send
 * so that a waiting Receive(timeout) wakes up.
 */
using System.Threading;

namespace RaltaRix.Connectors.Citrix
{
	/// <summary>
	/// An implementation of the message queue using System.Collections.Queue.
	/// </summary>
	public class ThreadQueue : RaltaRix.Connectors.Citrix.IQueue
	{
		private System.Collections.Queue      mQueue;
		private readonly string               mName;
		private Threading.Semaphore           mSendSemaphore;
		private AutoResetEvent                mMessageReceivedEvent;

		public ThreadQueue(string name, int size)
		{
			mName                 = name;
			mQueue                = System.Collections.Queue.Synchronized(new System.Collections.Queue(size));
			mSendSemaphore        = new Threading.Semaphore(size, size);
			mMessageReceivedEvent = new AutoResetEvent(false);
		}

		#region IQueue Members

		public string Name
		{
			get
			{
				return mName;
			}
		}

		public WaitHandle MessageReceivedEvent
		{
			get
			{
				return mMessageReceivedEvent;
			}
		}

		public int MessageCount
		{
			get
			{
				return mQueue.Count;
			}
		}

		public void Send(object item)
		{
			Send(item, -1);
		}


		public void Send(object item, int timeout)
		{
			// Takes a slot before enqueuing, so the queue never holds more than size items; the
			// one-argument overload passes -1.
			mSendSemaphore.Acquire(timeout);
			mQueue.Enqueue(item);
			mMessageReceivedEvent.Set();
		}


		public object Receive()
		{
			// Returns null instead of blocking when the queue is empty; a slot is released only
			// when an item was actually removed.
			if (mQueue.Count == 0)
				return null;

			object retval = mQueue.Dequeue();
			mSendSemaphore.Release();
			return retval;
		}


		/// <summary>
		/// Recomputes the remaining time after each wake, and a negative timeout never breaks out
		/// on time. Example: with timeout 100, a wake after 30 ms with the queue still empty leads
		/// to another wait of 70 ms.
		/// </summary>
		public object Receive(int timeout)
		{
			if (mQueue.Count == 0)
			{
				int start     = System.Environment.TickCount;
				int remaining = timeout;
				while (mQueue.Count == 0 && mMessageReceivedEvent.WaitOne(remaining, true))
				{
					if (timeout >= 0)
					{
						remaining = timeout - (System.Environment.TickCount - start);
						if (remaining <= 0)
							break;
					}
				}
			}

			return Receive();
		}


		public void Close()
		{
			// Takes every permit, so later sends cannot get a slot.
			mSendSemaphore.AcquireAll();
		}

		#endregion
	}
}
