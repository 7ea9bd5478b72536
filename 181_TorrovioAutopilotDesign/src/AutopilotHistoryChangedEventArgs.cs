using Torrovio.Autopilot.Design.Models;
using System;

namespace Torrovio.Autopilot.Design
{
	/// <summary>
	/// Arguments for the <see cref="Services.IAICallTrackerHistoryService.Changed"/> event.
	/// </summary>
	public class AutopilotHistoryChangedEventArgs : EventArgs
	{
		/// <summary>
		/// Gets the <see cref="EventArgs"/> to use to indicate there was no message.
		/// </summary>
		public static readonly AutopilotHistoryChangedEventArgs Empty = new(null);

		/// <summary>
		/// Initializes a new instance of the <see cref="AutopilotHistoryChangedEventArgs"/> class.
		/// </summary>
		/// <param name="message">The <see cref="AICallTrackerMessageModel"/> to include with the event arguments.</param>
		public AutopilotHistoryChangedEventArgs(AICallTrackerMessageModel message)
		{
			// Null is accepted here because the shared Empty instance carries no message.
			// Listeners tell a clear apart from an addition by reference identity with Empty, so a
			// separate instance built with null is not read as a clear.
			Message = message;
		}

		/// <summary>
		/// Gets the message being supplied with the event.
		/// </summary>
		public AICallTrackerMessageModel Message { get; }
	}
}
