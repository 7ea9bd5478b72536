/*
 * Holds one mapping from a target assembly to the translator class and DLL that handle it. The
 * target is named exactly or by a '*' pattern and can be pinned to one exact version. Entries come
 * either from an XML element through Initialize or from the property setters. TranslatorManager
 * uses IsMatch to test loaded assemblies against an entry, and IsEqual to find which built-in
 * entry a configured one overrides.
 */
using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;
using System.Security;


using Torrovio.Interop;

using Torrovio.Remoting;
using RaltaRix.Translators.DotNet.Virtual; 


namespace RaltaRix.Translators.DotNet
{
    /// <summary>
    /// Summary description for DotNetTranslator.
    /// </summary>
    /// 
    public sealed class DotNetTranslator
    {
        #region Member Variables

        private string mTargetAssembly;
        private string mTranslatorClassName;
        private string mTranslatorDll;
        private string mDotNetVersion;
        private string mMinVersion;
        private string mMaxVersion;
        /// <summary>
        /// The constructor sets this to empty, so entries built without a version skip the version
        /// check in IsMatch. The other fields stay null until Initialize or a setter assigns them.
        /// </summary>
        private string mVersion;
        #endregion Member Variables

        #region Constructors

        public DotNetTranslator()
        {
            mVersion = string.Empty;
        }


        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Reads the three required attributes in order and stops at the first one that is missing
        /// or blank. It then returns false and leaves the later fields unassigned. The four
        /// optional attributes become empty strings when absent.
        /// </summary>
        public bool Initialize(XmlNode translatorNode)
        {
            if (translatorNode == null)
            {
                ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Verbose, "DotNetTranslator.Initialize: Null translator XML node argument provided");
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
        /// Two entries are equal when TargetAssembly compares equal (case-sensitive) and their
        /// versions agree, with null and empty versions treated alike. For example, a configured
        /// entry with no Version attribute equals a built-in entry whose Version is "".
        /// </summary>
        public bool IsEqual(DotNetTranslator dotNetTranslator)
        {
            if (string.Compare(mTargetAssembly, dotNetTranslator.TargetAssembly) != 0)
                return false;

            if (string.IsNullOrEmpty(Version))
                return string.IsNullOrEmpty(dotNetTranslator.Version);

            return string.Equals(Version, dotNetTranslator.Version);
        }

        #endregion Public Methods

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
            get { return mDotNetVersion; }
            set { mDotNetVersion = value; }
        }

        public bool IsMatch(Assembly targetAssembly)
        {
            AssemblyName assemblyName = targetAssembly.GetName();

            if (Version != string.Empty)
            {
                Version appAssemblyVersion = new Version(Version);
                if(!(assemblyName.Version.Equals(appAssemblyVersion)))
                {
                    return false;
                }

            }
            string assemblyNameString = assemblyName.Name;
            if (!assemblyNameString.Equals(TargetAssembly))
            {
                //Try a regex match
                //typical names: DevXpress.XtraGrid.v15.1, Infragistics2.Win.v11.1
                Regex assemblyNameRegex = new Regex("^" + Regex.Escape(TargetAssembly).Replace("\\*",".*") + "$");
                return assemblyNameRegex.IsMatch(assemblyNameString);
            }

            return true;

        }
      
        #endregion Properties

        #region Private Methods

        private bool GetRequiredAttribute(XmlNode translatorNode, string name, out string value)
        {
            value = string.Empty;

            if (translatorNode != null && translatorNode.Attributes != null)
            {
                XmlNode attribNode = translatorNode.Attributes.GetNamedItem(name);
                value = attribNode != null ? attribNode.Value : string.Empty;

                // A whitespace-only value counts as missing, yet the out value still holds that
                // whitespace text when false is returned.
                if (!string.IsNullOrEmpty(value) && value.Trim() != string.Empty)
                {
                    return true;
                }
            }
            ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Verbose, string.Format("DotNetTranslator.GetRequiredAttribute: Required DotNetTranslator attribute {0} does not contain a value", name));
            return false;
        }

        private string GetOptionalAttribute(XmlNode translatorNode, string name)
        {
            if ((translatorNode != null) && (translatorNode.Attributes != null))
            {
                XmlNode attribNode = translatorNode.Attributes.GetNamedItem(name);
                if (attribNode != null)
                {
                    // A present attribute is returned even when its value is empty; only an absent
                    // attribute reaches the Info trace below.
                    return attribNode.Value ?? string.Empty;
                }
            }
            ScoutInterop.Trace(TraceSource.InternalParagon, TraceLevel.Info, string.Format("DotNetTranslator.GetOptionalAttribute: Optional DotNetTranslator attribute {0} does not contain a value", name));
            return string.Empty;
        }

        #endregion Private Methods
    }
}
