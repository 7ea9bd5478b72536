using RaltaRix;

namespace RaltaRix.Interactions.Controls
{
	/// <summary>
	/// Exposed by the Interaction component as methods available to the Interaction Design Tools package.
	/// </summary>
	public interface IInteractionDesignService
	{
		/// <summary>
		/// This is a Design Service method exposed through the ServiceManager so that registered external tooling can be notified
		/// of change in the underlying file that is being used to manage the interaction assigned to this Interaction control.
		/// </summary>
		void ChangeConfigFile(string configFile);
	}
}
