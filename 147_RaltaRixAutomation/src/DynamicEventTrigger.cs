/*
 * Raises an EventHandler event on demand with a sender fixed at construction; Fire does nothing
 * when no handler is attached.
 */
using System;
namespace RaltaRix.Automation
{
	public class DynamicEventTrigger
	{
		#region Constructors

		public DynamicEventTrigger(object sender)
		{
			this.mSender = sender;
		}

		#endregion

		#region Public Methods

		public event EventHandler Fired;

		public void Fire(EventArgs eventArgs)
		{
			if(Fired != null)
			{
				Fired(mSender, eventArgs);
			}
		}

		#endregion

		private readonly object mSender;
	}
}
