/*
 * Holds the description of one translator read from a plug-in contract file. It records the
 * factory type name, the translator name, the file containing the factory, the native type it
 * handles and the extra files it deploys. The XPath constructor reads the type, name and file
 * attributes and the DeployedFiles/File children from the current element, then assigns the native
 * type from its argument. On that path any nativeType attribute in the XML is therefore not used.
 * The parameterless constructor leaves every value null for callers that fill the properties
 * themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;
using System.IO;
using System.Xml.Schema;
using Torrovio.Exceptions;
using Torrovio.Shared;
using System.ComponentModel;

namespace RaltaRix.Adapters
{
    /// <summary>
    /// Stores translator information contained an adapter plug-in contract file.
    /// </summary>
    public class TranslatorData : ITranslatorData
    {
        private string mName;
        private string mFile;
        private string mType;
        private string mNativeType;
        private IList<string> mDeployedFiles;

        #region Constructors
        /// <summary>
        /// Creates an instance of <see cref="TranslatorData"/>.
        /// </summary>
        public TranslatorData() : base() {}
        /// <summary>
        /// Creates and deserializes an instance of <see cref="TranslatorData"/>.
        /// </summary>
        /// <param name="navigator">The navigator object positioned on the Translator element.</param>
        /// <param name="nativeType">The native type for the translator</param>
        public TranslatorData(XPathNavigator navigator, string nativeType)
        {
            // Deserialize runs first and throws BaseApplicationException at the first missing
            // attribute, so construction fails rather than yielding a partly filled object.
            Deserialize(navigator, false);
            mNativeType = nativeType;
        }
        #endregion

        #region ITranslatorData Members

        /// <summary>
        /// Gets or sets the name of the translator.
        /// </summary>
        public string Name
        {
            get { return mName; }
            set { mName = value; }
        }
        /// <summary>
        /// Gets or sets the file path of the concrete <see cref="ITranslatorFactory"/> for this translator.
        /// </summary>
        public string File
        {
            get { return mFile; }
            set { mFile = value; }
        }
        /// <summary>
        /// Gets or sets the type of the concrete <see cref="ITranslatorFactory"/> instance for this translator.
        /// </summary>
        public string Type
        {
            get { return mType; }
            set { mType = value; }
        }
        /// <summary>
        /// Gets or sets the native type for which this translator is applicable.
        /// </summary>
        public string NativeType
        {
            get { return mNativeType; }
            set { mNativeType = value; }
        }
        /// <summary>
        /// Gets the deployed files for this translator
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public IList<string> DeployedFiles
        {
            get
            {
                // Created lazily, so the getter never returns null, even for objects built by the
                // parameterless constructor or read from XML without File entries.
                if (mDeployedFiles == null) mDeployedFiles = new List<string>();
                return mDeployedFiles;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Reads the attributes in the order type, name, file, then optionally nativeType, so the
        /// exception names the first missing attribute in that order.
        /// </summary>
        private void Deserialize(XPathNavigator navigator, bool deserializeNativeType)
        {
            // Get the type attribute value
            string type = navigator.GetAttribute("type", "");
            // XPathNavigator.GetAttribute gives an empty string for a missing attribute, so this
            // test rejects missing, empty and whitespace-only values alike, while accepted values
            // are stored untrimmed.
            if (type != null && type.Trim() != "")
                mType = type;
            else
                throw new BaseApplicationException("The type attribute is null or empty.");

            // Get the name attribute value
            string name = navigator.GetAttribute("name", "");
            if (name != null && name.Trim() != "")
                mName = name;
            else
                throw new BaseApplicationException("The name attribute is null or empty.");

            // Get the file attribute value
            string file = navigator.GetAttribute("file", "");
            if (file != null && file.Trim() != "")
                mFile = file;
            else
                throw new BaseApplicationException("The file attribute is null or empty.");

            // The XPath constructor passes false, so this branch runs only for callers that ask
            // for the nativeType attribute to be read.
            if (deserializeNativeType)
            {
                // Get the nativeType attribute value
                string nativeType = navigator.GetAttribute("nativeType", "");
                if (nativeType != null && nativeType.Trim() != "")
                    mNativeType = nativeType;
                else
                    throw new BaseApplicationException("The nativeType attribute is null or empty.");
            }

            // Deserialize the deployed files child collection
            if (navigator.MoveToChild("DeployedFiles", ""))
            {
                // Moves into DeployedFiles and then into its File children; each MoveToParent
                // undoes one move, so the navigator ends on the element it started on for the
                // caller to keep using.
                if (navigator.MoveToChild("File", ""))
                {
                    List<string> list = new List<string>();
                    do
                    {
                        // Blank File elements are skipped and kept values are not trimmed; for
                        // <File>a.dll</File><File> </File> the result is ["a.dll"].
                        if (navigator.Value != null && navigator.Value.Trim() != "")
                            list.Add(navigator.Value);
                    }
                    while (navigator.MoveToNext("File", ""));
                    // With no usable entries the field stays null, and the getter later supplies
                    // an empty list.
                    if (list.Count > 0)
                        mDeployedFiles = list.ToArray();
                    navigator.MoveToParent();
                }
                navigator.MoveToParent();
            }
        }
        #endregion
    }
}
