/*
 * Discovers store implementations by reflection when the service is built, then picks one for each
 * request. The constructor primes the shared config singleton with the logger. It then scans this
 * assembly for ISecureDataStore types in this namespace that carry SecureDataStoreAttribute, and
 * records each one's name, scope and default flag. GetStore by scope reads the configured provider
 * type and lets ResolveStoreName map it to a concrete store name, sometimes changing the scope as
 * well. It falls back to the scope's default or first store. GetStore by name then creates the
 * matching type, passing it this service and the source component.
 */
using Newtonsoft.Json;
using RaltaRix.Security.Configuration;
using RaltaRix.Security.Providers.BeyondTrust;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;

namespace RaltaRix.Security
{
    /// <summary>
    /// Application level service to provide all locally
    /// loadable (assembly that contains impersonal members) stores.
    /// </summary>
    public class SecureDataStoreService : ISecureDataStoreService
    {
        #region Private members...

        #region Type...
        /// <summary>
        /// Describes one discovered store: the attribute name with its spaces removed, the scope,
        /// whether it is the default for that scope, and the implementing type to create.
        /// </summary>
        [DebuggerDisplay("{Name}, {Scope}, Default = {Default}")]
        private class StoreInfo
        {
            public string Name { get; set; }
            public DataStoreType Scope { get; set; }
            public bool Default { get; set; }
            public Type Type { get; set; }
        }
        #endregion
        #region Fields...
        /// <summary>
        /// Core logger object.
        /// </summary>
        private ISecureDataStoreLogger mLogger = null;
        /// <summary>
        /// List of all discovered secure data stores.
        /// </summary>
        private List<StoreInfo> mStores = new List<StoreInfo>(4);
        /// <summary>
        /// Default provider name
        /// </summary>
        private const string DEFAULT_PROVIDER = "defaultProvider";

        #endregion
        #endregion

        #region Public members...

        #region Constructor...
        /// <summary>
        /// Construstor.
        /// </summary>
        /// <param name="logger">
        /// Core logger object.
        /// </param>
        public SecureDataStoreService(ISecureDataStoreLogger logger)
        {
            // The logger is checked before anything uses it. This is the only call in the class
            // that hands GetCommonSingleton a logger; every later call passes null.
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            // Initialize the common config singleton
            CredentialManagerConfigHelper.GetCommonSingleton(logger);
            mLogger = logger;
            // DiscoverStores is called only here, so the set of stores is fixed for the life of
            // this instance.
            DiscoverStores();
        }
        #endregion

        ISecureDataStoreLogger ISecureDataStoreService.Logger
        {
            get { return mLogger; }
        }


        #region ISecureDataStoreService members...

        /// <summary>
        /// For 'scope' store type returns its implementation (if available).
        /// 
        /// Selecting the store is based on the current scope (which defines default store type)
        /// and state of registered secure data stores on a machine.
        /// </summary>
        ISecureDataStore ISecureDataStoreService.GetStore(DataStoreType scope, SourceComponent sourceComponent)
        {
            // ResolveStoreName calls Equals on this value, so a null ProviderType ends in a
            // NullReferenceException.
            var name = CredentialManagerConfigHelper.GetCommonSingleton(null).ProviderType;

            //Dynamic resolution of the CredentialStore provider type
            ResolveStoreName(ref scope, ref name, sourceComponent);

            // Scope may already differ from the caller's value here, because resolvers such as the
            // CyberArk one overwrite it. The fallbacks below and the log messages use the updated
            // value.
            if (string.IsNullOrEmpty(name))
            {
                //No name was found so get the default store type for the scope.
                name = (from s in mStores where s.Default && s.Scope == scope select s.Name).FirstOrDefault();
            }

            // The last fallback takes the first store discovered for the scope, whether or not it
            // is marked as the default.
            if (string.IsNullOrEmpty(name) && mStores.Count > 0)
            {
                //One more attempt, we get the name of the first secure store available.
                name = mStores.Where(si => si.Scope == scope).FirstOrDefault()?.Name;
            }

            if (string.IsNullOrEmpty(name))
            {
                mLogger.TraceWarning($"There is no default secure data store configured for {scope} scope.");

                //No default store was specified for desired scope!!!
                return null;
            }

            mLogger.TraceVerbose($"Selected '{name}' as default secure data store for {scope} scope.");

            // Both GetStore overloads are explicit interface implementations, so the name-based
            // one can only be reached through the interface cast.
            ISecureDataStore store = (this as ISecureDataStoreService).GetStore(name, sourceComponent);
            return store;
        }

