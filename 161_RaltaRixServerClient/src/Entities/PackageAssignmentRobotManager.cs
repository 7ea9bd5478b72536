/*
 * Maps a package assignment from RobotManager JSON onto the shared PackageAssignment shape. JSON
 * attributes on the overridden properties give the wire names, and the studio version goes through
 * VersionJsonConverter. After Json.NET fills the object, the OnDeserialized hook splits a combined
 * "id!version" package ID into PackageId and VersionString, and prefixes a non-blank
 * ConfigurationId with PackageMetadataRequest.ENVIRONMENT_OVERRIDE_PREFIX.
 */
using Newtonsoft.Json;
using Torrovio.RaltaRix.Configuration;
using System;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace RaltaRix.Server.Client.Entities
{

    public class PackageAssignmentRobotManager : PackageAssignment
    {
        #region Constants
        /// <summary>
        /// Example: "pkg!1.2.3" gives packageId "pkg" and packageVersion "1.2.3"; for "a!b!c" the
        /// ID stops at the first '!', giving "a" and "b!c"; an ID with no '!' or starting with '!'
        /// does not match.
        /// </summary>
        private const string ROBOT_MANAGER_PACKAGE_ID_PATTERN = @"^(?<packageId>[^!]+)\!(?<packageVersion>.+)$";

        #endregion

        #region Constructors

        public PackageAssignmentRobotManager()
        {
            // Fixed in the constructor because Server has no JSON mapping here.
            Server = ServerType.RobotManager;
        }

        #endregion

        #region Properties

        [JsonProperty("package_id")]
        public override string PackageId { get; set; }

        [JsonProperty("package_name")]
        public override string PackageName{ get; set; }

        [JsonProperty("config_id")]
        public override string ConfigurationId{ get; set; }

        [JsonProperty("config_name")]
        public override string ConfigurationName{ get; set; }

        [JsonProperty("deployment_level")]
        public override string PackageDeploymentLevel { get; set; }

        [JsonProperty("pzPackageVersionEncryptionStatus")]
        public override PackageSecurityType? PackageVersionEncryptionStatus { get; set; }

        [JsonProperty("pzPackageVersionSignedStatus")]
        public override PackageSecurityType? PackageVersionSignedStatus { get; set; }

        [JsonProperty("pxRoboticStudioVersion")]
        [JsonConverter(typeof(VersionJsonConverter))]
        public override Version StudioVersion { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Json.NET calls this after all properties are set, so PackageId and ConfigurationId
        /// already hold their raw JSON values.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (PackageId == null)
            {
                return;
            }

            Regex regex = new Regex(ROBOT_MANAGER_PACKAGE_ID_PATTERN);

            if (!regex.IsMatch(PackageId))
            {
                // A non-matching ID is kept as is, and VersionString keeps whatever it held, null
                // after plain deserialization.
                return;        
            }

            Match match = regex.Match(PackageId);

            PackageId = match.Groups["packageId"].Value;

            VersionString = match.Groups["packageVersion"].Value;

            // The prefix is added only when the package ID matched the pattern; a blank
            // configuration ID is left unprefixed. Example: config "abc" becomes
            // "EnvironmentInformation-abc".
            if (!string.IsNullOrWhiteSpace(ConfigurationId))
            {
                ConfigurationId = PackageMetadataRequest.ENVIRONMENT_OVERRIDE_PREFIX + ConfigurationId;
            }
        }
        #endregion
    }
}
