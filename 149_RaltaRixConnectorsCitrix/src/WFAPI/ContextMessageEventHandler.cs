using System;

namespace RaltaRix.Connectors.Citrix.WFAPI
{
	/// <summary>
	///		Delegate for context message events to subscribe to.
	///		This mimics the CitrixNet version.
	/// </summary>
	public delegate void ContextMessageEventHandler( ContextMessageArgs args );
}
