/*
 * Static helpers for the remoting layer: they build per-process names for the LPC queues and the
 * startup event, read back the URI and event name that the proxies store in a message's
 * properties, and dump a message to the console. For process id 1234 the names are
 * ManagedRemotingQueue_1234, UnmanagedRemotingQueue_1234 and UnmanagedRemotingEvent_1234.
 */
using System;
using System.Runtime.Remoting;

namespace Torrovio.Remoting
{
	//----------------------------------------------------------------------------
	public class RemotingHelper
	{
		/// <summary>
		/// A private constructor keeps the class from being instantiated.
		/// </summary>
		private RemotingHelper()
		{
		}
		//----------------------------------------------------------------------------
		public static string GetLpcLocalQueueName(int processId)
		{
			// Return name of the local endpoint server to be used for LPC communications
			// with the unmanaged side
			return string.Format("ManagedRemotingQueue_{0}", processId);
		}

		//----------------------------------------------------------------------------
		public static string GetLpcRemoteQueueName(int processId)
		{
			// Return name of the remote endpoint server to be used for LPC communications
			// with the unmanaged side
			return string.Format("UnmanagedRemotingQueue_{0}", processId);
		}

		//----------------------------------------------------------------------------
		public static string GetStartupEventName(int processId)
		{
			// Return name of the startup event of the unmanaged side
			return string.Format("UnmanagedRemotingEvent_{0}", processId);
		}

		//----------------------------------------------------------------------
		public static IpcUri GetUri(IMessage message)
		{
			// A message without an __IpcUri property throws ApplicationException instead of
			// yielding null.
			if(message.Properties.Contains("__IpcUri"))
			{
				return (IpcUri)message.Properties["__IpcUri"];
			}
			else
				throw new ApplicationException("IMessage does not contain an IpcUri property");
		}
		//----------------------------------------------------------------------
		public static string GetEventName(IMessage message)
		{
			// Messages built by the event proxy carry __EventName; for any other message this
			// throws ApplicationException.
			if (message.Properties.Contains("__EventName"))
			{
				return (string)message.Properties["__EventName"];
			}
			else
				throw new ApplicationException("IMessage does not contain an EventName property");
		}
		//----------------------------------------------------------------------
		public static void PrintIMessage(IMessage msg, String message)
		{
			String strPrintMsg = String.Empty;
			foreach(Object key in msg.Properties.Keys)
			{
				strPrintMsg += String.Format("{0}={1}\n", key, msg.Properties[key]);
				// Array values are also listed one element per line. For a key holding {5, 7}, the
				// key line is followed by "   [0]: 5" and "   [1]: 7".
				if(msg.Properties[key] is Array)
				{
					for(int i=0; i<((Array)msg.Properties[key]).Length; i++)
						strPrintMsg += String.Format("   [{0}]: {1}\n", i, ((Array)msg.Properties[key]).GetValue(i));
				}
			}
			Console.WriteLine("{0}:\n{1}", message, strPrintMsg);
		}
	}
}
