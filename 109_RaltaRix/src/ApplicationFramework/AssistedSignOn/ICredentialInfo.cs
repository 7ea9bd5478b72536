namespace RaltaRix.ApplicationFramework.AssistedSignOn
{
	/// <summary>
	/// The credentials stored for one application.
	/// </summary>
	public interface ICredentialInfo
	{
		string Domain { get; }
		string UserName { get; }
		string Password { get; }
	}
}
