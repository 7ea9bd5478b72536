/*
 * Keeps a process-wide table of deployment configuration profiles. Keys are configuration ids with
 * the ProjectConfiguration- text removed and are compared without regard to case, so callers can
 * pass an id with or without that text. AddConfigPofile normalizes the id, the profile name and
 * the project name before storing them, and every lookup, rename and removal normalizes its
 * argument the same way so keys and stored names line up. Entries are found either by id or by the
 * pair of project name and profile name. Renaming a project replaces the affected entries rather
 * than editing them, because ProjectName has no public setter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RaltaRix.Solution;

namespace RaltaRix.Common.Utils
{
    /// <summary>
    /// Provides Deployment Profile XML section manipulation utility methods.
    /// </summary>
    public static class DeploymentProfileHelper
    {
        #region Constants

        /// <summary>
        /// Specify the solution file.
        /// </summary>
        private const string CONFIG_EXTENSION = ".os";
        /// <summary>
        /// Specify the deployment profile file.
        /// </summary>
        private const string CONFIG_ID_PREFIX = "ProjectConfiguration-";

        #endregion Constants

        #region Attributes

        /// <summary>
        /// Holds a dictionary of Configuration profiles
        /// </summary>
        private static Dictionary<string, ConfigProfile> mProfiles = new Dictionary<string, ConfigProfile>(StringComparer.OrdinalIgnoreCase);

        #endregion Attributes

        #region Public Methods

        /// <summary>
        /// Adds the Configuration profile.
        /// </summary>
        /// <param name="configurationId">The configuration id.</param>
        /// <param name="profileName">Name of the profile.</param>
        /// <exception cref="System.ArgumentNullException">profileName</exception>
        public static void AddConfigPofile(string configurationId, string profileName, string projectName)
        {
            // All three arguments are required, and each is checked before anything is normalized
            // or stored.
            if (String.IsNullOrEmpty(configurationId))
            {
                throw new ArgumentNullException("configurationId");
            }

            if (String.IsNullOrEmpty(profileName))
            {
                throw new ArgumentNullException("profileName");
            }

            if (String.IsNullOrEmpty(projectName))
            {
                throw new ArgumentNullException("projectName");
            }

            // Replace removes every occurrence, not only a leading one: an id of
            // ProjectConfiguration-7 becomes 7 and a profile name of Release.os becomes Release.
            string id = configurationId.Replace(CONFIG_ID_PREFIX, string.Empty);
            string name = profileName.Replace(CONFIG_EXTENSION, string.Empty);
            // The project name is stored with the special characters removed, which is the form
            // GetConfigProfileByProjectName and RenameProfileProjectNames compare against.
            string projName = RenameProjectSpecialChar(projectName);

            ConfigProfile profile = new ConfigProfile(name, id, projName);

            // if not add more than once by same Id.
            if (!mProfiles.ContainsKey(id))
            {
                // A second call with an id already present is ignored, so the profile name and
                // project name first registered for that id are kept.
                mProfiles.Add(profile.ConfigurationId, profile);
            }
        }

        /// <summary>
        /// Gets the config profile.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <returns></returns>
        public static ConfigProfile GetConfigProfileByProjectName(string projectName, string profileName)
        {
            // A null or empty argument yields null rather than an exception, unlike
            // AddConfigPofile.
            if (String.IsNullOrEmpty(projectName) || String.IsNullOrEmpty(profileName))
            {
                return null;
            }
            foreach (ConfigProfile config in mProfiles.Values)
            {
                // The search argument goes through the same special-character removal as the
                // stored names; the profile name is compared as given, so it must already lack the
                // .os ending to match.
                string name = RenameProjectSpecialChar(projectName);
                if (name.Equals(config.ProjectName, StringComparison.OrdinalIgnoreCase)
                    && config.ProfileName.Equals(profileName, StringComparison.OrdinalIgnoreCase))
                {
                    // The first match in dictionary enumeration order is returned; several entries
                    // can share a project and profile name when their ids differ.
                    return config;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the config profile.
        /// </summary>
        /// <param name="configurationId">The configuration id.</param>
        /// <returns></returns>
        public static ConfigProfile GetConfigProfileById(string configurationId)
        {
            if (String.IsNullOrEmpty(configurationId))
            {
                return null;
            }

            // Same prefix removal as in AddConfigPofile, so both the prefixed and the bare id find
            // the entry.
            string id = configurationId.Replace(CONFIG_ID_PREFIX, string.Empty);

            if (mProfiles.ContainsKey(id))
            {
                return mProfiles[id];
            }

            return null;
        }

        /// <summary>
        /// Determines whether [is profile shared] [the specified profile name].
        /// For shared profile, meaning is there multiple config profiles using the same name.
        /// </summary>
        /// <param name="profileName">Name of the profile.</param>
        /// <returns></returns>
        public static bool IsProfileShared(string profileName)
        {
            if (String.IsNullOrEmpty(profileName))
            {
                return false;
            }
            bool shared = false;
            int count = 0;
            // Only the extension is dropped here, so Deploy.os and Deploy both count against a
            // stored name Deploy; the comparison below is ordinal and case-sensitive, unlike the
            // id keys.
            string name = Path.GetFileNameWithoutExtension(profileName);
            foreach (ConfigProfile profile in mProfiles.Values)
            {
                string cfgName = profile.ProfileName;
                if (cfgName.Equals(name))
                {
                    count ++;
                    // Returns as soon as a second profile with this name is found; a single match,
                    // or none, gives false.
                    if (count > 1)
                    {
                        shared = true;
                        return shared;
                    }
                }
            }
            return shared;
        }

        /// <summary>
        /// Removes the configuration profile.
        /// </summary>
        /// <param name="configurationId">The configuration id.</param>
        /// <exception cref="System.ArgumentNullException">configurationId</exception>
        public static void RemoveConfigProfile(string configurationId)
        {
            if (string.IsNullOrEmpty(configurationId))
            {
                throw new ArgumentNullException("configurationId");
            }

            // Removing an id that is not present does nothing.
            string id = configurationId.Replace(CONFIG_ID_PREFIX, string.Empty);

            if (mProfiles.ContainsKey(id))
            {
                mProfiles.Remove(id);
            }
        }

        /// <summary>
        /// Renames the configuration profile.
        /// </summary>
        /// <param name="configId">The configuration id.</param>
        /// <param name="newFileName">New name of the file.</param>
        public static void RenameConfigProfile(string configId, string newFileName)
        {
            if (string.IsNullOrEmpty(configId))
            {
                throw new ArgumentNullException("configId");
            }

            if (string.IsNullOrEmpty(newFileName))
            {
                throw new ArgumentNullException("newFileName");
            }
            string id = configId.Replace(CONFIG_ID_PREFIX, string.Empty);

            if (mProfiles.ContainsKey(id))
            {
                // Only the name changes and the entry keeps its key, so lookups by id still work
                // after a rename; an unknown id is ignored. GetFileNameWithoutExtension drops any
                // folder and the last extension, so C:\x\Staging.os becomes Staging.
                mProfiles[id].ProfileName = Path.GetFileNameWithoutExtension(newFileName);
            }
        }

        /// <summary>
        /// Profiles the exists.
        /// </summary>
        /// <param name="configurationId">The configuration id.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">configurationId</exception>
        public static bool ProfileExists(string configurationId)
        {
            if (string.IsNullOrEmpty(configurationId))
            {
                throw new ArgumentNullException("configurationId");
            }
            // Unlike the Get methods, a null or empty id throws here instead of returning false.
            return mProfiles.ContainsKey(configurationId.Replace(CONFIG_ID_PREFIX, string.Empty));
        }

        /// <summary>
        /// Renames the profile project names.
        /// </summary>
        /// <param name="oldName">The old name.</param>
        /// <param name="newName">The new name.</param>
        public static void RenameProfileProjectNames(string oldName, string newName)
        {
            if (String.IsNullOrEmpty(oldName))
            {
                throw new ArgumentNullException("oldName");
            }
            if (String.IsNullOrEmpty(newName))
            {
                throw new ArgumentNullException("newName");
            }
            // Both names are normalized the same way as stored project names before they are
            // compared.
            string oldProjName = RenameProjectSpecialChar(oldName);
            string newProjName = RenameProjectSpecialChar(newName);
            // ToList takes a snapshot of the values, because the loop removes and adds dictionary
            // entries, and changing the live collection while enumerating it would throw.
            foreach (ConfigProfile profile in mProfiles.Values.ToList())
            {
                if (oldProjName.Equals(profile.ProjectName, StringComparison.OrdinalIgnoreCase))
                {
                    // A new object is built because ProjectName has a private setter; it keeps the
                    // same profile name and id, so it goes back in under the same key.
                    ConfigProfile newProfile = new ConfigProfile(profile.ProfileName, profile.ConfigurationId, newProjName);
                    mProfiles.Remove(profile.ConfigurationId);
                    mProfiles.Add(newProfile.ConfigurationId, newProfile);
                }
            }
        }

        #endregion

        #region Private Methods 

        /// <summary>
        /// Removes the special char for project name.
        /// </summary>
        /// <param name="projectName">Name of the project.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">projectName</exception>
        private static string RenameProjectSpecialChar(string projectName)
        {
            if (String.IsNullOrEmpty(projectName))
            {
                throw new ArgumentNullException("projectName");
            }

            string name = projectName;
            // Every character of ProjectConsts.PROJECT_SPECIAL_CHAR is removed wherever it
            // appears, so two project names that differ only in those characters normalize to the
            // same string.
            foreach (char c in ProjectConsts.PROJECT_SPECIAL_CHAR)
            {
                string oldChar = c.ToString();
                name = name.Replace(oldChar, string.Empty);
            }
            return name;
        }

        #endregion

        #region Config Profile Class

        /// <summary>
        /// Holds information about a deployment configuration profile.
        /// </summary>
        public class ConfigProfile
        {
            #region Constructors

            /// <summary>
            /// Constructs a new instance.
            /// </summary>
            /// <param name="profileName">Name of the Profile.</param>
            /// <param name="configurationId">The ConfigurationId|idProject of the Project GUID (Long version without the Projectconfiguration-).</param>
            /// <param name="projectName">The name of the project to which the profile is related</param>
            public ConfigProfile(string profileName, string configurationId, string projectName)
            {
                // Values are stored as given; the helper methods above normalize them before
                // calling this constructor.
                ProfileName = profileName;
                ConfigurationId = configurationId;
                ProjectName = projectName;
            }

            #endregion Constructors

            #region Properties

            /// <summary>
            /// Gets the name of the profile.
            /// </summary>
            /// <value>The name of the profile.</value>
            public string ProfileName { get; set; }

            /// <summary>
            /// Gets the configuration id.
            /// </summary>
            /// <value>The configuration id.</value>
            public string ConfigurationId { get; private set; }

            /// <summary>
            /// Gets the name of the project.
            /// </summary>
            /// <value>The name of the project.</value>
            public string ProjectName { get; private set; }

            #endregion Properties
        }
        #endregion Config Profile Class


    }
}
