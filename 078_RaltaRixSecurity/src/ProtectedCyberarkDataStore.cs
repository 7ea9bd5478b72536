/*
 * Implements the CyberArk credential store as a store that only reads. The constructor picks the
 * provider whose Name is CyberArk from the shared config and takes the store location from the
 * mapping file location. Reads go through the inherited GetCredentials and GetApplications, and
 * the two Is…Set checks build on GetCredentials. Every write, clear, Save and per-field accessor
 * throws NotSupportedException. One message points callers to the CyberArk portal for
 * configuration; the other marks plain unsupported calls.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using RaltaRix.Security.Configuration;

namespace RaltaRix.Security
{
    [DebuggerDisplay("{SecureDataStoreNames.PROTECTED_DATA_CYBERARK_STORE}")]
    [SecureDataStore("Protected CyberArk Data Store", DataStoreType.CyberArk, Default = true)]
    internal class ProtectedCyberarkDataStore : ProtectedBaseDataStore, ISecureDataStore, ISecureDataStoreExtended
    {
        private const string CYBERARK_NAME = "CyberArk";
        private const string CYBERARK_NOT_CONFIGURED_MESSAGE = "Current ProviderType is CyberArk. Please configure credentials using CyberArk portal.";
        private const string METHOD_NOT_SUPPORTED_CYBERARK_MESSAGE = "This method is not supported for CyberArk credentials.";
        /// <summary>
        /// Private and only initialized here, so GetFilePath always returns an empty string.
        /// </summary>
        private string mFileName = string.Empty;
        public Dictionary<string, SecureDataEntry> CredentialCollection { get; } = new Dictionary<string, SecureDataEntry>();
        public ProtectedCyberarkDataStore(ISecureDataStoreService service, SourceComponent sourceComponent)
            : base(service, DataStoreType.CyberArk)
        {
            // Any failure, including a null config, is rethrown wrapped in a plain Exception with
            // the cause in InnerException.
            try
            {
                if (CredentialManagerConfigHelper.GetCommonSingleton().CredentialManagerConfig == null)
                {
                    throw new ApplicationException("CredentialManagerConfig is null.");
                }
                // Matches on a provider Name equal to CyberArk ignoring case, not on a
                // ProviderType attribute; Find returns the first match.
                mProvider = CredentialManagerConfigHelper.GetCommonSingleton().CredentialManagerConfig.Providers.Find(
                            p => DataStoreType.CyberArk.ToString().Equals(p.Name, StringComparison.OrdinalIgnoreCase));
                if (mProvider == null)
                {
                    throw new Exception(string.Format("Provider type '{0}' not found in {1} file.", DataStoreType.CyberArk, "CredentialManagerConfig.xml"));
                }
                // StoreLocation starts as the config's mapping file location and can be replaced
                // later through the setter.
                mStoreLocation = CredentialManagerConfigHelper.GetCommonSingleton().MappingFileLocation;
                // Placeholders are filled once on the shared provider entry; this store makes no
                // per-call clones before reading.
                mProvider.ReplacePlaceholders();
                CyberArkProvider.Logger = Logger;
                this.Source = sourceComponent;
            }
            catch (Exception e)
            {
                throw new Exception("Exception thrown while initializing 'ProtectedCyberarkDataStore'.", e);
            }
        }

        public SourceComponent Source { get; private set; }

        public DataStoreType Scope => mScope;

        public string StoreLocation { get { return mStoreLocation; } set { mStoreLocation = value; } }

        public string GetFilePath()
        {
            return mFileName;
        }

        /// <summary>
        /// Write and clear names throw with the portal message, while read and file names throw
        /// with the unsupported message. Names not listed, such as GetCredentials,
        /// IsCredentialsSet, IsPasswordSet and Load, return, as does null. Matching is exact and
        /// case-sensitive.
        /// </summary>
        public void ValidateMethod(string name)
        {
            switch (name)
            {
                case "AddApplication":
                case "SetCredentials":
                case "ClearPasswords":
                case "RemoveApplication":
                case "SetDomain":
                case "SetUserName":
                case "SetPassword":
                case "SaveAsoFile":
                case "ClearCredentials":
                case "Clear":
                    throw new NotSupportedException(CYBERARK_NOT_CONFIGURED_MESSAGE);
                case "ApplicationExists":
                case "GetDomain":
                case "GetUserName":
                case "GetPassword":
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
                    throw new NotSupportedException(METHOD_NOT_SUPPORTED_CYBERARK_MESSAGE);
                default:
                    return;
            }
        }

        /// <summary>
        /// True only when the inherited lookup returns a non-null entry; no per-call provider clone
        /// is prepared first.
        /// </summary>
        public bool GetCredentials(string application, out SecureDataEntry entry, CredentialParameter parameter = null)
        {
            entry = GetCredentials(application, parameter);
            return entry != null;
        }

        public ICollection<SecureDataEntry> GetCredentials()
        {
            return GetApplications();
        }

        /// <summary>
        /// Needs a non-null entry with both a non-empty password and a non-empty user name; a
        /// missing entry short-circuits to false before any property is read.
        /// </summary>
        public bool IsCredentialsSet(string application)
        {
            if (GetCredentials(application, out var entryCollection) &&
               !string.IsNullOrEmpty(entryCollection.Password) &&
               !string.IsNullOrEmpty(entryCollection.UserName))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks only the password, so an entry with a password but no user name counts as set
        /// here.
        /// </summary>
        public bool IsPasswordSet(string application)
        {
            if (GetCredentials(application, out var entryCollection) &&
               !string.IsNullOrEmpty(entryCollection.Password))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only records the native type for later use; CredentialStoreSecureDataEntryCollection is
        /// treated the same as SecureDataEntry.
        /// </summary>
        public void Load<T>()
        {
            if (typeof(T).Equals(typeof(SecureDataEntry)) || typeof(T).Equals(typeof(CredentialStoreSecureDataEntryCollection)))
            {
                mSourceNativeType = typeof(SecureDataEntry);
            }
            else
            {
                mSourceNativeType = typeof(T);
            }
        }

        /// <summary>
        /// Clearing, password-age queries and the per-field getters and setters below all throw;
        /// CyberArk credentials are only read as whole entries through GetCredentials.
        /// </summary>
        public bool ClearCredentials(string application = null)
        {
            throw new NotSupportedException(CYBERARK_NOT_CONFIGURED_MESSAGE);
        }

        public bool ClearCredentials(string application, string workgroup)
        {
            throw new NotSupportedException(CYBERARK_NOT_CONFIGURED_MESSAGE);
        }

        public void ClearPasswords()
        {
            throw new NotSupportedException(METHOD_NOT_SUPPORTED_CYBERARK_MESSAGE);
        }

        public void Clear()
        {
            throw new NotSupportedException(METHOD_NOT_SUPPORTED_CYBERARK_MESSAGE);
        }

        public bool Clear(out bool notFound, out bool cannotDelete)
        {
            throw new NotSupportedException(CYBERARK_NOT_CONFIGURED_MESSAGE);
        }

        public DateTime? GetDatePasswordChanged(string application, out bool passwordSet)
        {
            throw new NotSupportedException(METHOD_NOT_SUPPORTED_CYBERARK_MESSAGE);
        }

        public int GetDaysSincePasswordChanged(string application)
        {
            throw new NotSupportedException(METHOD_NOT_SUPPORTED_CYBERARK_MESSAGE);
        }

        public string GetDomain(string applicationKey)
        {
            throw new NotSupportedException(CYBERARK_NOT_CONFIGURED_MESSAGE);
        }
        public DateTime GetLastSaveTime()
        {
            throw new NotSupportedException(METHOD_NOT_SUPPORTED_CYBERARK_MESSAGE);
        }

        public string GetPassword(string applicationKey)
        {
            throw new NotSupportedException(CYBERARK_NOT_CONFIGURED_MESSAGE);
        }

        public string GetUserName(string applicationKey)
        {
            throw new NotSupportedException(CYBERARK_NOT_CONFIGURED_MESSAGE);
        }

        /// <summary>
        /// Throws for every T, SecureDataEntry included, since nothing is written to this store.
        /// </summary>
        public void Save<T>()
        {
            throw new NotSupportedException(METHOD_NOT_SUPPORTED_CYBERARK_MESSAGE);
        }

        /// <summary>
        /// Writing is refused with the portal message, so credentials must already exist in
        /// CyberArk for the reads above to find them.
        /// </summary>
        public void SetCredentials(string application, SecureDataEntry entry)
        {
            throw new NotSupportedException(CYBERARK_NOT_CONFIGURED_MESSAGE);
        }

        public void SetDomain(string applicationKey, string domain)
        {
            throw new NotSupportedException(CYBERARK_NOT_CONFIGURED_MESSAGE);
        }

        public void SetPassword(string applicationKey, string password)
        {
            throw new NotSupportedException(CYBERARK_NOT_CONFIGURED_MESSAGE);
        }

        public void SetUserName(string applicationKey, string userName)
        {
            throw new NotSupportedException(CYBERARK_NOT_CONFIGURED_MESSAGE);
        }
    }
}
