using System;
using RaltaRix.Security;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace RaltaRix.ApplicationFramework.AssistedSignOn
{
	/// <summary>
	/// The applications and credentials of the ASO file: the ASO manager's secure data store (the user's, or the
	/// provider the credential manager configuration names), whose file <see cref="SaveAsoFile()"/> writes. Each
	/// operation is first offered to the store, which refuses those it does not support. The Set calls change an
	/// application already added. The store keeps no group or category: those given are not kept.
	/// </summary>
	[Service(typeof(IAsoManagerService), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Runtime)]
	public class AsoManagerService : IAsoManagerService
	{
		private const string UNKNOWN_APPLICATION = "The application '{0}' is not in the ASO file.";

		private readonly IDIProvider mProvider;
		private ISecureDataStore mStore;

		public AsoManagerService(IDIProvider provider)
		{
			mProvider = provider;
		}

		// asked for on first use: the security services are added while the container loads
		private ISecureDataStore Store
		{
			get
			{
				if (mStore == null)
				{
					mStore = mProvider.GetInstance<ISecureDataStoreService>().GetStore(DataStoreType.User, SourceComponent.AsoManager)
						?? throw new ApplicationException("No secure data store is configured for assisted sign-on.");
					mStore.Load<CredentialStoreSecureDataEntryCollection>();
				}

				return mStore;
			}
		}

		public void AddApplication(string applicationKey, string domain, string userName, string password)
		{
			CheckKey(applicationKey);
			Store.ValidateMethod(nameof(AddApplication));
			Store.SetCredentials(applicationKey, new SecureDataEntry { Name = applicationKey, Domain = domain, UserName = userName, Password = password });
		}

		public bool AddApplication(string applicationKey, string domain, string userName, string password, out string message)
		{
			return Try(() => AddApplication(applicationKey, domain, userName, password), out message);
		}

		public void AddApplication(string applicationKey, string domain, string userName, string password, string group, string category)
		{
			AddApplication(applicationKey, domain, userName, password);
		}

		public bool AddApplication(string applicationKey, string domain, string userName, string password, string group, string category, out string message)
		{
			return Try(() => AddApplication(applicationKey, domain, userName, password, group, category), out message);
		}

		public void ClearPasswords()
		{
			Store.ValidateMethod(nameof(ClearPasswords));
			Store.ClearPasswords();
		}

		public bool ClearPasswords(out string message)
		{
			return Try(ClearPasswords, out message);
		}

		public void RemoveApplication(string applicationKey)
		{
			CheckKey(applicationKey);
			Store.ValidateMethod(nameof(RemoveApplication));
			if (!Store.ClearCredentials(applicationKey))
			{
				throw new ApplicationException(string.Format(UNKNOWN_APPLICATION, applicationKey));
			}
		}

		public bool RemoveApplication(string applicationKey, out string message)
		{
			return Try(() => RemoveApplication(applicationKey), out message);
		}

		public void SaveAsoFile()
		{
			Store.ValidateMethod(nameof(SaveAsoFile));
			Store.Save<CredentialStoreSecureDataEntryCollection>();
		}

		public bool SaveAsoFile(out string message)
		{
			return Try(SaveAsoFile, out message);
		}

		public void SetCredentials(string applicationKey, string domain, string userName, string password)
		{
			Change(applicationKey, nameof(SetCredentials), e => { e.Domain = domain; e.UserName = userName; e.Password = password; });
		}

		public bool SetCredentials(string applicationKey, string domain, string userName, string password, out string message)
		{
			return Try(() => SetCredentials(applicationKey, domain, userName, password), out message);
		}

		public void SetDomain(string applicationKey, string domain)
		{
			Change(applicationKey, nameof(SetDomain), e => e.Domain = domain);
		}

		public bool SetDomain(string applicationKey, string domain, out string message)
		{
			return Try(() => SetDomain(applicationKey, domain), out message);
		}

		public void SetUserName(string applicationKey, string userName)
		{
			Change(applicationKey, nameof(SetUserName), e => e.UserName = userName);
		}

		public bool SetUserName(string applicationKey, string userName, out string message)
		{
			return Try(() => SetUserName(applicationKey, userName), out message);
		}

		public void SetPassword(string applicationKey, string password)
		{
			Change(applicationKey, nameof(SetPassword), e => e.Password = password);
		}

		public bool SetPassword(string applicationKey, string password, out string message)
		{
			return Try(() => SetPassword(applicationKey, password), out message);
		}

		// the stored credentials of an added application, changed and stored again
		private void Change(string applicationKey, string method, Action<SecureDataEntry> change)
		{
			CheckKey(applicationKey);
			Store.ValidateMethod(method);
			if (!Store.GetCredentials(applicationKey, out var stored) || stored == null)
			{
				throw new ApplicationException(string.Format(UNKNOWN_APPLICATION, applicationKey));
			}

			var entry = new SecureDataEntry { Name = applicationKey, Domain = stored.Domain, UserName = stored.UserName, Password = stored.Password };
			change(entry);
			Store.SetCredentials(applicationKey, entry);
		}

		private static bool Try(Action action, out string message)
		{
			try
			{
				action();
				message = null;
				return true;
			}
			catch (Exception ex)
			{
				message = ex.Message;
				return false;
			}
		}

		private static void CheckKey(string applicationKey)
		{
			if (string.IsNullOrEmpty(applicationKey))
			{
				throw new ArgumentNullException(nameof(applicationKey));
			}
		}
	}
}
