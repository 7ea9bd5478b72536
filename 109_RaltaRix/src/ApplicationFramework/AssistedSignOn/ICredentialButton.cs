using System.ComponentModel;

namespace RaltaRix.ApplicationFramework.AssistedSignOn
{
	/// <summary>
	/// A control that assisted sign-on clicks to log in once the credentials are filled in.
	/// </summary>
	public interface ICredentialButton : IComponent
	{
		void PerformClick();
	}
}
