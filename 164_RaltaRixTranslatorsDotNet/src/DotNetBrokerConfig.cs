/*
 * Reads the broker's XML config into a list of DotNetTranslator entries, which TranslatorManager
 * then merges over its built-in defaults. The file is found through RpcInterop.GetFileLocationTFM,
 * with the given directory as a fallback. Every failure path (no file, unreadable XML, invalid
 * entries) returns a list that may be empty, never an exception.
 */
using System;

using System.Collections.Generic;

using System.Xml;
using System.IO;
using System.Windows.Forms;

using Torrovio.Interop;
using  RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet
{
    public sealed class DotNetBrokerConfig
    {
        #region Static Methods
        public static List<DotNetTranslator> GetTranslators(string path, string config)
        {
            string LOGHEAD = "DotNetBrokerConfig.GetTranslators";

            // Create the translators list
            List<DotNetTranslator> displayTranslators = new List<DotNetTranslator>(20); // 20 reasonable size, but should be generalized and configurable

            // A null or empty result from the resolver triggers the fallback below. A non-empty
            // result is used as is, with no existence check, so a missing file at that location
            // shows up as a Load exception caught further down.
            string fileLoc = RpcInterop.GetFileLocationTFM(config, "net35"); //file resolution automatically goes to path
            if (String.IsNullOrEmpty(fileLoc))
            {
                fileLoc = System.IO.Path.Combine(path, config);// use alternate path.  Keeping this logic for 8.0 compatibility
                ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Warn, LOGHEAD + ": File resolution did not find " + config + ".  Trying " + fileLoc);
                // Load/parse the configuration
                if (!File.Exists(fileLoc))
                {
                    ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Verbose, LOGHEAD + ": Config file not found");
                    // The empty list is returned instead of null, so callers can iterate the
                    // result without a null check.
                    return displayTranslators;
                }
            }
            
            ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Warn, LOGHEAD + ": Found config file at " + fileLoc);

            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver set, the parser does not fetch external DTDs or entities that
                // the file references.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(fileLoc);

                // The expected shape is a DotNetBrokerConfig root holding a DotNetTranslators
                // element, whose DotNetTranslator children carry the attributes read by
                // DotNetTranslator.Initialize. A file without this path yields an empty list.
                XmlNode rootNode = xmlDoc.SelectSingleNode("/DotNetBrokerConfig/DotNetTranslators");
                if (rootNode != null)
                {
                    XmlNodeList translatorNodes = rootNode.SelectNodes("DotNetTranslator");
                    if (translatorNodes != null)
                    {
                        foreach (XmlNode translatorNode in translatorNodes)
                        {
                            DotNetTranslator dotNetTrans = new DotNetTranslator();

                            // Entries that lack a non-blank TargetAssembly, TranslatorClassName or
                            // TranslatorDll fail Initialize and are dropped without adding
                            // anything.
                            if (dotNetTrans.Initialize(translatorNode))
                            {
                                displayTranslators.Add(dotNetTrans);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Verbose, LOGHEAD + ": Unable to load or parse config file " + fileLoc);
                ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Verbose, ex.ToString());
            }

            return displayTranslators;
        }

		#endregion Static Methods

    }
}
