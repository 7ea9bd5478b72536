using System;
using System.Collections.Generic;
using System.ComponentModel;
using RaltaRix;
using RaltaRix.Utils;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;

namespace RaltaRix.Interactions.Controls
{
	/// <summary>
	/// Implemented by an IDictionary implementation to be recognized as an active interaction dictionary.
	/// </summary>
	public interface IInteractionDictionary : IComponent, IDisposable
	{
		/// <summary>
		/// True if the interaction file was created.
		/// </summary>
		bool InteractionFileCreated { get; }
	}
}
