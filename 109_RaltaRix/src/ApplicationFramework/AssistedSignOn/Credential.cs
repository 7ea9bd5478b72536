using RaltaRix.Design;

namespace RaltaRix.ApplicationFramework.AssistedSignOn
{
	/// <summary>
	/// An application an adapter logs in to: its key, the controls that take the user name and password
	/// and the login control, and how a failed automatic login is detected.
	/// </summary>
	public class Credential
	{
		/// <summary>The key the credentials of the application are stored under.</summary>
		public string ApplicationKey { get; set; }

		/// <summary>Whether the login controls are filled in as soon as they are created.</summary>
		public bool AutoFillOnCreate { get; set; }

		public ComponentIdentity UserNameControl { get; set; }

		public ComponentIdentity PasswordControl { get; set; }

		public ComponentIdentity LoginControl { get; set; }

		/// <summary>
		/// Milliseconds after an automatic login within which the login controls appearing again count as
		/// a failed login.
		/// </summary>
		public int FailedLoginRematchDetectTime { get; set; }

		/// <summary>How many failed automatic logins are retried.</summary>
		public int FailedLoginRematchAttempts { get; set; }
	}
}
