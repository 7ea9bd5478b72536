namespace RaltaRix.ApplicationFramework.AssistedSignOn
{
	/// <summary>
	/// Manages the applications and credentials of the assisted sign-on (ASO) file. Each call has a form that
	/// throws on failure and a form that returns false with the reason in message.
	/// </summary>
	public interface IAsoManagerService
	{
		void AddApplication(string applicationKey, string domain, string userName, string password);

		bool AddApplication(string applicationKey, string domain, string userName, string password, out string message);

		void AddApplication(string applicationKey, string domain, string userName, string password, string group, string category);

		bool AddApplication(string applicationKey, string domain, string userName, string password, string group, string category, out string message);

		void ClearPasswords();

		bool ClearPasswords(out string message);

		void RemoveApplication(string applicationKey);

		bool RemoveApplication(string applicationKey, out string message);

		void SaveAsoFile();

		bool SaveAsoFile(out string message);

		void SetCredentials(string applicationKey, string domain, string userName, string password);

		bool SetCredentials(string applicationKey, string domain, string userName, string password, out string message);

		void SetDomain(string applicationKey, string domain);

		bool SetDomain(string applicationKey, string domain, out string message);

		void SetUserName(string applicationKey, string userName);

		bool SetUserName(string applicationKey, string userName, out string message);

		void SetPassword(string applicationKey, string password);

		bool SetPassword(string applicationKey, string password, out string message);
	}
}
