using RaltaRix;
using RaltaRix.TypeManagement;

namespace RaltaRix.Interactions.Controls
{
	/// <summary>
	/// Implemented by any type that needs to utilize an interaction definition.  
	/// This includes implementers of IInteractionDictionary that use this definition to configure expansion items
	/// as well as the Interaction component type which clones the definition for use at Runtime for Interaction Execution.
	/// </summary>
	public interface IInteractionConfigConsumer
	{
		/// <summary>
		/// Invoked by the Interaction Design Tools when an interaction is first loaded and the active configuration is extracted.
		/// </summary>
		void RefreshConfiguration(string configXml);
	}
}
