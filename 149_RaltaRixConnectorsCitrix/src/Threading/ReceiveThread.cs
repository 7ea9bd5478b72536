/*
 * Runs on its own BaseThread and waits for either a terminate request or a queue's message signal.
 * On a message signal it drains the queue and raises an event, carrying a status string for each
 * message, to the handler given at construction. The handler runs on this receive thread.
 */
using System.Threading;
using RaltaRix.Diagnostics;

namespace RaltaRix.Connectors.Citrix.Threading
{
	/// <summary>
	/// Summary description for ReceiveThread.
	/// </summary>
	public class ReceiveThread : BaseThread
	{
		private readonly IQueue mQueue;
		private event MessageReceivedEventHandler ReceiveEvent;

		public ReceiveThread(IQueue queue, MessageReceivedEventHandler receiveDelegate) :
			base(queue.Name + ":ReceiveThread")
		{
			mQueue = queue;
			ReceiveEvent += receiveDelegate;
		}

		protected override void Run()
		{
			int id = Thread.CurrentThread.ManagedThreadId;

			// Order matters: WaitAny returns the lowest signalled index, so a terminate request
			// wins over pending messages.
			WaitHandle[] events = new WaitHandle[2];

			events[0] = TerminateEvent;
			events[1] = mQueue.MessageReceivedEvent;

			while (Running == true)
			{
				// Block here waiting for notification that message are waiting.
				int evt = WaitHandle.WaitAny(events, 5000, true);

				// The 5-second timeout only makes the loop re-read Running.
				if (evt != WaitHandle.WaitTimeout)
				{
					DebugOut("WaitAny returned " + evt);

					if (evt == 1)
					{
						string msg;

						// Loop through all the messages in the queue
						do
						{
							// Messages must be strings for this cast. A null result ends the drain
							// loop, which does not check Running between messages.
							msg = (string) mQueue.Receive();
							if (msg != null)
							{
								string status = "Receive Thread " + id + " processed message: " + msg;
		
								if (ReceiveEvent != null)
									ReceiveEvent(this, new MessageReceivedEventArgs(status));
							}
						}
						while (msg != null);
					}
					else if (evt == 0)
					{
						DebugOut("Terminate event received");
					}
				}

			}
			DebugOut("Run message exiting...");
		}
	}
}
