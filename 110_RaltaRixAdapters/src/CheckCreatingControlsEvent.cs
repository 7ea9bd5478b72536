using System;

namespace RaltaRix.Adapters
{
	/// <summary>
	/// Represents the method that handles the <see cref="Adapter.CheckCreatingControls">CheckCreatingControls event of 
	/// the <see cref="Adapter"/> class./>
	/// </summary>
	public delegate bool CheckCreatingControlsEventHandler(EventArgs args);
}
