/*
 * Event data carrying how many components or static members are selected.
 */
using System;

namespace Torrovio.Toolbox.Services
{
	public class SelectedItemChangedEventArgs : EventArgs
	{
		public SelectedItemChangedEventArgs ( int count )
		{
			SelectedItemCount = count;
		}

		public int SelectedItemCount { get; set; }
	}
}
