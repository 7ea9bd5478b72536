using System;

namespace RaltaRix.Adapters.Controls
{
	/// <summary>
	/// Arguments of the event raised when a form is created (FormCreatedEventHandler).
	/// </summary>
	public class FormCreatedEventArgs : EventArgs
	{
	}
}
