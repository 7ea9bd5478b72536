/*
 * Resolves assembly names and type-name strings to loaded assemblies and types. Results are cached
 * in two dictionaries, each guarded by its own lock. The public entry points (GetAssembly, the
 * GetType overloads, both GetTypes) all go through ResolveAssembly and ResolveType. These try, in
 * a fixed order, the caches, assemblies already loaded in the AppDomain, a private path,
 * registry-listed folders, the install folder, an optional public resolver and script types.
 * Initialize must run after construction: it fetches the optional collaborator services and hooks
 * the AppDomain resolve handler. The disabled-assembly filter, public resolver and script lookups
 * run only when their service was found. Assemblies reported disabled are filtered at every step,
 * including when cached entries are read back.
 */
namespace RaltaRix.TypeManagement
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using System.Diagnostics;
    using System.Reflection;
    using System.Collections;
    using System.Security.Principal;
    using System.Security.Permissions;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.Runtime.InteropServices;
    using Torrovio.RaltaRix.Services;
    using Torrovio.Exceptions;
    using RaltaRix.Design;
    using RaltaRix.Diagnostics;
    using RaltaRix.Utils;
    using RaltaRix.Utils.Extensions;

    /// <summary>
    /// Resolves assemblies and types
    /// </summary>
    [Torrovio.RaltaRix.Service(typeof(ITypeResolutionService), Torrovio.RaltaRix.ServiceType.Singleton, Torrovio.RaltaRix.SupportedContainers.All)]
    [Torrovio.RaltaRix.Service(typeof(IExtendedTypeResolutionService), Torrovio.RaltaRix.ServiceType.Singleton, Torrovio.RaltaRix.SupportedContainers.All)]
    [Torrovio.RaltaRix.Service(typeof(ITypeDiscoveryService), Torrovio.RaltaRix.ServiceType.Singleton, Torrovio.RaltaRix.SupportedContainers.All)]
    public class TypeResolutionService : IExtendedTypeResolutionService, ITypeResolutionService, ITypeDiscoveryService, IDisposable, Torrovio.RaltaRix.IStartupInitialization
    {
        #region constructors

        /// <summary>
        /// Only stores the provider. The collaborator services are fetched later in Initialize, so
        /// until that runs every lookup that depends on them is either guarded off or uses a null
        /// field.
        /// </summary>
        public TypeResolutionService(IServiceProvider serviceProvider)
        {
            mServiceProvider = serviceProvider;
        }

        /// <summary>
        /// The references are file paths. ResolveType loads the ones not yet loaded on its first
        /// miss and then calls Clear on this same collection object, so the caller's collection is
        /// emptied as well.
        /// </summary>
        public TypeResolutionService(IServiceProvider serviceProvider, ICollection<string> references)
            : this(serviceProvider)
        {
            mAdditionalReferences = references;
        }

        #endregion // constructors

        #region data members

        /// <summary>
        /// True only while Initialize runs. ResolvePrivatePathAssembly and ResolveAppFolderAssembly
        /// check it and skip folder probing, so resolution reentered during initialization does not
        /// touch services that are still being fetched.
        /// </summary>
        private bool mInitializing = false;

        /// <summary>
        /// Folder prefix that marks an assembly file as a shadow copy. It can be set only in a
        /// design environment through ShadowCopyPath; while it is empty, the string overload of
        /// IsShadowCopiedAssembly always returns false.
        /// </summary>
        private string mShadowCopyPath;
        /// <summary>
        /// Holds a single private probe folder, or empty when there is none. AddPrivatePath
        /// replaces it rather than appending, and every change is mirrored into
        /// EnvironmentProperties.ProjectPath.
        /// </summary>
        private string mPrivatePath = string.Empty;
        /// <summary>
        /// Application folder prefix. Files under it are never counted as shadow copies, are
        /// preferred when swapping out a shadow-copied type, and are labelled as application-folder
        /// loads in traces.
        /// </summary>
        private string mAppDomainDir = EnvironmentProperties.ApplicationPath;
        private IServiceProvider mServiceProvider;
        /// <summary>
        /// Optional last-resort resolver. When it is null, the final attempt in ResolveAssembly,
        /// the second swap attempt in ResolveType and the AppDomain resolve subscription are all
        /// skipped.
        /// </summary>
        private IPublicAssemblyResolver mPublicAssemblyResolver;
        private ICollection<string> mAdditionalReferences;
        private IKnownFolderService mKnownFolderService;
        private IDisabledAssemblyService mDisabledAssemblyService;
        /// <summary>
        /// Source of script types. ResolveType consults it only after every assembly-based lookup
        /// has missed.
        /// </summary>
        private IScriptTypeLoader mScriptTypeLoader;
        /// <summary>
        /// Static, so it is shared by all instances. Once set, CacheAssemblyFolders returns
        /// immediately for the rest of the process, even if the first call ran outside a design
        /// environment and left mAssemblyFolders empty.
        /// </summary>
        private static bool mCachedAssemblyFolders = false;
        /// <summary>
        /// The {0} placeholder is filled with the ImageRuntimeVersion of the assembly containing
        /// Diagnostic. The resulting key is opened under both the current-user and local-machine
        /// hives.
        /// </summary>
        private const string ASSEMBLY_FOLDERS_EX_PATH = @"Software\Microsoft\.NETFramework\{0}\AssemblyFoldersEx";
        /// <summary>
        /// Folders read from the registry, in probe order, with duplicates removed.
        /// ResolvePrivatePathAssembly reads it without taking a lock.
        /// </summary>
        private static List<string> mAssemblyFolders = new List<string>(10);

        /// <summary>
        /// Guards mAssemblyResolveList. Every CurrentDomain_AssemblyResolve call runs entirely
        /// under this lock, so resolve events are handled one at a time across threads.
        /// </summary>
        private object mAssemblyResolveLock = new object();
        /// <summary>
        /// Simple names currently being resolved by CurrentDomain_AssemblyResolve. Because Monitor
        /// locks are reentrant, a nested resolve event for the same name on the same thread gets
        /// past the lock; this list then makes it return null instead of recursing.
        /// </summary>
        private List<string> mAssemblyResolveList = new List<string>(2);

        // assemblies dictionary maps assembly file name (as used to load it) to assembly
        // if we manage to resolve type to its assembly we add type's assembly with the
        // type's assembly file name
        // when resolving short name type we try to use assembly names to avoid loading
        // all the assemblies
        private Dictionary<string, Assembly> mAssemblyFromAssemblyFullName = new Dictionary<string, Assembly>(10);
        /// <summary>
        /// Taken around every read, write and enumeration of mAssemblyFromAssemblyFullName,
        /// including the Values loops in ResolveType and in both GetTypes methods.
        /// </summary>
        private object mAssembliesLock = new object();

        /// <summary>
        /// Keyed by the exact string passed to ResolveType. The same type requested with different
        /// spelling, case or assembly qualification gets separate entries, and an entry whose
        /// assembly becomes disabled is removed on its next read.
        /// </summary>
        private Dictionary<string, Type> mTypeFromTypeName = new Dictionary<string, Type>(10);
        /// <summary>
        /// Guards mTypeFromTypeName. In the namespace GetTypes it is held while reflecting over
        /// exported types.
        /// </summary>
        private object mTypesLock = new object();

        private const string ASSEMBLY_NOT_FOUND = @"Assembly {0} not found.";
        private const string TYPE_NOT_FOUND = @"Type {0} not found.";
        /// <summary>
        /// Labels printed in place of a folder in resolution traces. GetAssemblyResolvedFromPath
        /// returns them.
        /// </summary>
        private const string RESOLVED_FROM_GAC = "GAC";
        private const string RESOLVED_FROM_APP_FOLDER = "application folder";
        private const string CONFIG_ERROR = @"Invalid configuration file: type resolution information is missing.";
        /// <summary>
        /// Exception types treated as an ordinary miss during type lookup: they are traced at
        /// verbose level and the search goes on, while any other exception propagates. Matching
        /// uses exact Type equality through Contains, so an exception type derived from one of
        /// these is not treated as known.
        /// </summary>
        private static readonly Type[] KNOWN_TYPE_LOAD_EXCEPTIONS = new Type[]
        {
            typeof(System.IO.FileNotFoundException),
            typeof(System.IO.FileLoadException),
            typeof(System.BadImageFormatException),
        };

        #endregion // data members

        #region IStartupInitialization Implementation

        /// <summary>
        /// Each collaborator may come back null, as the null checks elsewhere allow. The resolve
        /// handler is subscribed only when both the subscription service and the public resolver
        /// exist, because the handler calls the resolver directly.
        /// </summary>
        public void Initialize()
        {
            // Set for the whole fetch; the finally block clears it even if a GetService call
            // throws, so folder probing is never left permanently disabled.
            mInitializing = true;
            try
            {
                mPublicAssemblyResolver = mServiceProvider.GetService<IPublicAssemblyResolver>(false);
                mKnownFolderService = mServiceProvider.GetService<IKnownFolderService>(false);
                mDisabledAssemblyService = mServiceProvider.GetService<IDisabledAssemblyService>(false);
                mScriptTypeLoader = mServiceProvider.GetService<IScriptTypeLoader>(false);

                var domainSubscriber = mServiceProvider.GetService<IAssemblyResolveSubscriptionService>(false);
                if (domainSubscriber != null && mPublicAssemblyResolver != null)
                {
                    domainSubscriber.Subscribe(CurrentDomain_AssemblyResolve);
                }
            }
            finally
            {
                mInitializing = false;
            }
        }

        #endregion

        #region IDisposable Implementation

        private bool mDisposed = false;

        /// <summary>
        /// Standard dispose pattern: drops both caches on the first call. The mDisposed flag turns
        /// any later call into a no-op.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!mDisposed)
            {
                if (disposing)
                {
                    mAssemblyFromAssemblyFullName = null;
                    mTypeFromTypeName = null;
                }
            }
            mDisposed = true;
        }

        #endregion

        #region private methods

        /// <summary>
        /// Fills the static mAssemblyFolders from the AssemblyFoldersEx key of the current runtime
        /// version. For each vendor subkey it reads the default value as a folder path. The
        /// registry is read only in a design environment or when RuntimeHelper.StartedByStudio is
        /// true; otherwise the list stays empty. Current-user entries are added before
        /// local-machine ones, so they are probed first.
        /// </summary>
        private static void CacheAssemblyFolders()
        {
            if (mCachedAssemblyFolders)
            {
                return;
            }

            // Cleared before refilling, so a second fill cannot append to old entries. The
            // Contains check further down drops a folder listed in both hives.
            mAssemblyFolders.Clear();
            if (EnvironmentProperties.DesignEnvironment || RuntimeHelper.StartedByStudio())
            {
                string runtimeAssemblyFolders = string.Format(ASSEMBLY_FOLDERS_EX_PATH, typeof(Diagnostic).Assembly.ImageRuntimeVersion);
                // The order of this array sets the probe order: the current user comes before the
                // local machine.
                Microsoft.Win32.RegistryKey[] persistentKeys = new Microsoft.Win32.RegistryKey[] { Microsoft.Win32.Registry.CurrentUser, Microsoft.Win32.Registry.LocalMachine };

                foreach (Microsoft.Win32.RegistryKey key in persistentKeys)
                {
                    Microsoft.Win32.RegistryKey runtimeAssemblyFoldersExKey;
                    try
                    {
                        // Open failures such as denied access are swallowed, and the key is
                        // treated as absent, so one unreadable hive does not stop the other from
                        // being read.
                        runtimeAssemblyFoldersExKey = key.OpenSubKey(runtimeAssemblyFolders, false);
                    }
                    catch
                    {
                        runtimeAssemblyFoldersExKey = null;
                    }

                    if (runtimeAssemblyFoldersExKey != null)
                    {
                        using (runtimeAssemblyFoldersExKey)
                        {
                            // Each subkey name identifies one vendor entry. Its folder path is the
                            // subkey's default value, not the name itself.
                            string[] withLocationsAssemblyFolders = runtimeAssemblyFoldersExKey.GetSubKeyNames();
                            if (withLocationsAssemblyFolders != null)
                            {
                                foreach (string withLocationsAssemblyFolder in withLocationsAssemblyFolders)
                                {
                                    // RaltaRix folders are not cached
                                    if (withLocationsAssemblyFolder.IndexOf("RaltaRix", StringComparison.OrdinalIgnoreCase) >= 0)
                                    {
                                        continue;
                                    }
                                    Microsoft.Win32.RegistryKey assemblyFolderLocationKey;
                                    try
                                    {
                                        // Failures are swallowed per subkey, so one unreadable
                                        // entry is skipped without abandoning the rest.
                                        assemblyFolderLocationKey = runtimeAssemblyFoldersExKey.OpenSubKey(withLocationsAssemblyFolder, false);
                                    }
                                    catch
                                    {
                                        assemblyFolderLocationKey = null;
                                    }

                                    if (assemblyFolderLocationKey != null)
                                    {
                                        using (assemblyFolderLocationKey)
                                        {
                                            // GetValue(string.Empty) reads the key's default
                                            // value. Values of any type other than string are
                                            // ignored.
                                            object val = assemblyFolderLocationKey.GetValue(string.Empty);
                                            if (val != null && val is string)
                                            {
                                                string assemblyFolder = (string)val;
                                                if (!mAssemblyFolders.Contains(assemblyFolder))
                                                {
                                                    mAssemblyFolders.Add(assemblyFolder);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

            }
            // Set even when no registry key was read, so every later call returns at the first
            // check.
            mCachedAssemblyFolders = true;
        }

        /// <summary>
        /// Tries these sources in order and stops at the first hit: the name cache, assemblies
        /// already loaded in the AppDomain, the private path and registry folders, Assembly.Load
        /// with the cleaned name, Assembly.Load with the original name, the install folder and the
        /// public resolver. Any hit is cached under both the requested and the actual full name.
        /// With throwOnError false a miss returns null. With it true, a collected Assembly.Load
        /// error is rethrown if there is one, and otherwise a generic not-found Exception is
        /// thrown.
        /// </summary>
        private Assembly ResolveAssembly(AssemblyName assemblyName, bool throwOnError, bool ignoreCase)
        {
            if (assemblyName == null)
                throw new ArgumentNullException("assemblyName");

            // An AssemblyName with no simple name cannot match anything, so it is rejected before
            // any cache or load work.
            if (string.IsNullOrEmpty(assemblyName.Name))
            {
                if (throwOnError)
                    throw new ArgumentException("Invalid assembly name.", "assemblyName");
                return null;
            }

            // Captured once up front, and timing starts here, so the trace reports the elapsed
            // time of the whole search.
            bool tracingEnabled = Diagnostic.IsTrace(TraceLevel.Info);
            DateTime start = DateTime.Now;

            string assemblyFullName = assemblyName.FullName;
            // AssemblyName.FullName escapes special characters with backslashes. The stripped form
            // is used for the cache lookup and the first Assembly.Load; the escaped original is
            // kept for the second load attempt.
            if(assemblyFullName.IndexOf('\\') != -1)
            {
                assemblyFullName = assemblyFullName.Replace("\\", "");
            }

            Assembly assembly;
            lock (mAssembliesLock)
            {
                // A cached assembly that has since become disabled is removed and treated as a
                // miss, so the search below can find an enabled alternative.
                if (mAssemblyFromAssemblyFullName.ContainsKey(assemblyFullName))
                {
                    assembly = mAssemblyFromAssemblyFullName[assemblyFullName];
                    if (IsAssemblyDisabled(assembly))
                    {
                        mAssemblyFromAssemblyFullName.Remove(assemblyFullName);
                        assembly = null;
                    }
                }
                else
                {
                    assembly = null;
                }
            }

            if (assembly == (Assembly)null)
            {
                // A comma means the name carries more than the simple name. For example, "Foo,
                // Culture=neutral" is compared against each loaded assembly's whole FullName,
                // while "Foo" is compared only against simple names.
                bool fullName = assemblyFullName.IndexOf(',') != -1;
                string assName;
                if (fullName)
                {
                    assName = assemblyFullName;
                }
                else
                {
                    assName = assemblyName.Name;
                }

                // Only in the runtime environment are framework assemblies matched by simple name
                // plus public key token, ignoring version. A request for another framework version
                // therefore binds to whichever copy is already loaded.
                bool frameworkAsembly = EnvironmentProperties.RuntimeEnvironment && RuntimeHelper.IsFrameworkAssembly(assemblyName);

                // Scans the assemblies already loaded in the AppDomain and takes the first enabled
                // one whose name matches the rule chosen above.
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                foreach (Assembly asm in assemblies)
                {
                    if (IsAssemblyDisabled(asm))
                    {
                        continue;
                    }
                    bool equalByName;
                    if (frameworkAsembly)
                    {
                        equalByName = string.Compare(asm.GetName().Name, assemblyName.Name, ignoreCase) == 0;
                    }
                    else if (fullName)
                    {
                        equalByName = string.Compare(asm.FullName, assName, ignoreCase) == 0;
                    }
                    else
                    {
                        equalByName = string.Compare(asm.GetName().Name, assName, ignoreCase) == 0;
                    }

                    if (equalByName)
                    {
                            // Shadow copies are never returned from this scan. This leaves the
                            // later steps free to load an application-folder or public copy of the
                            // same assembly.
                            if (!IsShadowCopiedAssembly(asm))
                        {
                            // if token is different then break (for framework assemblies only)
                            bool equalByToken = true;
                            // A framework match also needs both public key tokens to be non-empty,
                            // of equal length and byte-for-byte identical. A request without a
                            // token therefore never matches a framework assembly here and falls
                            // through to the loading steps.
                            if (frameworkAsembly)
                            {
                                byte[] token1 = assemblyName.GetPublicKeyToken();
                                byte[] token2 = asm.GetName().GetPublicKeyToken();
                                if (token1 != null && token2 != null && token1.Length != 0 && token1.Length == token2.Length)
                                {
                                    for (int i = 0; i < token1.Length; ++i)
                                    {
                                        if (token1[i] != token2[i])
                                        {
                                            equalByToken = false;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    equalByToken = false;
                                }
                            }

                            if (equalByToken)
                            {
                                assembly = asm;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                // Cache hits are not traced, so the trace output covers only real searches.
                tracingEnabled = false;
            }

            // handle private path assemblies
            if (assembly == (Assembly)null)
            {
                // Private path and registry folders are probed before Assembly.Load, so a
                // project-local copy takes precedence over whatever the runtime's own probing
                // would bind.
                assembly = ResolvePrivatePathAssembly(assemblyName, throwOnError);
            }

            Exception assemblyLoadError = null;
            // With throwOnError true, a load exception is kept and rethrown only if every later
            // step also misses. With it false, the exception is simply dropped.
            if (assembly == (Assembly)null)
            {
                try
                {
                    // first attempt: load the assembly using the cleaned-up full name
                    assembly = Assembly.Load(assemblyFullName);
                }
                catch (Exception ex)
                {
                    assemblyLoadError = ex;
                }
            }

            // A second Assembly.Load is attempted only when stripping backslashes actually changed
            // the name; otherwise it would repeat the first attempt.
            if (assembly == (Assembly)null && assemblyFullName != assemblyName.FullName)
            {
                try
                {
                    // second attempt: load the assembly using the original full name
                    assembly = Assembly.Load(assemblyName.FullName);
                }
                catch (Exception ex)
                {
                    // Wraps the first attempt's error together with this one, so neither failure
                    // is lost when the combined error is rethrown.
                    assemblyLoadError = new AggregateException(assemblyLoadError, ex);
                }
            }

            // third attempt: assemblies in application folder
            if (assembly == (Assembly)null)
            {
                // Probes the install folder, which is skipped while Initialize is running.
                assembly = ResolveAppFolderAssembly(assemblyName, throwOnError);
            }

            if (assembly == (Assembly)null && mPublicAssemblyResolver != null)
            {
                // fourth attempt: run public assembly resolver if registered
                assembly = mPublicAssemblyResolver.ResolveAssembly(assemblyName);
            }

            if (assembly != (Assembly)null)
            {
                // Caches the result under both the requested name and the assembly's own full
                // name, so a later request with either string is served from the cache.
                AddResolvedAssembly(assembly, assemblyName);
            }

            if (tracingEnabled)
            {
                TimeSpan span = DateTime.Now - start;
                if (assembly == (Assembly)null)
                {
                    Diagnostic.TraceWarning(TraceCategory.TYPE_RESOLUTION_SERVICE, string.Format("Unable to resolve '{0}' assembly", assemblyName.FullName));
                }
                else
                {
                    string foundFullName = assembly.GetName().FullName, assemblyLocation = GetAssemblyResolvedFromPath(assembly);
                    // Tells an exact resolution apart from a substituted one, such as a different
                    // version, in the trace. Case sensitivity follows ignoreCase.
                    if (string.Compare(foundFullName, assemblyName.FullName, ignoreCase) == 0)
                    {
                        Diagnostic.TraceVerbose(TraceCategory.TYPE_RESOLUTION_SERVICE, string.Format("Resolved '{0}' assembly in {1:F2} seconds from '{2}'",
                            assemblyName.FullName, span.TotalSeconds, assemblyLocation));
                    }
                    else
                    {
                        Diagnostic.TraceVerbose(TraceCategory.TYPE_RESOLUTION_SERVICE, string.Format("Resolved '{0}' assembly to '{1}' one in {2:F2} seconds from '{3}'",
                            assemblyName.FullName, foundFullName, span.TotalSeconds, assemblyLocation));
                    }
                }
            }

            // The load error takes priority over the generic message, so the caller sees the
            // runtime's specific reason, such as a bad image.
            if (assembly == (Assembly)null && throwOnError && assemblyLoadError != null)
            {
                throw assemblyLoadError;
            }

            if (assembly == (Assembly)null && throwOnError)
            {
                throw new Exception(string.Format(ASSEMBLY_NOT_FOUND, assemblyName.FullName));
            }

            return assembly;
        }

        /// <summary>
        /// Turns the simple name into a file name, for example "Foo, Culture=neutral" becomes
        /// "Foo.dll", then loads the first file that exists. It probes the private path first. In a
        /// design environment outside Initialize, it then probes the registry folders, but only for
        /// names that RuntimeHelper.IsRaltaRixAssembly rejects. With throwOnError false, load
        /// failures are swallowed and probing continues.
        /// </summary>
        private Assembly ResolvePrivatePathAssembly(AssemblyName assemblyName, bool throwOnError)
        {
            Assembly assembly = null;

            // extract assembly simple name from the full assembly name
            string assemblyFullName;
            int commaInd = assemblyName.FullName.IndexOf(',');
            if (commaInd == -1)
            {
                assemblyFullName = assemblyName.FullName;
            }
            else
            {
                assemblyFullName = assemblyName.FullName.Substring(0, commaInd);
            }

            assemblyFullName += ".dll";

            // try private path first
            if (!string.IsNullOrEmpty(PrivatePath))
            {
                string assemblyFileName = Path.Combine(PrivatePath, assemblyFullName);
                try
                {
                    if (File.Exists(assemblyFileName))
                    {
                        // LoadFrom binds to this exact file, so the probed folder decides which
                        // copy is used, whatever version was requested.
                        assembly = Assembly.LoadFrom(assemblyFileName);
                    }
                }
                catch
                {
                    if (throwOnError)
                        throw;
                }
            }

            // try local SDKs only (non-RaltaRix assemblies)
            if (assembly == (Assembly)null && !mInitializing && EnvironmentProperties.DesignEnvironment && !RuntimeHelper.IsRaltaRixAssembly(assemblyName))
            {
                // The registry is read lazily here the first time probing needs it, not when the
                // service is constructed.
                if (!mCachedAssemblyFolders)
                {
                    CacheAssemblyFolders();
                }

                foreach (string assemblyFolder in mAssemblyFolders)
                {
                    string assemblyFileName = Path.Combine(assemblyFolder, assemblyFullName);
                    try
                    {
                        if (File.Exists(assemblyFileName))
                        {
                            assembly = Assembly.LoadFrom(assemblyFileName);
                        }
                    }
                    catch
                    {
                        if (throwOnError)
                            throw;
                    }

                    // Stops at the first folder whose file loads, so an earlier folder in
                    // mAssemblyFolders shadows later ones.
                    if (assembly != (Assembly)null)
                    {
                        break;
                    }
                }
             }
            return assembly;
        }
               
        /// <summary>
        /// Checks only that "&lt;simple name&gt;.dll" exists in the install folder. It then loads
        /// by simple name through Assembly.Load, dropping the requested version, culture and token,
        /// so the runtime's normal probing decides which file is bound.
        /// </summary>
        private Assembly ResolveAppFolderAssembly(AssemblyName assemblyName, bool throwOnError)
        {
            // extract assembly simple name from the full assembly name
            string assemblyFullName;
            int commaInd = assemblyName.FullName.IndexOf(',');
            if (commaInd == -1)
            {
                assemblyFullName = assemblyName.FullName;
            }
            else
            {
                assemblyFullName = assemblyName.FullName.Substring(0, commaInd);
            }

            // Returns before mKnownFolderService is used, because that field may not be assigned
            // yet while Initialize runs.
            if (mInitializing)
                return null;

            Assembly assembly = null;
            string fileName = System.IO.Path.Combine(mKnownFolderService.InstallFolder, assemblyFullName + ".dll");
            try
            {
                if (System.IO.File.Exists(fileName))
                {
                    // Replaces the parameter with a simple-name-only AssemblyName, so the load
                    // below is not constrained by the requested version or token.
                    assemblyName = new AssemblyName(assemblyFullName);
                    assembly = Assembly.Load(assemblyName);
                }
            }
            catch
            {
                if (throwOnError)
                    throw;
            }
            return assembly;
        }

        /// <summary>
        /// Walks a chain of lookups and stops at the first non-null result. The order is: type
        /// cache, built-in types, then the named assembly or Type.GetType, cached assemblies,
        /// AppDomain assemblies (after loading any additional references), script types and finally
        /// the private path. A result that did not come from the cache and lives in a shadow-copied
        /// assembly is swapped for a non-shadow copy when one exists. Successful results are cached
        /// under the exact requested string.
        /// </summary>
        private Type ResolveType(string typeName, bool throwOnError, bool ignoreCase, ComponentIdentity owningCompId)
        {
            if (typeName == null)
                throw new ArgumentNullException("typeName");

            // The empty string is rejected or returned as null here, before any cache or assembly
            // work.
            if (typeName == string.Empty)
            {
                if (throwOnError)
                    throw new ArgumentException("Invalid type name.", "typeName");
                return null;
            }

            Type resolvedType;
            bool fromCache;
            lock (mTypesLock)
            {
                if (mTypeFromTypeName.ContainsKey(typeName))
                {
                    resolvedType = mTypeFromTypeName[typeName];
                    if (IsAssemblyDisabled(resolvedType))
                    {
                        resolvedType = null;
                        mTypeFromTypeName.Remove(typeName);
                    }
                }
                else
                {
                    resolvedType = null;
                }
                // Recorded before the built-in lookup, so only genuine cache hits skip the
                // shadow-copy check further down; built-in types still go through it.
                fromCache = resolvedType != (Type)null;

                // lookup built-in types
                if (resolvedType == (Type)null)
                {
                    resolvedType = BuiltinTypeHelper.GetBuiltinType(typeName);
                }
            }

            string fullAssemblyName = string.Empty;
            string fullTypeName = string.Empty;

            // is built-in type?
            if (resolvedType == (Type)null)
            {
                // split the type name from the assembly name first
                fullTypeName = SplitTypeName(typeName, out fullAssemblyName);

                // For a non-generic, assembly-qualified name, only the named assembly is asked for
                // the bare type name; that assembly is resolved without throwing.
                if (IsGenericType(typeName) == false && !string.IsNullOrEmpty(fullAssemblyName))
                {
                    // load assembly first and then get the type from assembly
                    Assembly assembly = ResolveAssembly(new AssemblyName(fullAssemblyName), false, ignoreCase);
                    if (assembly != (Assembly)null && !IsAssemblyDisabled(assembly))
                    {
                        resolvedType = assembly.GetType(fullTypeName, false, ignoreCase);
                    }
                }
                else
                {
                    // generic types and types without assembly name are left to the runtime
                    try
                    {
                        // Generic names and names without an assembly part go to Type.GetType as
                        // written, so any nested assembly qualifiers are bound by the runtime.
                        resolvedType = Type.GetType(typeName, false, ignoreCase);
                    }
                    catch (Exception ex)
                    {
                        // Load failures of the known kinds are traced, and resolution continues
                        // with the later steps. Any other exception aborts the whole call.
                        if (KNOWN_TYPE_LOAD_EXCEPTIONS.Contains(ex.GetType()))
                        {
                            Diagnostic.TraceVerbose(TraceCategory.TYPE_RESOLUTION_SERVICE, "Cannot resolve type using full type name: " + typeName);
                            Diagnostic.PublishException(TraceLevel.Verbose, TraceCategory.TYPE_RESOLUTION_SERVICE, ex);
                        }
                        else
                        {
                            throw;
                        }
                    }
                    // A type counts as disabled if its own assembly or one of its immediate
                    // generic arguments' assemblies is disabled.
                    if (resolvedType != (Type)null && IsAssemblyDisabled(resolvedType))
                    {
                        resolvedType = null;
                    }
                }
            }

            // look for the type in the assemblies resolved so far
            if (resolvedType == (Type)null)
            {
                lock (mAssembliesLock)
                {
                    // try to resolve non-full-named types in all resolved assemblies
                    bool fullNames = !string.IsNullOrEmpty(fullTypeName) && !string.IsNullOrEmpty(fullAssemblyName);
                    foreach (Assembly assembly in mAssemblyFromAssemblyFullName.Values)
                    {
                        if (IsAssemblyDisabled(assembly))
                        {
                            continue;
                        }
                        if (!fullNames)
                        {
                            resolvedType = assembly.GetType(typeName, false, ignoreCase);
                        }
                        else
                        {
                            resolvedType = GetTypeFromShortName(
                                typeName, fullTypeName, fullAssemblyName,
                                assembly, ignoreCase);
                        }

                        if (resolvedType != (Type)null)
                        {
                            break;
                        }
                    }
                }
            }

            // loop through referenced assemblies list first and add those that are not loaded
            // yet
            Assembly[] assemblies = null;
            // Runs at most once per references collection. Each reference that has a directory
            // part and is not already the location of a loaded assembly is loaded with LoadFrom
            // and cached; a failure is only published. The collection is then cleared. This step
            // only loads: the type itself is found later by the AppDomain scan, which then sees
            // these assemblies.
            if (resolvedType == (Type)null && mAdditionalReferences != null &&
                mAdditionalReferences.Count > 0)
            {
                assemblies = AppDomain.CurrentDomain.GetAssemblies();
                // Used as a case-insensitive set of loaded file locations; the values are unused.
                // Matching depends on references being given in the same path form that
                // RuntimeHelper reports.
                Dictionary<string, string> resolvedAssemblies = new Dictionary<string, string>(4, StringComparer.OrdinalIgnoreCase);
                foreach (Assembly assembly in assemblies)
                {
                    if (IsAssemblyDisabled(assembly))
                    {
                        continue;
                    }
                    string location = RuntimeHelper.GetAssemblyLocation(assembly);
                    if (!string.IsNullOrEmpty(location) && !resolvedAssemblies.ContainsKey(location))
                    {
                        resolvedAssemblies.Add(location, null);
                    }
                }

                foreach (string reference in mAdditionalReferences)
                {
                    if (!string.IsNullOrEmpty(Path.GetDirectoryName(reference)) && !resolvedAssemblies.ContainsKey(reference))
                    {
                        try
                        {
                            Assembly assembly = Assembly.LoadFrom(reference);
                            if (assembly != (Assembly)null && !IsAssemblyDisabled(assembly))
                            {
                                AddResolvedAssembly(assembly, assembly.GetName());
                            }
                        }
                        catch (Exception ex)
                        {
                            Diagnostic.PublishException(ex);
                        }
                    }
                }

                // no need to check additional references anymore, since we
                // already loaded all referenced assemblies
                mAdditionalReferences.Clear();
            }

            // the current domain assemblies are fetched again below when needed
            assemblies = null;

            // Cached results were stored after this swap, so only fresh results are checked. A
            // fresh result whose assembly is a shadow copy is replaced if an equivalent type
            // exists elsewhere.
            if (resolvedType != (Type)null && !fromCache && IsShadowCopiedAssembly(resolvedType.Assembly))
            {
                if (assemblies == null)
                {
                    assemblies = AppDomain.CurrentDomain.GetAssemblies();
                }

                // first attempt: maybe we will find a copy that is not shadow copied
                bool typeSwapped = false;
                foreach (Assembly asm in assemblies)
                {
                    if (IsAssemblyDisabled(asm))
                    {
                        continue;
                    }
                    if (asm == resolvedType.Assembly)
                    {
                        continue;
                    }

                    // Only GAC assemblies and those under the application folder count as
                    // replacements. The first enabled one that exposes the type by the requested
                    // name wins.
                    if (asm.GlobalAssemblyCache ||
                        RuntimeHelper.GetAssemblyLocation(asm).StartsWith(mAppDomainDir, StringComparison.OrdinalIgnoreCase))
                    {
                        Type asmType = asm.GetType(typeName, false, ignoreCase);
                        if (asmType != (Type)null)
                        {
                            resolvedType = asmType;
                            typeSwapped = true;
                            break;
                        }
                    }
                }

                // second attempt: try to resolve the assembly from the application folder
                // or through the public assembly resolver
                if (!typeSwapped)
                {
                    // Fallback: resolve the shadow copy's own identity from the install folder,
                    // then from the public resolver, and look up the same FullName there.
                    Assembly appFolderAssembly = ResolveAppFolderAssembly(resolvedType.Assembly.GetName(), false);
                    if (appFolderAssembly == (Assembly)null && mPublicAssemblyResolver != null)
                    {
                        appFolderAssembly = mPublicAssemblyResolver.ResolveAssembly(resolvedType.Assembly.GetName());
                    }

                    if (appFolderAssembly != (Assembly)null && !IsAssemblyDisabled(appFolderAssembly))
                    {
                        // try to resolve the old type from the app folder assembly first
                        Type appFolderType = appFolderAssembly.GetType(resolvedType.FullName, false, ignoreCase);
                        if (appFolderType != (Type)null)
                        {
                            resolvedType = appFolderType;
                            typeSwapped = true;
                        }
                    }
                }

                // The shadow-copied type is kept when no replacement exists. Either way the
                // outcome is traced at verbose level.
                if (typeSwapped)
                {
                    Diagnostic.TraceVerbose(TraceCategory.TYPE_RESOLUTION_SERVICE, string.Format(
                        "Swapped '{0}' type shadow copy assembly for application folder one", resolvedType));
                }
                else
                {
                    Diagnostic.TraceVerbose(TraceCategory.TYPE_RESOLUTION_SERVICE, string.Format(
                        "Couldn't find an application folder assembly for a shadow copy assembly '{0}' type", resolvedType));
                }
            }

            // The broadest search: every enabled AppDomain assembly is tried with the raw string
            // and then through GetTypeFromShortName. The first assembly yielding an enabled type
            // is cached, so the cheaper cached-assembly pass finds it next time.
            if (resolvedType == (Type)null)
            {
                if (assemblies == null)
                {
                    assemblies = AppDomain.CurrentDomain.GetAssemblies();
                }

                foreach (Assembly assembly in assemblies)
                {
                    if (IsAssemblyDisabled(assembly))
                    {
                        continue;
                    }
                    try
                    {
                        // attempt fully-specified type resolution first
                        resolvedType = assembly.GetType(typeName, false, ignoreCase);
                        if (resolvedType == (Type)null)
                        {
                            resolvedType = GetTypeFromShortName(
                                typeName, fullTypeName, fullAssemblyName,
                                assembly, ignoreCase);
                        }
                    }
                    catch (Exception ex)
                    {
                        // The same known-exception rule as above: a failing assembly is skipped
                        // and the scan moves on to the next one.
                        if (KNOWN_TYPE_LOAD_EXCEPTIONS.Contains(ex.GetType()))
                        {
                            Diagnostic.TraceVerbose(TraceCategory.TYPE_RESOLUTION_SERVICE, "Cannot resolve type using full type name: " + typeName);
                            Diagnostic.PublishException(TraceLevel.Verbose, TraceCategory.TYPE_RESOLUTION_SERVICE, ex);
                        }
                        else
                        {
                            throw;
                        }
                    }

                    if (resolvedType != (Type)null && !IsAssemblyDisabled(resolvedType))
                    {
                        // remember the assembly we resolved the type from to speed up future searches
                        AddResolvedAssembly(assembly, assembly.GetName());
                        break;
                    }
                }
            }

            // handle script assemblies
            if (resolvedType == (Type)null && mScriptTypeLoader != null)
            {
                // Script types match by type part only, and assembly names are ignored. For
                // example, a request of "Foo" or "Ns.Foo" matches the script type Ns.Foo, because
                // "Foo" equals the last dot-separated segment.
                Type[] scriptTypes = mScriptTypeLoader.GetScriptTypes().ToArray();
                foreach (Type scriptType in scriptTypes)
                {
                    string scriptFullTypeName, scriptAssemblyName;
                    scriptFullTypeName = SplitTypeName(scriptType.FullName, out scriptAssemblyName);
                    if (fullTypeName == scriptFullTypeName ||
                        fullTypeName == scriptFullTypeName.Split('.').Last())
                    {
                        resolvedType = scriptType;
                        break;
                    }
                }

            }

            if (resolvedType == (Type)null)
            {
                // Last resort: requires an assembly-qualified name and loads that assembly from
                // the private path, the registry folders or the install folder.
                resolvedType = ResolvePrivatePathType(typeName, false, ignoreCase);
            }

            if (resolvedType != (Type)null)
            {
                lock (mTypesLock)
                {
                    // Rechecked under the lock because another thread may have resolved and cached
                    // the same string since the first lookup; the first stored entry is kept.
                    if (!mTypeFromTypeName.ContainsKey(typeName))
                    {
                        mTypeFromTypeName.Add(typeName, resolvedType);
                    }
                }
            }

            if (resolvedType == (Type)null && throwOnError)
            {
                // Thrown only after every step has missed. With throwOnError false the caller gets
                // null.
                throw new TypeLoadException(string.Format(TYPE_NOT_FOUND, typeName));
            }

            return resolvedType;
        }

        /// <summary>
        /// Looks up the type part in the given assembly. If the text before the first comma of the
        /// request differs from that type part, the request is treated as a generic with this as
        /// its argument. Example: for "Ns.Box`1[[Ns.Foo, MyAsm]], Lib", "Ns.Box`1[[Ns.Foo" differs
        /// from "Ns.Foo". So "MyAsm" is replaced with this assembly's full name and the whole
        /// generic is resolved. For a plain "Ns.Foo, MyAsm" the two strings match, and the direct
        /// lookup result is returned.
        /// </summary>
        private Type GetTypeFromShortName(string typeName, string shortTypeName, string assemblyName, Assembly assembly, bool ignoreCase)
        {
            Type assemblyType = assembly.GetType(shortTypeName, false, ignoreCase);
            string assemblyNameOnly;

            int commaInd = typeName.IndexOf(',');

            // extract the type name without the assembly part
            if (commaInd == -1)
            {
                assemblyNameOnly = typeName;
            }
            else
            {
                assemblyNameOnly = typeName.Substring(0, commaInd);
            }

            if (assemblyType != null && shortTypeName != assemblyNameOnly)
            {
                string actualTypeName = ReplaceAssemblyName(typeName, assemblyName, assembly);

                Type newType = Type.GetType(actualTypeName,
                    delegate (AssemblyName otherAssemblyName)
                    {
                        // Assembly references with this assembly's simple name bind to this
                        // instance; every other reference is loaded with Assembly.Load.
                        return otherAssemblyName.Name == assembly.GetName().Name ? assembly :
                            Assembly.Load(otherAssemblyName);
                    },
                    delegate (Assembly otherAssembly, string otherTypeName, bool ignore)
                    {
                        // A null assembly means the name segment had no assembly part, so the
                        // runtime's default lookup is used for it.
                        return otherAssembly == (Assembly)null ?
                            Type.GetType(otherTypeName, false, ignoreCase) :
                            otherAssembly.GetType(otherTypeName, false, ignoreCase);
                    });

                // fall back to the assembly itself
                if (newType == (Type)null)
                {
                    // Fallback when the rewritten name cannot be bound through Type.GetType: ask
                    // this assembly directly for the rewritten string.
                    newType = assembly.GetType(actualTypeName, false, ignoreCase);
                }

                if (newType != (Type)null)
                {
                    assemblyType = newType;
                }
            }

            return assemblyType;
        }

        /// <summary>
        /// With no disabled-assembly service, nothing is ever treated as disabled.
        /// </summary>
        private bool IsAssemblyDisabled(Assembly assembly)
        {
            return mDisabledAssemblyService != null && mDisabledAssemblyService.IsDisabled(assembly);
        }

        /// <summary>
        /// Also checks the assemblies of the type's immediate generic arguments. For example,
        /// List&lt;Foo&gt; counts as disabled when Foo's assembly is disabled. Nested arguments are
        /// not examined, and open generic definitions have no arguments to check.
        /// </summary>
        private bool IsAssemblyDisabled(Type type)
        {
            bool disabled = false;
            if (mDisabledAssemblyService != null)
            {
                disabled = mDisabledAssemblyService.IsDisabled(type.Assembly);
                if (!disabled)
                {
                    foreach (Type argType in type.GenericTypeArguments)
                    {
                        disabled = mDisabledAssemblyService.IsDisabled(argType.Assembly);
                        if (disabled)
                        {
                            break;
                        }
                    }
                }
            }
            return disabled;
        }

        /// <summary>
        /// Needs an assembly-qualified name and returns null without one. It loads the named
        /// assembly from the private or registry folders, falling back to the install folder. It
        /// then tries the whole string in that assembly, then Type.GetType, then the bare type
        /// part. With throwOnError true, the first of these lookups that fails throws.
        /// </summary>
        private Type ResolvePrivatePathType(string typeName, bool throwOnError, bool ignoreCase)
        {
            string fullAssemblyName;
            string fullTypeName = SplitTypeName(typeName, out fullAssemblyName);
            if (string.IsNullOrEmpty(fullAssemblyName))
                return null;

            AssemblyName assemblyName = new AssemblyName(fullAssemblyName);
            Assembly assembly = ResolvePrivatePathAssembly(assemblyName, throwOnError);
            if (assembly == (Assembly)null)
            {
                assembly = ResolveAppFolderAssembly(assemblyName, throwOnError);
            }

            if (assembly != (Assembly)null && !IsAssemblyDisabled(assembly))
            {
                Type type = assembly.GetType(typeName, throwOnError, ignoreCase);

                // failed inspite of using the full type name
                // try other names instead
                if (type == (Type)null)
                {
                    type = Type.GetType(typeName, throwOnError, ignoreCase);
                }

                if (type == (Type)null)
                {
                    type = assembly.GetType(fullTypeName, throwOnError, ignoreCase);
                }

                return type;
            }
            return null;
        }

        /// <summary>
        /// Registers the assembly under the requested full name and under its own full name. A
        /// request without a version and a request with the exact identity therefore both hit the
        /// cache. The first registration for a key wins, and later ones are ignored.
        /// </summary>
        private void AddResolvedAssembly(Assembly assembly, AssemblyName assemblyName)
        {
            if (assembly != (Assembly)null)
            {
                lock (mAssembliesLock)
                {
                    if (!mAssemblyFromAssemblyFullName.ContainsKey(assemblyName.FullName))
                    {
                        mAssemblyFromAssemblyFullName.Add(assemblyName.FullName, assembly);
                    }
                    // add both requested name and assembly full name
                    if (!mAssemblyFromAssemblyFullName.ContainsKey(assembly.FullName))
                    {
                        mAssemblyFromAssemblyFullName.Add(assembly.FullName, assembly);
                    }
                }
            }
        }

        /// <summary>
        /// Answers the runtime's resolve events. It asks the public resolver, then the private path
        /// and the install folder, caching and returning any enabled result. Failing those, it
        /// returns a loaded assembly whose full name equals the request exactly. For
        /// comma-qualified names that RuntimeHelper.IsRaltaRixAssembly accepts, it also returns any
        /// loaded assembly with the same simple name, regardless of version. It returns null when
        /// nothing matches.
        /// </summary>
        private Assembly CurrentDomain_AssemblyResolve(Object sender, ResolveEventArgs args)
        {
            AssemblyName assemblyName = new AssemblyName(args.Name);

            lock (mAssemblyResolveLock)
            {
                // The same simple name already in progress on this thread means a nested event.
                // Returning null here stops infinite recursion.
                if (mAssemblyResolveList.Contains(assemblyName.Name))
                {
                    return null;
                }

                mAssemblyResolveList.Add(assemblyName.Name);

                try
                {
                    Assembly assembly = mPublicAssemblyResolver.ResolveAssembly(assemblyName);
                    if (assembly == (Assembly)null)
                    {
                        assembly = ResolvePrivatePathAssembly(assemblyName, false);
                    }
                    if (assembly == (Assembly)null)
                    {
                        assembly = ResolveAppFolderAssembly(assemblyName, false);
                    }

                    if (assembly != (Assembly)null && !IsAssemblyDisabled(assembly))
                    {
                        AddResolvedAssembly(assembly, assemblyName);

                        if (Diagnostic.IsTrace(TraceLevel.Info))
                        {
                            Diagnostic.TraceVerbose(TraceCategory.TYPE_RESOLUTION_SERVICE, string.Format("Resolved '{0}' assembly by simple name from '{1}'",
                                assembly.FullName, GetAssemblyResolvedFromPath(assembly)));
                        }
                        return assembly;
                    }
                }
                finally
                {
                    // The name is removed in finally, so later independent events for the same
                    // name are handled again even if resolution threw.
                    mAssemblyResolveList.Remove(assemblyName.Name);
                }

                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
#pragma warning disable 612,618
                // try to find a perfect match
                foreach (Assembly assembly in assemblies)
                {
                    // An ordinal, case-sensitive comparison of the whole display name, so any
                    // difference in version, token or formatting misses.
                    if (IsAssemblyDisabled(assembly) || assembly.FullName != args.Name)
                    {
                        continue;
                    }
                    return assembly;
                }

#pragma warning restore 612,618

                // Version-tolerant fallback, limited to fully qualified names that
                // RuntimeHelper.IsRaltaRixAssembly accepts. The first enabled loaded assembly with
                // the same simple name is returned.
                if (assemblyName.FullName.IndexOf(',') != -1 &&
                    RuntimeHelper.IsRaltaRixAssembly(assemblyName))
                {
                    foreach (Assembly assembly in assemblies)
                    {
                        if (IsAssemblyDisabled(assembly) || assembly.GetName().Name != assemblyName.Name)
                        {
                            continue;
                        }
                        return assembly;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Produces the location text for traces: the GAC label, the application-folder label when
        /// the location is empty or under mAppDomainDir, and otherwise the containing directory.
        /// </summary>
        private string GetAssemblyResolvedFromPath(Assembly assembly)
        {
            // path to the assembly
            string path;
            if (assembly.GlobalAssemblyCache)
            {
                path = RESOLVED_FROM_GAC;
            }
            else
            {
                string assemblyLocation = RuntimeHelper.GetAssemblyLocation(assembly);

                // resolved from application folder
                if (string.IsNullOrEmpty(assemblyLocation) ||
                    assemblyLocation.StartsWith(mAppDomainDir, StringComparison.OrdinalIgnoreCase))
                {
                    path = RESOLVED_FROM_APP_FOLDER;
                }
                else
                {
                    path = Path.GetDirectoryName(assemblyLocation);
                }
            }
            return path;
        }

        /// <summary>
        /// Only the "[[" marker of assembly-qualified generic arguments is checked. ResolveType
        /// uses the result to send such names straight to Type.GetType.
        /// </summary>
        private bool IsGenericType(string typeName)
        {
            // Disclaimer: this is an incorrect way to parse generic types, since
            // actual generic parameters can also have two opening square brackets
            // inside their names, but there is little reasonable assumption to make,
            // since parameter type cannot be an array itself, it cannot be a generic
            // type with opening square bracket and it cannot also be generic type with
            // closing square brackets inside :-)
            return typeName.Contains("[[");
        }

        /// <summary>
        /// Splits off the assembly part at the first comma and trims it. Example: "Ns.Foo, MyAsm"
        /// gives "Ns.Foo" with assemblyName "MyAsm", and a name with no comma is returned whole
        /// with a null assemblyName. For a generic, only the first bracketed argument is kept:
        /// "Ns.Box`1[[Ns.Foo, MyAsm]], Lib" also gives "Ns.Foo" and "MyAsm".
        /// </summary>
        private string SplitTypeName(string fullTypeName, out string assemblyName)
        {
            assemblyName = null;
            // handle generic types
            int ind = fullTypeName.IndexOf("[[");
            if (ind != -1)
            {
                // Drops everything up to and including "[[", then cuts at the first "]]", leaving
                // the first argument's qualified name.
                fullTypeName = fullTypeName.Substring(ind + 2, fullTypeName.Length - ind - 2);
                ind = fullTypeName.IndexOf("]]");
                if (ind != -1)
                {
                    fullTypeName = fullTypeName.Substring(0, ind);
                }
            }

            ind = fullTypeName.IndexOf(',');
            if (ind == -1)
            {
                return fullTypeName;
            }

            string typeName = fullTypeName.Substring(0, ind);
            assemblyName = fullTypeName.Substring(ind + 1).Trim();
            return typeName;
        }

        /// <summary>
        /// Replaces every occurrence of the old name as plain text, wherever it appears in the
        /// string, with the containing assembly's full name.
        /// </summary>
        private string ReplaceAssemblyName(string fullTypeName, string oldAssemblyName, Assembly containingAssembly)
        {
            return fullTypeName.Replace(oldAssemblyName, containingAssembly.FullName);
        }
        #endregion // private methods

        #region ITypeResolutionService Implementation

        /// <summary>
        /// Case-sensitive and non-throwing; a miss returns null.
        /// </summary>
        public Assembly GetAssembly(AssemblyName assemblyName)
        {
            return GetAssembly(assemblyName, false);
        }

        public Assembly GetAssembly(AssemblyName assemblyName, bool throwOnError)
        {
            Assembly assembly = ResolveAssembly(assemblyName, throwOnError, false);
            return assembly;
        }

        /// <summary>
        /// Resolves without throwing and asks RuntimeHelper for the location of whatever was found.
        /// </summary>
        public string GetPathOfAssembly(AssemblyName assemblyName)
        {
            Assembly assembly = GetAssembly(assemblyName, false);
            return RuntimeHelper.GetAssemblyLocation(assembly);
        }

        /// <summary>
        /// All of the plain GetType overloads are case-sensitive unless told otherwise, and they
        /// pass no owning component to ResolveType.
        /// </summary>
        public Type GetType(string typeName)
        {
            return GetType(typeName, false, false);
        }

        public Type GetType(string typeName, bool throwOnError)
        {
            return GetType(typeName, throwOnError, false);
        }

        public Type GetType(string typeName, bool throwOnError, bool ignoreCase)
        {
            Type type = ResolveType(typeName, throwOnError, ignoreCase, null);
            return type;
        }

        /// <summary>
        /// Resolves without throwing, so a miss is silent. On success it raises AssemblyReferenced,
        /// unless the requested simple name is mscorlib (case-insensitive). The check uses the
        /// requested name, not the resolved assembly's name.
        /// </summary>
        public void ReferenceAssembly(AssemblyName assemblyName)
        {
            Assembly asm = ResolveAssembly(assemblyName, false, false);
            if (asm != (Assembly)null)
            {
                // do not register mscorlib in the component setup info, since .NET Compact
                // framework does not always resolve it correctly, and we always can use assemblies
                // registered by other components to get this type (all components use it)
                if (string.Compare(assemblyName.Name, "mscorlib", true) == 0)
                {
                    return;
                }

                if (AssemblyReferenced != null)
                {
                    AssemblyReferenced(this, new AssemblyEventArgs(asm, assemblyName));
                }
            }
        }

        #region Shadow copying

        /// <summary>
        /// The setter ignores null or empty values and any value set outside a design environment,
        /// so once set the path cannot be cleared through this property.
        /// </summary>
        public string ShadowCopyPath
        {
            get { return mShadowCopyPath; }
            set
            {
                if (!string.IsNullOrEmpty(value) && EnvironmentProperties.DesignEnvironment)
                {
                    mShadowCopyPath = value;
                }
            }
        }

        /// <summary>
        /// Only design-time assemblies that are neither in the GAC nor framework assemblies are
        /// checked. Their file location is then tested against the shadow-copy prefix; an empty
        /// location returns false.
        /// </summary>
        public bool IsShadowCopiedAssembly(Assembly assembly)
        {
            if (assembly == (Assembly)null)
                throw new ArgumentNullException("assembly");

            if ((EnvironmentProperties.DesignEnvironment && assembly != (Assembly)null) && (
                !assembly.GlobalAssemblyCache && !RuntimeHelper.IsFrameworkAssembly(assembly)))
            {
                string location = RuntimeHelper.GetAssemblyLocation(assembly);
                return !string.IsNullOrEmpty(location) && IsShadowCopiedAssembly(location);
            }
            return false;
        }

        /// <summary>
        /// True only when a shadow-copy path is set, the file is not under the application folder,
        /// and the file starts with the shadow-copy path. Example: with a shadow path of S, a file
        /// S\x.dll returns true, and every result is false while the shadow path is empty.
        /// </summary>
        public bool IsShadowCopiedAssembly(string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentNullException("fileName");

            // ignore assembly loaded by app domain creator
            if (!string.IsNullOrEmpty(mShadowCopyPath) && !fileName.StartsWith(mAppDomainDir, StringComparison.OrdinalIgnoreCase))
            {
                // check if the assembly was already loaded (file name is unique enough to
                // distinguish it from the original assembly)
                if (fileName.StartsWith(mShadowCopyPath, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion // Shadow copying

        #region Private path name resolution

        public string PrivatePath
        {
            get { return mPrivatePath; }
        }

        /// <summary>
        /// Null or empty input is ignored. Otherwise the single private path is replaced, not
        /// appended to, and EnvironmentProperties.ProjectPath is updated to match. Types and
        /// assemblies already cached are kept.
        /// </summary>
        public void AddPrivatePath(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                mPrivatePath = path;
                EnvironmentProperties.ProjectPath = mPrivatePath;
                Diagnostic.TraceVerbose(TraceCategory.TYPE_RESOLUTION_SERVICE,
                    string.Format("Private name resolution path is set to '{0}'", mPrivatePath));
            }
        }

        /// <summary>
        /// The reset always runs first, so the private path ends up empty when newPath is null or
        /// empty.
        /// </summary>
        public void UpdatePrivatePath(string oldPath, string newPath)
        {
            RemovePrivatePath(oldPath);
            AddPrivatePath(newPath);
        }

        public void RemovePrivatePath(string path)
        {
            mPrivatePath = string.Empty;
            EnvironmentProperties.ProjectPath = mPrivatePath;
            Diagnostic.TraceVerbose(TraceCategory.TYPE_RESOLUTION_SERVICE,
                "Private name resolution path is reset");
        }

        /// <summary>
        /// Same reset as RemovePrivatePath, but without a trace message.
        /// </summary>
        public void ClearPrivatePath()
        {
            mPrivatePath = string.Empty;
            EnvironmentProperties.ProjectPath = mPrivatePath;
        }

        #endregion // Private path name resolution

        #endregion // ITypeResolutionService Implementation

        #region IExtendedTypeResolutionService Implementation

        /// <summary>
        /// Includes assemblies of every kind; identical to passing true.
        /// </summary>
        public Assembly[] GetAssemblies()
        {
            return GetAssemblies(true);
        }

        /// <summary>
        /// Combines every cached assembly with the framework assemblies already loaded in the
        /// AppDomain. Other loaded assemblies that never went through this service are left out.
        /// With false, entries that RuntimeHelper.IsRaltaRixAssembly accepts are removed in a
        /// second pass, because a List cannot be modified while it is being enumerated.
        /// </summary>
        public Assembly[] GetAssemblies(bool includeRaltaRixAssemblies)
        {
            List<Assembly> assemblies = new List<Assembly>(20);
            lock (mAssembliesLock)
            {
                // registered
                foreach (var a in mAssemblyFromAssemblyFullName.Values)
                {
                    assemblies.Add(a);
                }
            }

            // local (i.e. app domain assemblies)
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                // Only framework assemblies are added from the AppDomain, and only if they are not
                // already present from the cache.
                if (!assemblies.Contains(assembly) &&
                    RuntimeHelper.IsFrameworkAssembly(assembly))
                {
                    assemblies.Add(assembly);
                }
            }

            if (!includeRaltaRixAssemblies)
            {
                List<Assembly> raltaRixAssemblies = new List<Assembly>(20);
                foreach (var a in assemblies)
                {
                    if (RuntimeHelper.IsRaltaRixAssembly(a.GetName()))
                    {
                        raltaRixAssemblies.Add(a);
                    }
                }
                foreach (var a in raltaRixAssemblies)
                {
                    assemblies.Remove(a);
                }
            }

            // Returns a new array, so callers can keep or change it without affecting the cache.
            Assembly[] assemblyList = new Assembly[assemblies.Count];
            assemblies.CopyTo(assemblyList, 0);
            return assemblyList;
        }

        public IAssembly GetAssemblyWrapper(AssemblyName assemblyName)
        {
            return GetAssemblyWrapper(assemblyName, false);
        }

        /// <summary>
        /// A null name throws before any lookup. A resolved assembly is wrapped in a new
        /// AssemblyWrapper on every call; a miss with throwOnError false returns null.
        /// </summary>
        public IAssembly GetAssemblyWrapper(AssemblyName assemblyName, bool throwOnError)
        {
            if (assemblyName == null)
                throw new ArgumentNullException("assemblyName");

            Assembly assembly = GetAssembly(assemblyName, throwOnError);
            if (assembly == (Assembly)null)
                return null;

            return new Torrovio.RaltaRix.Services.AssemblyWrapper(assembly);
        }

        /// <summary>
        /// Case-sensitive, and forwards the owning component identity to ResolveType.
        /// </summary>
        public Type GetType(string typeName, ComponentIdentity owningCompId, bool throwOnError)
        {
            Type type = ResolveType(typeName, throwOnError, false, owningCompId);
            return type;
        }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <param name="typeName">Name of the type.</param>
        /// <param name="assemblyName">Name of the assembly.</param>
        /// <param name="throwOnError">if set to <c>true</c> [throw on error].</param>
        /// <param name="ignoreCase">if set to <c>true</c> [ignore case].</param>
        public Type GetType(string typeName, AssemblyName assemblyName, bool throwOnError, bool ignoreCase)
        {
            // When an assembly name is given and resolves, only that assembly is searched, and its
            // result (null included) is returned. ResolveType is used only when assemblyName is
            // null or unresolved. With throwOnError true, an unresolved assembly throws inside
            // ResolveAssembly instead.
            if (EnvironmentProperties.DesignEnvironment)
            {
                if (assemblyName != null)
                {
                    Assembly assembly = ResolveAssembly(assemblyName, throwOnError, ignoreCase);
                    if (assembly != (Assembly)null)
                    {
                        return assembly.GetType(typeName, throwOnError, ignoreCase);
                    }
                }
            }
            else if (assemblyName != null)
            {
                Assembly assembly = ResolveAssembly(assemblyName, throwOnError, ignoreCase);
                if (assembly != (Assembly)null)
                {
                    return assembly.GetType(typeName, throwOnError, ignoreCase);
                }
            }
            return ResolveType(typeName, throwOnError, ignoreCase, null);
        }

        /// <summary>
        /// Searches three tiers and returns at the first tier that produces any match. Tier one is
        /// the assembly of the first cached type in the namespace, and that type must satisfy
        /// baseType. Tier two is cached assemblies, one at a time. Tier three is all AppDomain
        /// assemblies, one at a time. Tiers two and three skip shadow copies and core assemblies.
        /// An empty namespace either throws or returns null.
        /// </summary>
        public IList<Type> GetTypes(string namespaceName, Type baseType, bool throwOnError)
        {
            if (namespaceName == null)
                throw new ArgumentNullException("namespaceName");

            if (namespaceName == string.Empty)
            {
                if (throwOnError)
                    throw new ArgumentException("Invalid namespace name.", "namespaceName");
                return null;
            }

            List<Type> types = new List<Type>();
            lock (mTypesLock)
            {
                // first look for types under this namespace that we know about
                foreach (Type type in mTypeFromTypeName.Values)
                {
                    if (type.Namespace == namespaceName)
                    {
                        if (baseType == (Type)null)
                        {
                            // Takes every exported type in the namespace from that one assembly,
                            // not just the cached type itself.
                            foreach (Type t in type.Assembly.GetExportedTypes())
                            {
                                if (t.Namespace == namespaceName &&
                                    !types.Contains(t))
                                {
                                    types.Add(t);
                                }
                            }
                            // Stops at the first matching cached type, so only its assembly
                            // contributes, even if other cached types from the namespace live
                            // elsewhere.
                            break;
                        }
                        else if (baseType.IsAssignableFrom(type))
                        {
                            // When a base type is given, both the cached type and each exported
                            // type must be assignable to it.
                            foreach (Type t in type.Assembly.GetExportedTypes())
                            {
                                if (t.Namespace == namespaceName &&
                                    baseType.IsAssignableFrom(t) &&
                                    !types.Contains(t))
                                {
                                    types.Add(t);
                                }
                            }
                            break;
                        }
                    }
                }

                // return immediately if found any exact matches
                if (types.Count > 0)
                    return types;
            }

            // then look for types under this namespace in all assemblies registered
            lock (mAssembliesLock)
            {
                // Runs only when tier one found nothing. An assembly contributes only its exported
                // types in the namespace.
                foreach (Assembly assembly in mAssemblyFromAssemblyFullName.Values)
                {
                    // skip shadowcopied assemblies and all core
                    // assemblies in the current domain
                    if (IsShadowCopiedAssembly(assembly) ||
                        RuntimeHelper.IsCoreAssembly(assembly.GetName()))
                    {
                        continue;
                    }

                    foreach (Type type in assembly.GetExportedTypes())
                    {
                        if (type.Namespace == namespaceName)
                        {
                            bool typePasses = (baseType == (Type)null || baseType.IsAssignableFrom(type));
                            if (typePasses && !types.Contains(type))
                            {
                                types.Add(type);
                            }
                        }
                    }

                    // return immediately if found any matches
                    if (types.Count > 0)
                        return types;
                }
            }

            // finally look in all other assemblies in this domain
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            // The widest tier: every loaded assembly. Like the cached tier, it stops after the
            // first assembly that yields any match.
            foreach (Assembly assembly in assemblies)
            {
                // skip shadowcopied assemblies and all core
                // assemblies in the current domain
                if (IsShadowCopiedAssembly(assembly) ||
                    RuntimeHelper.IsCoreAssembly(assembly.GetName()))
                {
                    continue;
                }

                foreach (Type type in assembly.GetExportedTypes())
                {
                    if (type.Namespace == namespaceName)
                    {
                        bool typePasses = (baseType == (Type)null || baseType.IsAssignableFrom(type));
                        if (typePasses && !types.Contains(type))
                        {
                            types.Add(type);
                        }
                    }
                }

                // return immediately if found any matches
                if (types.Count > 0)
                    return types;
            }

            // found nothing - well, fire an exception if caller asked us too!
            if (throwOnError)
            {
                // string.Format renders a null baseType as an empty string in this message.
                throw new BaseApplicationException(string.Format("Type based on {0} is not found.", baseType));
            }

            // found nothing - well, returning empty list of types
            return types;
        }

        #endregion

        /// <summary>
        /// Raised by ReferenceAssembly with the resolved assembly and the requested name.
        /// </summary>
        public event AssemblyEventHandler AssemblyReferenced;
        #region ITypeDiscoveryService Implementation

        /// <summary>
        /// Scans only the cached assemblies, with duplicates removed, because the cache holds each
        /// assembly under two names. With excludeGlobalTypes true, GAC assemblies are skipped.
        /// Assembly.GetTypes also returns non-public types, and any exception it throws propagates
        /// to the caller.
        /// </summary>
        public ICollection GetTypes(Type baseType, bool excludeGlobalTypes)
        {
            ArrayList assemblies = new ArrayList(50);
            lock (mAssembliesLock)
            {
                foreach (Assembly asm in mAssemblyFromAssemblyFullName.Values)
                {
                    if (!assemblies.Contains(asm))
                    {
                        assemblies.Add(asm);
                    }
                }
            }

            ArrayList types = new ArrayList(100);
            foreach (Assembly assembly in assemblies)
            {
                if (!excludeGlobalTypes || !assembly.GlobalAssemblyCache)
                {
                    Type[] assemblyTypes = assembly.GetTypes();
                    if (assemblyTypes != null && assemblyTypes.Length > 0)
                    {
                        foreach (Type type in assemblyTypes)
                        {
                            // A null base type accepts every type; otherwise the type must be
                            // assignable to it. ArrayList.Contains keeps each type once.
                            if (baseType == (Type)null)
                            {
                                if (!types.Contains(type))
                                {
                                    types.Add(type);
                                }
                            }
                            else if (baseType.IsAssignableFrom(type))
                            {
                                if (!types.Contains(type))
                                {
                                    types.Add(type);
                                }
                            }
                        }
                    }
                }
            }

            return types;
        }

        #endregion // ITypeDiscoveryService Implementation
    }
}
