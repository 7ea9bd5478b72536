using System;
using RaltaRix;

namespace RaltaRix.Connectors.Citrix.Threading
{
	/// <summary>
	///		Delegate for MessageReceived event
	/// </summary>
	public delegate void MessageReceivedEventHandler(object sender, MessageReceivedEventArgs e);
}
