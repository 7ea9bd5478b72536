/*
 * Finds, loads and instantiates control translators for a CVirtualBroker, then answers which
 * translator handles a given control. Default translator descriptions arrive through
 * AddConfiguredTranslators. LoadTranslators merges them with overrides from DotNetBroker.config in
 * the broker's IniPath, scans the assemblies already loaded, and hooks AssemblyLoad so that
 * assemblies loaded later are checked the same way. When an assembly matches a description,
 * LoadTranslator loads the translator DLLs, creates the translator and stores it in
 * mVirtualTranslators, where Supports and GetTranslator search for it. AddConfiguredTranslators
 * must run before LoadTranslators, because the merge only sees defaults that are already stored.
 * All lists share one reentrant lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security;

using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Interop;
using Torrovio.Remoting;
using Translators.DotNet.Common;

namespace Torrovio.Brokers.Platform.DotNet
{
    public class TranslatorManager : ITranslatorManager
    {
        #region fields

        /// <summary>
        /// Guards all three lists. The AssemblyLoad handler runs on whichever thread loads an
        /// assembly, so this lock keeps it from running alongside lookups. Monitor locks are
        /// reentrant, so private helpers can lock again while their caller already holds the lock
        /// without deadlocking.
        /// </summary>
        private readonly Object mLock = new Object();

        /// <summary>
        /// Holds translator descriptions, not instances: the defaults appended by
        /// AddConfiguredTranslators, which GetConfiguredTranslators then updates and extends in
        /// place from the config overrides.
        /// </summary>
        private readonly List<DotNetTranslator> mSupportedTranslators = new List<DotNetTranslator>();

        /// <summary>
        /// Holds the created translators. Supports and GetTranslator walk this list from the end,
        /// so the entry at index 0 is asked last and each translator appended later is asked before
        /// the earlier ones.
        /// </summary>
        private readonly List<CVirtualTranslator> mVirtualTranslators = new List<CVirtualTranslator>();

        /// <summary>
        /// This is the configured set of translators that should be used by the broker.
        /// </summary>
        private List<DotNetTranslator> mDotNetTranslators = new List<DotNetTranslator>();

        /// <summary>
        /// Taken from the broker once in the constructor and passed as the second constructor
        /// argument to every translator that is created.
        /// </summary>
        private readonly IInvokeManagementService mInvokeManagementService;
        /// <summary>
        /// Supplies IniPath, which is used both to locate the config file and as the fallback
        /// folder for translator DLLs, and is passed as the first constructor argument to every
        /// translator.
        /// </summary>
        private readonly CVirtualBroker mVirtualBroker;

        /// <summary>
        /// The config file name, combined with the broker's IniPath by
        /// DotNetBrokerConfig.GetTranslators to read the override list.
        /// </summary>
        private const string BROKER_CONFIG_FILE_NAME = "DotNetBroker.config";
        private const string ClassName = nameof(TranslatorManager);

        #endregion fields

        #region constructors

        /// <summary>
        /// Create a new translator mananger
        /// </summary>
        /// <param name="broker">the broker instance</param>
        public TranslatorManager(CVirtualBroker broker)
        {
            mVirtualBroker = broker;
            // The broker is dereferenced here, so constructing with a null broker throws
            // NullReferenceException.
            mInvokeManagementService = broker.InvokeManagementService;
        }

        #endregion constructors

        #region ITranslatorManager members

        /// <summary>
        /// A default selection of supported translators is always provided when the broker is loaded for the first time.
        /// </summary>
        /// <param name="supportedTranslators">Default supported translators</param>
        public void AddConfiguredTranslators(DotNetTranslator[] supportedTranslators)
        {
            const string MethodName = ClassName + ".AddConfiguredTranslators";

            // The lock keeps this append from interleaving with a scan or with the AssemblyLoad
            // handler reading the same list.
            lock (mLock)
            {
                if (supportedTranslators != null)
                {
                    // Entries are appended with no check for duplicates, so each call adds to the
                    // list. A later GetConfiguredTranslators merge matches overrides against every
                    // entry.
                    mSupportedTranslators.AddRange(supportedTranslators);
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                        $"{MethodName}: Added {supportedTranslators.Length} translators");
                }
                else
                {
                    // A null array is only logged, so callers are not given an exception.
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info,
                        MethodName + ": null supportedTranslators provided");
                }
            }
        }

        /// <summary>
        /// Check whether this broker is able to select an appropriate translator to use to
        /// obtain a translator for the control
        /// </summary>
        /// <param name="o">The control to check</param>
        /// <returns>True if the broker can find a translator for this control, false otherwise</returns>
        public bool Supports(object o)
        {
            lock (mLock)
            {
                // Returns true as soon as any translator claims the object, checking from the last
                // one added back to index 0. An empty list gives false.
                for (int i = mVirtualTranslators.Count - 1; i >= 0; i--)
                {
                    var translator = mVirtualTranslators[i];
                    if (translator.Supports(o))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Obtains a translator for the control o. This translator allows us to perform actions
        /// such as querying properties on the control
        /// </summary>
        /// <param name="o">The object to obtain a translator for</param>
        /// <returns>A translator instance for the given control</returns>
        public CVirtualControlTranslator GetTranslator(object o)
        {
            lock (mLock)
            {
                // Uses the same newest-first order as Supports and returns the first non-null
                // control translator. It returns null when no translator produces one, including
                // when none are loaded yet.
                for (int i = mVirtualTranslators.Count - 1; i >= 0; i--)
                {
                    var translator = mVirtualTranslators[i];
                    var controlTranslator = translator.GetTranslator(o);

                    if (controlTranslator != null)
                    {
                        return controlTranslator;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// LoadTranslators will load just the translators assemblies, it will not
        /// create the translators.
        /// </summary>
        public void LoadTranslators()
        {
            const string MethodName = ClassName + ".LoadTranslators";

            lock (mLock)
            {
                // The handler is hooked before the GetAssemblies snapshot, so assemblies loaded
                // after the snapshot are still examined. While this scan holds the lock, a handler
                // call raised on another thread waits for the scan to finish. A handler call
                // raised on this thread, for example by Assembly.LoadFrom inside LoadTranslator,
                // re-enters the lock.
                try
                {
                    // Intercept loading of unknown assemblies
                    AppDomain.CurrentDomain.AssemblyLoad += OnCurrentDomainAssemblyLoaded;

                    //load the config file
                    mDotNetTranslators = GetConfiguredTranslators();

                    if (mDotNetTranslators == null)
                    {
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info,
                            MethodName + ": No translators found to load");
                        return;
                    }

                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                        MethodName + ": Looking for translators to load");

                    // This is a snapshot of the assemblies loaded at this moment; later loads are
                    // covered only by OnCurrentDomainAssemblyLoaded.
                    var assemblies = AppDomain.CurrentDomain.GetAssemblies();
                    foreach (var assembly in assemblies)
                    {
                        // A non-null EntryPoint marks an executable assembly rather than a
                        // library, and executables are never matched against translators here.
                        if (assembly.EntryPoint != null)
                        {
                            // Skip anything that is an exe as no one will need torrovio translators from this
                            continue;
                        }

                        var assemblyName = assembly.GetName().Name;
                        // The prefix test ignores case, so an assembly named torrovio.remoting is
                        // skipped just as Torrovio.Remoting is.
                        if (assemblyName.StartsWith(
                            "RaltaRix",
                            StringComparison.InvariantCultureIgnoreCase) ||
                            assemblyName.StartsWith(
                            "Torrovio",
                            StringComparison.InvariantCultureIgnoreCase))
                            {
                                // Ignore RaltaRix and TorrovioRULES assemblies
                                continue;
                            }

                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                            $"{MethodName}: Examining assembly {assembly.FullName}");

                        //loop through the list of translators and check if this
                        //assembly matches any one of them
                        foreach (var newTranslator in mDotNetTranslators )
                        {
                        // Each description decides through IsMatch whether this assembly is one it
                        // serves. The loop breaks after one translator is added, or when a
                        // matching translator already exists, so each assembly yields at most one
                        // new translator per scan.
                        if (newTranslator.IsMatch(assembly))
                        {
                            // Translators are identified by class name. This check stops two
                            // matching assemblies, or a second LoadTranslators call, from creating
                            // a second instance of the same translator.
                            if (TranslatorExists(newTranslator.TranslatorClassName))
                            {
                                ScoutInterop.Trace(
                                    TraceSource.Framework,
                                    TraceLevel.Info,
                                    MethodName + ": Translator for " + newTranslator.TranslatorClassName + " already exists!");
                                break;
                            }

                            CVirtualTranslator translator = null;
                            // A failed load is caught for this entry alone, so one broken DLL does
                            // not end the scan of the other assemblies.
                            try
                            {
                                translator = LoadTranslator(newTranslator.TranslatorDll,
                                                            newTranslator.TranslatorClassName);
                            }
                            catch (Exception loadException)
                            {
                                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Critical,
                                    MethodName + ": Translator " + newTranslator.TranslatorClassName + " could not be loaded");
                                ScoutInterop.TraceException(TraceSource.Framework, loadException);
                            }

                            // When loading failed or returned null, the loop does not break, so
                            // later descriptions that match the same assembly are still tried.
                            if (translator != null)
                            {
                                AddTranslator(translator);
                                break;
                            }
                        }
                        }
                    }
                }
                catch (SecurityException se)
                {
                    // A SecurityException from anywhere in the scan ends the whole scan.
                    // Translators already added stay registered, and the handler stays hooked.
                    string error = $"RaltaRix .Net Broker cannot run correctly{Environment.NewLine}" +
                                   ".The 'File IO - Read, Path Disc.' permissions " +
                                   $"must be given to the Internet Zone that the hosted .NET control is run in.{Environment.NewLine}{se}";

                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, error);
                }
                catch (Exception exception)
                {
                    // Any other unexpected exception also ends the scan early. It is logged rather
                    // than rethrown, so the broker keeps running with whatever translators were
                    // added before it.
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Critical,
                                       $"Exception loading .Net Broker");

                    ScoutInterop.TraceException(TraceSource.Framework, exception);
                }
            }
        }

        #endregion ITranslatorManager members

        #region private appdomain assembly loading methods

        /// <summary>
        /// Called for every assembly loaded after LoadTranslators hooked the event. It applies the
        /// same matching, duplicate check and registration as the scan, but to the one assembly
        /// that was just loaded. It does not skip executables, and its RaltaRix and Torrovio prefix
        /// test is case-sensitive.
        /// </summary>
        private void OnCurrentDomainAssemblyLoaded(object sender, AssemblyLoadEventArgs e)
        {
            const string MethodName = ClassName + ".OnCurrentDomainAssemblyLoaded";

            lock (mLock)
            {
                if (mDotNetTranslators == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info,
                        MethodName + ": No translators found to load");
                    return;
                }

                var loadedAssemblyName = e.LoadedAssembly.GetName().Name;
                try
                {
                    var assembly = e.LoadedAssembly;
                    //loop through the list of translators and check if this
                    //assembly matches any one of them
                    foreach (var newTranslator in mDotNetTranslators )
                    {
                        // The prefix test sits inside the loop, so it is repeated for each
                        // description even though it depends only on the assembly name.
                        if (!loadedAssemblyName.StartsWith("RaltaRix") &&
                            !loadedAssemblyName.StartsWith("Torrovio") &&
                            newTranslator.IsMatch(assembly))
                        {
                            if (TranslatorExists(newTranslator.TranslatorClassName))
                            {
                                ScoutInterop.Trace(
                                    TraceSource.Framework,
                                    TraceLevel.Info,
                                    MethodName + ": Translator for " + newTranslator.TranslatorClassName + " already exists");
                                break;
                            }

                            // Unlike the scan, this call is not wrapped for each entry. An
                            // exception here leaves the loop for the outer catch, so the remaining
                            // descriptions are not tried for this assembly.
                            var translator = LoadTranslator(newTranslator.TranslatorDll,
                                                            newTranslator.TranslatorClassName);

                            if (translator != null)
                            {
                                AddTranslator(translator);
                                break;
                            }
                        }
                    }
                }
                catch (SecurityException se)
                {
                    // Both catches only log, so no exception leaves the AssemblyLoad event and the
                    // code that triggered the load is not affected.
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, MethodName + ": SecurityException");
                    ScoutInterop.TraceException(TraceSource.Framework, se);
                }
                catch (Exception exception)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, MethodName + ": Exception");
                    ScoutInterop.TraceException(TraceSource.Framework, exception);
                }
            }
        }

        /// <summary>
        ///     Adds a translator to the collection
        /// </summary>
        /// <param name="virtualTranslator">The translator to add</param>
        private void AddTranslator(CVirtualTranslator virtualTranslator)
        {
            const string MethodName = ClassName + ".AddTranslator";

            lock (mLock)
            {
                // ClassName was set from the configured name in LoadTranslator. The comparison is
                // an exact, case-sensitive string match.
                if (virtualTranslator.ClassName.Equals("RaltaRix.Translators.DotNet.WindowsForms.WinFormsTranslator"))
                {
                    // Always process the WinFormsTranslator first so that the standard .NET support is used
                    // and not overridden by some custom third party control support for a standard .NET control.
                    // Relying on the order of the configured translators in the DotNetBroker.config is too risky.  Customers
                    // typically don't update the default config with third party custom controls...they add their own config.
                    mVirtualTranslators.Insert(0, virtualTranslator);
                }
                else
                {
                    // Appended entries sit at the end, which the newest-first search reaches
                    // first.
                    mVirtualTranslators.Add(virtualTranslator);
                }

                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                    $"{MethodName}: Loading translator {virtualTranslator}");
            }
        }

        #endregion private appdomain assembly loading methods

        #region private assembly loading methods

        /// <summary>
        /// This method loads the specified assembly in the current AppDomain and
        /// obtains an instance of the translator from it.
        /// </summary>
        /// <param name="translatorAssemblyDll"></param>
        /// <param name="translatorClassName"></param>
        /// <returns></returns>
        private CVirtualTranslator LoadTranslator(string translatorAssemblyDll, string translatorClassName)
        {
            const string MethodName = ClassName + ".LoadTranslator";

            Assembly translatorAssembly = null;

            // Assemblies might be shipped with this target framework in the name
            // so try to resolve the path to the file using the actual assembly name that Torrovio remoting provides
            string assemblyDllPath = RpcInterop.GetFileLocationTFM(translatorAssemblyDll, Constants.TFM_NETFRAMEWORK);

            // if the full path was not found, use the path specified in the INI file
            if (string.IsNullOrEmpty(assemblyDllPath))
            {
                // An empty result from the framework-specific lookup falls back to a path built
                // from the broker's IniPath.
                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                    MethodName + ": File resolution did not find translator assembly " + translatorAssemblyDll + ".  Using INI path instead");
                // Path.Combine prefixes only the start of the string. For example, IniPath C:\cfg
                // with the value Dep.dll;Trans.dll gives C:\cfg\Dep.dll;Trans.dll, so only the
                // first of several semicolon-separated DLLs gets the folder.
                assemblyDllPath = System.IO.Path.Combine(mVirtualBroker.IniPath, translatorAssemblyDll);
            }
            lock (mLock)
            {
                // Kept outside the try block so the error messages can name the exact part that
                // failed.
                string currentAssemblyDllPath = string.Empty;
                try
                {
                    // The 'AssemblyDll' property could contain multiple assemblies separated by a semicolon
                    // the last entry is the actual translator we want, all the others are used as part of
                    // the logic, and it seems useful to load them, so we do
                    string[] dllPaths = assemblyDllPath.Split(';');
                    // Every part is loaded in order, and translatorAssembly is left holding the
                    // last one. For Dep.dll;Trans.dll, Dep.dll is loaded first and the translator
                    // is created from Trans.dll.
                    for (int index = 0; index < dllPaths.Length; index++)
                    {
                        currentAssemblyDllPath = dllPaths[index];
                        if (index + 1 == dllPaths.Length)
                        {
                            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                                    MethodName + ": Loading translator assembly " + currentAssemblyDllPath);
                        }
                        else
                        {
                            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                                    MethodName + ": Loading referenced assembly " + currentAssemblyDllPath);
                        }
                        translatorAssembly = System.Reflection.Assembly.LoadFrom(currentAssemblyDllPath);
                    }
                }
                catch (SecurityException se)
                {
                    // Each of the three handled load failures returns null, so no translator is
                    // created. Other exception types, such as a FileLoadException, go to the
                    // caller: LoadTranslators catches them per entry, and the AssemblyLoad handler
                    // catches them in its outer catch.
                    string error = $"RaltaRix .Net Broker cannot run correctly.{Environment.NewLine}" +
                                   $"The 'File IO - Read, Path Disc.' permissions for {currentAssemblyDllPath} " +
                                   $"must be given to the Internet Zone that the hosted .NET control is run in.{Environment.NewLine} {se}";

                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, error);
                    return null;
                }
                catch (BadImageFormatException bie)
                {
                    string error = $"4.0 CLR dlls are sometimes loaded in 2.0 CLR applications" +
                        $", resulting in this exception. This can most likely be ignored but here's the " +
                        $"full exception: {bie}";

                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Critical, error);
                    ScoutInterop.TraceException(TraceSource.Framework, bie);
                    return null;
                }
                catch (System.IO.FileNotFoundException fnfe)
                {
                    string error = $"Assembly not found:{currentAssemblyDllPath},exception: {fnfe}";

                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Critical, error);
                    ScoutInterop.TraceException(TraceSource.Framework, fnfe);
                    return null;
                }

                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                    $"{MethodName}: Loading translator for {translatorClassName} into domain {AppDomain.CurrentDomain.FriendlyName}");

                // The type must take the broker and the invoke management service as constructor
                // arguments. Assembly.CreateInstance returns null when the named type is not found
                // in the last loaded assembly. A type that is found but is not a
                // CVirtualTranslator makes the cast throw.
                var translator = (CVirtualTranslator)translatorAssembly.CreateInstance(
                    typeName: translatorClassName,
                    ignoreCase: false,
                    bindingAttr: BindingFlags.CreateInstance,
                    binder: null,
                    args: new object[] { mVirtualBroker, mInvokeManagementService },
                    culture: null,
                    activationAttributes: null);

                if (translator == null)
                {
                    ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info,
                        MethodName + ": Translator " + translatorClassName + " was not created");
                    
                    return null;
                }

                ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose,
                    MethodName + ": Created translator " + translatorClassName);

                // The configured name is stamped on the instance so that TranslatorExists and the
                // WinForms check in AddTranslator compare against config names.
                translator.ClassName = translatorClassName;

                return translator;
            }
        }

        /// <summary>
        /// Checks if a translator already exists based on the class name of the translator.
        /// </summary>
        private bool TranslatorExists(string translatorClassName)
        {
            lock (mLock)
            {
                // An exact, case-sensitive match on the names stamped by LoadTranslator.
                return mVirtualTranslators.Any(translator => translator.ClassName.Equals(translatorClassName));
            }
        }

        /// <summary>
        /// Merges the configured translators from the overrides + supported translators.
        /// If the overrides found no matches  in the supported translators (based on full identifier),
        /// the override will be added to the supported translators.  If the override found a match
        /// in the supported translators, the matched translator will be updated with the override values.
        /// This allows the user to supply either a class name, or both a custom class name and the location of its
        /// assembly. 
        /// </summary>
        /// <returns>The supported translators list</returns>
        private List<DotNetTranslator> GetConfiguredTranslators()
        {
            // Re-reading the config on every call re-applies the overrides to the same shared
            // list. The returned object is mSupportedTranslators itself, so after LoadTranslators
            // both fields refer to one list.
            lock (mLock)
            {
                List<DotNetTranslator> translatorOverrides = null;

                // Check to see if we have been supplied with an application translator list via the broker properties
                translatorOverrides = DotNetBrokerConfig.GetTranslators(
                        mVirtualBroker.IniPath, BROKER_CONFIG_FILE_NAME);

                // an override file takes the place of the broker's defaults
                // the broker's defaults were set by AddConfiguredTranslators 
                foreach (var newTrans in translatorOverrides)
                {
                    try
                    {
                        // IsEqual decides which default an override replaces; only the first
                        // matching default is updated.
                        var existingTrans = mSupportedTranslators.FirstOrDefault(defaultTrans => defaultTrans.IsEqual(newTrans));
                        if (existingTrans == null)
                        {
                            // An override that matches no default is appended as a new
                            // description.
                            mSupportedTranslators.Add(newTrans);
                        }
                        else
                        {
                            // The matched default is changed in place, so anyone holding this
                            // DotNetTranslator object sees the new class name and DLL.
                            existingTrans.TranslatorClassName = newTrans.TranslatorClassName;
                            existingTrans.TranslatorDll = newTrans.TranslatorDll;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one override is logged and the loop moves on to the next
                        // one.
                        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, ex.ToString());
                    }
                }

                return mSupportedTranslators;
            }
        }

        #endregion private assembly loading methods
    }
}
