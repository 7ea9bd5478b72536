/*
 * Loads the translator objects used for .NET controls and, for a given control, answers which
 * loaded translator handles it. Translator entries come from AddConfiguredTranslators and from the
 * broker config file. LoadTranslators merges those entries, matches them against the assemblies
 * already in the app domain, and keeps matching assemblies loaded later through the AssemblyLoad
 * event. A match loads the translator DLL and any referenced DLLs, creates the translator with the
 * broker and its invoke-management service, and adds it to a priority-ordered list that Supports
 * and GetTranslator scan from the end. The shared lists are touched only under mLock.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using RaltaRix.Interop;
using Torrovio.Interop;
using Torrovio.Remoting;
using Translators.DotNet.Common;

namespace Torrovio.Brokers.Platform.DotNet
{
  /// <summary>
  /// Class that is responsible for loading and providing the set of supported
  /// translators
  /// </summary>
  public class TranslatorManager : ITranslatorManager
  {
    #region Fields
    private static readonly string ClassName = "TranslatorManager";
    /// <summary>
    /// Name of the config file that GetConfiguredTranslators reads from the broker's IniPath.
    /// </summary>
    private static readonly string BROKER_CONFIG_FILE_NAME = "DotNetBroker.config";

    /// <summary>
    /// Guards all three lists. Monitor locks are reentrant, so the nested lock calls these methods
    /// make on one thread do not block.
    /// </summary>
    private readonly object mLock = new object();
    /// <summary>
    /// Taken from the broker in the constructor and passed, together with the broker, to every
    /// translator constructor.
    /// </summary>
    private readonly IInvokeManagementService mInvokeManagementService;
    private readonly RaltaRix.Translators.DotNet.Virtual.CVirtualBroker mVirtualBroker;
    /// <summary>
    /// Entries supplied by AddConfiguredTranslators and merged with the config file. After
    /// LoadTranslators runs, this same list instance is also held in mDotNetTranslators.
    /// </summary>
    private readonly List<DotNetTranslator> mSupportedTranslators = new List<DotNetTranslator>();
    /// <summary>
    /// Loaded translator instances in priority order: later entries win, and the WinForms
    /// translator is kept at index 0 so it is tried last.
    /// </summary>
    private readonly List<RaltaRix.Translators.DotNet.Virtual.CVirtualTranslator> mVirtualTranslators =
        new List<RaltaRix.Translators.DotNet.Virtual.CVirtualTranslator>();

    /// <summary>
    /// Entries matched against assemblies. This list is empty until LoadTranslators replaces it
    /// with the merged list returned by GetConfiguredTranslators.
    /// </summary>
    private List<DotNetTranslator> mDotNetTranslators = new List<DotNetTranslator>();
    #endregion

    #region Constructors

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="broker">Broker object associated with this translator manager</param>
    public TranslatorManager(RaltaRix.Translators.DotNet.Virtual.CVirtualBroker broker)
    {
      // The broker also supplies IniPath, which is used for the config file and as the fallback
      // folder for translator DLLs.
      mVirtualBroker = broker;
      mInvokeManagementService = broker.InvokeManagementService;
    }

    #endregion

    #region ITranslatorManager Members

    /// <summary>
    /// Adds the given translators to the set of supported translators.
    /// </summary>
    public void AddConfiguredTranslators(DotNetTranslator[] supportedTranslators)
    {
      string methodName = ClassName + ".AddConfiguredTranslators";
      lock (mLock)
      {
        // A null array is only traced and nothing is added. Entries are appended without a
        // duplicate check. Entries added after LoadTranslators are matched only against assemblies
        // loaded from then on, because the assemblies already loaded were scanned once.
        if (supportedTranslators != null)
        {
          mSupportedTranslators.AddRange(supportedTranslators);
          ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Info, string.Format("{0}: Added {1} translators", methodName, supportedTranslators.Length));
        }
        else
        {
          ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Error, methodName + ": null supportedTranslators provided");
        }
      }
    }

    /// <summary>
    /// Returns TRUE control is supported otherwise FALSE
    /// </summary>
    public bool Supports(object o)
    {
      // Asks each loaded translator in turn, and returns false when none are loaded or none of
      // them claims the object.
      lock (mLock)
      {
        //  iterating backwards since the winform translator is kept first in the list,
        //  so the other translators have priority over winform
        for (int i = mVirtualTranslators.Count - 1; i >= 0; i--)
        {
          RaltaRix.Translators.DotNet.Virtual.CVirtualTranslator translator = mVirtualTranslators[i];
          if (translator.Supports(o)) 
            return true;
        }

        return false;
      }
    }

    /// <summary>
    /// Tries to find supported translator and gets translator instance compatible with this control 
    /// </summary>
    public RaltaRix.Translators.DotNet.Virtual.CVirtualControlTranslator GetTranslator(object o)
    {
      lock (mLock)
      {
        //  iterating backwards since the winform translator is kept first in the list,
        //  so the other translators have priority over winform
        for (int i = mVirtualTranslators.Count - 1; i >= 0; i--)
        {
          RaltaRix.Translators.DotNet.Virtual.CVirtualTranslator translator = mVirtualTranslators[i];
          // The first translator that returns a non-null control translator wins. With the list
          // [WinForms, A, B], an object that both A and B can handle gets B's translator, and null
          // is returned when none match.
          RaltaRix.Translators.DotNet.Virtual.CVirtualControlTranslator controlTranslator = translator.GetTranslator(o);
          if (controlTranslator != null)
          {
            return controlTranslator;
          }
        }

        return null;
      }
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Loads the translators matching the assemblies of the application domain
    /// and watches for assemblies loaded later.
    /// </summary>
    public void LoadTranslators()
    {
      string methodName = ClassName + ".LoadTranslators";
      lock (mLock)
      {
        try
        {
          // Subscribing before the scan means an assembly loaded while the scan runs is also
          // checked. If the handler fires on another thread, it waits on mLock until the scan is
          // done.
          System.AppDomain.CurrentDomain.AssemblyLoad += OnCurrentDomainAssemblyLoaded;

          // Merges the config file into mSupportedTranslators and gets that same list back, so
          // both fields now refer to one list.
          mDotNetTranslators = GetConfiguredTranslators();
          if (mDotNetTranslators == null)
          {
            ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Error, methodName + ": No translators found to load");
            return;
          }

          ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Info, methodName + ": Looking for translators to load");

          //  Enumerate through the application's loaded assemblies looking for a match in the
          //  list of DotNetTranslators.
          foreach (Assembly a in System.AppDomain.CurrentDomain.GetAssemblies())
          {
            //  Ignore executable assemblies and my assemblies
            if (a.EntryPoint != null) { continue; }
            var assemblyName = a.GetName().Name;
            // Skips assemblies whose names begin with RaltaRix or Torrovio, whatever their case.
            if (assemblyName.StartsWith("RaltaRix", System.StringComparison.InvariantCultureIgnoreCase) ||
                assemblyName.StartsWith("Torrovio", System.StringComparison.InvariantCultureIgnoreCase))
            { continue; }

            ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Info, methodName + ": Examining assembly " + a.FullName);
            // Tries the entries in list order. The first entry that matches this assembly and
            // either loads or is already loaded ends the search for that assembly.
            foreach (DotNetTranslator newTranslator in this.mDotNetTranslators)
            {
              if (newTranslator.IsMatch(a))
              {
                // Translators are keyed by class name. A second assembly matching an already
                // loaded translator, or a second entry naming the same class, is therefore only
                // traced.
                if (TranslatorExists(newTranslator.TranslatorClassName))
                {
                  ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Error, methodName +
                      ": Translator for " + newTranslator.TranslatorClassName + " already exists!" );
                  break; //  no need to match on this translator again...
                }

                RaltaRix.Translators.DotNet.Virtual.CVirtualTranslator translator = null;
                // A load that throws is traced, and the loop moves on to the next entry that might
                // match the same assembly.
                try
                {
                  translator = LoadTranslator(newTranslator.TranslatorDll, newTranslator.TranslatorClassName);
                }
                catch (System.Exception loadException)
                {
                  ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Warning, methodName + ": Translator " + newTranslator.TranslatorClassName + " could not be loaded");
                  ScoutInterop.TraceException(TraceSource.Environment, loadException);
                }
                // A null result means the DLL was not found, had the wrong image format, or the
                // class was not created; this also falls through to the next entry.
                if (translator != null)
                {
                  AddTranslator(translator);
                  break; // no need to match on this translator again...
                }
              }
            } // End for each translator
          }
        }
        catch (System.Security.SecurityException exception)
        {
          // A SecurityException ends the whole scan. Translators already added stay in the list,
          // and so does the AssemblyLoad subscription made above.
          string message = "RaltaRix .Net Broker cannot run correctly" + System.Environment.NewLine +
                  ".The 'File IO - Read, Path Disc.' permissions " +
                  string.Format("must be given to the Internet Zone that the hosted .NET control is run in.{0}{1}",
                  System.Environment.NewLine, exception);
          ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Error, message);
        }
        catch (System.Exception exception)
        {
          // Any other exception, including one raised while reading the config file, is traced and
          // likewise stops the scan without being rethrown.
          ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Warning, "Exception loading .Net Broker");
          ScoutInterop.TraceException(TraceSource.Environment, exception);
        }
      }
    }

    /// <summary>
    /// Runs for every assembly loaded after LoadTranslators subscribed it, including the DLLs that
    /// LoadTranslator itself loads. In that case it runs nested on the same thread and re-enters
    /// mLock.
    /// </summary>
    private void OnCurrentDomainAssemblyLoaded(object sender, System.AssemblyLoadEventArgs e)
    {
      string methodName = ClassName + ".OnCurrentDomainAssemblyLoaded";
      lock (mLock)
      {
        if (mDotNetTranslators == null)
        {
          ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Error, methodName + ": No translators found to load");
          return;
        }

        var assemblyName = e.LoadedAssembly.GetName().Name;
        try
        {
          var actualAssembly = e.LoadedAssembly;

          foreach (DotNetTranslator newTranslator in this.mDotNetTranslators)
          {
            // Assemblies whose names start with RaltaRix or Torrovio are skipped. The test is
            // repeated for each entry, but it depends only on the assembly.
            if (!assemblyName.StartsWith("RaltaRix") &&
                !assemblyName.StartsWith("Torrovio") &&
                newTranslator.IsMatch(actualAssembly))
            {
              if (TranslatorExists(newTranslator.TranslatorClassName))
              {
                ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Error, methodName +
                    ": Translator for " + newTranslator.TranslatorClassName + " already exists");

                break; //  no need to process rest
              }

              // There is no per-entry try here. An exception that LoadTranslator does not handle
              // itself ends the loop and is traced below, so later entries are not tried for this
              // assembly.
              RaltaRix.Translators.DotNet.Virtual.CVirtualTranslator translator =
                  LoadTranslator(newTranslator.TranslatorDll, newTranslator.TranslatorClassName);
              if (translator != null)
              {
                AddTranslator(translator);
                break; //  no need to process rest, translator matched
              }
            }
          }
        }
        catch (System.Security.SecurityException exception)
        {
          //  no need to shutdown the broker here
          ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Error, methodName + ": SecurityException");
          ScoutInterop.TraceException(TraceSource.Environment, exception);
        }
        catch (System.Exception exception)
        {
          //  no need to shutdown the broker here
          ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Error, methodName + ": Exception");
          ScoutInterop.TraceException(TraceSource.Environment, exception);
        }
      }
    }

    /// <summary>
    /// Method just adds translator to the list.
    /// </summary>
    private void AddTranslator(RaltaRix.Translators.DotNet.Virtual.CVirtualTranslator virtualTranslator)
    {
      string methodName = ClassName + ".AddTranslator";
      lock (mLock)
      {
        // Matching uses the exact class name set by LoadTranslator. Example: loading A, then
        // WinForms, then B gives [WinForms, A, B], and lookups try B, A and WinForms in that
        // order.
        if (virtualTranslator.ClassName
          .Equals("RaltaRix.Translators.DotNet.WindowsForms.WinFormsTranslator"))
        {
          mVirtualTranslators.Insert(0, virtualTranslator);
        }
        else
        {
          mVirtualTranslators.Add(virtualTranslator);
        }

        ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Info,
                           string.Format("{0}: Loading translator {1}", methodName, virtualTranslator));
      }
    }

    /// <summary>
    /// Resolves the DLL path, loads the translator assembly and any referenced assemblies, then
    /// creates the translator. It returns null on the load failures it handles and when the class
    /// cannot be created.
    /// </summary>
    private RaltaRix.Translators.DotNet.Virtual.CVirtualTranslator LoadTranslator(
       string translatorAssemblyDll, string translatorClassName)
    {
      var methodName = ClassName + ".LoadTranslator";
      
      Assembly assemblyHandle = null;

      // First asks RpcInterop for the file location under the net35 target framework. A null or
      // empty answer falls back to the DLL name under the broker's IniPath.
      string filePath = RpcInterop.GetFileLocationTFM(translatorAssemblyDll, Constants.TFM_NETFRAMEWORK);
      if (string.IsNullOrEmpty(filePath))
      {
        ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Info, methodName + ": File resolution did not find translator assembly " + translatorAssemblyDll + ".  Using INI path instead");
        filePath = System.IO.Path.Combine(mVirtualBroker.IniPath, translatorAssemblyDll);
      }

      lock (mLock)
      {
        // Declared outside the try so that the catch blocks can name the path that failed.
        var currentAssemblyLocation = string.Empty;

        try
        {
          // The resolved location may list several paths separated by ';'. Each path is loaded in
          // order, and the last one is the translator assembly. Example: "ref1.dll;ref2.dll;T.dll"
          // loads ref1 and ref2 first, and CreateInstance then runs on T.dll.
          var modules = filePath.Split(new char[] { ';' });
          for (int i = 0; i < modules.Length; i++)
          {
            currentAssemblyLocation = modules[i];
            if (i + 1 == modules.Length) // last item is the actual "assembly"
            {
              ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Info, methodName + ": Loading translator assembly " + currentAssemblyLocation);
            }
            else
            {
              ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Info, methodName + ": Loading referenced assembly " + currentAssemblyLocation);
            }
            //  load from context is needed to support specific versions of a referenced assemblies.
            assemblyHandle = Assembly.LoadFrom(currentAssemblyLocation);
          }
        }
        catch (System.Security.SecurityException securityEx)
        {
          string message = "RaltaRix .Net Broker cannot run correctly." + System.Environment.NewLine +
                  "The 'File IO - Read, Path Disc.' permissions for " + currentAssemblyLocation + " " +
                  string.Format("must be given to the Internet Zone that the hosted .NET control is run in.{0} {1}",
                  System.Environment.NewLine, securityEx);
          ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Error, message);
          return null;
        }
        catch (System.BadImageFormatException badImageEx)
        {
          string combinedExMsg = string.Format("4.0 CLR dlls are sometimes loaded in 2.0 CLR applications, resulting " +
                                                "in this exception. This can most likely be ignored but here's the full " +
                                                "exception: {0}", badImageEx);
          ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Warning, combinedExMsg);
          ScoutInterop.TraceException(TraceSource.Environment, badImageEx);
          return null;
        }
        catch (System.IO.FileNotFoundException fileNotFoundEx)
        {
          var combinedExMsg = string.Format("Assembly not found:{0},exception: {1}", currentAssemblyLocation, fileNotFoundEx);
          ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Warning, combinedExMsg);
          ScoutInterop.TraceException(TraceSource.Environment, fileNotFoundEx);
          return null;
        }

        ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Info,
                           string.Format("{0}: Loading translator for {1} into domain {2}",
                                          methodName, translatorClassName, System.AppDomain.CurrentDomain.FriendlyName));

        //  create a new translator instance
        //  It is critical to supply mVirtualBroker and mInvokeManagementService as constructor args.
        RaltaRix.Translators.DotNet.Virtual.CVirtualTranslator virtualTranslator
            = (RaltaRix.Translators.DotNet.Virtual.CVirtualTranslator)assemblyHandle.CreateInstance(translatorClassName, false,
                    BindingFlags.CreateInstance, null /* default binder */,
                    new object[] { mVirtualBroker, mInvokeManagementService }, null, null);
        // CreateInstance returns null when the last loaded assembly has no type of that name. A
        // type without a constructor taking the broker and the invoke-management service makes it
        // throw instead, and that exception reaches the caller.
        if (virtualTranslator == null)
        {
          ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Error, methodName + ": Translator " + translatorClassName + " was not created");
          return null;
        }

        ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Info, methodName + ": Created translator " + translatorClassName);
        // Stamps the configured class name on the instance, because TranslatorExists and
        // AddTranslator compare against this value.
        virtualTranslator.ClassName = translatorClassName;
        return virtualTranslator;
      }
    }

    /// <summary>
    /// Checks whether a translator for a particular class exists.
    /// </summary>
    bool TranslatorExists(string translatorClassName)
    {
      lock (mLock)
      {
        // Uses an ordinal, case-sensitive comparison against the ClassName of each loaded
        // translator.
        return mVirtualTranslators.Any(translator => translator.ClassName.Equals(translatorClassName));
      }
    }

    //  Reads the broker config and merges its translators into the list of supported translators
    private List<DotNetTranslator> GetConfiguredTranslators()
    {
      lock (mLock)
      {
        List<DotNetTranslator> brokerConfigTranslators = null;
        // Reads the translator entries listed in DotNetBroker.config in the broker's IniPath.
        brokerConfigTranslators = DotNetBrokerConfig.GetTranslators(mVirtualBroker.IniPath, BROKER_CONFIG_FILE_NAME);

        foreach (DotNetTranslator newTrans in brokerConfigTranslators)
        {
          try
          {
            // An entry that IsEqual to an existing one updates it in place with the config's class
            // name and DLL, so the config file overrides values supplied in code. Any other entry
            // is appended.
            DotNetTranslator matchingTranslator = mSupportedTranslators
              .FirstOrDefault(defaultTrans => defaultTrans.IsEqual(newTrans));

            if (matchingTranslator == null)
            {
              //  new translator specified in broker config, add it to the list  
              mSupportedTranslators.Add(newTrans);
            }
            else
            {
              //  matching translator found, update with data in the config.
              matchingTranslator.TranslatorClassName = newTrans.TranslatorClassName;
              matchingTranslator.TranslatorDll = newTrans.TranslatorDll;
            }
          }
          catch (System.Exception exception)
          {
            // A failing entry is traced and skipped, and the remaining entries are still merged.
            ScoutInterop.Trace(TraceSource.Environment, TraceLevel.Error, exception.ToString());
          }
        }

        // Returns the field itself rather than a copy, so the caller shares this list with
        // AddConfiguredTranslators.
        return mSupportedTranslators;
      }
    }

    #endregion
  }
}
