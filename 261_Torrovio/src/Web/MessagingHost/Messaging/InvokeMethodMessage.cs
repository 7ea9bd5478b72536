/*
 * An invoke request naming a target IpcUri, a method, positional arguments, a broker id and a
 * destination. The constructor sets nothing, so MessageType and Destination both stay at 0 until
 * they are assigned.
 */
using Torrovio.Remoting;

namespace Torrovio.Web.MessagingHost.Messaging
{
	public class InvokeMethodMessage : InvokeMessageBase
	{
		public IpcUri Uri { get; set; }
		public string Method { get; set; }
		public object[] Args { get; set; }

		public long BrokerId { get; set; }

		public InvokeDestination Destination { get; set; }

		public InvokeMethodMessage()
		{
		}
	}
}
