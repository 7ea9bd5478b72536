/*
 * Builds the JSON body that describes a package for deployment. The constructors check and store
 * the package fields in private properties that Json.NET still writes because they carry
 * JsonProperty. Callers then add environments, which return an object for adding property
 * overrides, automations with their parameters and adapters, and package-level adapters.
 * Automations are keyed by name, so parameters and adapters can only be added after AddAutomation
 * for that name. When serialized, the configs getter removes the environment-override prefix from
 * every config ID before the list is written.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace RaltaRix.Server.Client.Entities
{
    /// <summary>
    /// Class is designed to collect and serialize package and environment information for deployment request.
    /// </summary>
    public class PackageMetadataRequest : IPackageMetadataRequest
    {
        #region Private Classes

        /// <summary>
        /// One entry of the "configs" array: a config ID and name plus a list of override records,
        /// each a dictionary of four string keys.
        /// </summary>
        private class EnvironmentInfo : IPackageEnvironmentMetadata
        {
            #region Constants

            private const string DESIGN_FORM = "dc_name";
            private const string COMPONENT_NAME = "component_name";
            private const string PROPERTY = "property";
            private const string VALUE = "value";
            /// <summary>
            /// Limits applied by AddOverride to the form name and the value; the component name and
            /// property are stored at full length.
            /// </summary>
            private const int MAX_LENGTH_DESIGN_FORM = 30;
            private const int MAX_LENGTH_VALUE = 255;

            #endregion

            #region Constructor

            /// <summary>
            /// Content starts as an empty list, so an environment without overrides writes
            /// "content": [] rather than null.
            /// </summary>
            public EnvironmentInfo()
            {
                ConfigId = string.Empty;
                Content = new List<Dictionary<string, string>>();
            }

            #endregion

            #region Properties

            [JsonProperty("config_id")]
            public string ConfigId { get; set; }

            [JsonProperty("config_name")]
            public string ConfigName { get; set; }

            [JsonProperty("content")]
            public List<Dictionary<string, string>> Content { get; private set; }

            #endregion

            #region Methods

            /// <summary>
            /// Each call appends a new record; repeated overrides of the same component and
            /// property are kept as separate entries. Null arguments are stored as empty strings.
            /// </summary>
            public void AddOverride(string designFormName, string componentName, string property, string value)
            {
                Dictionary<string, string> overrideDictionary = new Dictionary<string, string>();
                overrideDictionary.Add(DESIGN_FORM, TrimToLengthWithEllipsis(designFormName, MAX_LENGTH_DESIGN_FORM));
                overrideDictionary.Add(COMPONENT_NAME, componentName ?? string.Empty);
                overrideDictionary.Add(PROPERTY, property ?? string.Empty);
                overrideDictionary.Add(VALUE, TrimToLengthWithEllipsis(value, MAX_LENGTH_VALUE));

                Content.Add(overrideDictionary);
            }

            /// <summary>
            /// Example with maxLength 30: a 40-character input keeps its first 27 characters plus
            /// "...", exactly 30; a 30-character input is returned unchanged.
            /// </summary>
            private string TrimToLengthWithEllipsis(string input, int maxLength)
            {
                if (input == null)
                {
                    return string.Empty;
                }

                if (input.Length <= maxLength)
                {
                    return input;
                }

                // remove enough characters from the string to fit within the maximum length (including the ellipsis)
                return input.Substring(0, maxLength - 3) + "...";
            }

            #endregion
        }

        /// <summary>
        /// The inputs, outputs and adapters lists stay null until the first matching Add call, so
        /// an automation without them writes those keys as null.
        /// </summary>
        private class AutomationInfo
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("description")]
            public string Description { get; set; }

            [JsonProperty("inputs")]
            public List<AutomationParamInfo> Inputs { get; private set; }
            
            [JsonProperty("outputs")]
            public List<AutomationParamInfo> Outputs { get; private set; }

            [JsonProperty("adapters")]
            public List<AdapterInfo> Adapters { get; private set; }

            public void AddInput( string name, string alias, string type )
            {
                (Inputs ?? (Inputs = new List<AutomationParamInfo>())).Add( new AutomationParamInfo{ Name = name, Alias = alias, Type = type } );
            }

            public void AddOutput( string name, string alias, string type )
            {
                (Outputs ?? (Outputs = new List<AutomationParamInfo>())).Add( new AutomationParamInfo{ Name = name, Alias = alias, Type = type } );
            }

            public void AddAdapter( string friendlyName, string type )
            {
                (Adapters ?? (Adapters = new List<AdapterInfo>())).Add( new AdapterInfo{ FriendlyName = friendlyName, Type = type } );
            }
        }

        private class AdapterInfo
        {
            [JsonProperty("friendlyname")]
            public string FriendlyName { get; set; }

            /// <summary>
            /// Unlike the other fields, a null Type is left out of the JSON.
            /// </summary>
            [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
            public string Type { get; set; }
        }

        private class AutomationParamInfo
        {
            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("alias")]
            public string Alias { get; set; }

            [JsonProperty("type")]
            public string Type { get; set; }
        }

        #endregion

        #region Constants

        /// <summary>
        /// Marks config IDs that carry environment overrides; PackageAssignmentRobotManager adds it
        /// and the Environments getter removes it.
        /// </summary>
        public static string ENVIRONMENT_OVERRIDE_PREFIX = "EnvironmentInformation-";

        #endregion

        #region Fields

        /// <summary>
        /// Filled by the Add methods and read only through the serialized properties below.
        /// </summary>
        private readonly List<EnvironmentInfo> mEnvironments = new List<EnvironmentInfo>();
        private readonly List<AdapterInfo> mAdapters = new List<AdapterInfo>();
        /// <summary>
        /// Keyed by automation name, so names must be unique and act as the lookup for parameters
        /// and adapters.
        /// </summary>
        private readonly Dictionary<string, AutomationInfo> mAutomations = new Dictionary<string, AutomationInfo>();

        #endregion

        #region Constructors

        /// <summary>
        /// Name, ID, version and studio version must be non-blank and throw ArgumentNullException
        /// otherwise; the comment may be null or empty.
        /// </summary>
        public PackageMetadataRequest( string packageName, string packageId, string packageVersion, string roboticStudioVersion, string comment )
        {
            if( string.IsNullOrWhiteSpace(packageName) ) throw new ArgumentNullException( nameof(packageName) );
            if( string.IsNullOrWhiteSpace(packageId) ) throw new ArgumentNullException( nameof(packageId) );
            if( string.IsNullOrWhiteSpace(packageVersion) ) throw new ArgumentNullException( nameof(packageVersion) );
            if( string.IsNullOrWhiteSpace(roboticStudioVersion) ) throw new ArgumentNullException( nameof(roboticStudioVersion) );

            PackageId = packageId;
            PackageName = packageName;
            PackageVersion = packageVersion;
            RoboticStudioVersion = roboticStudioVersion;
            Comment = comment;
        }

        /// <summary>
        /// Only the binary type is checked, with IsNullOrEmpty, so a whitespace value passes; type,
        /// deployment history and base version may be null.
        /// </summary>
        public PackageMetadataRequest( string packageName, string packageId, string packageVersion, string packageType, string roboticStudioVersion, string comment , string packageDeploymentHistory, string basedOnVersion, string packageBinaryType) : 
            this( packageName, packageId, packageVersion, roboticStudioVersion, comment )
        {
            if( string.IsNullOrEmpty(packageBinaryType) ) throw new ArgumentNullException( nameof(packageBinaryType) );
            PackageBinaryType = packageBinaryType;
            PackageType = packageType;
            PackageDeploymentHistory = packageDeploymentHistory;
            BasedOnVersion = basedOnVersion;
        }

        #endregion

        #region Properties

        [JsonProperty("package_id")]
        private string PackageId { get; set; }

        [JsonProperty("package_name")]
        private string PackageName { get; set; }

        [JsonProperty("robotic_studio_version")]
        private string RoboticStudioVersion { get; set; }

        [JsonProperty("version")]
        private string PackageVersion { get; set; }

        [JsonProperty("comment")]
        private string Comment { get; set; }
        /// <summary>
        /// Get-only, so only the longer constructor sets it; the shorter one leaves it null.
        /// </summary>
        [JsonProperty("package_type")]
        private string PackageType { get; }

        [JsonProperty("package_deployment_history")]
        private string PackageDeploymentHistory { get; }

        [JsonProperty("package_base_version")]
        private string BasedOnVersion { get; }

        [JsonProperty("package_binary_type")]
        private string PackageBinaryType { get; }

        [JsonProperty("configs")]
        private List<EnvironmentInfo> Environments
        {
            get
            {
                // the configuration ID keys may have some level of environment override prefix baked in.
                // ensure that is stripped out before sending this value to the server.
                foreach( EnvironmentInfo environment in mEnvironments )
                {
                    // Replace removes every occurrence, not just a leading one, and rewrites the
                    // stored object, so later reads find nothing left to strip. Example:
                    // "EnvironmentInformation-abc" becomes "abc".
                    environment.ConfigId = environment.ConfigId.Replace( ENVIRONMENT_OVERRIDE_PREFIX, string.Empty );
                }

                return mEnvironments;
            }
        }

        [JsonProperty("adapters")]
        private List<AdapterInfo> Adapters
        {
            get { return mAdapters; }
        }

        [JsonProperty("automations")]
        
        private  List<AutomationInfo> Automations
        {
            // Builds a new list on each read, so changing the returned list does not affect the
            // stored automations.
            get { return new List<AutomationInfo>(mAutomations.Values); }
        }

        #endregion

        #region Methods

        /// <summary>
        /// ConfigId is kept as given, prefix included; the prefix is removed only when Environments
        /// is read. The returned object is the stored one, so overrides added to it are serialized.
        /// </summary>
        public IPackageEnvironmentMetadata AddEnvironment(string environmentId, string environmentName)
        {
            var environment = new EnvironmentInfo{ ConfigName = environmentName, ConfigId = environmentId };

            mEnvironments.Add(environment);

            return environment;
        }

        public void AddAutomation( string name, string id, string description )
        {
            // Assigning by key means a second call with the same name replaces the earlier
            // automation along with its parameters and adapters.
            mAutomations[ name ] = new AutomationInfo{ Name = name, Id = id, Description=description };
        }

        public void AddAutomationParameter( string automationName, bool isInput, string parameterName, string parameterAlias, string parameterType  )
        {
            // A name not yet added with AddAutomation is ignored without error, so the parameter
            // is lost.
            if( !mAutomations.ContainsKey(automationName) )
            {
                return;
            }

            var automation = mAutomations[ automationName ];

            if( isInput )
            {
                automation.AddInput( parameterName, parameterAlias, parameterType );
            }
            else
            {
                automation.AddOutput( parameterName, parameterAlias, parameterType );
            }
        }

        public void AddAutomationAdapter(  string automationName, string adapterFriendlyName, string adapterType )
        {
            // As with parameters, an unknown automation name drops the adapter without error.
            if( !mAutomations.ContainsKey(automationName) )
            {
                return;
            }

            var automation = mAutomations[ automationName ];

            automation.AddAdapter( adapterFriendlyName, adapterType );
        }

        /// <summary>
        /// Package-level adapters go to the top-level "adapters" list; duplicates are not checked.
        /// </summary>
        public void AddPackageAdapter( string adapterFriendlyName, string adapterType )
        {
            mAdapters.Add( new AdapterInfo{ FriendlyName = adapterFriendlyName, Type = adapterType } );
        }

        #endregion
    }
}
