/*
 * Event data that holds one arbitrary object for the handler. ReceiveThread passes a status string
 * in it.
 */
using System;

namespace RaltaRix.Connectors.Citrix.Threading
{
	/// <summary>
	/// Summary description for MessageReceivedEventArgs.
	/// </summary>
	public class MessageReceivedEventArgs :	EventArgs
	{
		private object mContent;
		public MessageReceivedEventArgs(object content)
		{
			mContent = content;
		}

		public object Content
		{
			get {return mContent;}
		}
	}
}
