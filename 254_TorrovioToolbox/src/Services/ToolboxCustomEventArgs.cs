/*
 * Event data pairing toolbox settings items with the name of their category. Both are required,
 * and an empty category name is rejected the same way as null.
 */
using System;
using System.Collections.Generic;

using Torrovio.Toolbox.Models;

namespace Torrovio.Toolbox.Services
{
	public class ToolboxCustomEventArgs : EventArgs
	{
		public ToolboxCustomEventArgs ( IEnumerable<ToolboxSettingsItem> items, string categoryName )
		{
			if (items == null) throw new ArgumentNullException( "items" );
			if (string.IsNullOrEmpty( categoryName )) throw new ArgumentNullException( "categoryName" );

			Items = items;
			CategoryName = categoryName;
		}

		public IEnumerable<ToolboxSettingsItem> Items { get; }

		public string CategoryName { get; }
	}
}
