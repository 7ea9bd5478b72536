#region Usings

using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Xml.XPath;
using System.Reflection;

using Torrovio.Core.ReflectionOnly;
using Torrovio.Exceptions;

#endregion

namespace RaltaRix.Adapters.Design
{
    #region TargetFactoryConfigurationData

    /// <summary>
    /// TargetFactoryConfigurationData contains the basic information
    /// about a target factory configuration.
    /// </summary>
    /// <remarks>
    /// <para>
    /// TargetFactoryConfigurationData corresponds to the 
    /// <see cref="TargetFactoryAttribute"/> data in XML format.
    /// </para>
    /// <para>
    /// This class is publicly usable, it is not meant to be 
    /// consumed by adapter providers.  It is intended for use
    /// by adapter manager infrastructure and tools.
    /// </para>
    /// </remarks>
    public class TargetFactoryConfigurationData : ITargetFactoryConfigurationData
    {
        #region Locals

        private readonly bool mAllowManualAssociation;
        private readonly string mFile;
        private readonly string mDescription;
        private readonly string mModule;
        private readonly string mVersion;
        private readonly string mType;
        private readonly string[] mDeployedFiles;
        private readonly TextMatchMode mModuleMatchMode;
        private readonly TextMatchMode mVersionMatchMode;
        private readonly bool mInvokeAfterAll;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor takes a factory type and generates the configuration
        /// data by accessing the TargetFactoryAttribute provided by the
        /// type.
        /// </summary>
        /// <param name="factoryType">
        /// The type that implements ITargetFactory and that contains the 
        /// TargetFactoryAttribute.
        /// </param>
        /// <exception cref="ArgumentException">
        /// Exception that is thrown if the factory type does not contain
        /// a TargetFactoryAttribute.
        /// </exception>
        public TargetFactoryConfigurationData(Type factoryType)
        {
            // Only an attribute declared on the type itself is read. Attribute.GetCustomAttribute
            // throws AmbiguousMatchException if the type carries more than one, whereas the cache
            // generator writes one entry per attribute.
            if (Attribute.GetCustomAttribute(factoryType, typeof(TargetFactoryAttribute), false) is TargetFactoryAttribute attribute)
            {
                this.mAllowManualAssociation = attribute.AllowManualAssociation;
                this.mDescription = attribute.Description;
                
                if (attribute.DeployedFiles != null)
                {
                    // Copied so that later changes to the attribute's array do not reach this
                    // instance. A null array stays null.
                    this.mDeployedFiles = new string[attribute.DeployedFiles.Length];
                    attribute.DeployedFiles.CopyTo(this.mDeployedFiles, 0);
                }
                
                this.mModule = attribute.Module;
                this.mModuleMatchMode = attribute.ModuleMatchMode;
                this.mVersion = attribute.Version;
                this.mVersionMatchMode = attribute.VersionMatchMode;
                // Uses the same "FullName,AssemblyName" format the cache generator writes, so data
                // built from a type and data read from the cache give the same Type string.
                this.mType = string.Format(
                    "{0},{1}", 
                    factoryType.FullName, 
                    factoryType.Assembly.GetName().Name);
                // Only the file name is kept, to match the file attribute written to the cache.
                this.mFile = Path.GetFileName(factoryType.Assembly.Location);
                this.mInvokeAfterAll = attribute.InvokeAfterAll;
            }
            else
            {
                throw new ArgumentException(
                    "TargetFactoryAttribute is not applied to the factory type.",
                    "factoryType");
            }
        }

