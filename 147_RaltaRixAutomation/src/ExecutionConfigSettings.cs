/*
 * Holds a process-wide execution delay, read once from the ExecutionDelay app setting when the
 * class is first used and changeable afterwards through SetExecutionDelay. A blank setting leaves
 * the delay at 0. A non-integer or out-of-range setting is traced and published as an error and
 * also leaves it at 0.
 */
using System;
using RaltaRix.Diagnostics;

namespace RaltaRix.Automation
{
	public static class ExecutionConfigSettings
	{
		static int mExecutionDelay;

		static ExecutionConfigSettings() 
		{
			var delay = AppSettings.GetValue("ExecutionDelay");

			if (!string.IsNullOrWhiteSpace(delay))
			{
				try
				{
					mExecutionDelay = Convert.ToInt32(delay);
				}
				catch (Exception ex)
				{
					Diagnostic.TraceError("Error setting ExecutionDelay. '" + delay + "' is not a valid integer");
					Diagnostic.PublishException(ex, null);
				}
			}
		}

		/// <summary>
		/// Sets the execution delay.
		/// </summary>
		/// <param name="delay"></param>
		public static void SetExecutionDelay(int delay)
		{
			mExecutionDelay = delay;
		}

		/// <summary>
		/// Returns the execution delay.
		/// </summary>
		/// <returns></returns>
		public static int GetExecutionDelay()
		{
			return mExecutionDelay;
		}
	}
}