        /// <summary>
        /// Returns the requested secure data store or null if it does not
        /// exist.
        /// </summary>
        /// <param name="name">
        /// Unique secure data store name.
        /// </param>
        ISecureDataStore ISecureDataStoreService.GetStore(string name, SourceComponent sourceComponent)
        {
            // A null or empty name throws, but an unknown name only logs an error and returns
            // null.
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));

            // Names match case-insensitively against the discovered names, which had their spaces
            // stripped. Example: a lookup for "protecteduserdatastore" finds
            // "ProtectedUserDataStore", but "Protected User Data Store" does not.
            StoreInfo store = (from si in mStores where si.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase) select si).FirstOrDefault();
            if (store == null)
            {
                mLogger.TraceError("There is no '" + name + "' secure data store available.");
                //Requested secure store name does not exist in the store list!!!
                return null;
            }

            // Every call builds a fresh instance and passes this service and the source component
            // to a constructor that accepts them. Nothing is cached between calls.
            ISecureDataStore retVal = Activator.CreateInstance(store.Type, new object[] { this, sourceComponent }) as ISecureDataStore;
            mLogger.TraceVerbose("Loaded '" + name + "' secure data store.");

            return retVal;
        }

        /// <summary>
        /// Returns the list of all registered secure data store names.
        /// </summary>
        ICollection<string> ISecureDataStoreService.GetStoreNames()
        {
            // DefaultIfEmpty means an empty registry returns a list with one null entry rather
            // than an empty list.
            return (from si in mStores select si.Name).DefaultIfEmpty().ToList();
        }

        /// <summary>
        /// Returns the helper singleton, responsible for accessing main configuration
        /// sections: (core and schedulers).
        /// </summary>
        /// <returns>CredentialMangerConfigHelper singleton object.</returns>
        CredentialManagerConfigHelper ISecureDataStoreService.GetConfigHelperSingleton()
        {
            return CredentialManagerConfigHelper.GetCommonSingleton(null);
        }
        #endregion
        #endregion

        #region Non-public members...

        /// <summary>
        /// Registers all <see cref="ISecureDataStore"/> implmentations
        /// found to be part of the same assembly that contains this type. 
        /// </summary>
        private void DiscoverStores()
        {
            mStores.Clear();

            // The stores now share one assembly with types whose references may not load here (WPF
            // under Mono): only the loadable types of this library's namespace are looked at.
            Type[] allTypes;
            // When some types fail to load, e.Types holds null in their places, and the filter
            // below drops those nulls.
            try { allTypes = typeof(SecureDataStoreService).Assembly.GetTypes(); }
            catch (ReflectionTypeLoadException e) { allTypes = e.Types; }
            // Keeps only types whose namespace equals this one exactly, so types in sub-namespaces
            // such as the BeyondTrust one are not registered.
            IEnumerable<Type> Types = allTypes.Where(t => t != null && t.Namespace == typeof(SecureDataStoreService).Namespace && typeof(ISecureDataStore).IsAssignableFrom(t)).DefaultIfEmpty();
            if (Types != null)
            {
                foreach (Type t in Types)
                {
                    // Because inherit is false, the attribute must be declared on the type itself.
                    // A subclass of an attributed store is registered only if it carries its own
                    // attribute, and types without it are skipped.
                    var atts = t.GetCustomAttributes(typeof(SecureDataStoreAttribute), false);
                    if (atts != null && atts.Length > 0)
                    {
                        //We are here since secure data store type is marked with our custom attribute!
                        SecureDataStoreAttribute ca = (SecureDataStoreAttribute)atts[0];
                        // Only the first attribute is read. Spaces are removed from the name, e.g.
                        // "Protected Machine Data Store" becomes "ProtectedMachineDataStore", so
                        // lookups never need the spaces.
                        StoreInfo si = new StoreInfo()
                        {
                            Name = ca.Name.Replace(" ", string.Empty),
                            Scope = ca.Scope,
                            Default = ca.Default,
                            Type = t
                        };

                        // Duplicate names are all kept; the name-based GetStore returns the first
                        // match in discovery order.
                        mStores.Add(si);
                    }
                }
            }
        }

        /// <summary>
        /// Validate that all needed client provider attribute values are set correctly.
        /// </summary>
        private void CheckClientProvidedAttributes(Provider provider)
        {
            // The comparison with the enum name ignores case, so "client" passes. A missing
            // ProviderType reads as null and fails the check.
            if (!string.Equals(provider["ProviderType"], DataStoreType.Client.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                mLogger.TraceError("For the " + provider.Name + @" provider: , ProviderType attribute value is not " + nameof(DataStoreType.Client));
                throw new ArgumentException("ProviderType attribute value is not Client");
            }

            // Each failed check logs the provider name first, because the exception message that
            // follows does not include it.
            if (string.IsNullOrEmpty(provider["ClassName"]))
            {
                mLogger.TraceError("For the " + provider.Name + @" provider: , value not provided for className attribute");
                throw new ArgumentException("value not provided for className attribute");
            }

            if (string.IsNullOrEmpty(provider["AssemblyName"]))
            {
                mLogger.TraceError("For the " + provider.Name + @" provider: , value not provided for assemblyName attribute");
                throw new ArgumentException("value not provided for assemblyName Attribute");
            }
        }

        /// <summary>
        /// Maps the configured provider type to a store name and writes back the name and, in some
        /// branches, the scope. Matching on the enum names ignores case. CyberArk, BeyondTrust and
        /// Custom can call back into this method, and any other value, including a named provider,
        /// goes to ResolveOtherStore.
        /// </summary>
        private void ResolveStoreName(ref DataStoreType scope, ref string name, SourceComponent source)
        {
            if (name.Equals(nameof(DataStoreType.CyberArk), StringComparison.InvariantCultureIgnoreCase))
            {
                name = ResolveCyberArkStore(ref scope, source);
            }
            else if (name.Equals(nameof(DataStoreType.DPL), StringComparison.InvariantCultureIgnoreCase))
            {
                name = ResolveDplStore(ref scope, source);
            }
            else if (name.Equals(DataStoreType.BeyondTrust.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                name = ResolveBeyondTrustStore(ref scope, source);
            }
            else if (name.Equals(DataStoreType.Custom.ToString(), StringComparison.InvariantCultureIgnoreCase))
            {
                name = ResolveCustomStore(source);
                // The intermediate custom result is stored on the shared config before the
                // recursive call below turns it into a store name.
                CredentialManagerConfigHelper.GetCommonSingleton(null).CustomProviderName = name;
                // The custom result is resolved like a configured type. A returned "CyberArk" goes
                // through ResolveCyberArkStore, and an empty result falls through to
                // ResolveOtherStore and then to the scope-based DPAPI names.
                ResolveStoreName(ref scope, ref name, source);
            }
            else
            {
                ResolveOtherStore(ref scope, ref name, source);
            }
        }

        /// <summary>
        /// Resolve the Beyond Trust Data Store name based on the source component
        /// </summary>
        /// <param name="scope">The data srote scope</param>
        /// <param name="source">The source component</param>
        /// <returns></returns>
        private string ResolveBeyondTrustStore(ref DataStoreType scope, SourceComponent source)
        {
            var name = "";
            // Group and run-as sources take the DPAPI path instead of the BeyondTrust store. The
            // scope is left as passed unless that path changes it, for example to Client.
            if (source == SourceComponent.BeyondTrustAPIGroup || source == SourceComponent.BeyondTrustRunasUser)
            {
                name = DataStoreType.DPAPI.ToString();
                ResolveStoreName(ref scope, ref name, source);
            }
            else
            {
                name = "ProtectedBeyondTrustDataStore";
                scope = DataStoreType.BeyondTrust;
            }

            return name;
        }

        /// <summary>
        /// Resolve the Data Store name for Machine, User and Client data stores
        /// </summary>
        /// <param name="scope">The store scope</param>
        /// <param name="name">The store name</param>
        /// <param name="source">The source component</param>
        private void ResolveOtherStore(ref DataStoreType scope, ref string name, SourceComponent source)
        {
            // The value is copied into a local because a ref parameter cannot be captured by the
            // lambda below.
            string providerName = name;
            // Provider names match case-insensitively. A missing config or provider list yields
            // null through the ?. chain, which leads to the DPAPI branch.
            var provider = CredentialManagerConfigHelper.GetCommonSingleton(null)
                .CredentialManagerConfig?.Providers?.FirstOrDefault(p =>
                string.Equals(p.Name, providerName, StringComparison.InvariantCultureIgnoreCase));

            // A configured provider of type Client resolves to the client store
            if (provider != null && provider["ProviderType"] != null && provider["ProviderType"].Equals(DataStoreType.Client.ToString(), StringComparison.OrdinalIgnoreCase))
            {
                // Incomplete client providers throw ArgumentException here, so GetStore passes the
                // exception on instead of returning a store.
                CheckClientProvidedAttributes(provider);
                name = "ProtectedClientDataStore";
                scope = DataStoreType.Client;
            }
            else
            {
                // Any name that is not configured as a Client provider, e.g. "DPAPI" or an unknown
                // name, falls back to the scope-based stores.
                name = ResolveDPAPIStore(scope);
            }
        }

        /// <summary>
        /// Only Machine scope selects the machine store. Every other scope, including User,
        /// CyberArk or Client, selects the user store.
        /// </summary>
        private static string ResolveDPAPIStore(DataStoreType scope)
        {
            string name;
            //Resolve to dpapientity or Robot Manager Server
            if (scope == DataStoreType.Machine)
            {
                name = "ProtectedMachineDataStore";
            }
            else
            {
                name = "ProtectedUserDataStore";
            }

            return name;
        }

        /// <summary>
        /// Resolve Cyber Ark Data Store name based on robot management server config
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="sourceComponent"></param>
        private string ResolveCyberArkStore(ref DataStoreType scope, SourceComponent sourceComponent)
        {
            // With RPA enabled the scope becomes CyberArk and the CyberArk store is chosen.
            // Otherwise the request is resolved again as DPAPI, keeping the scope it arrived with.
            if (CredentialManagerConfigHelper.GetCommonSingleton(null).RobotManagerServerConfig.RPAIsEnabled)
            {
                scope = DataStoreType.CyberArk;
                return "ProtectedCyberarkDataStore";
            }
            else
            {
                var name = DataStoreType.DPAPI.ToString();
                ResolveStoreName(ref scope, ref name, sourceComponent);
                return name;
            }
        }

        /// <summary>
        /// Resolve DPL Data Store name based on robot management server config
        /// </summary>
        /// <param name="scope"></param>
        /// <param name="sourceComponent"></param>
        private string ResolveDplStore(ref DataStoreType scope, SourceComponent sourceComponent)
        {
            // DPL always resolves to its own store and scope, whatever the source component.
            var name = "ProtectedDplDataStore";
            scope = DataStoreType.DPL;

            return name;
        }

        /// <summary>
        /// Resolve Custom Data Store name
        /// </summary>
        /// <param name="sourceComp">The sourec component</param>
        /// <returns></returns>
        private string ResolveCustomStore(SourceComponent sourceComp)
        {
            Credential customProvider = null;
            //find the custom provider based on the source component calling us
            if (CredentialManagerConfigHelper.GetCommonSingleton(null).CredentialManagerConfig != null)
            {
                // The provider must be named exactly "Custom", because == compares with case,
                // unlike the provider lookup in ResolveOtherStore.
                var custom = CredentialManagerConfigHelper.GetCommonSingleton(null).CredentialManagerConfig.Providers.Find(p => p.Name == "Custom");
                if (custom != null)
                {
                    // Among the Custom provider's credentials, the first one whose flag for the
                    // calling source equals "true" in any case wins. A source with no case here
                    // leaves customProvider null.
                    switch (sourceComp)
                    {
                        case SourceComponent.RegistrationOperator:
                            customProvider = custom.Credentials.FirstOrDefault(cp => string.Equals(cp["RegistrationOperator"], "true", StringComparison.InvariantCultureIgnoreCase));
                            break;
                        case SourceComponent.WindowsUser:
                            customProvider = custom.Credentials.FirstOrDefault(cp => string.Equals(cp["WindowsUser"], "true", StringComparison.InvariantCultureIgnoreCase));
                            break;
                        case SourceComponent.RuntimeUser:
                            customProvider = custom.Credentials.FirstOrDefault(cp => string.Equals(cp["RuntimeUser"], "true", StringComparison.InvariantCultureIgnoreCase));
                            break;
                        case SourceComponent.AsoManager:
                            customProvider = custom.Credentials.FirstOrDefault(cp => string.Equals(cp["AsoManager"], "true", StringComparison.InvariantCultureIgnoreCase));
                            break;
                        case SourceComponent.CredentialStore:
                            customProvider = custom.Credentials.FirstOrDefault(cp => string.Equals(cp["CredentialStore"], "true", StringComparison.InvariantCultureIgnoreCase));
                            break;
                    }

                    // The defaultProvider value comes from the Custom provider's own attributes
                    // and is returned as given, even when it is an empty string.
                    if (customProvider == null && custom[DEFAULT_PROVIDER] != null)
                    {
                        return custom[DEFAULT_PROVIDER];
                    }
                }
            }
            // With no config, no Custom provider, or no match and no default, the result is empty,
            // and ResolveStoreName then sends it down the DPAPI path.
            return customProvider?.Name ?? string.Empty;
        }

        #endregion
    }
}
