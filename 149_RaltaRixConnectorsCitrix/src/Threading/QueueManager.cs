/*
 * Keeps a process-wide registry of named queues. Each name is paired with the thread that handles
 * its queue and the managed id of the thread that created it. Compound operations (check then add,
 * look up then close) all run under one static lock, and the Hashtable is also wrapped as
 * synchronized. Callers create a queue, then Send and Receive by name; CloseQueue closes the
 * queue, stops its thread and unregisters it. Looking up an unknown name throws
 * InvalidOperationException.
 */
using System;
using System.Collections;
using System.Threading;
using RaltaRix.Diagnostics;

namespace RaltaRix.Connectors.Citrix.Threading
{
	/// <summary>
	/// Summary description for QueueManager.
	/// </summary>
	public class QueueManager
	{
		private static Hashtable mQueues;
		private static object mSyncObject;

		static QueueManager()
		{
			mSyncObject = new object();
			mQueues = new Hashtable();
			mQueues = System.Collections.Hashtable.Synchronized( mQueues );
		}

		/// <summary>
		/// The private constructor means only the static members are used.
		/// </summary>
		private QueueManager()
		{
		}

		/// <summary>
		/// Creates a queue with the name
		/// </summary>
		/// <param name="name">the name of the queue</param>
		public static void CreateQueue(string name, int capacity, MessageReceivedEventHandler
			receiveDelegate)
		{
			// Hashtable.Add throws ArgumentException on a duplicate name. That happens before
			// thread.Start, so the new receive thread never starts and nothing is registered.
			lock(mSyncObject)
			{
				int id = Thread.CurrentThread.ManagedThreadId;

				// Create the queue
				ThreadQueue queue = new ThreadQueue(name, capacity);

				// Create the receive thread
				ReceiveThread thread = new ReceiveThread(queue, receiveDelegate);

				// Create the shell class
				QueueEntry entry =
					new(name, queue, id, thread);


				// Add it to the list
				mQueues.Add(name, entry);
                thread.Start();
            }
		}

		/// <summary>
		/// Creates a queue with the name and passes a thread to handle the messages
		/// </summary>
		/// <param name="name">the name of the queue</param>
		public static IQueue CreateQueue(string name, int capacity, BaseThread thread)
		{
			ThreadQueue queue = null;

			lock(mSyncObject)
			{
				// Unlike the other overload, an existing name is not an error here: the
				// already-registered queue is returned and the passed thread is ignored. A new
				// entry stores the passed thread, but this method does not start it.
				if (!mQueues.ContainsKey(name))
				{

					int id = Thread.CurrentThread.ManagedThreadId;

					// Create the queue
					queue = new ThreadQueue(name, capacity);

					// Create the shell class
					QueueEntry entry =
						new(name, queue, id, thread);

					// Add it to the list
					mQueues.Add(name, entry);
				}
				else
				{
					var existingEntry = mQueues[name] as QueueEntry;
					if (existingEntry != null)
					{
						// Returns null if the registered queue is not a ThreadQueue.
						queue = existingEntry.Queue as ThreadQueue;
					}
				} 
			}

            return queue;
		}

		/// <summary>
		/// Closed a queue
		/// </summary>
		/// <param name="name">the the name of the queue to close</param>
		public static void CloseQueue(string name)
		{

			lock(mSyncObject)
			{
				// A missing key reads as null from a Hashtable, which leads to the exception
				// below. If the Stop call below throws because the thread did not finish in time,
				// Remove is never reached and the closed queue stays registered.
				QueueEntry entry = (QueueEntry) mQueues[name];
				if (entry == null)
				{
					throw new System.InvalidOperationException(
						"Channel " + name + " does not exist");
				}

				// Close the queue
				entry.Queue.Close();

                // Stop the receive thread
                entry.ReceiveThread.Stop(false);

				// Remove it from the list
				mQueues.Remove(name);

				entry.Queue = null;
				entry = null;
			}
		}

		/// <summary>
		/// Gets the list of queues
		/// </summary>
		/// <returns>list of queues</returns>
		public static IList GetQueues()
		{
			lock(mSyncObject)
			{
				// Copies the keys, so the caller holds a snapshot that later creates and closes do
				// not change.
				ArrayList lst = new(mQueues.Keys);
				return lst;
			}
		}

		/// <summary>
		/// Sends a message to the given queue
		/// </summary>
		/// <param name="name">the name of the queue</param>
		/// <param name="message">the message to send</param>
		public static void Send(string name, object message)
		{
			lock(mSyncObject)
			{
				QueueEntry entry = (QueueEntry) mQueues[name];
				if (entry == null)
				{
					throw new System.InvalidOperationException(
						"Channel " + name + " does not exist");
				}
				else
				{
					entry.Queue.Send(message);
				}
			}
		}

		/// <summary>
		/// Receives messages from the bottom of the queue
		/// </summary>
		/// <param name="name">the name of the queue</param>
		/// <returns>the messages</returns>
		public static object Receive(string name)
		{
			IQueue queue;
			lock(mSyncObject)
			{
				QueueEntry entry = (QueueEntry) mQueues[name];
				if (entry == null)
				{
					throw new System.InvalidOperationException(
						"Channel " + name + " does not exist");
				}
				else
				{
					queue = entry.Queue;
				}
			}
			// The receive with no timeout blocks outside the lock, so other callers can keep
			// sending and using the registry while this one waits.
			return queue.Receive(Timeout.Infinite);
		}

		/// <summary>
		/// Registry record. Its hash follows Name, the same string it is keyed under.
		/// </summary>
		class QueueEntry
		{
            public string Name { get; }
            public IQueue Queue { get; set; }
            public int CreationThreadId { get; }
            public BaseThread ReceiveThread { get; }
            public QueueEntry(string name, IQueue queue, int creationThreadId, BaseThread receiveThread)
			{
				Name = name;
				Queue = queue;
				CreationThreadId = creationThreadId;
				ReceiveThread = receiveThread;
			}


			public override int GetHashCode()
			{
				return Name.GetHashCode();
			}
		}
	}
}
