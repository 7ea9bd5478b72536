/*
 * Read-only credential store for DataStoreType.BeyondTrust. Every lookup goes through the base
 * class to BeyondTrustProvider, while all write, clear and per-field read methods throw
 * NotSupportedException. The constructor finds the matching provider in the shared configuration
 * and initializes the static BeyondTrustProvider with it and this store's logger. Load<T> must be
 * called before lookups so results can be built as mSourceNativeType. ValidateMethod lets callers
 * reject unsupported operations by name before calling them.
 */
#nullable disable
using RaltaRix.Security.Configuration;
using System;
using System.Collections.Generic;
using System.Diagnostics;
namespace RaltaRix.Security
{
    /// <summary>
    /// Registered as the default store for its type; the debugger display shows the store name
    /// constant.
    /// </summary>
    [SecureDataStore("Protected BeyondTrust Data Store", DataStoreType.BeyondTrust, Default = true), DebuggerDisplay("{SecureDataStoreNames.PROTECTED_DATA_BEYOND_TRUST_STORE}")]
    internal class ProtectedBeyondTrustDataStore : ProtectedBaseDataStore, ISecureDataStore, ISecureDataStoreExtended
    {
        /// <summary>
        /// Reported for attempts to write credentials, which this store never accepts.
        /// </summary>
        private const string BEYONDTRUST_NOT_CONFIGURED_MESSAGE = "Current ProviderType is BeyondTrust. Please configure credentials using BeyondTrust portal.";
        /// <summary>
        /// Reported for the read, clear and file operations this store does not offer.
        /// </summary>
        private const string METHOD_NOT_SUPPORTED_BEYONDTRUST_MESSAGE = "This method is not supported for BeyondTrust credentials.";
        public Dictionary<string, SecureDataEntry> CredentialCollection { get; } = new Dictionary<string, SecureDataEntry>();

        /// <summary>
        /// The provider is matched by name case-insensitively. A missing configuration or provider,
        /// like any other failure, is rethrown wrapped with the store name.
        /// </summary>
        public ProtectedBeyondTrustDataStore(ISecureDataStoreService service, SourceComponent sourceComponent) : base(service, DataStoreType.BeyondTrust)
        {
            try
            {
                if (CredentialManagerConfigHelper.GetCommonSingleton().CredentialManagerConfig == null)
                    throw new ApplicationException("CredentialManagerConfig is null.");
                this.mProvider = CredentialManagerConfigHelper.GetCommonSingleton().CredentialManagerConfig.Providers.Find(p => DataStoreType.BeyondTrust.ToString().Equals(p.Name, StringComparison.OrdinalIgnoreCase));
                if (this.mProvider == null)
                    throw new Exception($"Provider type '{DataStoreType.BeyondTrust}' not found in {"CredentialManagerConfig.xml"} file.");
                // The location comes from the mapping file setting, not from the provider entry.
                this.mStoreLocation = CredentialManagerConfigHelper.GetCommonSingleton().MappingFileLocation;
                this.mProvider.ReplacePlaceholders();
                // BeyondTrustProvider is used through static members, so the logger and provider
                // set here are shared with every other instance.
                BeyondTrustProvider.Logger = this.Logger;
                BeyondTrustProvider.Initialize(this.mProvider);
                this.Source = sourceComponent;
            }
            catch (Exception ex)
            {
                throw new Exception("Exception thrown while initializing 'ProtectedBeyondTrustDataStore'.", ex);
            }
        }

        public DataStoreType Scope => DataStoreType.BeyondTrust;

        public SourceComponent Source { get; private set; }

        public string StoreLocation
        {
            get => this.mStoreLocation;
            set => this.mStoreLocation = value;
        }

        public void Clear() => throw new NotSupportedException("This method is not supported for BeyondTrust credentials.");

        public bool Clear(out bool notFound, out bool cannotDelete) => throw new NotSupportedException("This method is not supported for BeyondTrust credentials.");

        public bool ClearCredentials(string application = null) => throw new NotSupportedException("This method is not supported for BeyondTrust credentials.");

        public bool ClearCredentials(string application, string workgroup) => throw new NotSupportedException("This method is not supported for BeyondTrust credentials.");

        public void ClearPasswords() => throw new NotSupportedException("This method is not supported for BeyondTrust credentials.");

        /// <summary>
        /// Returns the all-users path from configuration rather than StoreLocation.
        /// </summary>
        public string GetFilePath() => CredentialManagerConfigHelper.GetCommonSingleton().AllUsersPath;

        public DateTime GetLastSaveTime() => throw new NotSupportedException("This method is not supported for BeyondTrust credentials.");

        public string GetPassword(string applicationKey) => throw new NotSupportedException("This method is not supported for BeyondTrust credentials.");

