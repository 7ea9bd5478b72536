/*
 * Reads translator definitions from an XML configuration file and decides which loaded assemblies
 * each definition applies to. GetTranslators finds the file, walks the DotNetTranslator elements
 * under /DotNetBrokerConfig/DotNetTranslators and keeps one DotNetTranslator for each element
 * whose Initialize succeeds. Each DotNetTranslator holds its element's attributes as strings.
 * IsMatch tests a runtime assembly against the name pattern and an optional exact version, and
 * IsEqual compares two definitions by target assembly and version. Failures are reported through
 * ScoutInterop.Trace rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

using Torrovio.Interop;

namespace Torrovio.Brokers.Platform.DotNet
{
    public sealed class DotNetTranslator
    {
        #region Fields

        private string mTargetAssembly;
        private string mTranslatorClassName;
        private string mTranslatorDll;
        private string mDotNetVersion;
        private string mMinVersion;
        private string mMaxVersion;
        private string mVersion;

        #endregion

        #region Public Constructors

        public DotNetTranslator()
        {
            // Version starts as an empty string rather than null, so the empty checks in IsMatch
            // and IsEqual treat a new translator as having no version.
            mVersion = string.Empty;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Returns false at the first required attribute (TargetAssembly, TranslatorClassName,
        /// TranslatorDll) that is missing, empty or only whitespace. The optional attributes are
        /// read only after all three pass, and each becomes an empty string when absent.
        /// </summary>
        public bool Initialize(XmlNode translatorNode)
        {
            if (translatorNode == null)
            {
                ScoutInterop.Trace(Torrovio.Interop.TraceSource.Windows, Torrovio.Interop.TraceLevel.Error,
                                   string.Format("DotNetTranslator.Initialize: Null translator XML node argument provided"));
                return false;
            }

            if (!GetRequiredAttribute(translatorNode, "TargetAssembly", out mTargetAssembly))
            {
                return false;
            }
            if (!GetRequiredAttribute(translatorNode, "TranslatorClassName", out mTranslatorClassName))
            {
                return false;
            }
            if (!GetRequiredAttribute(translatorNode, "TranslatorDll", out mTranslatorDll))
            {
                return false;
            }

            mMinVersion = GetOptionalAttribute(translatorNode, "MinVersion");
            mMaxVersion = GetOptionalAttribute(translatorNode, "MaxVersion");
            mVersion = GetOptionalAttribute(translatorNode, "Version");
            mDotNetVersion = GetOptionalAttribute(translatorNode, "DotNetVersion");
            return true;
        }

        /// <summary>
        /// Target assemblies are compared case-sensitively with String.Compare. Versions are
        /// compared ordinally, with null and empty treated as the same: a null Version equals "",
        /// but "1.0" does not equal "". The argument must not be null.
        /// </summary>
        public bool IsEqual(DotNetTranslator dotNetTranslator)
        {
            if (String.Compare(mTargetAssembly, dotNetTranslator.TargetAssembly) != 0)
            {
                return false;
            }

            if (string.IsNullOrEmpty(Version))
                return string.IsNullOrEmpty(dotNetTranslator.Version);

            return string.Equals(Version, dotNetTranslator.Version);
        }
        #endregion

        #region Properties

        public string TargetAssembly
        {
            get { return mTargetAssembly; }
            set { mTargetAssembly = value; }
        }

        public string TranslatorClassName
        {
            get { return mTranslatorClassName; }
            set { mTranslatorClassName = value; }
        }

        public string TranslatorDll
        {
            get { return mTranslatorDll; }
            set { mTranslatorDll = value; }
        }

        public string MinVersion
        {
            get { return mMinVersion; }
            set { mMinVersion = value; }
        }

        public string MaxVersion
        {
            get { return mMaxVersion; }
            set { mMaxVersion = value; }
        }

        public string Version
        {
            get { return mVersion; }
            set { mVersion = value; }
        }

        public string DotNetVersion
        {
            get { return mDotNetVersion;}
            set { mDotNetVersion = value; }
        }

        public bool IsMatch(System.Reflection.Assembly targetAssembly)
        {
            var name = targetAssembly.GetName();
            
            // A non-empty Version must equal the assembly version exactly, including its number of
            // parts: "1.2" parses with build and revision unset, so it does not equal an assembly
            // version of 1.2.0.0. A string that does not parse makes the Version constructor
            // throw.
            if (Version != string.Empty)
            {
                Version version = new Version(Version);
                if (!name.Version.Equals(version))
                    return false;
            }

            // The exact, case-sensitive name comparison is tried first, and the wildcard regex is
            // built only when it fails.
            var targetAssemblyName = name.Name;
            // 1. check that target name is same as file name.
            if (!targetAssemblyName.Equals(TargetAssembly))
            {
                // 2. if not check that replacing "*" to ".*" leads to a matching regex
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(
                    "^" + System.Text.RegularExpressions.Regex.Escape(TargetAssembly).Replace("\\*", ".*") + "$");
                // Only "*" is translated to ".*". Other characters match literally, and the
                // pattern must match the whole name. For example, "Grid*" matches "Grid.Controls"
                // but not "MyGrid.Controls".
                return regex.IsMatch(targetAssemblyName);
            }
            return true;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Sets value to the attribute's text, or to null when the attribute is absent, and accepts
        /// it only if it holds a non-whitespace character. On failure it traces an error that names
        /// the attribute.
        /// </summary>
        private bool GetRequiredAttribute(XmlNode translatorNode, string name, out string value)
        {
            value = string.Empty;

            if (translatorNode != null && translatorNode.Attributes != null)
            {
                value = translatorNode.Attributes.GetNamedItem(name)?.Value;
                if (!string.IsNullOrEmpty(value) && value.Trim() != string.Empty)
                {
                    return true;
                }
            }
            ScoutInterop.Trace(Torrovio.Interop.TraceSource.Windows, Torrovio.Interop.TraceLevel.Error,
                   string.Format("DotNetTranslator.GetRequiredAttribute: Required DotNetTranslator attribute {0} does not contain a value", name));

            return false;
        }

        /// <summary>
        /// Returns the attribute's text, or an empty string when the attribute has no value. When
        /// the attribute is absent it returns an empty string and writes a verbose trace, so
        /// callers never receive null.
        /// </summary>
        private string GetOptionalAttribute(XmlNode translatorNode, string name)
        {
            if (translatorNode != null && translatorNode.Attributes != null)
            {
                var xmlNode = translatorNode.Attributes.GetNamedItem(name);
                if (xmlNode != null)
                {
                    return xmlNode
                .Value ?? String.Empty;
                }
            }

            ScoutInterop.Trace(Torrovio.Interop.TraceSource.Windows, Torrovio.Interop.TraceLevel.Verbose,
           string.Format("DotNetTranslator.GetOptionalAttribute: Optional DotNetTranslator attribute {0} does not contain a value", name));

            return string.Empty;
        }
        #endregion
    }

    public sealed class DotNetBrokerConfig
    {
        #region Public Class Methods
        /// <summary>
        /// Returns an empty list when the file cannot be found. After a load or parse exception it
        /// returns whatever translators were collected before it. Elements that fail Initialize are
        /// skipped, so the list can be shorter than the number of elements.
        /// </summary>
        public static List<DotNetTranslator> GetTranslators(String path, String config)
        {
            String MethodName = "DotNetBrokerConfig.GetTranslators";

            List<DotNetTranslator> dotNetTranslators = new List<DotNetTranslator>(20);
            // The config name is first resolved for the net10.0-windows target framework. Only
            // when that yields nothing is it looked for as a plain file under path.
            String cfgFileNameLocation = RpcInterop.GetFileLocationTFM(config, "net10.0-windows");
            if (String.IsNullOrEmpty(cfgFileNameLocation))
            {
                cfgFileNameLocation = Path.Combine(path, config);

                ScoutInterop.Trace(TraceSource.Windows, TraceLevel.Warning,
                                   $"{MethodName}: File resolution did not find {config}.  Trying {cfgFileNameLocation}");

                if (!File.Exists(cfgFileNameLocation))
                {
                    ScoutInterop.Trace(TraceSource.Windows, TraceLevel.Error,
                                       $"{MethodName}: Config file not found");
                    return dotNetTranslators;
                }
            }

            ScoutInterop.Trace(TraceSource.Windows, TraceLevel.Warning,
                               $"{MethodName}: Found config file at " + cfgFileNameLocation);
            try
            {
                XmlDocument doc = new XmlDocument();
                // XmlDocument.Load throws on an unreadable or malformed file, and the catch below
                // logs that exception instead of letting it escape.
                doc.Load(cfgFileNameLocation);

                // The root element must be DotNetBrokerConfig with a DotNetTranslators child. Any
                // other layout yields an empty list without an error trace.
                XmlNode xmlNode = doc.SelectSingleNode("/DotNetBrokerConfig/DotNetTranslators");
                if (xmlNode != null)
                {
                    XmlNodeList nodeList = xmlNode.SelectNodes("DotNetTranslator");
                    if (nodeList != null)
                    {
                        foreach (XmlNode translatorNode in nodeList)
                        {
                            DotNetTranslator dotNetTranslator = new DotNetTranslator();
                            if (dotNetTranslator.Initialize(translatorNode))
                            {
                                dotNetTranslators.Add(dotNetTranslator);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ScoutInterop.Trace(TraceSource.Windows, TraceLevel.Error,
                   $"{MethodName}: Unable to load or parse config file " + cfgFileNameLocation);

                ScoutInterop.Trace(TraceSource.Windows, TraceLevel.Error, ex.ToString());
            }
            return dotNetTranslators;
        }
        #endregion
    }
}
