using System;

namespace RaltaRix.Adapters.Controls
{
	/// <summary>
	/// Arguments of a form event (FormEventHandler).
	/// </summary>
	public class FormEventArgs : EventArgs
	{
	}
}
