/*
 * Implements the client-provider credential store. The constructor picks one Client provider entry
 * from the shared CredentialManagerConfig and keeps it in mProvider. Every read or write then
 * works on a clone of that entry, with its placeholders filled for that one call. Reads go through
 * ReplaceHoldersForGet, which places the filled clone in mClientProvider before the inherited
 * lookup runs. Writes go through SetCredentials, which refuses reserved keys, resolves a
 * credential set for the robot's workgroup or for each listed workgroup, and passes it with the
 * entry's domain, user name and password to ClientProvider.SetCredentials. Nearly all other
 * members of the store interfaces throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.Mime;
using System.Security;
using System.Security.Cryptography;
using RaltaRix.Security.Configuration;

namespace RaltaRix.Security
{
    /// <summary>
    /// Registered as the default store for DataStoreType.Client; construction fails unless the
    /// configuration holds a matching Client provider.
    /// </summary>
    [DebuggerDisplay("{SecureDataStoreNames.PROTECTED_DATA_CLIENT_STORE}")]
    [SecureDataStore("Protected Client Data Store", DataStoreType.Client, Default = true)]
    internal class ProtectedClientDataStore : ProtectedBaseDataStore, ISecureDataStore, ISecureDataStoreExtended
    {
        /// <summary>
        /// Shared message for every operation this store refuses, both in the direct method bodies
        /// and in ValidateMethod.
        /// </summary>
        private const string METHOD_NOT_SUPPORTED_CLIENT_MESSAGE = "This method is not supported for Client credential provider.";
        /// <summary>
        /// Format template with one slot, filled with the rejected application key by
        /// SetCredentials.
        /// </summary>
        private const string RESERVED_KEYWORDS_MESSAGE = "'{0}' key starting with reserved keywords i.e. RuntimeUser, WindowsUser, Default or RegistrationOperator cannot be used";

        /// <summary>
        /// Refreshed from the config singleton at the start of every SetCredentials and every
        /// ReplaceHoldersForGet call, so they reflect the config at call time; they are the
        /// fallback workgroup and index when the entry or parameter gives none.
        /// </summary>
        private string mRobotWorkgroup;
        private string mRobotIndex;

        public Dictionary<string, SecureDataEntry> CredentialCollection { get; } = new Dictionary<string, SecureDataEntry>();
        public string StoreLocation { get; set; } = string.Empty;
        /// <summary>
        /// Resolves and prepares the provider entry once; Source is stored so that IsReserveKeyword
        /// can later decide whether reserved prefixes apply.
        /// </summary>
        public ProtectedClientDataStore(ISecureDataStoreService service, SourceComponent sourceComponent)
            : base(service, DataStoreType.Client)
        {
            // Every failure below, including the ApplicationException for a null config, is
            // rethrown as a plain Exception carrying the original as InnerException, so the cause
            // must be read from InnerException.
            try
            {
                if (CredentialManagerConfigHelper.GetCommonSingleton().CredentialManagerConfig == null)
                {
                    throw new ApplicationException("CredentialManagerConfig is null.");
                }
                var providerName = CredentialManagerConfigHelper.GetCommonSingleton().ProviderType;
                // When ProviderType is Custom in any letter case, the lookup uses
                // CustomProviderName instead; any other ProviderType value is itself used as the
                // provider name to match.
                if (DataStoreType.Custom.ToString().Equals(providerName, StringComparison.OrdinalIgnoreCase))
                {
                    providerName = CredentialManagerConfigHelper.GetCommonSingleton().CustomProviderName;
                }
                // A provider matches only if its ProviderType attribute equals Client ignoring
                // case and its Name equals providerName exactly, case included; the first match in
                // the list wins.
                mProvider = CredentialManagerConfigHelper.GetCommonSingleton().CredentialManagerConfig.Providers.FirstOrDefault(
                            p => DataStoreType.Client.ToString().Equals(p["ProviderType"], StringComparison.OrdinalIgnoreCase) && p.Name == providerName);
                if (mProvider == null)
                {
                    throw new Exception(string.Format("Provider type '{0}' not found in {1} file.", providerName, "CredentialManagerConfig.xml"));
                }
                // Runs once on the shared entry; all per-call values are filled only on clones
                // made later, never on mProvider, so it stays reusable across calls.
                mProvider.ReplacePlaceholders();
                ClientProvider.Logger = Logger;
                this.Source = sourceComponent;
            }
            catch (Exception e) 
            {
                throw new Exception("Exception thrown while initializing 'ProtectedClientDataStore'.", e);
            }
        }

        public DataStoreType Scope => mScope;

        public SourceComponent Source { get; private set; }

        /// <summary>
        /// Clearing, per-field get and set, and password-age queries all throw for this store;
        /// credentials are handled only as whole SecureDataEntry objects through GetCredentials and
        /// SetCredentials.
        /// </summary>
        public void Clear()
        {
            throw new NotSupportedException(METHOD_NOT_SUPPORTED_CLIENT_MESSAGE);
        }

        public bool Clear(out bool notFound, out bool cannotDelete)
        {
            throw new NotSupportedException(METHOD_NOT_SUPPORTED_CLIENT_MESSAGE);
        }

        public bool ClearCredentials(string application = null)
        {
            throw new NotSupportedException(METHOD_NOT_SUPPORTED_CLIENT_MESSAGE);
        }

        public bool ClearCredentials(string application, string workgroup)
        {
            throw new NotSupportedException(METHOD_NOT_SUPPORTED_CLIENT_MESSAGE);
        }

        public void ClearPasswords()
        {
            throw new NotSupportedException(METHOD_NOT_SUPPORTED_CLIENT_MESSAGE);
        }

        public DateTime? GetDatePasswordChanged(string application, out bool passwordSet)
        {
            throw new NotSupportedException(METHOD_NOT_SUPPORTED_CLIENT_MESSAGE);
        }

        public int GetDaysSincePasswordChanged(string application)
        {
            throw new NotSupportedException(METHOD_NOT_SUPPORTED_CLIENT_MESSAGE);
        }

        public string GetDomain(string applicationKey)
        {
            throw new NotSupportedException(METHOD_NOT_SUPPORTED_CLIENT_MESSAGE);
        }
        public DateTime GetLastSaveTime()
        {
            throw new NotSupportedException(METHOD_NOT_SUPPORTED_CLIENT_MESSAGE);
        }

        public string GetPassword(string applicationKey)
        {
            throw new NotSupportedException(METHOD_NOT_SUPPORTED_CLIENT_MESSAGE);
        }

        public string GetUserName(string applicationKey)
        {
            throw new NotSupportedException(METHOD_NOT_SUPPORTED_CLIENT_MESSAGE);
        }

        public bool IsCredentialsSet(string application)
        {
            throw new NotSupportedException(METHOD_NOT_SUPPORTED_CLIENT_MESSAGE);
        }

        public bool IsPasswordSet(string application)
        {
            throw new NotSupportedException(METHOD_NOT_SUPPORTED_CLIENT_MESSAGE);
        }

        public void SetDomain(string applicationKey, string domain)
        {
            throw new NotSupportedException(METHOD_NOT_SUPPORTED_CLIENT_MESSAGE);
        }

        public void SetPassword(string applicationKey, string password)
        {
            throw new NotSupportedException(METHOD_NOT_SUPPORTED_CLIENT_MESSAGE);
        }

        public void SetUserName(string applicationKey, string userName)
        {
            throw new NotSupportedException(METHOD_NOT_SUPPORTED_CLIENT_MESSAGE);
        }

        public ICollection<SecureDataEntry> GetCredentials()
        {
            return GetApplications();
        }

        /// <summary>
        /// Builds a clone filled for this application and parameter, stores it in mClientProvider,
        /// then runs the inherited two-argument GetCredentials; returns true only when that lookup
        /// yields a non-null entry.
        /// </summary>
        public bool GetCredentials(string application, out SecureDataEntry entry, CredentialParameter parameter = null)
        {
            var configClone = this.ReplaceHoldersForGet(application, parameter);
            // Assigned before the lookup so that the lookup which follows runs with this call's
            // clone in place.
            mClientProvider = configClone;
            entry = GetCredentials(application, parameter);
            return entry != null;
        }

        public string GetFilePath()
        {
            // The client store reports the all-users path from the config singleton, not
            // StoreLocation.
            return CredentialManagerConfigHelper.GetCommonSingleton().AllUsersPath;
        }

        /// <summary>
        /// Only records the native type; nothing is read here. SecureDataEntry and
        /// CredentialStoreSecureDataEntryCollection both map to SecureDataEntry, and any other T is
        /// stored as given.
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
        /// Saving SecureDataEntry returns without doing anything; any other T, including
        /// CredentialStoreSecureDataEntryCollection that Load accepts, throws.
        /// </summary>
        public void Save<T>()
        {
            if (typeof(T) == typeof(SecureDataEntry))
            {
                return;
            }
            throw new NotSupportedException(METHOD_NOT_SUPPORTED_CLIENT_MESSAGE);
        }

        /// <summary>
        /// A null or empty application, or a null entry, throws ArgumentNullException before any
        /// field is touched.
        /// </summary>
        public void SetCredentials(string application, SecureDataEntry entry)
        {
            if (string.IsNullOrEmpty(application))
            {
                throw new ArgumentNullException(nameof(application));
            }
            if (entry == null)
            {
                throw new ArgumentNullException(nameof(entry));
            }

            // Clears the friendly name that ReplaceHoldersForGet may have stored on an earlier
            // read.
            mAdapterFriendlyName = null;
            if (IsReserveKeyword(application))
            {
                throw new NotSupportedException(string.Format(RESERVED_KEYWORDS_MESSAGE, application));
            }
            // Workgroup and index are read fresh on every write; mRobotIndex must be set before
            // ReplaceHoldersForSet, which falls back to it.
            this.mRobotWorkgroup = CredentialManagerConfigHelper.GetCommonSingleton().RobotWorkgroup;
            this.mRobotIndex = CredentialManagerConfigHelper.GetCommonSingleton().RobotIndex;
            var replacedPlaceholderProvider = this.ReplaceHoldersForSet(application, entry);
            // A blank Workgroup (null, empty or whitespace) targets the robot's own workgroup;
            // otherwise the entry's comma-separated list is handled by SetCredentialByWorkgroup.
            if (string.IsNullOrWhiteSpace(entry.Workgroup))
            {
                replacedPlaceholderProvider.ReplacePlaceholder(WORKGROUP_ATTRIBUTE, this.mRobotWorkgroup);
                var outCredential = this.ResolveCredentials(application, replacedPlaceholderProvider, this.mRobotWorkgroup);
                // When no credential set is found, an error is logged and the method returns
                // normally, so the caller gets no exception for a write that stored nothing.
                if (outCredential == null)
                {
                    Logger.TraceError($"Client Provider: Failed to set credentials in {replacedPlaceholderProvider.Name} for {application}. As no credential set found in CMC");
                    return;
                }
                // AddMultiRuntimeData runs on the resolved credential before
                // ClientProvider.SetCredentials, so whatever it adds is part of the set that is
                // stored.
                this.AddMultiRuntimeData(outCredential, application, entry);
                ClientProvider.SetCredentials(application, outCredential, entry.Domain, entry.UserName, entry.Password);
                return;
            }
            this.SetCredentialByWorkgroup(application, entry);
        }

        /// <summary>
        /// Lets callers check an operation by name before calling it. A listed name throws
        /// NotSupportedException, while any other name returns, including GetCredentials,
        /// SetCredentials and null. Matching is exact and case-sensitive, so "getpassword" passes.
        /// </summary>
        public void ValidateMethod(string name)
        {
            switch (name)
            {
                case "AddApplication":
                case "ClearPasswords":
                case "RemoveApplication":
                case "ApplicationExists":
                case "SetDomain":
                case "GetDomain":
                case "SetUserName":
                case "GetUserName":
                case "SetPassword":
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
                    throw new NotSupportedException(METHOD_NOT_SUPPORTED_CLIENT_MESSAGE);
                default:
                    return;
            }
        }

        /// <summary>
        /// Enforced only when Source is AsoManager or CredentialStore; other sources may use any
        /// key. StartsWith here is case- and culture-sensitive, so with AsoManager "RuntimeUserA"
        /// and "DefaultX" are rejected but "runtimeuserA" is not.
        /// </summary>
        private bool IsReserveKeyword(string applicationKey)
        {
            if (Source.Equals(SourceComponent.AsoManager) || Source.Equals(SourceComponent.CredentialStore))
            {
                if (applicationKey.StartsWith(SourceComponent.RuntimeUser.ToString()) ||
                    applicationKey.StartsWith(SourceComponent.WindowsUser.ToString()) ||
                    applicationKey.StartsWith(SourceComponent.RegistrationOperator.ToString()) ||
                    applicationKey.StartsWith(SourceComponent.Default.ToString()))
                {
                    Logger.TraceInfo(applicationKey + " starting with reserved keywords RuntimeUser, WindowsUser, RegistrationOperator or Default cannot be used");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes one credential set per workgroup named in entry.Workgroup. For example, "A, B,,C"
        /// splits into "A", " B" and "C" with the empty item dropped, and each is trimmed to A, B
        /// and C. A whitespace-only item such as the middle of "A, ,C" survives the split and is
        /// used as an empty string. A workgroup whose set cannot be resolved is logged and skipped,
        /// and the rest are still written.
        /// </summary>
        private void SetCredentialByWorkgroup(string application, SecureDataEntry entry)
        {
            var indexes = entry.Workgroup.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (var index in indexes)
            {
                // Each workgroup starts from a fresh clone of mProvider, on which only the
                // workgroup placeholder is filled here.
                var configClone = this.mProvider.Clone();
                configClone.ReplacePlaceholder(WORKGROUP_ATTRIBUTE, index.Trim());
                var outCredential = this.ResolveCredentials(application, configClone, index.Trim());
                if (outCredential == null)
                {
                    Logger.TraceError($"Client Provider: Failed to set credentials in {mProvider.Name} for {index} of {application}.");
                    continue;
                }

                // Locking this instance serializes the copy-and-store step across threads that
                // share the same store object.
                lock (this)
                {
                    // Copies the resolved attributes into a new Credential, so that
                    // AddMultiRuntimeData and the workgroup assignment change the copy rather than
                    // the object ResolveCredentials returned.
                    var dupCredential = new Credential();
                    foreach (var key in outCredential.Attributes.Keys)
                    {
                        dupCredential.Attributes.Add(key, outCredential[key]);
                    }
                    this.AddMultiRuntimeData(dupCredential, application, entry);
                    // Set after AddMultiRuntimeData, so the stored workgroup attribute is always
                    // the trimmed list item.
                    dupCredential[WORKGROUP_ATTRIBUTE] = index.Trim();
                    ClientProvider.SetCredentials(application, dupCredential, entry.Domain, entry.UserName, entry.Password);
                }
            }
            return;
        }

        /// <summary>
        /// Returns a clone of mProvider with the read placeholders filled. As side effects it
        /// refreshes mRobotWorkgroup and mRobotIndex and resets or sets mAdapterFriendlyName. The
        /// domain is always Environment.UserDomainName.
        /// </summary>
        private Configuration.Provider ReplaceHoldersForGet(string application, CredentialParameter parameter)
        {
            var configClone = this.mProvider.Clone();
            mAdapterFriendlyName = null;
            mRobotWorkgroup = CredentialManagerConfigHelper.GetCommonSingleton().RobotWorkgroup;
            mRobotIndex = CredentialManagerConfigHelper.GetCommonSingleton().RobotIndex;

            configClone.ReplacePlaceholder(DOMAIN, Environment.UserDomainName);
            // With no parameter, the friendly name is the application key, and the workgroup and
            // index are the robot's own.
            if (parameter == null)
            {
                configClone.ReplacePlaceholder(ADAPTER_FRIENDLYNAME_PLACEHOLDER, application);
                configClone.ReplacePlaceholder(WORKGROUP_ATTRIBUTE, mRobotWorkgroup);
                configClone.ReplacePlaceholder(ROBOT_INDEX, mRobotIndex);
                return configClone;
            }
            // Only this parameter type fills the friendly name placeholder in this method; an
            // empty value falls back to the application key, and a non-empty one is also kept in
            // mAdapterFriendlyName.
            if (parameter.ParameterType == CredentialParameterType.AdapterFriendlyName)
            {
                if (string.IsNullOrEmpty(parameter.Value))
                {
                    configClone.ReplacePlaceholder(ADAPTER_FRIENDLYNAME_PLACEHOLDER, application);
                }
                else
                {
                    mAdapterFriendlyName = parameter.Value;
                    configClone.ReplacePlaceholder(ADAPTER_FRIENDLYNAME_PLACEHOLDER, parameter.Value);
                }
            }
            // Workgroup precedence: a Workgroup parameter's value if non-empty, otherwise the
            // robot workgroup. For any other parameter type, the value comes from ExtraData's
            // workgroup entry if present, otherwise the robot workgroup.
            if (parameter.ParameterType == CredentialParameterType.Workgroup)
            {
                if (string.IsNullOrEmpty(parameter.Value))
                {
                    configClone.ReplacePlaceholder(WORKGROUP_ATTRIBUTE, mRobotWorkgroup);
                }
                else
                {
                    configClone.ReplacePlaceholder(WORKGROUP_ATTRIBUTE, parameter.Value);
                }
            }
            else
            {
                if (parameter.ExtraData.ContainsKey(WORKGROUP_ATTRIBUTE))
                {
                    configClone.ReplacePlaceholder(WORKGROUP_ATTRIBUTE, parameter.ExtraData[WORKGROUP_ATTRIBUTE]);
                }
                else
                {
                    configClone.ReplacePlaceholder(WORKGROUP_ATTRIBUTE, mRobotWorkgroup);
                }
            }

            // Reached for every non-null parameter, so ExtraData must not be null; a ROBOT_INDEX
            // entry there overrides the robot index.
            if (parameter.ExtraData.ContainsKey(ROBOT_INDEX))
            {
                configClone.ReplacePlaceholder(ROBOT_INDEX, parameter.ExtraData[ROBOT_INDEX]);
            }
            else
            {
                configClone.ReplacePlaceholder(ROBOT_INDEX, mRobotIndex);
            }
            return configClone;
        }

        /// <summary>
        /// Fills the domain, the friendly name (always the application key) and the robot index on
        /// a clone. The workgroup is left to the caller, which knows whether the robot workgroup or
        /// a listed one applies. entry.ExtraData must not be null, and its ROBOT_INDEX entry
        /// overrides mRobotIndex.
        /// </summary>
        private Configuration.Provider ReplaceHoldersForSet(string application, SecureDataEntry entry)
        {
            var configClone = this.mProvider.Clone();

            configClone.ReplacePlaceholder(DOMAIN, Environment.UserDomainName);
            configClone.ReplacePlaceholder(ADAPTER_FRIENDLYNAME_PLACEHOLDER, application);

            if (entry.ExtraData.ContainsKey(ROBOT_INDEX))
            {
                configClone.ReplacePlaceholder(ROBOT_INDEX, entry.ExtraData[ROBOT_INDEX]);
            }
            else
            {
                configClone.ReplacePlaceholder(ROBOT_INDEX, mRobotIndex);
            }
            return configClone;
        }
    }
}
