/*
 * Maps a manifest kind to a file name and hands out one shared Manifest object per file name.
 * GetManifest picks the name from the kind and the current environment. If a config file path was
 * given at construction, every kind maps to that one path instead. InternalGetManifest then adds
 * .xml when the name has no extension and looks up the cache by file name alone, ignoring case.
 * Kinds not allowed in the current environment throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using RaltaRix.Diagnostics;
using RaltaRix.Serialization;

namespace RaltaRix.TypeManagement
{
    /// <summary>
    /// Provides an implementation of the IManifestService.
    /// </summary>
    public class ManifestService : IManifestService
    {
        #region Fields

        private IServiceProvider mServiceProvider;

        /// <summary>
        /// When set, this path replaces kind-based naming in GetManifest for every kind.
        /// </summary>
        private string mConfigFilePath;

        #endregion

        #region Constants
        /// <summary>
        /// Enum ToString gives "Config", so this yields "CommonConfig"; InternalGetManifest later
        /// adds ".xml".
        /// </summary>
        public static string CommonConfigFileName
        {
            get { return MANIFEST_COMMON + ManifestFile.Config.ToString(); }
        }
        public static string RuntimeConfigFileName
        {
            // Built from MANIFEST_TORROVIO_RUNTIME, giving "TorrovioRuntimeConfig", not from
            // MANIFEST_RUNTIME.
            get { return MANIFEST_TORROVIO_RUNTIME + ManifestFile.Config.ToString(); }
        }
        public static string StudioConfigFileName
        {
            get { return MANIFEST_STUDIO + ManifestFile.Config.ToString(); }
        }
        public static string AnalyticsConfigFileName
        {
            get { return MANIFEST_ANALYTICS + ManifestFile.Config.ToString(); }
        }
        public static string ConfigExtension
        {
            get { return MANIFEST_EXTENSION; }
        }

        private const string MANIFEST_COMMON = "Common";
        private const string MANIFEST_STUDIO = "Studio";
        /// <summary>
        /// Used only for the MRU file name, giving "RuntimeMRU".
        /// </summary>
        private const string MANIFEST_RUNTIME = "Runtime";
        private const string MANIFEST_TORROVIO_RUNTIME = "TorrovioRuntime";
        private const string MANIFEST_ANALYTICS = "DesktopAnalytics";
        private const string MANIFEST_EXTENSION = ".xml";
        #endregion

        #region Exceptions
        /// <summary>
        /// The format item receives the enum value, e.g. "MRU manifest type is not supported in
        /// this environment."
        /// </summary>
        private const string NOT_SUPPORTED = "{0} manifest type is not supported in this environment.";
        #endregion

        #region Constructor
        /// <summary>
        /// Constructs the object.
        /// </summary>
        public ManifestService(IServiceProvider serviceProvider)
        {
            if (serviceProvider == null)
            {
                throw new ArgumentNullException("serviceProvider");
            }

            mServiceProvider = serviceProvider;
        }

        /// <summary>
        /// Constructs the object.
        /// </summary>
        public ManifestService(IServiceProvider serviceProvider, string configFilePath) : this(serviceProvider)
        {
            mConfigFilePath = configFilePath;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Cached manifests.
        /// </summary>
        private Dictionary<string, IManifest> mManifestFromFileName = new Dictionary<string, IManifest>();

        private IManifest InternalGetManifest(ManifestFile file, string fileName)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException("fileName");
            }

            // A name without an extension gets .xml, e.g. "StudioConfig" becomes
            // "StudioConfig.xml"; a name with any other extension keeps it.
            string extension = Path.GetExtension(fileName);
            if (extension == string.Empty || extension == ".")
            {
                fileName = Path.ChangeExtension(fileName, ConfigExtension);
            }

            // Matching compares file names only, ignoring directory and case, so "dir1/Foo.xml"
            // and "foo.xml" return the same Manifest; the lookup is a linear scan over the keys.
            string trimmedFileName = Path.GetFileName(fileName);
            foreach (string key in mManifestFromFileName.Keys)
            {
                if (string.Compare(Path.GetFileName(key), trimmedFileName, true) == 0)
                {
                    return mManifestFromFileName[key];
                }
            }

            // The kind passed here stays with the cached instance, so a later request for the same
            // file name with a different kind gets this Manifest with the first kind.
            IManifest manifest = new Manifest(mServiceProvider, file, fileName);
            // Keyed by the full name as given, while the lookup above matches on the file name
            // only.
            mManifestFromFileName[fileName] = manifest;
            return manifest;
        }

        /// <summary>
        /// Returns the IManifest object for the specified ManifestFile enum.
        /// </summary>
        public IManifest GetManifest(ManifestFile file)
        {
            // With a fixed path, every kind resolves to the same cached Manifest and none of the
            // environment checks below run. This includes Custom and kinds that would otherwise be
            // rejected.
            if (!string.IsNullOrEmpty(mConfigFilePath))
            {
                return this.InternalGetManifest(file, mConfigFilePath);
            }

            string fileName;
            switch (file)
            {
                // Custom has no fixed file name, so it is rejected outright.
                case ManifestFile.Custom: //passed through          
                    throw new NotSupportedException(string.Format(NOT_SUPPORTED, file));

                case ManifestFile.Common:
                    fileName = CommonConfigFileName;
                    break;

                case ManifestFile.Config:
                    //If guard rails run before Framework starts, DiagnosticManager is not set, causes exception. The same for ManifestService too. So check the assembly first
                    DistinctLogAttribute distinctLog = null;
                    // GetEntryAssembly can return null; the attribute check is then skipped and
                    // only the environment decides.
                    Assembly entryAssembly = Assembly.GetEntryAssembly();
                    if (entryAssembly != null)
                    {
                        // Inherited attributes count, and only the first one found is used.
                        object[] customAttributes = entryAssembly.GetCustomAttributes(typeof(DistinctLogAttribute), true);
                        if (customAttributes.Length > 0)
                        {
                            distinctLog = (DistinctLogAttribute)customAttributes[0];
                        }
                    }
                    
                    // Design environment or an entry assembly asking for studio settings gives
                    // StudioConfig.xml; otherwise a runtime host gets TorrovioRuntimeConfig.xml.
                    if (EnvironmentProperties.DesignEnvironment //RT417606:Studio OE config data does not work when referenced DLLs are also compiled with a distinct logging configuration
                        || (distinctLog != null && distinctLog.UseStudioSettings)) //RT381113, 417759
                    {
                        fileName = StudioConfigFileName;
                    }
                    else
                    {
                        fileName = RuntimeConfigFileName;
                    }
                    break;

                // RuntimeConfig works only in design, where it maps to the same file that Config
                // maps to at runtime.
                case ManifestFile.RuntimeConfig:
                    if (EnvironmentProperties.DesignEnvironment)
                    {
                        fileName = RuntimeConfigFileName;
                    }
                    else
                    {
                        throw new NotSupportedException(string.Format(NOT_SUPPORTED, file));
                    }
                    break;

                // Analytics and MRU are runtime-only, the reverse of RuntimeConfig.
                case ManifestFile.AnalyticsConfig:
                    if (EnvironmentProperties.DesignEnvironment)
                    {
                        throw new NotSupportedException(string.Format(NOT_SUPPORTED, file));
                    }
                    fileName = AnalyticsConfigFileName;
                    break;

                case ManifestFile.MRU:
                    if (EnvironmentProperties.DesignEnvironment)
                    {
                        throw new NotSupportedException(string.Format(NOT_SUPPORTED, file));
                    }
                    fileName = MANIFEST_RUNTIME + file.ToString();
                    break;

                // These design-only kinds use the bare enum name, e.g. "NamingRules.xml".
                case ManifestFile.PluginManifest:
                case ManifestFile.NamingRules:
                    if (EnvironmentProperties.DesignEnvironment)
                    {
                        fileName = file.ToString();
                    }
                    else
                    {
                        throw new NotSupportedException(string.Format(NOT_SUPPORTED, file));
                    }
                    break;

                // Any other kind maps to its enum name with no environment check.
                default:
                    fileName = file.ToString();
                    break;

            }

            return InternalGetManifest(file, fileName);
        }

        #endregion
    } // End of class ManifestService
} // End of namespace RaltaRix.TypeManagement
