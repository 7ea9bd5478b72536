/*
 * Service contracts for reading and reloading the common and the runtime configuration, plus the
 * server type and offline mode enums they use.
 */
using System;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Torrovio.RaltaRix.Configuration
{
    /// <summary>
    /// Provides access to the common configuration.
    /// </summary>
    public interface ICommonConfigService
    {
        bool ConfigurationFileIsValid { get; }
        CommonConfigModel GetCommonConfigModel();
        void ReloadCommonConfigModel();
        IEnumerable<ServerModel> GetAllServerModels();
        ServerModel GetServerModel(ServerType serverType);
        bool SetRobotManagerUrl(string url);
    }

    /// <summary>
    /// Provides access to the runtime configuration.
    /// </summary>
    public interface IRuntimeConfigService
    {
        bool ConfigurationFileIsValid { get; }
        RuntimeConfigModel GetRuntimeConfigModel();
        void Reload();
        string GetPackageDownloadBaseDirectory();
        string GetPackageDownloadDirectory(Version runtimeVersion);
    }

    /// <summary>
    /// The values are explicit, so the obsolete ADFS (2) and Intelligence (3) keep their numbers
    /// and RobotManager stays 4. Using an obsolete member gives a compiler warning, not an error.
    /// </summary>
    public enum ServerType
    {
        /// <summary>
        /// Not set.
        /// </summary>
        Undefined = 0,
        IdP = 1,

        [Obsolete("Deprecated, keep for backwards compatibility.")]
        ADFS = 2,

        [Obsolete("Deprecated, keep for backwards compatibility.")]
        Intelligence = 3,
        RobotManager = 4,
        CredentialManager = 5,
        TorrovioDevServer = 6
    }

    /// <summary>
    /// Always is 0, so a WorkOfflineMode field left at its default reads as Always.
    /// </summary>
    public enum WorkOfflineMode
    {
        Always = 0,
        Never = 1,
        Prompt = 2
    }
}
