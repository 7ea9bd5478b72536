using System.ComponentModel;

namespace RaltaRix.ApplicationFramework.AssistedSignOn
{
	/// <summary>
	/// A control that assisted sign-on fills with a domain, user name or password.
	/// </summary>
	public interface ICredentialTextBox : IComponent
	{
		string Text { get; set; }
	}
}