        public string GetUserName(string applicationKey) => throw new NotSupportedException("This method is not supported for BeyondTrust credentials.");

        public void Save<T>() => throw new NotSupportedException("This method is not supported for BeyondTrust credentials.");

        public void SetCredentials(string application, SecureDataEntry entry) => throw new NotSupportedException(ProtectedBeyondTrustDataStore.BEYONDTRUST_NOT_CONFIGURED_MESSAGE);

        public void SetDomain(string applicationKey, string domain) => throw new NotSupportedException(ProtectedBeyondTrustDataStore.BEYONDTRUST_NOT_CONFIGURED_MESSAGE);

        public void SetPassword(string applicationKey, string password) => throw new NotSupportedException(ProtectedBeyondTrustDataStore.BEYONDTRUST_NOT_CONFIGURED_MESSAGE);

        public void SetUserName(string applicationKey, string userName) => throw new NotSupportedException(ProtectedBeyondTrustDataStore.BEYONDTRUST_NOT_CONFIGURED_MESSAGE);

        public System.Nullable<System.DateTime> GetDatePasswordChanged(string application, out bool passwordSet) => throw new NotSupportedException("This method is not supported for BeyondTrust credentials.");

        public int GetDaysSincePasswordChanged(string application) => throw new NotSupportedException("This method is not supported for BeyondTrust credentials.");

        public string GetDomain(string applicationKey) => throw new NotSupportedException("This method is not supported for BeyondTrust credentials.");

        /// <summary>
        /// True only if a lookup with the default parameter returns an entry whose password and
        /// user name are both non-empty.
        /// </summary>
        public bool IsCredentialsSet(string application)
        {
            SecureDataEntry entry;

            if (!this.GetCredentials(application, out entry))
                return false;

            return !string.IsNullOrEmpty(entry.Password)
                && !string.IsNullOrEmpty(entry.UserName);
        }

        /// <summary>
        /// Uses the same default lookup but checks only the password.
        /// </summary>
        public bool IsPasswordSet(string application)
        {
            SecureDataEntry entry;

            if (!this.GetCredentials(application, out entry))
                return false;

            return !string.IsNullOrEmpty(entry.Password);
        }

        /// <summary>
        /// Sets the result type: SecureDataEntry for either SecureDataEntry or the collection type,
        /// otherwise T itself, which the lookups later cast to SecureDataEntry.
        /// </summary>
        public void Load<T>()
        {
            if (typeof(T).Equals(typeof(SecureDataEntry)) || typeof(T).Equals(typeof(CredentialStoreSecureDataEntryCollection)))
            {
                this.mSourceNativeType = typeof(SecureDataEntry);
            }
            else
            {
                this.mSourceNativeType = typeof(T);
            }
        }

        /// <summary>
        /// Lists configured credential names only; no values are fetched from the backend.
        /// </summary>
        public System.Collections.Generic.ICollection<SecureDataEntry> GetCredentials() => GetApplications();

        /// <summary>
        /// Returns true when the base lookup produced an entry; otherwise entry is null.
        /// </summary>
        public bool GetCredentials(string application, out SecureDataEntry entry, CredentialParameter parameter = null)
        {
            entry = GetCredentials(application, parameter);
            return entry != null;
        }

        /// <summary>
        /// Lets callers check an operation name first. Write operations throw with the configure
        /// message, other unsupported ones throw with the not-supported message, and unknown names
        /// pass without error.
        /// </summary>
        public void ValidateMethod(string name)
        {
            switch (name)
            {
                case "AddApplication":
                case "SetCredentials":
                case "RemoveApplication":
                case "SetDomain":
                case "SetUserName":
                case "SetPassword":
                    throw new NotSupportedException(ProtectedBeyondTrustDataStore.BEYONDTRUST_NOT_CONFIGURED_MESSAGE);
                case "ClearPasswords":
                case "ApplicationExists":
                case "GetDomain":
                case "GetUserName":
                case "GetPassword":
                case "SaveAsoFile":
                case "ClearCredentials":
                case "Clear":
                case "GetApplications":
                case "GetLastSaveTime":
                case "DeleteAsoFile":
                case "ShowCredentialDialogByCategory":
                case "ShowCredentialDialog":
                case "GetEncryptedUserName":
                case "GetEncryptedPassword":
                case "GetDatePasswordChanged":
                case "GetDaysSincePasswordChanged":
                case "GetEncryptedDomain":
                case "GetEncryptedCredentials":
                    throw new NotSupportedException(ProtectedBeyondTrustDataStore.METHOD_NOT_SUPPORTED_BEYONDTRUST_MESSAGE);
                default:
                    break;
            }
        }
    }
}
