/*
 * Event data naming one thread by its integer ID, used for debugger thread events.
 */
using System;

namespace RaltaRix.Automation.Debugging
{
	public class ThreadEventArgs : EventArgs
	{
		public int ThreadId { get; }

		public ThreadEventArgs(int threadId)
		{
			ThreadId = threadId;
		}
	}
}
