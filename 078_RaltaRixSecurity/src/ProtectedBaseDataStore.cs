/*
 * Resolves a named credential by picking a matching entry from the configured provider's
 * credential list and asking the backend chosen by mScope for its values. GetCredentials is the
 * entry point and picks a lookup path from the CredentialParameter type. Each path fills
 * workgroup, robot index or adapter-name placeholders on mProvider.Clone(), or on mClientProvider
 * for the Client scope. It then resolves one Credential, falling back to the Default entry, and
 * hands it to the GetCredentialFromProvider overload that calls DplProvider, CyberArkProvider,
 * ClientProvider or BeyondTrustProvider. The returned dictionary is round-tripped through JSON
 * into mSourceNativeType, which derived stores must set, along with mProvider, before any lookup.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Management;
using System.Security.Principal;
using System.DirectoryServices.AccountManagement;
using System.Net.Http;
using System.Net.NetworkInformation;

using System.Security;
using System.Security.Cryptography;

using Newtonsoft.Json;
using RaltaRix.Security.Configuration;

namespace RaltaRix.Security
{
    /// <summary>
    /// Derived stores must set mProvider and mSourceNativeType, and mClientProvider for the Client
    /// scope, before the lookup paths below run, because those paths read these fields directly.
    /// </summary>
    internal abstract class ProtectedBaseDataStore
    {
        /// <summary>
        /// Set by derived stores, which expose it as StoreLocation; the lookup code here does not
        /// read it.
        /// </summary>
        protected string mStoreLocation;
        /// <summary>
        /// Configured provider whose Credentials list is searched; non-Client paths replace
        /// placeholders on mProvider.Clone() rather than on this field.
        /// </summary>
        protected Provider mProvider;
        /// <summary>
        /// Concrete SecureDataEntry type that results are created as, through Activator and JSON
        /// deserialization; derived stores set it in Load&lt;T&gt;.
        /// </summary>
        protected Type mSourceNativeType;
        /// <summary>
        /// Selects the backend in GetCredentialFromProvider and decides whether mClientProvider
        /// replaces mProvider.
        /// </summary>
        protected DataStoreType mScope;
        /// <summary>
        /// Rewritten from configuration on every GetCredentialsByAdapterFriendlyName call and used
        /// as that path's workgroup.
        /// </summary>
        private string mRobotWorkgroup;
        /// <summary>
        /// Last requested application name, used only in the not-found trace message.
        /// </summary>
        private string mCredentialName;
        /// <summary>
        /// When set, this value is written as the AdapterFriendlyName attribute by
        /// AddCommonClientCustomData instead of the application name.
        /// </summary>
        protected string mAdapterFriendlyName;
        /// <summary>
        /// Used in place of mProvider for the Client scope; placeholders are replaced on this
        /// instance itself, not on a clone.
        /// </summary>
        protected Provider mClientProvider;
        /// <summary>
        /// Name of the fallback credential entry used when no application-specific entry matches.
        /// </summary>
        protected const string DEFAULT_CREDENTIAL_KEY = "Default";
        protected const string ADAPTER_FRIENDLYNAME_PLACEHOLDER = "AdapterFriendlyName";
        protected const string WORKGROUP_ATTRIBUTE = "Workgroup";
        protected const string ROBOT_INDEX = "RobotIndex";
        protected const string ROBOT_NAME = "RobotName";
        protected const string MACHINE_NAME = "MachineName";
        protected const string CURRENT_USER = "CurrentUser";
        protected const string DOMAIN = "Domain";
        /// <summary>
        /// Attribute holding a space-separated key=value list that ParseArguments expands into
        /// separate attributes.
        /// </summary>
        private const string ARGS = "args";

        public ISecureDataStoreLogger Logger { get; protected set; }

        /// <summary>
        /// Any failure, including a null service or a null logger, is rethrown wrapped in an
        /// Exception that names the concrete store type.
        /// </summary>
        public ProtectedBaseDataStore(ISecureDataStoreService service, DataStoreType storeType)
        {
            try
            {
                if (service == null)
                    throw new ArgumentNullException("service");

                if (service.Logger == null)
                    throw new ApplicationException("Logger is null.");

                mScope = storeType;
                Logger = service.Logger;
            }
            catch (Exception x)
            {
                throw new Exception($"Exception thrown while initializing '{GetType().FullName}'.", x);
            }
        }

        /// <summary>
        /// Returns the resolved entry, or null when no credential matches or the backend returns
        /// nothing. A null parameter selects the default path, which gathers every credential named
        /// application.
        /// </summary>
        protected SecureDataEntry GetCredentials(string application, CredentialParameter parameter = null)
        {
            if (string.IsNullOrEmpty(application))
                throw new ArgumentNullException("application");

            mCredentialName = application;
            // Refreshes placeholders on the shared provider before any path clones it.
            mProvider.ReplacePlaceholders();
            SecureDataEntry entry = default;

            parameter ??= new CredentialParameter(CredentialParameterType.Default);
            // The lookup runs under a lock on this store, so concurrent calls on one instance take
            // turns using the shared providers and the backend calls.
            lock (this)
            {
                switch (parameter.ParameterType)
                {
                    case CredentialParameterType.Workgroup:
                        entry = GetCredentialsByWorkgroup(application, parameter);
                        break;

                    case CredentialParameterType.AdapterFriendlyName:
                        entry = GetCredentialsByAdapterFriendlyName(application, parameter);
                        break;

                    case CredentialParameterType.RobotWorkgroup:
                    case CredentialParameterType.Multiple:
                        entry = GetCredentialFromProvider(application, parameter);
                        break;

                    default:
                        entry = GetAllCredentialsFromProvider(application, parameter);

                        // For the Client scope, the first workgroup-specific item is copied up to
                        // the top-level fields. Example: entries named Mail with workgroups A and
                        // B give CredentialEntries [A, B], and the returned entry then shows A's
                        // user, password, domain and workgroup, overwriting any values taken from
                        // a workgroup-less entry.
                        if (entry != null && mScope == DataStoreType.Client && entry.CredentialEntries.Count > 0)
                        {
                            entry.Domain = entry.CredentialEntries[0].Domain;
                            entry.UserName = entry.CredentialEntries[0].UserName;
                            entry.Password = entry.CredentialEntries[0].Password;
                            entry.Workgroup = entry.CredentialEntries[0].Workgroup;
                        }
                        break;
                }
            }

            return entry;
        }

        /// <summary>
        /// Resolves by adapter friendly name. parameter.Value fills the AdapterFriendlyName
        /// placeholder and the configured robot workgroup fills the Workgroup placeholder. The
        /// normal workgroup-then-Default resolution then runs.
        /// </summary>
        protected virtual SecureDataEntry GetCredentialsByAdapterFriendlyName(string application, CredentialParameter parameter)
        {
            SecureDataEntry entry = null;
            mRobotWorkgroup = CredentialManagerConfigHelper.GetCommonSingleton().RobotWorkgroup;
            if (parameter == null)
                return entry;

            // The Client scope edits mClientProvider in place; every other scope edits a clone of
            // mProvider.
            var provider = mScope == DataStoreType.Client ? mClientProvider : mProvider.Clone();
            provider.ReplacePlaceholder(ADAPTER_FRIENDLYNAME_PLACEHOLDER, parameter.Value);

            Logger.TraceVerbose($"GetCredentialsByAdapterFriendlyName: Replacing workgroup placeholder if found with: {mRobotWorkgroup}.");
            provider.ReplacePlaceholder(WORKGROUP_ATTRIBUTE, mRobotWorkgroup);

            var credential = ResolveCredentials(application, provider, mRobotWorkgroup);
            entry = GetCredentialFromProvider(credential, parameter, application);

            return entry;
        }

        /// <summary>
        /// Resolves by an explicit workgroup taken from the parameter's ExtraData. Unlike the other
        /// paths there is no fallback to the Default credential, only to the workgroup-less entry
        /// of the same name.
        /// </summary>
        protected virtual SecureDataEntry GetCredentialsByWorkgroup(string application, CredentialParameter parameter)
        {
            SecureDataEntry entry = null;
            if (parameter == null)
                return entry;

            string workgroup = string.Empty;
            // A missing Workgroup key leaves the workgroup empty, so only entries without a
            // Workgroup value can match.
            if (parameter.ExtraData.ContainsKey(WORKGROUP_ATTRIBUTE))
                workgroup = parameter.ExtraData[WORKGROUP_ATTRIBUTE];

            Logger.TraceVerbose($"GetCredentialsByWorkgroup: Replacing workgroup placeholder if found with: {workgroup}");

            var provider = mScope == DataStoreType.Client ? mClientProvider : mProvider.Clone();
            provider.ReplacePlaceholder(WORKGROUP_ATTRIBUTE, workgroup);

            var credential = ResolveCredentialByWorkgroup(application, workgroup, provider);
            entry = GetCredentialFromProvider(credential, parameter, application);

            // The returned Workgroup is set from parameter.Value, not from the ExtraData workgroup
            // used for the lookup.
            if (entry != null)
                entry.Workgroup = parameter.Value;

            return entry;
        }

        /// <summary>
        /// Default path: queries the backend once for every credential named application and merges
        /// the results into one entry of mSourceNativeType. Returns null when none of them yields
        /// values.
        /// </summary>
        protected virtual SecureDataEntry GetAllCredentialsFromProvider(string application, CredentialParameter parameter = null)
        {
            SecureDataEntry retEntry = null;
            var provider = mScope == DataStoreType.Client ? mClientProvider : mProvider.Clone();

            Logger.TraceInfo($"GetAllCredentialsFromProvider: In default case");

            // The match is case-insensitive on Name and ignores workgroup, so all workgroup
            // variants are collected.
            var credArray = provider.Credentials.FindAll(cred => cred.Name.Equals(application, StringComparison.InvariantCultureIgnoreCase));
            // With no configured entry, a bare Credential carrying only the name is created so the
            // backend is still queried for it.
            if (credArray.Count == 0)
            {
                credArray = new List<Credential>();
                credArray.Add(new Credential()
                {
                    Name = application
                });
            }

            credArray.ForEach(cred =>
            {
                var entry = GetCredentialFromProvider(cred, parameter, application);
                if (entry != null)
                {
                    // Created lazily, so a null result means no credential produced values.
                    if (retEntry == null)
                        retEntry = Activator.CreateInstance(mSourceNativeType) as SecureDataEntry;

                    // Entries without a workgroup fill the top-level fields, with the last such
                    // entry winning. Workgroup entries are added to CredentialEntries, tagged with
                    // their workgroup.
                    if (string.IsNullOrEmpty(cred[WORKGROUP_ATTRIBUTE]))
                    {
                        retEntry.Name = entry.Name;
                        retEntry.Password = entry.Password;
                        retEntry.UserName = entry.UserName;
                        retEntry.Domain = entry.Domain;
                    }
                    else
                    {
                        var cEntry = new CredentialStoreSecureDataItem(entry.UserName, entry.Password, entry.Domain, cred[WORKGROUP_ATTRIBUTE]);
                        retEntry.CredentialEntries.Add(cEntry);
                    }
                }
            });

            return retEntry;
        }

        /// <summary>
        /// Path for RobotWorkgroup and Multiple parameters. It fills the Workgroup, RobotIndex and
        /// AdapterFriendlyName placeholders, then resolves with the Default fallback. parameter is
        /// dereferenced here, and GetCredentials always supplies a non-null one.
        /// </summary>
        protected virtual SecureDataEntry GetCredentialFromProvider(string application, CredentialParameter parameter = null)
        {
            SecureDataEntry entry = null;
            var provider = mScope == DataStoreType.Client ? mClientProvider : mProvider.Clone();

            string workgroup = string.Empty;
            // Multiple with a Workgroup in ExtraData uses that value; every other case uses the
            // configured robot workgroup. Example: Multiple with ExtraData Workgroup=WG2 looks up
            // WG2 even when configuration says WG1.
            if (parameter.ParameterType == CredentialParameterType.Multiple && parameter.ExtraData.ContainsKey(WORKGROUP_ATTRIBUTE))
                workgroup = parameter.ExtraData[WORKGROUP_ATTRIBUTE];
            else
                workgroup = CredentialManagerConfigHelper.GetCommonSingleton().RobotWorkgroup;

            Logger.TraceVerbose($"GetCredentialFromProvider: Replacing workgroup placeholder if found with: {workgroup}");
            provider.ReplacePlaceholder(WORKGROUP_ATTRIBUTE, workgroup);

            // The robot index is substituted only for Multiple parameters; other types leave that
            // placeholder as it is.
            if (parameter.ParameterType == CredentialParameterType.Multiple && parameter.ExtraData.ContainsKey(ROBOT_INDEX))
                provider.ReplacePlaceholder(ROBOT_INDEX, parameter.ExtraData[ROBOT_INDEX]);

            // For RobotWorkgroup, the application name also serves as the adapter friendly name.
            if (parameter.ParameterType == CredentialParameterType.RobotWorkgroup)
            {
                provider.ReplacePlaceholder(ADAPTER_FRIENDLYNAME_PLACEHOLDER, application);
                Logger.TraceVerbose($"{nameof(GetCredentialFromProvider)}: Replacing {ADAPTER_FRIENDLYNAME_PLACEHOLDER} placeholder if found with: {application}");
            }

            var credential = ResolveCredentials(application, provider, workgroup);
            entry = GetCredentialFromProvider(credential, parameter, application);

            return entry;
        }

        /// <summary>
        /// Looks first for the application's workgroup-specific or workgroup-less entry. The
        /// Default entry is used only if neither exists and the application is not a reserved name.
        /// </summary>
        protected Credential ResolveCredentials(string application, Provider provider, string workgroup)
        {
            var credential = ResolveCredentialByWorkgroup(application, workgroup, provider);
            if (credential == null && CanFallbackOnDefault(application))
                credential = FallbackToDefaultCredential(application, workgroup, provider);

            return credential;
        }

        /// <summary>
        /// Works in two passes: first an entry whose name and Workgroup both match
        /// case-insensitively, then one with the name and no Workgroup. Example: given entries
        /// Mail/WG1 and Mail/empty, workgroup WG2 returns Mail/empty. A null provider means
        /// mProvider. The caller receives Clone() of the match, or null.
        /// </summary>
        protected Credential ResolveCredentialByWorkgroup(string application, string workgroup = null, Provider provider = null)
        {
            if (provider == null)
                provider = mProvider;

            var credential = provider.Credentials.Find(cred => cred.Name.Equals(application, StringComparison.InvariantCultureIgnoreCase) &&
                                                                          string.Equals(cred[WORKGROUP_ATTRIBUTE], workgroup, StringComparison.InvariantCultureIgnoreCase));

            credential ??= provider.Credentials.Find(cred => cred.Name.Equals(application, StringComparison.InvariantCultureIgnoreCase) &&
                                                                       string.IsNullOrEmpty(cred[WORKGROUP_ATTRIBUTE]));
            return credential?.Clone();
        }

        /// <summary>
        /// Fetches values for one resolved credential from the backend chosen by mScope and
        /// converts them to mSourceNativeType. The backend dictionary is serialized to JSON and
        /// deserialized into that type, so its keys bind to property names. An empty or null
        /// dictionary, or a scope with no case here, gives null.
        /// </summary>
        protected SecureDataEntry GetCredentialFromProvider(Credential credential, CredentialParameter parameter = null, string application = null)
        {
            SecureDataEntry entry = null;
            Dictionary<string, string> collection = null;

            // A null credential means resolution found nothing; it is traced using the last
            // requested name and null is returned.
            if (credential == null)
            {
                Logger.TraceVerbose($"{nameof(GetCredentialFromProvider)}: Requested credential entry {mCredentialName} not found in the CredentialManagerConfig.xml for {mProvider.Name}");
                return entry;
            }

            switch (mScope)
            {
                case DataStoreType.DPL:
                    collection = DplProvider.GetCredential(mProvider, credential);
                    break;

                case DataStoreType.CyberArk:
                    // The backend receives a clone carrying any parameter Args, expanded by
                    // ParseArguments into separate attributes.
                    var pCredential = CreateParamForCyberArk(credential, parameter);

                    ParseArguments(pCredential);
                    collection = CyberArkProvider.GetCredential(mProvider, pCredential);
                    break;

                case DataStoreType.Client:
                    // Client credentials get runtime context attached before the call: robot
                    // index, workgroup, host and user.
                    AddMultiRuntimeData(credential, application, parameter: parameter);

                    collection = ClientProvider.GetCredentials(credential);
                    break;

                case DataStoreType.BeyondTrust:
                    // Like the CyberArk branch, but the clone also carries UniqueId, robot index
                    // and workgroup, and the parameter itself is passed on.
                    var bCredential = CreateParamForBeyondTrust(credential, parameter);

                    ParseArguments(bCredential);
                    collection = BeyondTrustProvider.GetCredential(bCredential, parameter);
                    break;
            }
            if (collection != null && collection.Count > 0)
            {
                var json = JsonConvert.SerializeObject(collection);
                if (!string.IsNullOrEmpty(json))
                    entry = JsonConvert.DeserializeObject(json, mSourceNativeType) as SecureDataEntry;
            }

            return entry;
        }

        /// <summary>
        /// Finds the Default entry, preferring one with the given workgroup over one with none, and
        /// renames it to applicationKey so downstream code sees the requested application. For the
        /// Client, BeyondTrust and ASO scopes, a missing Default becomes a bare credential with
        /// just that name; other scopes get null.
        /// </summary>
        protected Credential FallbackToDefaultCredential(string applicationKey, string workgroup = null, Provider provider = null)
        {
            if (provider == null)
                provider = mProvider;

            var credential = provider.Credentials.Find(cred => cred.Name.Equals(DEFAULT_CREDENTIAL_KEY, StringComparison.InvariantCultureIgnoreCase) &&
                                                               string.Equals(cred[WORKGROUP_ATTRIBUTE], workgroup, StringComparison.InvariantCultureIgnoreCase));

            if (credential == null)
            {
                credential = provider.Credentials.Find(cred => cred.Name.Equals(DEFAULT_CREDENTIAL_KEY, StringComparison.InvariantCultureIgnoreCase) &&
                                                                string.IsNullOrEmpty(cred[WORKGROUP_ATTRIBUTE]));
                if (credential == null && (mScope == DataStoreType.Client || mScope == DataStoreType.BeyondTrust || mScope == DataStoreType.ASO))
                {
                    credential = new Credential()
                    {
                        Name = applicationKey
                    };
                }
            }

            if (credential != null)
                credential.Name = applicationKey;


            return credential;
        }

        /// <summary>
        /// These reserved names, compared case-insensitively, must resolve to their own entry and
        /// never to Default; any other name may fall back.
        /// </summary>
        protected bool CanFallbackOnDefault(string application)
        {
            if (application.Equals("RegistrationOperator", StringComparison.InvariantCultureIgnoreCase) ||
                application.Equals("WindowsUser", StringComparison.InvariantCultureIgnoreCase) ||
                application.Equals("RuntimeUser", StringComparison.InvariantCultureIgnoreCase))
                return false;

            return true;
        }

        /// <summary>
        /// Lists one entry per configured credential, with only Name populated, by deserializing a
        /// one-key dictionary into mSourceNativeType. For the Client scope, mClientProvider is
        /// listed when it is set. The same name under several workgroups produces repeated entries.
        /// </summary>
        public ICollection<SecureDataEntry> GetApplications()
        {
            var apps = new List<SecureDataEntry>();
            // Reused across iterations; each pass overwrites Name and serializes at once, so the
            // entries do not share state.
            var values = new Dictionary<string, string>();

            lock (this)
            {
                var SelectedProvider = mProvider;
                if (mScope == DataStoreType.Client && mClientProvider != null)
                    SelectedProvider = mClientProvider;

                SelectedProvider.Credentials.ForEach(credential =>
                {
                    values["Name"] = credential.Name;
                    var dJson = JsonConvert.SerializeObject(values);
                    SecureDataEntry entry = JsonConvert.DeserializeObject(dJson, mSourceNativeType) as SecureDataEntry;

                    apps.Add(entry);
                });

                return apps;
            }
        }

        #region Private Methods
        /// <summary>
        /// Attaches runtime context to a credential before the client call. Robot index and
        /// workgroup start from configuration, are overridden by entry.ExtraData and then by
        /// parameter.ExtraData, and each override is also written to the credential. Example:
        /// config workgroup WG1, entry Workgroup WG2 and parameter Workgroup WG3 give WG3. With
        /// both entry and parameter null, nothing is added.
        /// </summary>
        public void AddMultiRuntimeData(Credential credential, string application, SecureDataEntry entry = null, CredentialParameter parameter = null)
        {
            if (parameter == null && entry == null)
                return;

            string workgroup = CredentialManagerConfigHelper.GetCommonSingleton().RobotWorkgroup;
            string robotIndex = CredentialManagerConfigHelper.GetCommonSingleton().RobotIndex;

            if (entry != null)
            {
                if (entry.ExtraData.ContainsKey(ROBOT_INDEX))
                {
                    robotIndex = entry.ExtraData[ROBOT_INDEX];

                    if (credential.Attributes.ContainsKey(ROBOT_INDEX))
                        credential[ROBOT_INDEX] = entry.ExtraData[ROBOT_INDEX];
                    else
                        credential.Attributes.Add(ROBOT_INDEX, entry.ExtraData[ROBOT_INDEX]);
                }

                if (entry.ExtraData.ContainsKey(WORKGROUP_ATTRIBUTE))
                {
                    workgroup = entry.ExtraData[WORKGROUP_ATTRIBUTE];
                    
                    if (credential.Attributes.ContainsKey(WORKGROUP_ATTRIBUTE))
                        credential[WORKGROUP_ATTRIBUTE] = entry.ExtraData[WORKGROUP_ATTRIBUTE];
                    else
                        credential.Attributes.Add(WORKGROUP_ATTRIBUTE, entry.ExtraData[WORKGROUP_ATTRIBUTE]);
                }
            }

            if (parameter != null)
            {
                if (parameter.ExtraData.ContainsKey(ROBOT_INDEX))
                {
                    robotIndex = parameter.ExtraData[ROBOT_INDEX];

                    if (credential.Attributes.ContainsKey(ROBOT_INDEX))
                        credential[ROBOT_INDEX] = parameter.ExtraData[ROBOT_INDEX];
                    else
                        credential.Attributes.Add(ROBOT_INDEX, parameter.ExtraData[ROBOT_INDEX]);
                }

                if (parameter.ExtraData.ContainsKey(WORKGROUP_ATTRIBUTE))
                {
                    workgroup = parameter.ExtraData[WORKGROUP_ATTRIBUTE];

                    if (credential.Attributes.ContainsKey(WORKGROUP_ATTRIBUTE))
                        credential[WORKGROUP_ATTRIBUTE] = parameter.ExtraData[WORKGROUP_ATTRIBUTE];
                    else
                        credential.Attributes.Add(WORKGROUP_ATTRIBUTE, parameter.ExtraData[WORKGROUP_ATTRIBUTE]);
                }

            }

            // Writes the final workgroup and robot index plus host details, overwriting any
            // earlier values.
            AddCommonClientCustomData(credential, workgroup, robotIndex, application);
        }

        /// <summary>
        /// Expands the args attribute into separate attributes. Example: args Safe="A" Folder=B is
        /// split on spaces, quotes are stripped and keys lower-cased, giving safe=A and folder=B;
        /// args is then removed. Splitting happens before quote removal, so a quoted value
        /// containing a space is split apart.
        /// </summary>
        private void ParseArguments(Credential credential)
        {
            if (!credential.Attributes.ContainsKey(ARGS))
                return;

            try
            {
                string[] arguments = credential[ARGS].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                foreach (var arg in arguments)
                {
                    var parseArg = arg.Replace("\"", string.Empty).Trim();
                    var keyValue = parseArg.Split('=');

                    // A token with more than one '=' throws. So does a token with no '=', unless
                    // its key is name or workgroup. The catch below only logs, so attributes
                    // already copied remain and args is kept.
                    if (keyValue == null || keyValue.Length == 0 || keyValue.Length > 2)
                        throw new FormatException();

                    parseArg = keyValue[0].ToLowerInvariant();

                    // name and workgroup cannot be set through args; such tokens are logged and
                    // skipped.
                    if (parseArg == "name" || parseArg == "workgroup")
                    {
                        Logger.TraceError($"{mScope.ToString()}: {nameof(ParseArguments)} cannot parse {arg}");
                        continue;
                    }

                    if (keyValue.Length != 2)
                        throw new FormatException();

                    credential[parseArg] = keyValue[1];
                }

                credential.Attributes.Remove(ARGS);
            }
            catch (Exception)
            {
                Logger.TraceError(mScope.ToString() + ": ParseArguments failed. Error: Arguments passed not in proper format.");
            }
        }

        /// <summary>
        /// Builds the argument credential for BeyondTrustProvider from a clone. For Default,
        /// RobotWorkgroup and Multiple parameters it adds an attribute keyed by the parameter type
        /// name holding UniqueId (for example Multiple=id-7), plus the Args text and the robot
        /// index and workgroup from ExtraData. Workgroup and AdapterFriendlyName parameters add
        /// nothing.
        /// </summary>
        static Credential CreateParamForBeyondTrust(Credential credential, CredentialParameter parameter)
        {
            var clone = credential.Clone();
            if (parameter == null)
                return clone;

            if (parameter.ParameterType == CredentialParameterType.Default || parameter.ParameterType == CredentialParameterType.RobotWorkgroup || parameter.ParameterType == CredentialParameterType.Multiple)
            {
                clone[parameter.ParameterType.ToString()] = parameter.UniqueId;

                if (parameter.Args != null)
                    clone.Attributes.Add(ARGS, parameter.Args);

                if (parameter.ExtraData.ContainsKey(ROBOT_INDEX))
                    clone[ROBOT_INDEX] = parameter.ExtraData[ROBOT_INDEX];
                if (parameter.ExtraData.ContainsKey(WORKGROUP_ATTRIBUTE))
                    clone[WORKGROUP_ATTRIBUTE] = parameter.ExtraData[WORKGROUP_ATTRIBUTE];
            }

            return clone;
        }

        /// <summary>
        /// Like CreateParamForBeyondTrust, but only Args is carried over, for the same three
        /// parameter types.
        /// </summary>
        static Credential CreateParamForCyberArk(Credential credential, CredentialParameter parameter)
        {
            var clone = credential.Clone();
            if (parameter == null)
                return clone;

            if (parameter.ParameterType == CredentialParameterType.Default || parameter.ParameterType == CredentialParameterType.RobotWorkgroup || parameter.ParameterType == CredentialParameterType.Multiple)
            {
                if (parameter.Args != null)
                    clone.Attributes.Add(ARGS, parameter.Args);
            }

            return clone;
        }

        /// <summary>
        /// Sets the adapter name, robot name, machine name, current Windows identity, user domain,
        /// robot index and workgroup on the credential, replacing any existing values. The adapter
        /// name is mAdapterFriendlyName when set, otherwise the application.
        /// </summary>
        private void AddCommonClientCustomData(Credential credential, string workgroup, string robotIndex, string application)
        {
            var name = mAdapterFriendlyName == null ? application : mAdapterFriendlyName;

            if (credential.Attributes.ContainsKey(ADAPTER_FRIENDLYNAME_PLACEHOLDER))
                credential[ADAPTER_FRIENDLYNAME_PLACEHOLDER] = name;
            else
                credential.Attributes.Add(ADAPTER_FRIENDLYNAME_PLACEHOLDER, name);

            if (credential.Attributes.ContainsKey(ROBOT_NAME))
                credential[ROBOT_NAME] = CredentialManagerConfigHelper.GetCommonSingleton().RobotManagerServerConfig.RPARobotName;
            else
                credential.Attributes.Add(ROBOT_NAME, CredentialManagerConfigHelper.GetCommonSingleton().RobotManagerServerConfig.RPARobotName);

            if (credential.Attributes.ContainsKey(MACHINE_NAME))
                credential[MACHINE_NAME] = Environment.MachineName;
            else
                credential.Attributes.Add(MACHINE_NAME, Environment.MachineName);

            if (credential.Attributes.ContainsKey(CURRENT_USER))
                credential[CURRENT_USER] = WindowsIdentity.GetCurrent().Name;
            else
                credential.Attributes.Add(CURRENT_USER, WindowsIdentity.GetCurrent().Name);

            if (credential.Attributes.ContainsKey(DOMAIN))
                credential[DOMAIN] = Convert.ToString(Environment.UserDomainName);
            else
                credential.Attributes.Add(DOMAIN, Convert.ToString(Environment.UserDomainName));

            if (credential.Attributes.ContainsKey(ROBOT_INDEX))
                credential[ROBOT_INDEX] = robotIndex;
            else
                credential.Attributes.Add(ROBOT_INDEX, robotIndex);

            if (credential.Attributes.ContainsKey(WORKGROUP_ATTRIBUTE))
                credential[WORKGROUP_ATTRIBUTE] = workgroup;
            else
                credential.Attributes.Add(WORKGROUP_ATTRIBUTE, workgroup);
        }
        #endregion
    }
}
