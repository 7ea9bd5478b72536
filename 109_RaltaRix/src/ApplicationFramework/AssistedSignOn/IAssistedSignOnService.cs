using RaltaRix.Security;

namespace RaltaRix.ApplicationFramework.AssistedSignOn
{
	/// <summary>
	/// Keeps the credentials of the applications a project logs in to, and asks the user for them.
	/// </summary>
	public interface IAssistedSignOnService
	{
		/// <summary>Whether the credential file of the workspace exists.</summary>
		bool CredentialFileExists { get; }

		/// <summary>Deletes the credential file of the workspace.</summary>
		void DeleteAsoFile();

		/// <summary>The credentials stored for an application, or null when there are none.</summary>
		ICredentialInfo GetCredentials(string applicationKey, CredentialParameter parameter);

		/// <summary>Adds an application with its credentials.</summary>
		void AddApplication(string applicationKey, string userName, string password, string domain, string description,
			string category, bool temporary);

		/// <summary>Removes an application and its credentials.</summary>
		void RemoveApplication(string applicationKey);

		/// <summary>Shows the credential manager; stateChanged tells whether anything was changed.</summary>
		void ShowCredentialDialog(out bool stateChanged);

		/// <summary>Asks the user for the credentials of one application.</summary>
		void ShowCredentialDialog(string applicationKey, string message, out bool cancelled);

		/// <summary>Asks the user for the credentials of one application; usedDefaults tells whether the stored ones were kept.</summary>
		void ShowCredentialDialog(string applicationKey, string message, out bool usedDefaults, out bool cancelled);
	}
}
