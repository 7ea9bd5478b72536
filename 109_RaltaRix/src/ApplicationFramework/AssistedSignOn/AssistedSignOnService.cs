using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RaltaRix.Security;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;

namespace RaltaRix.ApplicationFramework.AssistedSignOn
{
	/// <summary>
	/// The credentials (user name, password, domain) of the applications a project logs in to, in the ASO manager's
	/// secure data store (the user's, or the provider the credential manager configuration names), whose file is the
	/// credential file. Each operation is first offered to the store, which refuses those it does not support (DPL,
	/// BeyondTrust). An application added as temporary is kept for this session only: the saved file leaves it out.
	/// A registered application whose user name or password is not set is asked for when its credentials are. The
	/// dialogs take the user name and password through the credential dialog, which starts from the stored ones; the
	/// credential manager asks for each saved application in turn, until one is cancelled.
	/// </summary>
	[Service(typeof(IAssistedSignOnService), ServiceType.Singleton, SupportedContainers.Studio | SupportedContainers.Runtime)]
	public class AssistedSignOnService : IAssistedSignOnService
	{
		private const string ENTER_CREDENTIALS = "Enter the credentials of '{0}'.";
		private const string SAVE_ASO_FILE = "SaveAsoFile";

		private readonly IDIProvider mProvider;
		private readonly ICredentialDialogService mCredentialDialogService;
		private readonly HashSet<string> mTemporary = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		private ISecureDataStore mStore;

		public AssistedSignOnService(IDIProvider provider, ICredentialDialogService credentialDialogService)
		{
			mProvider = provider;
			mCredentialDialogService = credentialDialogService;
		}

		public bool CredentialFileExists => File.Exists(Store.GetFilePath());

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

		public void DeleteAsoFile()
		{
			Store.ValidateMethod(nameof(DeleteAsoFile));
			Store.Clear();
			mTemporary.Clear();
		}

		public ICredentialInfo GetCredentials(string applicationKey, CredentialParameter parameter)
		{
			CheckKey(applicationKey);
			if (!Store.GetCredentials(applicationKey, out _, parameter))
			{
				return null;
			}

			if (!Store.IsCredentialsSet(applicationKey))
			{
				ShowCredentialDialog(applicationKey, string.Format(ENTER_CREDENTIALS, applicationKey), out bool cancelled);
				if (cancelled)
				{
					return null;
				}
			}

			return Store.GetCredentials(applicationKey, out var entry, parameter) ? new CredentialInfo(entry) : null;
		}

		public void AddApplication(string applicationKey, string userName, string password, string domain, string description,
			string category, bool temporary)
		{
			CheckKey(applicationKey);
			Store.ValidateMethod(nameof(AddApplication));
			Store.SetCredentials(applicationKey, new SecureDataEntry { Name = applicationKey, UserName = userName, Password = password, Domain = domain });
			if (temporary)
			{
				mTemporary.Add(applicationKey);
				return;
			}

			mTemporary.Remove(applicationKey);
			Save();
		}

		public void RemoveApplication(string applicationKey)
		{
			CheckKey(applicationKey);
			Store.ValidateMethod(nameof(RemoveApplication));
			if (Store.ClearCredentials(applicationKey) && !mTemporary.Remove(applicationKey))
			{
				Save();
			}
		}

		public void ShowCredentialDialog(out bool stateChanged)
		{
			Store.ValidateMethod(nameof(ShowCredentialDialog));
			stateChanged = false;
			var saved = Store.GetCredentials().Select(e => e.Name).Where(n => !mTemporary.Contains(n))
				.OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
			foreach (var applicationKey in saved)
			{
				if (!AskCredentials(applicationKey, out bool changed))
				{
					break;
				}

				stateChanged |= changed;
			}
		}

		public void ShowCredentialDialog(string applicationKey, string message, out bool cancelled)
		{
			ShowCredentialDialog(applicationKey, message, out _, out cancelled);
		}

		public void ShowCredentialDialog(string applicationKey, string message, out bool usedDefaults, out bool cancelled)
		{
			CheckKey(applicationKey);
			Store.ValidateMethod(nameof(ShowCredentialDialog));
			cancelled = !AskCredentials(applicationKey, out bool changed);
			usedDefaults = !cancelled && !changed;
		}

		// false where the dialog is cancelled; changed where other credentials were entered (and then stored)
		private bool AskCredentials(string applicationKey, out bool changed)
		{
			changed = false;
			Store.GetCredentials(applicationKey, out var stored);
			if (!mCredentialDialogService.ShowCredentialDialog(stored?.UserName, SecureDataEntry.Secure(stored?.Password), out var userName, out var securePassword))
			{
				return false;
			}

			var password = SecureDataEntry.Unsecure(securePassword);
			changed = stored == null || userName != stored.UserName || password != stored.Password;
			if (changed)
			{
				Store.SetCredentials(applicationKey, new SecureDataEntry { Name = applicationKey, UserName = userName, Password = password, Domain = stored?.Domain });
				if (!mTemporary.Contains(applicationKey))
				{
					Save();
				}
			}

			return true;
		}

		// the credential file holds all but the temporary applications
		private void Save()
		{
			Store.ValidateMethod(SAVE_ASO_FILE);
			var temporary = mTemporary.Where(Store.CredentialCollection.ContainsKey).ToDictionary(k => k, k => Store.CredentialCollection[k]);
			foreach (var applicationKey in temporary.Keys)
			{
				Store.CredentialCollection.Remove(applicationKey);
			}

			try
			{
				Store.Save<CredentialStoreSecureDataEntryCollection>();
			}
			finally
			{
				foreach (var pair in temporary)
				{
					Store.CredentialCollection[pair.Key] = pair.Value;
				}
			}
		}

		private static void CheckKey(string applicationKey)
		{
			if (string.IsNullOrEmpty(applicationKey))
			{
				throw new ArgumentNullException(nameof(applicationKey));
			}
		}

		private class CredentialInfo : ICredentialInfo
		{
			public CredentialInfo(SecureDataEntry entry)
			{
				Domain = entry.Domain;
				UserName = entry.UserName;
				Password = entry.Password;
			}

			public string Domain { get; }
			public string UserName { get; }
			public string Password { get; }
		}
	}
}
