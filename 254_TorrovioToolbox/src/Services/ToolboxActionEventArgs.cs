/*
 * Event data carrying toolbox action changes as pairs of action type and boolean; a null list is
 * rejected, but an empty one is accepted.
 */
using System;
using System.Collections.Generic;

using Torrovio.RaltaRix.Design;

namespace Torrovio.Toolbox.Services
{
	public class ToolboxActionEventArgs : EventArgs
	{
		public ToolboxActionEventArgs ( List<KeyValuePair<ToolboxActionType, bool>> actions )
		{
			if (actions == null) throw new ArgumentNullException( "actions" );

			Actions = actions;
		}

		public List<KeyValuePair<ToolboxActionType, bool>> Actions { get; }
	}
}
