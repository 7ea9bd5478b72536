/*
 * Decides which translator plugins to load into the current AppDomain and keeps the loaded ones
 * for lookups. LoadTranslators first builds the candidate list from hard-coded defaults,
 * overridden or extended by the XML config. It then hooks AssemblyLoad and scans the assemblies
 * already loaded. For each assembly, the first candidate whose IsMatch succeeds and whose DLL
 * yields an instance is loaded by LoadTranslator and stored by AddTranslator, with the class name
 * used as the key so no class is loaded twice. Supports and GetTranslator then ask the stored
 * translators, newest first, about a given object.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using System.IO;
using System.Security;
using System.Linq;

using Torrovio.Interop;
using Torrovio.Remoting;
using RaltaRix.Translators.DotNet.Virtual;

namespace RaltaRix.Translators.DotNet
{
    internal class TranslatorManager
    {
        #region Constants

        private const string ClassName = "TranslatorManager";

        #endregion Constants

        #region Member Variables

        /// <summary>
        /// This directory is the fallback location both for the config file and for translator DLLs
        /// when file resolution finds nothing.
        /// </summary>
        private string mIniPath;
        /// <summary>
        /// This name is handed to DotNetBrokerConfig.GetTranslators, which resolves it through
        /// RpcInterop first and then under mIniPath.
        /// </summary>
        private string mBrokerConfigFileName = "DotNetBroker.config";
        /// <summary>
        /// This service and mVirtualBroker are the two constructor arguments passed to every
        /// translator instance, so each translator class needs a matching two-argument constructor.
        /// </summary>
        private WindowsMessageInvokeManagementService mInvokeManagementService;
        private DotNetVirtualBroker mVirtualBroker;
        /// <summary>
        /// Holds the built-in candidates. InitializeSupportedTranslators appends to this same list
        /// and returns it, so the config merge in GetConfiguredTranslators modifies this field as
        /// well.
        /// </summary>
        private List<DotNetTranslator> mSupportedTranslators = new List<DotNetTranslator>();
        /// <summary>
        /// Holds the loaded translators, identified by ClassName. Any WinForms translator sits at
        /// index 0, and lookups walk from the last index down.
        /// </summary>
        private List<CVirtualTranslator> mVirtualTranslators = new List<CVirtualTranslator>();
        /// <summary>
        /// This is the candidate list that both LoadTranslators and the AssemblyLoad handler test
        /// each assembly against, in list order.
        /// </summary>
        private List<DotNetTranslator> mDotNetTranslators = new List<DotNetTranslator>();
        #endregion Member Variables

        #region Constructors

        /// <summary>
        /// The constructor only stores its arguments; nothing is read or loaded until
        /// LoadTranslators runs.
        /// </summary>
        public TranslatorManager(DotNetVirtualBroker broker, string iniPath, WindowsMessageInvokeManagementService invokeManagementService)
        {
            mIniPath = iniPath;            
            mInvokeManagementService = invokeManagementService;
            mVirtualBroker = broker;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Loads Translators.
        /// </summary>
        public void LoadTranslators()
        {
            string LOGHEAD = "TranslatorManager.LoadTranslators";
            try
            {
                // The candidates must be ready before the handler is attached, because the handler
                // reads mDotNetTranslators on every assembly load.
                mDotNetTranslators = GetConfiguredTranslators();

                // The handler is attached before GetAssemblies, so assemblies loaded during or
                // after the scan are still seen. An assembly seen by both paths is caught by
                // TranslatorExists.
                AppDomain.CurrentDomain.AssemblyLoad += OnCurrentDomainAssemblyLoaded;

                // This is a snapshot of the assemblies present now; anything loaded later is left
                // to OnCurrentDomainAssemblyLoaded.
                Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();

                foreach (Assembly assembly in assemblies)
                {
                    // Assemblies that do not have entry point Main method, would not contain WindowsFormsApplication Main function. Controls hosted in alien Domain
                    if ((assembly.EntryPoint == null) &&
                        (!assembly.GetName().Name.StartsWith("RaltaRix")) &&
                        mDotNetTranslators != null)
                    {
                        // Candidates are tried in list order, so among several entries matching
                        // one assembly the earliest wins. For example, for an assembly named
                        // Syncfusion.Grid the v20 Syncfusion entry is tried first, and the v40,
                        // v80 and v100 entries are tried only while earlier loads return null.
                        foreach (DotNetTranslator dotNetTranslator in mDotNetTranslators)
                        {
                            if (dotNetTranslator.IsMatch(assembly))
                            {
                                // Class names, not DLLs, identify a loaded translator. Once any
                                // DevExpressTranslator is loaded, a later DevExpress assembly
                                // stops here even if its matching entry names a different DLL.
                                if (TranslatorExists(dotNetTranslator.TranslatorClassName))
                                {
                                     ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Verbose, LOGHEAD + @": Translator for " + dotNetTranslator.TranslatorClassName + " already exists!");
                                     break; //no need to continue loop over translators
                                }
                                CVirtualTranslator virtualTrans = null;
                                // A load failure is logged and leaves virtualTrans null. The loop
                                // then moves on to the next matching candidate instead of
                                // abandoning the whole scan.
                                try
                                {
                                    virtualTrans = LoadTranslator(dotNetTranslator.TranslatorDll, dotNetTranslator.TranslatorClassName);
                                }
                                catch (Exception loadEx)
                                {
                                    ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Error, LOGHEAD + @": Translator " + dotNetTranslator.TranslatorClassName + " could not be loaded");
                                    ScoutInterop.TraceException(TraceSource.InternalParagon, loadEx);
                                }
                                if (virtualTrans != null)
                                {
                                    AddTranslator(virtualTrans);
                                    break; //No need to continue loop looking for matches for this assembly
                                }
                            } //if 
                        }
                    }
                }
            }
            catch (SecurityException secEx)
            {
                // LoadTranslator failures are already caught inside the loop, so this catch only
                // sees security failures from the rest of the scan. Either outer catch ends the
                // scan for all remaining assemblies, while translators already added stay in
                // place.
                string msg = "RaltaRix .Net Broker cannot run correctly" + Environment.NewLine +
                             ".The 'File IO - Read, Path Disc.' permissions " +
                             string.Format("must be given to the Internet Zone that the hosted .NET control is run in.{0}{1}",
                                            Environment.NewLine,
                                            secEx);
                ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Verbose, msg);
            }
            catch (Exception ex)
            {
                ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Error, "Exception loading .Net Broker");
                ScoutInterop.TraceException(TraceSource.InternalParagon, ex);
            }
        }

        /// <summary>
        /// Runs for every assembly loaded after LoadTranslators attaches it. Unlike the startup
        /// scan, it does not check the entry point.
        /// </summary>
        private void OnCurrentDomainAssemblyLoaded(object sender, AssemblyLoadEventArgs e)
        {
            string LOGHEAD = "TranslatorManager.OnCurrentDomainAssemblyLoaded";
            string assemblyName = e.LoadedAssembly.GetName().Name;
            try
            {


                Assembly assembly = e.LoadedAssembly;

                foreach (DotNetTranslator dotNetTranslator in mDotNetTranslators)
                {
                    // The prefix check keeps the RaltaRix translator DLLs, whose LoadFrom calls
                    // raise this same event, from being matched as targets.
                    if ((!assemblyName.StartsWith("RaltaRix"))  && dotNetTranslator.IsMatch(assembly))
                    {
                        if (TranslatorExists(dotNetTranslator.TranslatorClassName))
                        {
                             ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Verbose, LOGHEAD + @": Translator for " + dotNetTranslator.TranslatorClassName + " already exists!");
                             break; //no need to continue loop over translators
                        }
                        // There is no inner try here. An exception from LoadTranslator jumps to
                        // the catches below and ends the search for this assembly, whereas a null
                        // result lets the next candidate be tried.
                        CVirtualTranslator virtualTrans = LoadTranslator(dotNetTranslator.TranslatorDll, dotNetTranslator.TranslatorClassName);
                        if (virtualTrans != null)
                        {
                            AddTranslator(virtualTrans);
                            break; //No need to continue loop looking for matches for this assembly
                        }
                    } //if 
                }
            }
            catch (SecurityException sExc)
            {
                // Every exception is traced and swallowed, so a failed lookup never propagates
                // into the assembly load that raised the event.
                ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Verbose, LOGHEAD + @": SecurityException");
                ScoutInterop.TraceException(TraceSource.InternalParagon, sExc);
            }
            catch (Exception ex)
            {
                ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Verbose, LOGHEAD + @": Exception");
                ScoutInterop.TraceException(TraceSource.InternalParagon, ex);
            }
        }

        #endregion Public Methods

        #region Private Functions



        private void AddTranslator(CVirtualTranslator virtualTranslator)
        {
            //Make sure that the Windows Forms Translator is at the end so that it gets called first
            // i.e. a WPF control WInFormsHost can host a windows forms control
            if (virtualTranslator.ClassName.Equals(@"RaltaRix.Translators.DotNet.WindowsForms.WinFormsTranslator"))
            {
                // Supports and GetTranslator iterate from the last index to the first, so the
                // entry at index 0 is consulted after every other translator.
                mVirtualTranslators.Insert(0, virtualTranslator);
            }
            else
            {
                // Other translators keep their load order, which makes the most recently loaded
                // one the first asked.
                mVirtualTranslators.Add(virtualTranslator);
            }
        }
        /// <summary>
        /// Resolves the DLL, loads it together with any prerequisite assemblies, and creates the
        /// translator through its (broker, invoke service) constructor. It returns null when a file
        /// is missing, loading is refused, or the type is not found. Other exceptions, such as a
        /// failed cast, reach the caller.
        /// </summary>
        private CVirtualTranslator LoadTranslator(string translatorAssemblyDll, string translatorClassName)
        {
            string LOGHEAD = "TranslatorManager.LoadTranslator";
            Assembly translatorAssembly = null;

            // A null or empty result from the resolver makes the code below fall back to mIniPath
            // joined with the DLL name.
            string fileLoc = RpcInterop.GetFileLocationTFM(translatorAssemblyDll, "net35");
            if (String.IsNullOrEmpty(fileLoc))
            {
                ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Warn, LOGHEAD + ": File resolution did not find assembly " + translatorAssemblyDll + ".  Using INI path instead");
                fileLoc = System.IO.Path.Combine(mIniPath, translatorAssemblyDll);
            }
           

            string assemblyRaw = string.Empty; //stores the assembly being loaded in the following try statement
            CVirtualTranslator newTrans; // Stores the translator we are currently interested in.
            try
            {
                //Either a single assembly with no references, or a chain separated by semicolons
                string[] assemblyChain = fileLoc.Split(';');

                //end of the chain actually loads the translator.
                for (int i = 0; i < assemblyChain.Length; i++)
                {
                    assemblyRaw = assemblyChain[i];
                    if (i + 1 == assemblyChain.Length) //last one has an index of len-1
                    {
                        ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Warn, LOGHEAD + ": Loading assembly " + assemblyRaw);
                    }
                    else
                    {
                        ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Warn, LOGHEAD + ": Loading referenced assembly " + assemblyRaw);
                    }
                    // Every entry is loaded in order, so referenced assemblies are already in the
                    // domain when the last one loads. Only the last assembly is kept in
                    // translatorAssembly and used for CreateInstance. For example, "a.dll;b.dll"
                    // loads a.dll, then b.dll, and creates the type from b.dll.
                    translatorAssembly = Assembly.LoadFrom(assemblyRaw);
                }
            }
            catch (SecurityException secEx)
            {
                // assemblyRaw still holds the entry whose load failed, so the message names the
                // exact file in the chain.
                string msg = "RaltaRix .Net Broker cannot run correctly." + Environment.NewLine +
                             "The 'File IO - Read, Path Disc.' permissions for " + assemblyRaw + " " +
                             string.Format("must be given to the Internet Zone that the hosted .NET control is run in.{0} {1}", 
                                           Environment.NewLine, 
                                           secEx);
                ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Verbose, msg);
                return null;
            }
            catch (System.IO.FileNotFoundException fnfEx)
            {
                // LoadFrom throws this when an entry in the chain does not exist. The translator
                // is skipped, and the caller may try its next candidate.
                ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Verbose, string.Format("Translator {0} was not created due to assembly {1} not found, {2}",
                                                                   translatorClassName,
                                                                   assemblyRaw,
                                                                   fnfEx));
                return null;
            }
            ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Warn, LOGHEAD + ": Loading translator for " + translatorClassName + " into domain " + AppDomain.CurrentDomain.FriendlyName);
            // The class name must match exactly because ignoreCase is false. CreateInstance
            // returns null when that type is not in the assembly, and the explicit cast throws if
            // the type exists but is not a CVirtualTranslator.
            newTrans = (CVirtualTranslator)(translatorAssembly.CreateInstance(translatorClassName,
                                                                              false,
                                                                              BindingFlags.CreateInstance,
                                                                              null,
                                                                              new object[] { mVirtualBroker, mInvokeManagementService },
                                                                              null,
                                                                              null));

            if (newTrans == null)
            {
                ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Verbose, "Translator " + translatorClassName + " was not created");
                return null;
            }
            // The instance is stamped with the configured name, so TranslatorExists and the
            // WinForms check in AddTranslator compare against the same string used in the
            // candidate list.
            newTrans.ClassName = translatorClassName;

            return newTrans;
        }

        private bool TranslatorExists(string translatorClassName)
        {
            // This is a linear scan by exact, case-sensitive class name; the DLL and target
            // assembly play no part.
            return mVirtualTranslators.Any((translator => translator.ClassName.Equals(translatorClassName)));
        }

        /// <summary>
        /// Get translator configurations from config file.  Config file values will override AVAILABLE translator configurations
        /// </summary>
        private List<DotNetTranslator> GetConfiguredTranslators()
        {
            List<DotNetTranslator> configTranslators = null;
            List<DotNetTranslator> goodTranslators = null; //Translators that can be loaded

            // goodTranslators is the mSupportedTranslators field itself, not a copy.
            goodTranslators = InitializeSupportedTranslators(); 

            // An absent or unreadable config gives an empty list, which leaves the built-in
            // candidates unchanged.
            configTranslators = DotNetBrokerConfig.GetTranslators(mIniPath, mBrokerConfigFileName);


            //Handle the mapping for the overrides
            foreach (DotNetTranslator newTrans in configTranslators)
            {
                try
                {
                    // FirstOrDefault picks only the first built-in entry with the same
                    // TargetAssembly and Version. A config entry with TargetAssembly
                    // "Syncfusion.*" and no Version therefore rewrites the v20 Syncfusion entry
                    // and leaves the v40, v80 and v100 entries as they are.
                    DotNetTranslator defaultTranslator = goodTranslators.FirstOrDefault(defaultTrans => defaultTrans.IsEqual(newTrans));

                    if (defaultTranslator == null)
                    {
                        // Unmatched config entries go to the end, so every built-in candidate for
                        // the same assembly is tried before them.
                        goodTranslators.Add(newTrans);
                    }
                    else
                    {
                        // Only the class name and DLL are overridden; the built-in TargetAssembly
                        // and Version stay. When two config entries equal the same built-in entry,
                        // the later one wins.
                        defaultTranslator.TranslatorClassName = newTrans.TranslatorClassName;
                        defaultTranslator.TranslatorDll = newTrans.TranslatorDll;
                    }

                }
                catch (Exception exc)
                {
                    ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Verbose, exc.ToString());
                }
            }
            return goodTranslators;
        }

        /// <summary>
        /// Method to set up all the available translators.  
        /// </summary>
        private List<DotNetTranslator> InitializeSupportedTranslators()
        {
            try
            {
                //Wndows Forms is in FrameWork86 assemblies in DotNet v2.0, so it acts like a 3.5
                mSupportedTranslators.Add(CreateDotNetTranslator("System.Windows.Forms",
                                                                 "RaltaRix.Translators.DotNet.WindowsForms.WinFormsTranslator",
                                                                 "RaltaRix.Translators.DotNet.v20.WindowsForms.dll", "2.0.0.0"
                                                                  ));
                mSupportedTranslators.Add(CreateDotNetTranslator("PresentationFramework",
                                                                 "RaltaRix.Translators.DotNet.WPF.WPFTranslator",
                                                                 "RaltaRix.Translators.DotNet.v20.WPF.dll", "3.0.0.0"
                                                                  ));
                //DevNet 4.0
                mSupportedTranslators.Add(CreateDotNetTranslator("System.Windows.Forms",
                                                                 "RaltaRix.Translators.DotNet.WindowsForms.WinFormsTranslator",
                                                                 "RaltaRix.Translators.DotNet.v40.WindowsForms.dll", "4.0.0.0"
                                                                  ));
                mSupportedTranslators.Add(CreateDotNetTranslator("PresentationFramework",
                                                                 "RaltaRix.Translators.DotNet.WPF.WPFTranslator",
                                                                 "RaltaRix.Translators.DotNet.v40.WPF.dll", "4.0.0.0"
                                                                  ));
                //DevNet 8.0
                mSupportedTranslators.Add(CreateDotNetTranslator("System.Windows.Forms",
                                                                 "RaltaRix.Translators.DotNet.WindowsForms.WinFormsTranslator",
                                                                 "RaltaRix.Translators.DotNet.v80.WindowsForms.dll", "8.0.0.0"
                                                                  ));
                mSupportedTranslators.Add(CreateDotNetTranslator("PresentationFramework",
                                                                 "RaltaRix.Translators.DotNet.WPF.WPFTranslator",
                                                                 "RaltaRix.Translators.DotNet.v80.WPF.dll", "8.0.0.0"
                                                                  ));
                //DevNet 10.0
                mSupportedTranslators.Add(CreateDotNetTranslator(@"System.Windows.Forms",
                                                                 @"RaltaRix.Translators.DotNet.WindowsForms.WinFormsTranslator",
                                                                 @"RaltaRix.Translators.DotNet.v100.WindowsForms.dll", "10.0.0.0"
                                                                  ));
                mSupportedTranslators.Add(CreateDotNetTranslator(@"PresentationFramework",
                                                                 @"RaltaRix.Translators.DotNet.WPF.WPFTranslator",
                                                                 @"RaltaRix.Translators.DotNet.v100.WPF.dll", "10.0.0.0"
                                                                  ));


                // DevComponents
                mSupportedTranslators.Add(CreateDotNetTranslator("DevComponents.DotNetBar2",
                                                                 "RaltaRix.Translators.DotNet.DevComponents.DevComponentsTranslator",
                                                                 "RaltaRix.Translators.DotNet.v40.DevComponents.dll", ""));

                // Entries from here on have no version, so they match any assembly version. All
                // three DevComponents entries therefore match DotNetBar2: the v40 one is tried
                // first, and the others only if loading it returns null.
                mSupportedTranslators.Add(CreateDotNetTranslator("DevComponents.DotNetBar2",
                                                                 "RaltaRix.Translators.DotNet.DevComponents.DevComponentsTranslator",
                                                                 "RaltaRix.Translators.DotNet.v80.DevComponents.dll", ""));

                mSupportedTranslators.Add(CreateDotNetTranslator("DevComponents.DotNetBar2", 
                                                                 "RaltaRix.Translators.DotNet.DevComponents.DevComponentsTranslator",
                                                                 "RaltaRix.Translators.DotNet.v100.DevComponents.dll", ""));


                // DevExpress
                
                mSupportedTranslators.Add(CreateDotNetTranslator("DevExpress.Data3",
                                                                 "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                                 "RaltaRix.Translators.DotNet.v20.DevExpress.dll", ""));

                // The pattern becomes ^DevExpress\.Data\.v.*$ and matches versioned names such as
                // DevExpress.Data.v15.1, whereas the entry above matches only the exact name
                // DevExpress.Data3.
                mSupportedTranslators.Add(CreateDotNetTranslator("DevExpress.Data.v*",
                                                                 "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                                 "RaltaRix.Translators.DotNet.v20.DevExpress.dll", ""));


                mSupportedTranslators.Add(CreateDotNetTranslator("DevExpress.XtraGrid.v*",
                                                                 "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                                 "RaltaRix.Translators.DotNet.v40.DevExpress.dll", ""));
                                
                mSupportedTranslators.Add(CreateDotNetTranslator("DevExpress.XtraEditors.v*",
                                                                 "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                                 "RaltaRix.Translators.DotNet.v40.DevExpress.dll", ""));
                
                mSupportedTranslators.Add(CreateDotNetTranslator("DevExpress.XtraNavBar.v*",
                                                                 "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                                 "RaltaRix.Translators.DotNet.v40.DevExpress.dll", ""));
                
                mSupportedTranslators.Add(CreateDotNetTranslator("DevExpress.XtraTab.v*",
                                                                 "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                                 "RaltaRix.Translators.DotNet.v40.DevExpress.dll", ""));



                // These repeat the v40 DevExpress patterns for the v80 DLL. For the same assembly
                // name, the v40 entries above are tried first.
                mSupportedTranslators.Add(CreateDotNetTranslator("DevExpress.XtraGrid.v*",
                                                                 "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                                 "RaltaRix.Translators.DotNet.v80.DevExpress.dll", ""));

                mSupportedTranslators.Add(CreateDotNetTranslator("DevExpress.XtraEditors.v*",
                                                                 "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                                 "RaltaRix.Translators.DotNet.v80.DevExpress.dll", ""));
                
                mSupportedTranslators.Add(CreateDotNetTranslator("DevExpress.XtraNavBar.v*",
                                                                 "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                                 "RaltaRix.Translators.DotNet.v80.DevExpress.dll", ""));


                // XtraBars has no v40 entry, so a DevExpress.XtraBars assembly tries the v80 DLL
                // first and the v100 DLL after it.
                mSupportedTranslators.Add(CreateDotNetTranslator("DevExpress.XtraBars.v*",
                                                                 "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                                 "RaltaRix.Translators.DotNet.v80.DevExpress.dll", ""));


                mSupportedTranslators.Add(CreateDotNetTranslator("DevExpress.XtraGrid.v*",
                                                                 "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                                 "RaltaRix.Translators.DotNet.v100.DevExpress.dll", ""));


                mSupportedTranslators.Add(CreateDotNetTranslator("DevExpress.XtraEditors.v*",
                                                                 "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                                 "RaltaRix.Translators.DotNet.v100.DevExpress.dll", ""));

                
                mSupportedTranslators.Add(CreateDotNetTranslator("DevExpress.XtraNavBar.v*",
                                                                 "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                                 "RaltaRix.Translators.DotNet.v100.DevExpress.dll", ""));


                mSupportedTranslators.Add(CreateDotNetTranslator("DevExpress.XtraBars.v*",
                                                                 "RaltaRix.Translators.DotNet.DevExpress.DevExpressTranslator",
                                                                 "RaltaRix.Translators.DotNet.v100.DevExpress.dll", ""));


                //RaldaLin
                mSupportedTranslators.Add(CreateDotNetTranslator("Fmr.Iaw.Interactivity.Wpf",
                                                                 "RaltaRix.Translators.DotNet.WPF.RaldaLin.RaldaLinTranslator",
                                                                 "RaltaRix.Translators.DotNet.v40.WPF.RaldaLin.dll", ""));

                // Infragistics
                mSupportedTranslators.Add(CreateDotNetTranslator("Infragistics2.Win.v11.1",
                                                                 "RaltaRix.Translators.DotNet.Infragistics.InfragisticsTranslator",
                                                                 "RaltaRix.Translators.DotNet.v40.Infragistics.dll", ""));

                // The exact v11.1 entry comes before this pattern, so Infragistics2.Win.v11.1
                // tries the v40 DLL before the v20 one, while other Infragistics2.Win versions
                // reach only the v20 DLL.
                mSupportedTranslators.Add(CreateDotNetTranslator("Infragistics2.Win.v*",
                                                                 "RaltaRix.Translators.DotNet.Infragistics.InfragisticsTranslator",
                                                                 "RaltaRix.Translators.DotNet.v20.Infragistics.dll", ""));

                // The escaped pattern is ^Infragistics\.Win\.UltraWinToolbars\.v5\..*$, so it
                // needs a "v5." suffix. The bare name on the next entry is matched separately and
                // tries the v40 DLL.
                mSupportedTranslators.Add(CreateDotNetTranslator("Infragistics.Win.UltraWinToolbars.v5.*",
                                                                 "RaltaRix.Translators.DotNet.Infragistics.InfragisticsTranslator",
                                                                 "RaltaRix.Translators.DotNet.v20.Infragistics.dll", ""));

                mSupportedTranslators.Add(CreateDotNetTranslator("Infragistics.Win.UltraWinToolbars",
                                                                 "RaltaRix.Translators.DotNet.Infragistics.InfragisticsTranslator",
                                                                 "RaltaRix.Translators.DotNet.v40.Infragistics.dll", ""));



                // Binaries all compiled against Devnet 40
                mSupportedTranslators.Add(CreateDotNetTranslator("Infragistics4.Win.v*",
                                                                 "RaltaRix.Translators.DotNet.Infragistics.InfragisticsTranslator",
                                                                 "RaltaRix.Translators.DotNet.v40.Infragistics.dll", ""));
                
                // The same pattern is listed for three DLLs, so v40 is tried first, then v80, then
                // v100.
                mSupportedTranslators.Add(CreateDotNetTranslator("Infragistics4.Win.v*",
                                                                 "RaltaRix.Translators.DotNet.Infragistics.InfragisticsTranslator",
                                                                 "RaltaRix.Translators.DotNet.v80.Infragistics.dll", ""));

                mSupportedTranslators.Add(CreateDotNetTranslator("Infragistics4.Win.v*",
                                                                 "RaltaRix.Translators.DotNet.Infragistics.InfragisticsTranslator",
                                                                 "RaltaRix.Translators.DotNet.v100.Infragistics.dll", ""));


                //Wpf Infragistics
                mSupportedTranslators.Add(CreateDotNetTranslator("Infragistics3.Wpf.*",
                                                                 "RaltaRix.Translators.DotNet.WPF.Infragistics.InfragisticsTranslator",
                                                                 "RaltaRix.Translators.DotNet.v40.WPF.Infragistics.dll", ""));

                mSupportedTranslators.Add(CreateDotNetTranslator("InfragisticsWPF2.*",
                                                                 "RaltaRix.Translators.DotNet.WPF.Infragistics.InfragisticsTranslator",
                                                                 "RaltaRix.Translators.DotNet.v20.WPF.Infragistics.dll", ""));

                mSupportedTranslators.Add(CreateDotNetTranslator("InfragisticsWPF4.*",
                                                                 "RaltaRix.Translators.DotNet.WPF.Infragistics.InfragisticsTranslator",
                                                                 "RaltaRix.Translators.DotNet.v40.WPF.Infragistics.dll", ""));

                // InfragisticsWPF.* requires a dot right after InfragisticsWPF, so names beginning
                // InfragisticsWPF4. are matched by the entry above and not here.
                mSupportedTranslators.Add(CreateDotNetTranslator("InfragisticsWPF.*",
                                                                 "RaltaRix.Translators.DotNet.WPF.Infragistics.InfragisticsTranslator",
                                                                 "RaltaRix.Translators.DotNet.v80.WPF.Infragistics.dll", ""));

                mSupportedTranslators.Add(CreateDotNetTranslator("InfragisticsWPF.*",
                                                                 "RaltaRix.Translators.DotNet.WPF.Infragistics.InfragisticsTranslator",
                                                                 "RaltaRix.Translators.DotNet.v100.WPF.Infragistics.dll", ""));


                //Syncfusion
                // All of these binaries are compiled against DevNet 40, the translator compilation version doesn't matter too much here
                mSupportedTranslators.Add(CreateDotNetTranslator("Syncfusion.*",
                                                                 "RaltaRix.Translators.DotNet.Syncfusion.SyncfusionTranslator",
                                                                 "RaltaRix.Translators.DotNet.v20.Syncfusion.dll", ""));

                mSupportedTranslators.Add(CreateDotNetTranslator("Syncfusion.*",
                                                                 "RaltaRix.Translators.DotNet.Syncfusion.SyncfusionTranslator",
                                                                 "RaltaRix.Translators.DotNet.v40.Syncfusion.dll", ""));

                mSupportedTranslators.Add(CreateDotNetTranslator("Syncfusion.*",
                                                                 "RaltaRix.Translators.DotNet.Syncfusion.SyncfusionTranslator",
                                                                 "RaltaRix.Translators.DotNet.v80.Syncfusion.dll", ""));

                mSupportedTranslators.Add(CreateDotNetTranslator("Syncfusion.*",
                                                                 "RaltaRix.Translators.DotNet.Syncfusion.SyncfusionTranslator",
                                                                 "RaltaRix.Translators.DotNet.v100.Syncfusion.dll", ""));


                //Xceed
                //All of these binaries are compiled against DevNet 40, the translator compilation version doesn't matter too much here
                mSupportedTranslators.Add(CreateDotNetTranslator("Xceed.Wpf.*",
                                                                 "RaltaRix.Translators.DotNet.WPF.Xceed.XceedTranslator",
                                                                 "RaltaRix.Translators.DotNet.v20.WPF.Xceed.dll", ""));

                mSupportedTranslators.Add(CreateDotNetTranslator("Xceed.Wpf.*",
                                                                 "RaltaRix.Translators.DotNet.WPF.Xceed.XceedTranslator",
                                                                 "RaltaRix.Translators.DotNet.v40.WPF.Xceed.dll", ""));

                mSupportedTranslators.Add(CreateDotNetTranslator("Xceed.Wpf.*",
                                                                 "RaltaRix.Translators.DotNet.WPF.Xceed.XceedTranslator",
                                                                 "RaltaRix.Translators.DotNet.v80.WPF.Xceed.dll", ""));

                mSupportedTranslators.Add(CreateDotNetTranslator("Xceed.Wpf.*",
                                                                 "RaltaRix.Translators.DotNet.WPF.Xceed.XceedTranslator",
                                                                 "RaltaRix.Translators.DotNet.v100.WPF.Xceed.dll", ""));

            }
            catch (Exception ex)
            {
                // A failure part-way keeps the entries added so far, and the list is returned
                // either way.
                ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Verbose, ex.ToString());
            }

            return mSupportedTranslators;
        }

        /// <summary>
        /// This helper simplifies initialization of the default Translators.
        /// </summary>
        private DotNetTranslator CreateDotNetTranslator(string targetAssembly,
                                              string className,
                                              string dll, 
                                              string version = "")
        {
        
            // Only the four core fields are set, so MinVersion, MaxVersion and DotNetVersion stay
            // null. An empty version makes IsMatch ignore the assembly version.
            DotNetTranslator newDotNetTrans = new DotNetTranslator();
            newDotNetTrans.TargetAssembly = targetAssembly;
            newDotNetTrans.TranslatorClassName = className;
            newDotNetTrans.TranslatorDll = dll;
            newDotNetTrans.Version = version;
            return newDotNetTrans;

        }

        /// <summary>
        /// Walks mVirtualTranslators from the last index down and returns true at the first
        /// translator that supports the object. Any WinForms translator at index 0 is therefore
        /// asked last. The result is false when nothing has been loaded.
        /// </summary>
        public bool Supports(object o)
        {
            for (int i = mVirtualTranslators.Count - 1; i >= 0; i--)
            {
                CVirtualTranslator virtualTranslator = (CVirtualTranslator)mVirtualTranslators[i];
                if (virtualTranslator.Supports(o))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Uses the same newest-first order as Supports. It returns the first non-null control
        /// translator, or null when no loaded translator handles the object or none has been loaded
        /// yet.
        /// </summary>
        public CVirtualControlTranslator GetTranslator(object o)
        {
            for (int i = mVirtualTranslators.Count - 1; i >= 0; i--)
            {
                CVirtualTranslator virtualTranslator = (CVirtualTranslator)mVirtualTranslators[i];
                CVirtualControlTranslator virtualControlTranslator = virtualTranslator.GetTranslator(o);
                if (virtualControlTranslator != null)
                    return virtualControlTranslator;
            }

            return null;
        }

        #endregion Private Functions
    } // TranslatorManager
}