        /// <summary>
        /// Constructor takes an XPathNavigator that must correspond to
        /// a Factory element within a .cache file.
        /// </summary>
        /// <remarks>
        /// Note that the deployed path data is optional and the constructor 
        /// will continue to parse correctly if the data does not exist in the
        /// underlying navigator.
        /// </remarks>
        /// <param name="navigator">
        /// The XPath navigator that must be positioned at a Factory
        /// element within a .cache file.
        /// </param>
        /// <exception cref="BaseApplicationException">
        /// The file exception is thrown if any of the mandatory configuration
        /// data is missing or is invalid.
        /// </exception>
        public TargetFactoryConfigurationData(XPathNavigator navigator)
        {
            #region Mandatory data

            // The file, type, description and module attributes are mandatory, and the generator
            // never writes a Factory element without them. Version is optional.
            string? file = navigator.GetAttribute("file", "");
            if (file != null && file.Trim() != "")
            {
                this.mFile = file;
            }
            else
            {
                throw new BaseApplicationException(
                    "The file attribute is null or empty.");
            }

            string? type = navigator.GetAttribute("type", "");
            if (type != null && type.Trim() != "")
            {
                this.mType = type;
            }
            else
            {
                throw new BaseApplicationException(
                    "The type attribute is null or empty.");
            }

            string? description = navigator.GetAttribute("description", "");
            if (description != null && description.Trim() != "")
            {
                this.mDescription = description;
            }
            else
            {
                throw new BaseApplicationException(
                    "The description attribute is null or empty.");
            }

            string? module = navigator.GetAttribute("module", "");
            if (module != null && module.Trim() != "")
            {
                this.mModule = module;
                string? moduleMatchMode = navigator.GetAttribute("moduleMatchMode", "");
                if (moduleMatchMode != null && moduleMatchMode.Trim() != "")
                {
                    try
                    {   
                        // Case-insensitive, so the value the generator writes with ToString reads
                        // back.
                        this.mModuleMatchMode = (TextMatchMode)Enum.Parse(typeof(TextMatchMode), moduleMatchMode, true);
                    }
                    catch (Exception ex)
                    {
                        throw new BaseApplicationException(
                            "The moduleMatchMode attribute exists but the value is invalid.",
                            ex);
                    }
                }
                else
                {
                    this.mModuleMatchMode = TextMatchMode.Simple;
                }
            }
            else
            {
                throw new BaseApplicationException(
                    "The module attribute is null or empty.");
            }
          
            // Unlike module, a missing version is not an error. Version stays null and
            // VersionMatchMode keeps its default value.
            string? version = navigator.GetAttribute("version", "");
            if (version != null && version.Trim() != "")
            {
                this.mVersion = version;
                string? versionMatchMode = navigator.GetAttribute("versionMatchMode", "");
                if (versionMatchMode != null && versionMatchMode.Trim() != "")
                {
                    try
                    {
                        this.mVersionMatchMode = (TextMatchMode)Enum.Parse(
                            typeof(TextMatchMode),
                            versionMatchMode,
                            true);
                    }
                    catch (Exception ex)
                    {
                        throw new BaseApplicationException(
                            "The versionMatchMode attribute exists but the value is invalid.",
                            ex);
                    }
                }
                else
                {
                    this.mVersionMatchMode = TextMatchMode.Simple;
                }
            }

            #endregion

            #region Optional data

            // An absent or blank value leaves false, while a value that is present but not a
            // boolean gives true. bool.TryParse accepts the True and False the generator writes.
            string? allowManual = navigator.GetAttribute("allowManualAssociation", "");
            if (allowManual != null
                && allowManual.Trim() != ""
                && !bool.TryParse(allowManual, out this.mAllowManualAssociation))
            {
                this.mAllowManualAssociation = true;
            }

            // Absent, blank and unparsable values all give false.
            string? invokeAfterAll = navigator.GetAttribute("invokeAfterAll", "");
            if (invokeAfterAll != null
                && invokeAfterAll.Trim() != ""
                && !bool.TryParse(invokeAfterAll, out this.mInvokeAfterAll))
            {
                this.mInvokeAfterAll = false;
            }

            // This moves the caller's navigator. The MoveToParent calls below return it to the
            // Factory element whichever branches run.
            if (navigator.MoveToChild("DeployedFiles", ""))
            {
                if (navigator.MoveToChild("File", ""))
                {
                    List<string> files = new List<string>();
                    do
                    {
                        // Blank entries are skipped. If none remain, DeployedFiles stays null
                        // rather than empty.
                        if (navigator.Value != null
                            && navigator.Value.Trim() != "")
                        {
                            files.Add(navigator.Value);
                        }
                    }
                    while (navigator.MoveToNext("File", ""));

                    if (files.Count > 0)
                    {
                        this.mDeployedFiles = files.ToArray();
                    }

                    navigator.MoveToParent();
                }

                navigator.MoveToParent();
            }


            #endregion
        }

        #endregion

        #region ITargetFactoryConfigurationData Members

        /// <summary>
        /// Gets a boolean value indicating if manual association is allowed.
        /// </summary>
        public bool AllowManualAssociation
        {
            get { return this.mAllowManualAssociation; }
        }

        /// <summary>
        /// Gets the array of files that are required by the implementation
        /// associated with this factory that must be present in the .NET
        /// Studio plug-ins directory.
        /// </summary>
        public string[] DeployedFiles
        {
            // Returns the stored array itself, so a caller that changes it changes this instance.
            get { return this.mDeployedFiles; }
        }

        /// <summary>
        /// Gets a description of the configuration.
        /// </summary>
        public string Description
        {
            get { return this.mDescription; }
        }

        /// <summary>
        /// Gets the file name of the assembly that contains the implementation
        /// of the factory.
        /// </summary>
        public string File
        {
            get { return this.mFile; }
        }

        /// <summary>
        /// Gets the type string of the factory.
        /// </summary>
        public string Type
        {
            get { return this.mType; }
        }

        /// <summary>
        /// Gets the module to use to determine if this target factory
        /// is a potential match to associate with a .NET application.
        /// </summary>
        public string Module
        {
            get { return this.mModule; }
        }

        /// <summary>
        /// Gets the mode to use to determine if a factory is a potential match
        /// based on the module name of the .NET application.
        /// </summary>
        public TextMatchMode ModuleMatchMode
        {
            get { return this.mModuleMatchMode; }
        }

        /// <summary>
        /// Gets the version to use to determine if this target factory
        /// is a potential match to associate with a .NET application.
        /// </summary>
        public string Version
        {
            get { return this.mVersion; }
        }

        /// <summary>
        /// Gets the mode to use to determine if a factory is a potential match
        /// based on the version of the .NET application.
        /// </summary>
        public TextMatchMode VersionMatchMode
        {
            get { return this.mVersionMatchMode; }
        }

        /// <summary>
        /// Gets a boolean value indicating if the call to AfterAssociation should
        /// happen with the end-user interacts with the Association Deck, or if it should
        /// happen be deffered until "Apply" is clicked.  The default is "true" meaning
        /// to defer until "Apply" actions are performed.
        /// </summary>
        public bool InvokeAfterAll
        {
            get { return this.mInvokeAfterAll; }
        }

        #endregion
    }

    #endregion
}
