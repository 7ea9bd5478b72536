using System;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Tells whether a fitting may now be edited.
	/// </summary>
	public class AllowEditEventArgs : EventArgs
	{
		public AllowEditEventArgs(bool allowEdit)
		{
			AllowEdit = allowEdit;
		}

		public bool AllowEdit { get; }
	}
}
