/*
 * Read-only adapter description: a friendly display name and a component identity.
 */
namespace RaltaRix.Automation
{
	public interface IAdapterMetadata
	{
		string FriendlyName { get; }
		RaltaRix.Design.ComponentIdentity Id { get; }
	}

}
