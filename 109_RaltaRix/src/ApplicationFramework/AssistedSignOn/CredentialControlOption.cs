namespace RaltaRix.ApplicationFramework.AssistedSignOn
{
	/// <summary>
	/// What a monitored login control holds: a credential field to fill in, or the login button.
	/// </summary>
	public enum CredentialControlOption
	{
		Domain,
		UserName,
		Password,
		LoginButton
	}
}
