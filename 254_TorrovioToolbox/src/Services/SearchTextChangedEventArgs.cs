/*
 * Event data carrying the search text entered in the toolbox window.
 */
using System;

namespace Torrovio.Toolbox.Services
{
	public class SearchTextChangedEventArgs : EventArgs
	{
		public SearchTextChangedEventArgs ( string searchText )
		{
			SearchText = searchText;
		}

		public string SearchText { get; set; }
	}
}
