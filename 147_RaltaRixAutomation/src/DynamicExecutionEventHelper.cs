/*
 * Exposes an Executed event that callers raise through FireEvent with any sender; nothing happens
 * when it has no subscribers.
 */
namespace RaltaRix.Automation
{
	public class DynamicExecutionEventHelper
	{
		#region Public Methods

		public event ExecutionEventHandler Executed;

		public void FireEvent(object sender, ExecutionEventArgs e)
		{
			if (Executed != null)
			{
				Executed(sender, e);
			}
		}

		#endregion

	}
}
