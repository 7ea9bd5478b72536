using System.Collections.Generic;
using System.ComponentModel;

namespace RaltaRix.ApplicationFramework.AssistedSignOn
{
	/// <summary>
	/// The assisted sign-on credentials of an application component: the list its login steps are added to, and the
	/// component that owns them (its site names it to the user).
	/// </summary>
	public interface ICredentialProvider
	{
		IList<Credential> Credentials { get; }

		IComponent CredentialsOwner { get; }
	}
}
